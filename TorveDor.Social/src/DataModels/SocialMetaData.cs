/*
 * Models the JSON metadata attached to a post, whose content is a list of text blocks carrying
 * styled and linked ranges.
 */
using System.Collections.Generic;
using TorveDor.Social.Helpers;
using Newtonsoft.Json;

namespace TorveDor.Social.DataModels
{
    public class SocialMetaData
    {
        public SocialMetaDataContent Properties { get; set; }
    }
    
    public class SocialMetaDataContent
    {
        /// <summary>
        /// Both flags are nullable, so an absent JSON value stays null rather than turning into
        /// false.
        /// </summary>
        [JsonProperty(PropertyName = "Content_HTML")] public bool? ContentIsHtml { get; set; }
        [JsonProperty(PropertyName = "Summary_HTML")] public bool? SummaryHtml { get; set; }

        /// <summary>
        /// Reading and writing this property goes through BlockConverter instead of the default
        /// list handling.
        /// </summary>
        [JsonProperty("Content")]
        [JsonConverter(typeof(BlockConverter))]
        public List<Block> Content { get; set; }
    };

    public class Block
    {
        [JsonProperty("key")] 
        public string Key { get; set; }
        [JsonProperty("text")] 
        public string Text { get; set; }
        [JsonProperty("type")] 
        public string Type { get; set; }
        [JsonProperty("depth")] 
        public int Depth { get; set; }
        [JsonProperty("inlineStyleRanges")]
        public List<StyleRange> InlineStyleRanges { get; set; }
        [JsonProperty("entityRanges")]
        public List<EntityRange> EntityRanges { get; set; }
    }
    public class StyleRange
    {
        [JsonProperty("offset")] 
        public int Offset { get; set; }
        [JsonProperty("length")] 
        public int Length { get; set; }
        [JsonProperty("style")] 
        public string Style { get; set; }
    }

    /// <summary>
    /// Offset and Length describe a span of the owning block's Text; offset 4 with length 5 spans
    /// characters 4 through 8.
    /// </summary>
    public class EntityRange
    {
        [JsonProperty("offset")] 
        public int Offset { get; set; }
        [JsonProperty("length")] 
        public int Length { get; set; }
        [JsonProperty("key")] 
        public int Key { get; set; }

        /// <summary>
        /// URL and Title carry no JsonProperty attribute, so they bind under their own names.
        /// </summary>
        public string URL { get; set; }
        public string Title { get; set; }
    }


}
