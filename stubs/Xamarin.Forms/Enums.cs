// Stand-in for Xamarin.Forms' enums, attributes (ContentProperty, TypeConverter, Dependency) and TypeConverter base.
using System;

namespace Xamarin.Forms
{
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    [Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum StackOrientation { Vertical, Horizontal }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum SeparatorVisibility { Default, None }
    public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1, RecycleElementAndDataTemplate = 3 }
    public enum SelectionMode { None, Single, Multiple }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum MasterBehavior { Default, SplitOnLandscape, Split, Popover, SplitOnPortrait }
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }
    public enum ToolbarItemOrder { Default, Primary, Secondary }
    public enum DependencyFetchTarget { GlobalInstance, NewInstance }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum FlexWrap { NoWrap, Wrap, Reverse }
    public enum FlexJustify { Start = 1, Center = 2, End = 3, SpaceBetween = 4, SpaceAround = 5, SpaceEvenly = 6 }
    public enum FlexAlignItems { Stretch = 1, Center = 2, Start = 3, End = 4 }
    public enum FlexAlignContent { Stretch = 1, Center = 2, Start = 3, End = 4, SpaceBetween = 5, SpaceAround = 6, SpaceEvenly = 7 }
    [Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = -1 }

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

        public TypeConverterAttribute(string typeName) => ConverterTypeName = typeName;

        public string ConverterTypeName { get; }
    }

    /// <summary>Converts XAML strings to values.</summary>
    public abstract class TypeConverter
    {
        public virtual bool CanConvertFrom(Type sourceType) => sourceType == typeof(string);

        public virtual object ConvertFromInvariantString(string value) => throw new NotImplementedException();

        public virtual string ConvertToInvariantString(object value) => value?.ToString();
    }

    /// <summary>Registers an implementation for DependencyService.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) => Implementor = implementorType;

        internal Type Implementor { get; }
    }
}
