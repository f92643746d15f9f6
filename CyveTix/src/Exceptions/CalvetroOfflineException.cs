/*
 * Offline error whose message is term "42072" from the engine, or the built-in text when missing.
 */
namespace CyveTix.Exceptions
{
	using DataSources.Interfaces;

	public class CalvetroOfflineException : CalvetroException
	{
		public CalvetroOfflineException(ITranslationEngine translationEngine) :
			base(ExceptionTranslate(translationEngine, "42072", "You don't have an internet connection."))
		{
		}
	}
}
