/*
 * Keeps an in-memory map from trimmed term id to text. AddTerms seeds default texts,
 * ApplyTranslations overwrites only terms already in the map, and GetTranslation reads a term
 * back. Incoming translations for ids that were never added are dropped, so a term gets its
 * translated text only if AddTerms ran first.
 */
using System.Collections.Generic;
using System.Linq;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
namespace CyveTix.DataSources;

public class TranslationEngine : ITranslationEngine
{
    private readonly Dictionary<string, string> _translations;

    public TranslationEngine()
    {
        _translations = [];
    }

    public void ClearTerms()
    {
        _translations.Clear();
    }

    public void AddTerms(Dictionary<string, string> terms)
    {
        if (terms != null)
        {
            foreach (KeyValuePair<string, string> keyValuePair in terms)
            {
                AddTerm(keyValuePair.Key, keyValuePair.Value);
            }
        }
    }
    /// <summary>
    /// Keys are trimmed here but not in GetTranslation or ApplyTranslations: adding " Save" stores
    /// "Save", and a later lookup of " Save" returns empty.
    /// </summary>
    private void AddTerm(string termId, string defaultText)
    {
        string termIdCleaned = termId.Trim();
        // The first text added wins: after "Save" is stored, adding "Save " trims to the same key
        // and its text is ignored.
        if (!_translations.ContainsKey(termIdCleaned))
        {
            _translations.Add(termIdCleaned, defaultText);
        }
    }

    public void ApplyTranslations(List<TranslationItem> translations)
    {
        // Walks the known keys rather than the incoming list, over a copy of the keys, so an
        // unknown incoming id never becomes a term.
        foreach (string key in _translations.Keys.ToList())
        {
            // Uses exact, case-sensitive string equality, and the first item wins on duplicate
            // ids: for key "Save", an item "save" is skipped.
            TranslationItem translation = translations.FirstOrDefault(x => x.Id.Equals(key));

            if (translation != null)
            {
                _translations[key] = translation.Description;
            }
        }
    }

    public void ApplyTranslations(Dictionary<string, string> translations)
    {
        foreach (string key in _translations.Keys.ToList())
        {
            // A key that is missing from the incoming dictionary, or present with a null value,
            // keeps its current text.
            string newValue = translations.ContainsKey(key) ? translations[key] : null;

            if (newValue != null)
            {
                _translations[key] = newValue;
            }
        }
    }

    public string GetTranslation(string termId)
    {
        if (_translations == null) return string.Empty;
        // Unknown ids give an empty string, not the id itself: with only "Save" added,
        // GetTranslation("Cancel") returns "".
        if (!_translations.ContainsKey(termId)) return string.Empty;
        return _translations[termId];
    }

    public List<string> GetAllTerms()
    {
        if (_translations == null) return [];
        // Returns a new list of the keys in dictionary enumeration order.
        return _translations.Keys.ToList();
    }
}
