/*
 * Prepends a fixed style block (blue, justified, light Roboto body text) to HTML news content and,
 * on every platform except UWP, rewrites width attributes to 100% and removes height attributes.
 */
using System;
using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
    public class NewsHelper
    {
        public static string FormatNewsContent(string content)
        {
            string style = "<style>body{color:#0077C8;" +
                "text-align:justify;" +
                "font-family:'Roboto';" +
                "font-weight: 300;}</style>";
            if (Device.RuntimePlatform != "UWP")
            {
                // For example, width="640" becomes width="100%" and height="360" is then deleted.
                content = System.Text.RegularExpressions.Regex.Replace(content, "width=\"[^\\s]*\"", "width=\"100%\"");
                content = System.Text.RegularExpressions.Regex.Replace(content, "height=\"[^\\s]*\"", "");
            }
            return style + content;
        }
    }
}
