/*
 * Models release notes that Newtonsoft.Json reads from short keys, and the lines shown on the
 * version history page. Each computed DisplayText picks Dutch when the current culture's
 * two-letter language is "nl", and English otherwise.
 */
using CyveTix.App.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;

namespace CyveTix.App.Models
{
    /// <summary>
    /// Item that Version history page uses for displaying data. It can be a text or a bullet text.
    /// </summary>
    public class VersionHistoryItem
    {
        public string DisplayText { get; }

        public bool IsBullet { get; }

        public VersionHistoryItem(string displayText, bool isBullet)
        {
            DisplayText = displayText;
            IsBullet = isBullet;
        }
    }

    public class WhatsNewDetail
    {
        [JsonProperty("vn")]
        public string VersionNumber { get; set; }

        [JsonProperty("en")]
        public string English { get; set; }

        [JsonProperty("nl")]
        public string Dutch { get; set; }

        [JsonProperty("feat")]
        public List<WhatsNewFeature> Features { get; set; }

        /// <summary>
        /// JsonIgnore keeps this value out of serialization, and it is rebuilt on every read.
        /// </summary>
        [JsonIgnore]
        public string DisplayVersion
        {
            // Joins the translated label, a space and VersionNumber, so "2.1" becomes the label
            // followed by " 2.1".
            get => Translator.Translate("3823", "Version") + " " + VersionNumber;
        }

        [JsonIgnore]
        public string DisplayText
        {
            get
            {
                // The language code must be exactly "nl" to pick Dutch. A missing Dutch string is
                // returned as null and does not fall back to English.
                string lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

                if ("nl".Equals(lang))
                {
                    return Dutch;
                }

                return English;
            }
        }
    }

    public class WhatsNewFeature
    {
        [JsonProperty("en")]
        public string English { get; set; }

        [JsonProperty("nl")]
        public string Dutch { get; set; }

        [JsonIgnore]
        public string DisplayText
        {
            get
            {
                // This is the same rule as in WhatsNewDetail, so a version and its features switch
                // language together.
                string lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

                if ("nl".Equals(lang))
                {
                    return Dutch;
                }

                return English;
            }
        }
    }
}
