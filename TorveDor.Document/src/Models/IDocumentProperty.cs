using CyveTix.Synergy.DataModels;

namespace TorveDor.Document.Models
{
    /// <summary>
    /// A property of a document; Document.Properties and the document posts hold them whatever
    /// their value type.
    /// </summary>
    public interface IDocumentProperty : IEntityProperty
    {
    }
}
