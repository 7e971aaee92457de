using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A news item of the company's RSS feed (saved in the News file).
    /// </summary>
    public class NewsViewModel
    {
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the link to the article.
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// Gets or sets the publication date.
        /// </summary>
        public DateTime PublishedDate { get; set; }

        /// <summary>
        /// Gets or sets the author.
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Gets or sets the HTML content (styled by NewsHelper.FormatNewsContent).
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Gets the content as the source of a WebView.
        /// </summary>
        [JsonIgnore]
        public HtmlWebViewSource ContentHtml
        {
            get { return new HtmlWebViewSource { Html = Content }; }
        }
    }
}
