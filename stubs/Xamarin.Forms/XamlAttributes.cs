// Stand-in for the XAML attributes of Xamarin.Forms.Core (namespace Xamarin.Forms.Xaml): XamlCompilation, RuntimeNameProperty.
using System;

namespace Xamarin.Forms.Xaml
{
    [Flags]
    public enum XamlCompilationOptions
    {
        Compile = 1 << 1
    }

    /// <summary>Asks for compiled XAML (here XAML is always loaded at run time).</summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) : Attribute
    {
        public XamlCompilationOptions XamlCompilationOptions { get; set; } = xamlCompilationOptions;
    }

    /// <summary>Names the property that x:Name also sets (VisualState.Name, VisualStateGroup.Name).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RuntimeNamePropertyAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }
}
