/*
 * Two paths prepare post content for display. BlockConverter reads a JSON payload holding blocks
 * and an entityMap, copying link URLs and titles from the map onto each block's first entity
 * range. FormatRichContent renders content blocks into one Xamarin.Forms FormattedString, one span
 * per style run with list numbering, indentation, underline, colour and tappable links, or falls
 * back to a single span from the raw string, stripping tags with StripHTML when it is HTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TorveDor.Social.DataModels;
using TorveDor.Social.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace TorveDor.Social.Helpers
{
    public class BlockConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(string));
        }

        /// <summary>
        /// We need to pass our object to this method because we need to extract the 'entityMap' entities in order to deserialize the 'blocks' list because urls are still missing
        /// </summary>
        /// <returns>The json.</returns>
        /// <param name="reader">Reader.</param>
        /// <param name="objectType">Object type.</param>
        /// <param name="existingValue">Existing value.</param>
        /// <param name="serializer">Serializer.</param>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                // Loads the current token whole; its text (the string value for a JSON string, or
                // the JSON text for an object) is parsed again below as an object.
                var json = JToken.Load(reader);

                IEnumerable<Block> blocks = new List<Block>();

                // Blank or whitespace text skips parsing and returns the empty list created above.
                if (!string.IsNullOrWhiteSpace(json.ToString()))
                {
                    var jObject = JObject.Parse(json.ToString());
                    var token = jObject.GetValue("blocks");
                    // entityMap is optional; its keys are read as ints so they compare with each
                    // range's Key, and its object values arrive as JObject.
                    var entityMap = jObject.GetValue("entityMap")?.ToObject<IDictionary<int, object>>();

                    // If "blocks" is absent, token is null and this throws, which the outer catch
                    // turns into an empty list.
                    blocks = token.ToObject<IEnumerable<Block>>();

                    if (entityMap != null && entityMap.Count > 0)
                    {
                        // Only each block's first entity range is enriched; later ranges in the
                        // same block keep what the deserializer set.
                        foreach (var block in blocks)
                        {
                            // A failure on one block is swallowed so the remaining blocks are
                            // still processed.
                            try
                            {
                                if (block.EntityRanges != null)
                                {
                                    var firstItem = block.EntityRanges.FirstOrDefault();

                                    if (firstItem != null)
                                    {
                                        // Linear lookup by key; a missing key yields the default
                                        // pair with a null Value, which the next check skips.
                                        var entityKvP = entityMap.FirstOrDefault(m => m.Key.Equals(firstItem.Key));

                                        if (entityKvP.Value != null)
                                        {
                                            var dataObject = entityKvP.Value as JObject;
                                            var type = dataObject.GetValue("type").Value<string>();

                                            // Only LINK entities are used, matched
                                            // case-sensitively; any other type leaves the range
                                            // unchanged.
                                            if (type.Equals("LINK"))
                                            {
                                                var url = dataObject.SelectToken("$.data.url");
                                                if (url != null)
                                                    firstItem.URL = url.Value<string>();

                                                // Titles may carry markup, so tags are removed
                                                // before storing; e.g. "<b>Report</b>" becomes
                                                // "Report".
                                                var title = dataObject.SelectToken("$.data.title");
                                                if (title != null)
                                                    firstItem.Title = SocialHelpers.StripHTML(title.Value<string>());
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                return blocks;
            }
            catch (Exception ex)
            {
                // Any failure outside the per-block loop, malformed JSON included, yields an empty
                // list instead of an exception.
                return new List<Block>();
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes the value with the serializer as it is, without rebuilding a blocks/entityMap
            // object or embedding it in a string.
            serializer.Serialize(writer, value);
        }
    }

    public static class SocialHelpers
    {
        /// <summary>
        /// The block path runs only when isHtml is false and blocks is non-empty; otherwise
        /// contentString becomes a single span. The resource keys LabelMain and LabelLink must
        /// exist in Application.Current.Resources. HandleUrl, when given, becomes the tap command
        /// of every link span, receiving the span's EntityStyle.
        /// </summary>
        public static FormattedString FormatRichContent(this List<SocialContentBlock> blocks, string contentString, Action<EntityStyle> HandleUrl, bool isHtml = false)
        {
            var fs = new FormattedString();

            // Running number per list level, kept across all blocks so an ordered list spread over
            // several blocks keeps counting.
            Dictionary<int, int> orderedListsCount = new Dictionary<int, int>();
            // Level of the previous style run; it starts at -1 so the first ordered item at level
            // 0 starts a fresh count.
            var prevListLevel = -1;

            if (isHtml == false && blocks != null && blocks.Count > 0)
            {
                foreach (var block in blocks)
                {
                    // Adds a newline span between blocks but never before the first one.
                    if (fs.Spans.Count > 0)
                    {
                        fs.Spans.Add(new Span() { Text = Environment.NewLine });
                    }

                    if (block.Styles != null && block.Styles.Count > 0)
                    {
                        var blockText = block.Text;

                        // Runs are emitted in offset order, one span each; text that no style run
                        // covers is not emitted.
                        foreach (var style in block.Styles.OrderBy(s => s.OffSet))
                        {
                            string labelText = string.Empty;
                            // Length 0, or a run that reaches the end, takes the rest of the text
                            // from OffSet; e.g. "Hello world" with OffSet 6 and Length 5 gives 6+5
                            // = 11, not below 11, so Substring(6) yields "world".
                            if (style.Length > 0 && (style.OffSet + style.Length) < blockText.Length)
                            {
                                labelText = blockText.Substring(style.OffSet, style.Length);
                            }
                            else
                            {
                                labelText = blockText.Substring(style.OffSet);
                            }

                            Span span = new Span();
                            span.Style = (Style)Application.Current.Resources["LabelMain"];

                            if (style.IsUnorderedListItem == true)
                            {
                                var indentation = string.Empty;
                                // Five spaces per level, e.g. level 2 gives ten spaces before the
                                // bullet; level 0 gives none.
                                if (style.Level > 0)
                                {
                                    for (int i = 1; i <= style.Level; i++)
                                    {
                                        indentation = "     " + indentation;
                                    }
                                }

                                labelText = indentation + "• " + labelText;
                            }
                            else if (style.IsOrderedListItem == true)
                            {
                                var indentation = string.Empty;
                                if (style.Level > 0)
                                {
                                    for (int i = 1; i <= style.Level; i++)
                                    {
                                        indentation = "     " + indentation;
                                    }
                                }

                                // A level deeper than the previous run resets its counter, so
                                // nested lists restart at 1, while returning to a shallower level
                                // continues its old count. Example: level 0 gives 1 and 2, level 1
                                // gives 1, then level 0 again gives 3.
                                if (!orderedListsCount.ContainsKey(style.Level))
                                    orderedListsCount.Add(style.Level, 0);

                                if (prevListLevel < style.Level)
                                {
                                    orderedListsCount[style.Level] = 0;
                                }

                                orderedListsCount[style.Level]++;

                                labelText = $"{indentation}{orderedListsCount[style.Level]}. {labelText}";
                            }

                            // Updated for every run, list item or not, so any run's level feeds
                            // the next reset test.
                            prevListLevel = style.Level;

                            span.Text = labelText;
                            span.FontAttributes = style.FontAttributes;

                            if (style.HasUnderLine)
                            {
                                span.TextDecorations = TextDecorations.Underline;
                            }

                            // An entity attaches by exact offset match with the run; with no
                            // entity, a run whose whole text is an absolute URI still becomes a
                            // link, with a new entity holding that text as its URL.
                            var entity = block.Entities.FirstOrDefault(e => e.OffSet == style.OffSet);
                            if (entity != null ||
                                (Uri.IsWellFormedUriString(labelText, UriKind.Absolute)))
                            {
                                if (entity == null)
                                {
                                    entity = new EntityStyle()
                                    {
                                        URL = labelText
                                    };
                                }

                                // Without a handler the span is still styled as a link but is not
                                // tappable.
                                if (HandleUrl != null)
                                {
                                    var gestureRecognizer = new TapGestureRecognizer()
                                    {
                                        Command = new Command<EntityStyle>(HandleUrl),
                                        CommandParameter = entity

                                    };

                                    span.GestureRecognizers.Add(gestureRecognizer);
                                }

                                span.Style = (Style)Application.Current.Resources["LabelLink"];
                                span.TextDecorations = TextDecorations.Underline;

                                // The entity title, when present, replaces the run's text,
                                // including any bullet or number prefix added above.
                                span.Text = entity.Title ?? span.Text;
                            }
                            else if (style.Color != Color.Transparent)
                            {
                                // Links ignore the style colour, and Transparent leaves the colour
                                // from the span's Style in place.
                                span.TextColor = style.Color;
                            }

                            fs.Spans.Add(span);
                        }
                    }
                    else
                    {
                        // A block without styles becomes one plain span holding its whole text.
                        var item = new Span() { Text = block.Text, Style = (Style)Application.Current.Resources["LabelMain"] };

                        fs.Spans.Add(item);
                    }
                }
            }
            else
            {
                // Only HTML content is stripped, so plain text containing angle brackets stays
                // intact.
                if (isHtml == true)
                {
                    contentString = StripHTML(contentString);
                }

                fs.Spans.Add(new Span() { Text = contentString, Style = (Style)Application.Current.Resources["LabelMain"] });
            }

            return fs;
        }

        /// <summary>
        /// Removes everything from a "&lt;" to the nearest "&gt;", without decoding entities; e.g.
        /// "a&lt;br/&gt;b" becomes "ab". A null input throws from Regex.Replace.
        /// </summary>
        public static string StripHTML(string input)
        {
            return Regex.Replace(input, "<.*?>", string.Empty);
        }
    }
}
