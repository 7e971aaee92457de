using System;

namespace TrainingByRalsaro.Utils
{
    /// <summary>
    /// Gives an enum member the string value that <c>ExtensionMethods.GetStringValue</c> returns.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StringValueAttribute"/> class.
        /// </summary>
        /// <param name="value">The string value.</param>
        public StringValueAttribute(string value)
        {
            StringValue = value;
        }

        /// <summary>
        /// Gets the string value.
        /// </summary>
        public string StringValue { get; }
    }
}
