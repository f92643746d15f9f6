namespace CyveTix.Exceptions
{
	using System;
	using DataSources.Interfaces;

	/// <summary>
	/// The rest validation exception.
	/// </summary>
	public class CalvetroValidationException : CalvetroException
	{
		/// <summary>
		/// A sibling of the connection errors, so CalvetroConnectionException handlers miss it.
		/// </summary>
		public CalvetroValidationException()
		{
		}

		public CalvetroValidationException(string message)
			: base(message)
		{
		}

		public CalvetroValidationException(ITranslationEngine engine, string termId, string defaultText)
			: base(engine, termId, defaultText)
		{
		}

		public CalvetroValidationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
