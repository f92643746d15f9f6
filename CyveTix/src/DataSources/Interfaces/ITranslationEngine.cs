using System.Collections.Generic;

using CyveTix.DataSources.DataModels;
namespace CyveTix.DataSources.Interfaces;

public interface ITranslationEngine
{
    /// <summary>
    /// Clears all terms.
    /// </summary>
    void ClearTerms();

    /// <summary>
    /// Adds terms that are not yet known, with their default texts.
    /// </summary>
    /// <param name="terms">Terms.</param>
    void AddTerms(Dictionary<string, string> terms);

    /// <summary>
    /// Applies new translations.
    /// </summary>
    /// <param name="translations">Translations.</param>
    void ApplyTranslations(List<TranslationItem> translations);

    /// <summary>
    /// Applies string dictionary of terms and translations.
    /// </summary>
    /// <param name="translations"></param>
    void ApplyTranslations(Dictionary<string, string> translations);

    /// <summary>
    /// Gets the translation for term by term id.
    /// </summary>
    /// <returns>The translation.</returns>
    /// <param name="termId">Term identifier.</param>
    string GetTranslation(string termId);

    /// <summary>
    /// Gets all current terms
    /// </summary>
    /// <returns>list of terms</returns>
    System.Collections.Generic.List<string> GetAllTerms();
}
