/*
 * Two list filters a document list can use: Modified and Summary.
 */
namespace TorveDor.Document.ViewModels
{
    public enum DocumentListFilter
    {
        Modified,
        Summary
    }
}
