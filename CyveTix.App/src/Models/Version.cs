/*
 * Describes the version history JSON using short keys. Each change note is stored in English and
 * Dutch and displayed in the language of the current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace CyveTix.App.Models
{
    public class Version
    {
        public Version()
        {
            this.Details = new List<VersionDetail>();
        }

        [JsonProperty("vn")]
        public string VersionNumber { get; set; }

        /// <summary>
        /// The property is get-only, so Json.NET fills the list created in the constructor instead
        /// of replacing it.
        /// </summary>
        [JsonProperty("d")]
        public List<VersionDetail> Details { get; }

    }

    public class VersionDetail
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
                string currentLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                // Any language other than Dutch falls back to English; for example, a "de" culture
                // gets the English text.
                if (!currentLanguage.Equals("nl"))
                {
                    return this.English;
                }

                return this.Dutch;
            }
        }
    }
}
