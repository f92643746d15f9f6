using System;
using TorveDor.Document.Models;

namespace Calvetro.FieldService.Models
{
    /// <summary>
    /// Document class specilized into Field Service Module usage.
    /// </summary>
    public class FSDocument : Document
    {
        /// <summary>
        /// Adds the last download time to the shared document model.
        /// </summary>
        public FSDocument()
        {
        }

        /// <summary>
        /// Gets or sets The last time the document has been downloaded.
        /// </summary>
        /// <value>The last time the document has been downloaded.</value>
        public DateTime LastDownloaded { get; set; }
    }
}
