using CyveTix.App.Helpers;

namespace CyveTix.Synergy.Helpers
{
    /// <summary>
    /// The translator's markers for a text written in place: one that has no term yet, and one that
    /// is never translated (a product name).
    /// </summary>
    public static class TranslatorExtensions
    {
        public static string TranslateToDo(this string text) => Translator.TranslateToDo(text);

        public static string NonTranslate(this string text) => Translator.NonTranslate(text);
    }
}
