/*
 * Adds no members; it lets a typed EntityProperty<T> sit in a list of IDocumentProperty, such as
 * Document.Properties.
 */
using CyveTix.Synergy.DataModels;

namespace TorveDor.Document.Models
{
    public class DocumentProperty<T> : EntityProperty<T>, Models.IDocumentProperty
    {
    }
}
