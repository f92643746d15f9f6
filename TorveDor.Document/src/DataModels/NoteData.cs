/*
 * Holds a note record and turns itself into JSON through Json.NET. Logging or formatting a note as
 * a string therefore yields its whole serialized contents, body included.
 */
using Newtonsoft.Json;
using System;

namespace TorveDor.Document.DataModels
{
    public class NoteData
    {
        public int AttachmentCount { get; set; }
        public Guid ID { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string Subject { get; set; }
        /// <summary>
        /// Modifier and Creator are strings here, unlike the int fields of the same names in the
        /// document models.
        /// </summary>
        public string Modifier { get; set; }
        public string ModifierName { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Creator { get; set; }
        public int SecurityLevel { get; set; }
        public string CreatorName { get; set; }
        public int Type { get; set; }
        public string TypeName { get; set; }
        public bool IsEmail { get; set; }
        public string Body { get; set; }

        /// <summary>
        /// Serializes every public property with default settings, so Body can make the output
        /// long.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }          
}
