/*
 * Extension helpers for a Xamarin.Forms app. They cover looking up the text attached to enum
 * members, ordering tab pages by an AutomationId of the form "menuId-menuOrder", small collection
 * and date utilities, and a reflection-based Copy that merges one object graph into another.
 * SetAutomationId writes the id/order pair that GetIdFromAutomationId and GetOrderFromAutomationId
 * read back. InsertPageByOrder and RemovePageById rely on those two readers to position and find
 * pages. Copy uses IsSimple to decide, for each property, whether to assign it, recurse into it or
 * merge it as a collection, and a RowVerStr comparison decides which scalar values and new
 * collection items are taken from the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TrainingByRalsaro.Utils;
using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Finds the enum member's field by the value's name and returns the text of its first
        /// StringValueAttribute, searching only attributes declared directly on the field. Returns
        /// null when the member carries no such attribute.
        /// </summary>
        public static string GetStringValue(this Enum value)
        {
            var type = value.GetType();
            var fieldInfo = type.GetField(value.ToString());
            var attributes = fieldInfo.GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];

            var stringValue = attributes.Length > 0 ? attributes[0].StringValue : null;
            if (attributes.Length == 0)
            {
                return null;
            }
            return attributes[0].StringValue;
        }

        /// <summary>
        /// Returns the menu order, which is the second dash-separated part of the AutomationId
        /// written by SetAutomationId, so "3-5" gives 5. A null or empty id, or one with no dash,
        /// yields 0, and a non-numeric part makes int.Parse throw.
        /// </summary>
        public static int GetOrderFromAutomationId(this Page page)
        {
            string automationId = page.AutomationId;

            if (string.IsNullOrEmpty(automationId))
            {
                return 0;
            }

            string[] automationIds = automationId.Split("-");

            if (automationIds.Length > 1)
            {
                return int.Parse(automationIds[1]);
            }

            return 0;
        }

        /// <summary>
        /// Returns the menu id, which is the first dash-separated part: "3-5" gives 3 and "7" gives
        /// 7. Split always returns at least one part for a non-empty string, so only a null or
        /// empty id reaches the final return of 0, and a non-numeric part makes int.Parse throw.
        /// </summary>
        public static int GetIdFromAutomationId(this Page page)
        {
            string automationId = page.AutomationId;

            if (string.IsNullOrEmpty(automationId))
            {
                return 0;
            }

            string[] automationIds = automationId.Split("-");

            if (automationIds.Length > 0)
            {
                return int.Parse(automationIds[0]);
            }

            return 0;
        }

        /// <summary>
        /// Writes the "menuId-menuOrder" pair that the two readers above parse. They expect
        /// non-negative numbers, because a minus sign adds another dash and shifts the parts.
        /// </summary>
        public static void SetAutomationId(this NavigationPage navigationPage, int menuId, int menuOrder)
        {
            navigationPage.AutomationId = $"{menuId}-{menuOrder}";
        }

        /// <summary>
        /// Inserts the page just before the first child with a greater order, which keeps the
        /// children in ascending order as long as they already were. Nothing is inserted when the
        /// container is null or empty or the page is null.
        /// </summary>
        public static void InsertPageByOrder(this MultiPage<Page> multiPage, Page childrenPage)
        {
            if (multiPage == null || multiPage.Children.Count == 0 || childrenPage == null)
            {
                return;
            }

            // Children without an AutomationId count as order 0. The sort does not affect the
            // count computed below.
            List<(Page page, int orderId)> pages = multiPage.Children
                .Select(o => (page: o, orderId: o.GetOrderFromAutomationId()))
                .OrderBy(o => o.orderId).ToList();

            var orderId = childrenPage.GetOrderFromAutomationId();
            var numberOfChildrenGreater = pages.Count(o => o.orderId > orderId);
            // Counting the larger orders back from the end gives the slot: for orders 1, 2, 4 and
            // a new page of order 3 the index is 3 - 1 = 2, between 2 and 4. A page whose order
            // equals an existing one goes after it.
            var index = multiPage.Children.Count - numberOfChildrenGreater;

            multiPage.Children.Insert(index, childrenPage);
        }

        /// <summary>
        /// Removes only the first child whose id matches. An id of 0 is ignored, because pages
        /// without an AutomationId also parse to 0.
        /// </summary>
        public static void RemovePageById(this MultiPage<Page> multiPage, int pageId)
        {
            if (multiPage == null || multiPage.Children.Count == 0 || pageId == 0)
            {
                return;
            }

            List<(Page page, int id)> pages = multiPage.Children
                .Select(o => (page: o, id: o.GetIdFromAutomationId()))
                .ToList();

            (Page page, int id) pageToRemove = pages.FirstOrDefault(o => o.id == pageId);

            // FirstOrDefault over a tuple list yields (null, 0) when nothing matches, so a null
            // page means no match.
            if (pageToRemove.page != null)
            {
                multiPage.Children.Remove(pageToRemove.page);
            }
        }

        /// <summary>
        /// Counts a non-generic sequence by enumerating it once. Copy calls it on IList values.
        /// </summary>
        public static int Count(this System.Collections.IEnumerable enumerable)
        {
            int count = 0;
            foreach (var obj in enumerable)
            {
                count++;
            }
            return count;
        }
        
        /// <summary>
        /// Walks the sequence to the zero-based index and returns that element, or default(T) when
        /// the index is negative or past the end. For a, b, c, index 2 gives c and index 5 gives
        /// default.
        /// </summary>
        public static T ElementAt<T>(this System.Collections.Generic.IEnumerable<T> enumerable, int index)
        {
            int count = -1;
            foreach (var obj in enumerable)
            {
                count++;
                if (count == index)
                {
                    return obj;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Decides whether Copy assigns a type as a scalar instead of recursing into it or merging
        /// it as a collection. Nullable&lt;T&gt; is unwrapped first, so int? is judged as int.
        /// Primitives, enums, string, decimal, DateTime, TimeSpan and both Color types count as
        /// simple.
        /// </summary>
        public static bool IsSimple(this Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // nullable type, check if the nested type is simple.
                return IsSimple(type.GetGenericArguments()[0]);
            }
            return type.IsPrimitive
              || type.IsEnum
              || type.Equals(typeof(string))
              || type.Equals(typeof(decimal))
              || type.Equals(typeof(decimal?))
              || type.Equals(typeof(bool))
              || type.Equals(typeof(bool?))
              || type.Equals(typeof(DateTime))
              || type.Equals(typeof(DateTime?))
              || type.Equals(typeof(TimeSpan?))
              || type.Equals(typeof(TimeSpan))
              || type.Equals(typeof(Xamarin.Forms.Color))
              || type.Equals(typeof(System.Drawing.Color));
        }
        
        /// <summary>
        /// Merges source into destination by matching property names and returns the result. With
        /// forceNewIntance and a public parameterless constructor on destination's runtime type, a
        /// new object receives the values; otherwise destination itself is written. A null source
        /// or destination returns destination unchanged. Nested objects and collection items are
        /// copied recursively with the same flags.
        /// </summary>
        public static TDestination Copy<TSource, TDestination>(this TDestination destination, TSource source, bool copyByRowVerStr = true, bool forceNewIntance = true)
                                where TSource : class, new()
                                where TDestination : class, new()
        {
            if (source != null && destination != null)
            {
                try
                {
                    // Stays true when copyByRowVerStr is false, so every scalar property is then
                    // copied.
                    bool IsRowVerModified = true;

                    //We check if it is recent
                    var rowVerStrPropertyName = "RowVerStr";
                    var saveLocallyPropertyName = "SavedLocally";

                    // Here we get the construction of the return object (simple or derived of an abstract class).
                    var destinationConstructor = destination.GetType().GetConstructor(Type.EmptyTypes);

                    // Without forceNewIntance or a parameterless constructor, the writes below go
                    // straight into destination.
                    object destinationObject = destinationConstructor != null && forceNewIntance
                        ? destinationConstructor.Invoke(null)
                        : destination;

                    if (copyByRowVerStr)
                    {
                        // RowVerStr is looked up by exact name on each runtime type, and a missing
                        // property gives a null version.
                        var sourcePropertyInfo = source.GetType()
                            .GetProperties()
                            .Where(o => o.Name == rowVerStrPropertyName)
                            .FirstOrDefault();

                        var sourceRowVerStr = sourcePropertyInfo?.GetValue(source)?.ToString();

                        var destinationPropertyInfo = destination.GetType()
                            .GetProperties()
                            .Where(o => o.Name == rowVerStrPropertyName)
                            .FirstOrDefault();

                        var destinationRowVerStr = destinationPropertyInfo?.GetValue(destination)?.ToString();

                        // When neither side has a version, the source counts as modified only if
                        // it has no property whose name contains SavedLocally, or if one of those
                        // properties reads "true" in any letter case.
                        if (string.IsNullOrEmpty(sourceRowVerStr) && string.IsNullOrEmpty(destinationRowVerStr))
                        {
                            IsRowVerModified = false;

                            var destProperty = source.GetType()
                            .GetProperties()
                            .Where(o => o.Name.Contains(saveLocallyPropertyName))
                            .ToList();

                            if (destProperty.Count == 0)
                            {
                                IsRowVerModified = true;
                            }

                            foreach (var item in destProperty)
                            {
                                var sourceSavedLocallyValue = item?.GetValue(source)?.ToString()?.ToLower();

                                if (sourceSavedLocallyValue == "true")
                                {
                                    IsRowVerModified = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Otherwise the source wins only when it carries a differing version.
                            // "v2" over "v1" is modified, "v1" over "v1" is not, and a null source
                            // version never is.
                            IsRowVerModified = sourceRowVerStr != null && sourceRowVerStr != destinationRowVerStr;
                        }
                    }

                    foreach (PropertyInfo property in source.GetType().GetProperties())
                    {
                        if (property.CanWrite && property.CanRead)
                        {
                            // The destination property is matched by name on destination's runtime
                            // type, so properties that exist only on the source are skipped.
                            var srcDestinationObj = destination.GetType().GetProperties().Where(o => o.Name == property.Name).FirstOrDefault();

                            if (srcDestinationObj != null)
                            {
                                // Seeds the result with destination's current value, so any
                                // property the branches below leave alone keeps destination's
                                // value.
                                srcDestinationObj.SetValue(destinationObject, srcDestinationObj.GetValue(destination));

                                // Strings are simple, so only real collections take this branch.
                                if (!property.PropertyType.IsSimple() && typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType))
                                {
                                    Type innerType = null;

                                    // The element type is the single generic argument, or the
                                    // element type for arrays. A type with two generic arguments
                                    // makes Single throw.
                                    if (property.PropertyType.GetGenericArguments().Any())
                                    {
                                        innerType = property.PropertyType.GetGenericArguments().Single();
                                    }
                                    else
                                    {
                                        innerType = property.PropertyType.GetElementType();
                                    }

                                    //We determine  the list type.
                                    Type listType = null;

                                    // Any collection type whose name does not contain
                                    // ObservableCollection is rebuilt as a List of the element
                                    // type.
                                    if (!property.PropertyType.Name.Contains("ObservableCollection"))
                                    {
                                        listType = typeof(List<>).MakeGenericType(innerType);
                                    }
                                    else
                                    {
                                        listType = typeof(System.Collections.ObjectModel.ObservableCollection<>).MakeGenericType(innerType);
                                    }

                                    // The source value must implement IList, or the cast throws
                                    // and is rethrown by the catch below. A null source collection
                                    // leaves destination's collection in place.
                                    var sourceCollValue = (System.Collections.IList)property.GetValue(source);

                                    if (sourceCollValue != null)
                                    {
                                        var destCollValue = (System.Collections.IList)Activator.CreateInstance(listType);
                                        // The working list becomes destination's current
                                        // collection, replacing the empty list created just
                                        // before.
                                        destCollValue = (System.Collections.IList)srcDestinationObj.GetValue(destinationObject);

                                        bool idFound = innerType.GetProperties().Any(o => o.Name == "Id");
                                        bool codeFound = innerType.GetProperties().Any(o => o.Name == "Code");
                                        bool internalGuidFound = innerType.GetProperties().Any(o => o.Name == "InternalGuid");

                                        // Items are merged into the existing list only when
                                        // destination has one, the element type has an Id, Code or
                                        // InternalGuid property, and versions are compared.
                                        // Otherwise the result holds only items taken from the
                                        // source.
                                        if (destCollValue == null || (!idFound && !codeFound && !internalGuidFound) || !copyByRowVerStr)
                                        {
                                            destCollValue = (System.Collections.IList)Activator.CreateInstance(listType);
                                        }
                                        else if (destCollValue.IsFixedSize)
                                        {
                                            // Arrays are fixed size, so their items are first
                                            // copied into a new list of the element type so that
                                            // items can be added.
                                            destCollValue = (System.Collections.IList)Activator.CreateInstance(listType, destCollValue);
                                        }

                                        foreach (var sourcItemObj in sourceCollValue)
                                        {
                                            var propSrc = sourcItemObj.GetType()
                                            .GetProperties()
                                            .Where(o => o.Name == "Id")
                                            .FirstOrDefault();

                                            var propSrcCode = sourcItemObj.GetType()
                                                .GetProperties()
                                                .Where(o => o.Name == "Code")
                                                .FirstOrDefault();

                                            var propSrcInternalGuid = sourcItemObj.GetType()
                                                .GetProperties()
                                                .Where(o => o.Name == "InternalGuid")
                                                .FirstOrDefault();

                                            bool isItemFound = false;
                                            int index = -1;

                                            // A source item with no Id, Code or InternalGuid
                                            // property is never matched and goes straight to the
                                            // add rules.
                                            if (propSrc != null || propSrcCode != null || propSrcInternalGuid != null)
                                            {
                                                // An empty destination list has nothing to match, so
                                                // every keyed item falls through to the add rules.
                                                if (destCollValue.Count() != 0)
                                                {
                                                    // Id field.
                                                    var propValSrc = propSrc?.GetValue(sourcItemObj);
                                                    var propValSrcCode = propSrcCode?.GetValue(sourcItemObj);
                                                    var propValSrcInternalGuid = propSrcInternalGuid?.GetValue(sourcItemObj);

                                                    foreach (var destItemObj in destCollValue)
                                                    {
                                                        index++;

                                                        var propDest = destItemObj.GetType()
                                                        .GetProperties()
                                                        .Where(o => o.Name == "Id")
                                                        .FirstOrDefault();

                                                        var propDestCodeDestCode = destItemObj.GetType()
                                                        .GetProperties()
                                                        .Where(o => o.Name == "Code")
                                                        .FirstOrDefault();

                                                        var propDestInternalDestInternalGuid = destItemObj.GetType()
                                                        .GetProperties()
                                                        .Where(o => o.Name == "InternalGuid")
                                                        .FirstOrDefault();

                                                        if (propDest != null || propDestCodeDestCode != null || propDestInternalDestInternalGuid != null)
                                                        {
                                                            var propValDest = propDest?.GetValue(destItemObj);
                                                            var propValDestCode = propDestCodeDestCode?.GetValue(destItemObj);
                                                            var propValDestInternalGuid = propDestInternalDestInternalGuid?.GetValue(destItemObj);

                                                            // A match needs an equal non-zero Id, an equal
                                                            // non-empty Code, or an equal InternalGuid, and
                                                            // index then points at the matched item. Id is
                                                            // unboxed as int, so an Id of another type throws.
                                                            if ((propValDest != null && propValSrc != null && (int)propValSrc != 0 && propValDest.Equals(propValSrc))
                                                                || (propValDestCode != null && !string.IsNullOrEmpty((string)propValSrcCode) && propValDestCode.Equals(propValSrcCode))
                                                                || (propValDestInternalGuid != null && propValDestInternalGuid.Equals(propValSrcInternalGuid)))
                                                            {
                                                                isItemFound = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // A matched item is overwritten recursively and
                                            // written back to its slot. Destination items that
                                            // have no counterpart in the source stay in the list.
                                            if (isItemFound)
                                            {
                                                // We update the found item.
                                                var destItem = destCollValue[index];
                                                destItem = destItem.Copy(
                                                    sourcItemObj,
                                                    copyByRowVerStr,
                                                    forceNewIntance);
                                                destCollValue[index] = destItem;
                                            }
                                            else
                                            {
                                                var rowVerStrProperty = sourcItemObj.GetType()
                                                .GetProperties()
                                                .Where(o => o.Name == rowVerStrPropertyName)
                                                .FirstOrDefault();

                                                bool hasRowProperty = rowVerStrProperty != null;
                                                var rowVerStrValue = rowVerStrProperty?.GetValue(sourcItemObj);

                                                // An unmatched item is added when the parent source
                                                // counts as modified, the list is empty, the item
                                                // has no RowVerStr while versions are compared, or
                                                // its RowVerStr is null.
                                                if (IsRowVerModified ||
                                                        destCollValue.Count() == 0 ||
                                                        (!hasRowProperty && copyByRowVerStr) ||
                                                        (hasRowProperty && rowVerStrValue == null))
                                                {
                                                    //We add the item to the collection
                                                    if (!sourcItemObj.GetType().IsSimple())
                                                    {
                                                        // Non-simple items are added as fresh copies. A type
                                                        // without a public parameterless constructor gives
                                                        // null here, and the item is not added.
                                                        var sourceItemConstructor = sourcItemObj.GetType().GetConstructor(Type.EmptyTypes);
                                                        var item = sourceItemConstructor?.Invoke(null);
                                                        if (item != null)
                                                        {
                                                            item = item.Copy(
                                                            sourcItemObj,
                                                            copyByRowVerStr,
                                                            forceNewIntance);

                                                            destCollValue.Add(item);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Simple items such as numbers or strings are added
                                                        // as they are.
                                                        destCollValue.Add(sourcItemObj);
                                                    }
                                                }
                                            }
                                        }

                                        // An array property is given an array of the element type
                                        // again, because a list cannot be assigned to it.
                                        if (srcDestinationObj.PropertyType.IsArray)
                                        {
                                            var destArray = Array.CreateInstance(innerType, destCollValue.Count);
                                            destCollValue.CopyTo(destArray, 0);
                                            destCollValue = destArray;
                                        }

                                        srcDestinationObj.SetValue(destinationObject, destCollValue);
                                    }
                                }
                                else if (!property.PropertyType.IsSimple() && !property.PropertyType.IsValueType)
                                {
                                    //We copy the sub object property.
                                    var sourceSimpleTypeProp = property.GetValue(source);
                                    // Recurses into a nested reference-type value. When
                                    // destination has none, one is built from the declared
                                    // property type unless that type is abstract or has no
                                    // parameterless constructor. A null source value leaves the
                                    // destination value as it is, because Copy returns destination
                                    // when source is null.
                                    var destinationSimpleTypeProp = srcDestinationObj.GetValue(destinationObject);

                                    if (destinationSimpleTypeProp == null)
                                    {
                                        var destinationSimpleTypeConstructor =
                                            srcDestinationObj.PropertyType.GetConstructor(Type.EmptyTypes);

                                        if (destinationSimpleTypeConstructor != null)
                                        {
                                            if (!srcDestinationObj.PropertyType.IsAbstract)
                                            {
                                                destinationSimpleTypeProp = destinationSimpleTypeConstructor.Invoke(null);
                                            }
                                        }
                                    }

                                    destinationSimpleTypeProp = destinationSimpleTypeProp
                                        .Copy(
                                            sourceSimpleTypeProp,
                                            copyByRowVerStr,
                                            forceNewIntance);

                                    srcDestinationObj.SetValue(destinationObject, destinationSimpleTypeProp);
                                }
                                else
                                {
                                    // Scalars and structs are copied only when the source counts
                                    // as modified; otherwise destination's value stays.
                                    if (IsRowVerModified)
                                    {
                                        if (!(property.Name == rowVerStrPropertyName) || ((property.GetValue(source) != null && !string.IsNullOrEmpty(property.GetValue(source).ToString()))))
                                        {
                                            //If RowVerStr in Source is null this can`t be updated to destination.
                                            srcDestinationObj.SetValue(destinationObject, property.GetValue(source));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    var result = (TDestination)destinationObject;

                    return result;
                }
                catch (Exception ex)
                {
                    // Any failure is rethrown as a plain Exception with the same message, keeping
                    // the original as its inner exception.
                    throw new Exception(ex.Message, ex);
                }
            }
            else
            {
                return destination;
            }
        }
        
        /// <summary>
        /// Keeps only the destination items that also occur in dataSource, in destination order.
        /// IndexOf uses Equals, which for classes without an override means the same instance. For
        /// destination a, b, c and source c, a the result is a, c.
        /// </summary>
        public static void RemoveData<IData>(this List<IData> dataDestination, List<IData> dataSource) where IData : class
        {
            List<IData> temp = new List<IData>();

            foreach (var item in dataDestination)
            {
                if (dataSource.IndexOf(item) != -1)
                {
                    temp.Add(item);
                }
            }

            // Refills the same list instance, so every holder of this reference sees the reduced
            // contents.
            dataDestination.Clear();
            dataDestination.AddRange(temp);
        }

        /// <summary>
        /// Replaces the time of day with timeSpan: a value at 17:45 with 08:30 gives 08:30 the same
        /// day, and a span of 26 hours gives 02:00 the next day. The result has Kind Unspecified
        /// whatever the input's Kind.
        /// </summary>
        public static DateTime SetTimeOnly(this DateTime dateTime, TimeSpan timeSpan)
        {
            DateTime result = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
            result = result.AddTicks(timeSpan.Ticks);
            return result;
        }

        /// <summary>
        /// Validates the string value, returns bool value class instance.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool? IsBoolean(this string value)
        {
            bool? result = null;

            if (!string.IsNullOrEmpty(value))
            {
                // bool.TryParse accepts true and false in any letter case with surrounding white
                // space. After that, only the exact strings "1" and "0" are recognised, and any
                // other text, null or empty gives null.
                if (bool.TryParse(value, out bool boolValue))
                {
                    result = boolValue;
                }
                else
                {
                    switch (value)
                    {
                        case "1":
                            result = true;
                            break;

                        case "0":
                            result = false;
                            break;

                        default:
                            break;
                    }
                }
            }

            return result;
        }
    }
}
