/*
 * One flat record with columns for several kinds of entity side by side: account, document, item
 * and project fields are all strings, and any the source does not fill stay null. Only ID is
 * typed, as a nullable Guid.
 */
using System;
namespace TorveDor.Social.DataModels
{
    public class EntityListData
    {
        public string AccountName { get; set; }
        public string VisitCity { get; set; }
        public Guid? ID { get; set; }
        public string DocumentID { get; set; }
        public string Subject { get; set; }
        public string DocumentTypeDescription { get; set; }
        public string Description { get; set; }
        public string ItemCode { get; set; }
        public string CountrySpecificDescription { get; set; }
        public string ProjectNumber { get; set; }
        public string ProjectDescription { get; set; }
    }
}
