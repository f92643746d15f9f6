/*
 * SQLite row with one term's text in one language. Id auto-increments, so the table does not keep
 * TermId and TranslationLanguage unique.
 */
using SQLite;

namespace CyveTix.DataSources.DatabaseModels;

public class DbTerm
{
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }
    public string TermId { get; set; }
    public string Description { get; set; }
    public string TranslationLanguage { get; set; }
}
