// Stand-in for Xamarin.Forms' enums, attributes (ContentProperty, TypeConverter, Dependency) and TypeConverter base.
using System;

namespace Xamarin.Forms
{
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation }
    /// <summary>
    /// Underline (1) is missing in this stub, unlike Xamarin.Forms, which defines it next to
    /// Strikethrough (2).
    /// </summary>
    [Flags] public enum TextDecorations { None = 0, Strikethrough = 2 }
    public enum ScrollOrientation { Vertical, Horizontal }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum StackOrientation { Vertical, Horizontal }
    public enum SeparatorVisibility { Default, None }
    /// <summary>
    /// Only RecycleElement (1) is named here; Xamarin.Forms also names 0, the default, as
    /// RetainElement.
    /// </summary>
    public enum ListViewCachingStrategy { RecycleElement = 1 }
    public enum SelectionMode { None, Single, Multiple }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum MasterBehavior { Default, SplitOnLandscape, Split }
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }
    public enum ToolbarItemOrder { Default }
    public enum DependencyFetchTarget { GlobalInstance, NewInstance }
    public enum FlexJustify { Start = 1, Center = 2, End = 3, SpaceBetween = 4, SpaceAround = 5 }

    /// <summary>Names the property XAML content goes to.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }

    /// <summary>Names the converter that turns XAML strings into a type's (or a property's) values.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type) => ConverterTypeName = type.AssemblyQualifiedName;

        public string ConverterTypeName { get; }
    }

    /// <summary>Converts XAML strings to values.</summary>
    public abstract class TypeConverter
    {
        public virtual object ConvertFromInvariantString(string value) => throw new NotImplementedException();
    }

    /// <summary>Registers an implementation for DependencyService.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) => Implementor = implementorType;

        internal Type Implementor { get; }
    }
}
