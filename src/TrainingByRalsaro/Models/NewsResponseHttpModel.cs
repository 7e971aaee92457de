using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// An RSS feed turned into JSON (JsonConvert.SerializeXmlNode, "#cdata-section" as "cdata", "content:encoded" as "content").
    /// </summary>
    public class NewsResponseHttpModel
    {
        /// <summary>
        /// Gets or sets the rss element.
        /// </summary>
        public NewsRssHttpModel Rss { get; set; }
    }

    /// <summary>
    /// The rss element.
    /// </summary>
    public class NewsRssHttpModel
    {
        /// <summary>
        /// Gets or sets the channel.
        /// </summary>
        public NewsChannelHttpModel Channel { get; set; }
    }

    /// <summary>
    /// The channel element.
    /// </summary>
    public class NewsChannelHttpModel
    {
        /// <summary>
        /// Gets or sets the items; a feed with a single item gives an object, not an array.
        /// </summary>
        [JsonConverter(typeof(NewsItemListConverter))]
        public List<NewsItemHttpModel> Item { get; set; } = new List<NewsItemHttpModel>();
    }

    /// <summary>
    /// An item element.
    /// </summary>
    public class NewsItemHttpModel
    {
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// Gets or sets the publication date.
        /// </summary>
        public DateTime PubDate { get; set; }

        /// <summary>
        /// Gets or sets the author.
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Gets or sets the content (content:encoded).
        /// </summary>
        public NewsContentHttpModel Content { get; set; }
    }

    /// <summary>
    /// The content:encoded element.
    /// </summary>
    public class NewsContentHttpModel
    {
        /// <summary>
        /// Gets or sets the CDATA text.
        /// </summary>
        public string Cdata { get; set; }
    }

    /// <summary>
    /// Reads the items of a channel whether they come as an array or as a single object.
    /// </summary>
    public class NewsItemListConverter : JsonConverter
    {
        /// <summary>
        /// Tells whether the type is handled.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<NewsItemHttpModel>);
        }

        /// <summary>
        /// Reads the items.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Array)
            {
                return token.ToObject<List<NewsItemHttpModel>>(serializer);
            }
            if (token.Type == JTokenType.Object)
            {
                return new List<NewsItemHttpModel> { token.ToObject<NewsItemHttpModel>(serializer) };
            }
            return new List<NewsItemHttpModel>();
        }

        /// <summary>
        /// Gets a value indicating whether the converter writes: no, items are written as a plain array.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        /// <summary>
        /// Not used (CanWrite is false).
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
