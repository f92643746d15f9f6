/*
 * Root error type; the translation constructor resolves its message through ExceptionTranslate
 * before passing it to Exception.
 */
namespace CyveTix.Exceptions
{
	using System;
	using DataSources.Interfaces;

	/// <summary>
	/// Calvetro rest exception.
	/// </summary>
	public class CalvetroException : Exception
	{
		public CalvetroException()
		{
		}

		public CalvetroException(string message)
			: base(message)
		{
		}

		public CalvetroException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public CalvetroException(ITranslationEngine engine, string termId, string defaultText)
			: base(ExceptionTranslate(engine, termId, defaultText))
		{
		}

		/// <summary>
		/// Gives defaultText when engine is null, the translation is blank, or termId is "0"; the
		/// "0" check comes after GetTranslation, so that lookup still runs.
		/// </summary>
		protected static string ExceptionTranslate(ITranslationEngine engine, string termId, string defaultText)
		{
			if (engine == null)
				return defaultText;

			string result = engine.GetTranslation(termId);
			if (string.IsNullOrWhiteSpace(result) || termId.Equals("0", StringComparison.OrdinalIgnoreCase))
				return defaultText;

			return result;
		}
	}
}
