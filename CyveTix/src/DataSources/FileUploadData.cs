/*
 * Holds a file's bytes and name and serializes itself to JSON in ToString under the keys fileBytes
 * and fileName. Json.NET writes the byte array as a base64 string.
 */
using Newtonsoft.Json;

namespace CyveTix.DataSources
{
    class FileUploadData
    {
        public FileUploadData(byte[] fileBytes, string fileName)
        {
            FileBytes = fileBytes;
            FileName = fileName;
        }

        [JsonProperty("fileBytes")]
        public byte[] FileBytes { get; set; }
       
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
