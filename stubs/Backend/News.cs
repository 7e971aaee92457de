// Stand-in for the company's news feed (the RSS that GlobalInfo's NewsUrl names).
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    /// <summary>
    /// The company's news feed (RSS 2.0 with content:encoded), from the data's "news" items; each item's date is
    /// PublishedDaysAgo days before now.
    /// </summary>
    public static class News
    {
        private static readonly XNamespace Content = "http://purl.org/rss/1.0/modules/content/";

        public static string Feed(Store store, HttpRequest request)
        {
            lock (store.Lock)
            {
                var items = store.Data["news"]?.Select(n => new XElement("item",
                    new XElement("title", (string)n["Title"]),
                    new XElement("link", $"{request.Scheme}://{request.Host}{(string)n["Link"]}"),
                    new XElement("pubDate", DateTime.UtcNow.AddDays(-(int)n["PublishedDaysAgo"]).ToString("r", CultureInfo.InvariantCulture)),
                    new XElement("author", (string)n["Author"]),
                    new XElement(Content + "encoded", new XCData((string)n["Content"]))));
                var rss = new XElement("rss", new XAttribute("version", "2.0"), new XAttribute(XNamespace.Xmlns + "content", Content),
                    new XElement("channel", new XElement("title", "Training news"), items));
                return rss.ToString();
            }
        }
    }
}
