using CyveTix.DataSources.Interfaces;
using DryIoc;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// Looks up the texts shown to the user through the registered translation engine.
    /// </summary>
    public static class Translator
    {
        /// <summary>
        /// The engine's text for the term, or defaultValue when the term has no text (or there is
        /// no engine yet).
        /// </summary>
        public static string Translate(string termId, string defaultValue = null)
        {
            var engine = IoC.Container?.Resolve<ITranslationEngine>(IfUnresolved.ReturnDefault);
            var translation = string.IsNullOrEmpty(termId) ? null : engine?.GetTranslation(termId.Trim());
            return string.IsNullOrEmpty(translation) ? defaultValue : translation;
        }

        /// <summary>
        /// A text that has no term yet; shown as written.
        /// </summary>
        public static string TranslateToDo(string text)
        {
            return text;
        }

        /// <summary>
        /// A text that is never translated (names, codes); shown as written.
        /// </summary>
        public static string NonTranslate(string text)
        {
            return text;
        }
    }
}
