/*
 * TranslationEngine matches Id against its term keys exactly and stores Description as the term's
 * new text.
 */
namespace CyveTix.DataSources.DataModels;

public class TranslationItem
{
    public string Id { get; set; }
    public string Description { get; set; }
}
