// Stand-in for Xamarin.Forms.Xaml's XamlResourceId attribute (which embedded resource holds a class's XAML; the
// XamlGenerator emits one per .xaml) and XamlParseException.
using System;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    /// <summary>Names the embedded resource (and source path) holding the XAML of a type.</summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute : Attribute
    {
        public XamlResourceIdAttribute(string resourceId, string path, Type type)
        {
            ResourceId = resourceId;
            Path = path;
            Type = type;
        }

        public string ResourceId { get; set; }
        public string Path { get; set; }
        public Type Type { get; set; }
    }

    /// <summary>A XAML file that cannot be loaded; the message starts with the position in the file.</summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message)
            : this(message, null)
        {
        }

        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(FormatMessage(message, xmlInfo), innerException)
        {
            UnformattedMessage = message;
            XmlInfo = xmlInfo;
        }

        public IXmlLineInfo XmlInfo { get; }

        internal string UnformattedMessage { get; }

        static string FormatMessage(string message, IXmlLineInfo xmlInfo)
            => xmlInfo == null || !xmlInfo.HasLineInfo() ? message : $"Position {xmlInfo.LineNumber}:{xmlInfo.LinePosition}. {message}";
    }
}
