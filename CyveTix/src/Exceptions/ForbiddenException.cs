/*
 * Forbidden error under CalvetroConnectionException; its four constructors forward unchanged, so
 * connection handlers catch it and string constructors set Reason.
 */
namespace CyveTix.Exceptions
{
	using System;
	using DataSources.Interfaces;

	/// <summary>
	/// The rest forbidden exception.
	/// </summary>
	public class ForbiddenException : CalvetroConnectionException
	{
		public ForbiddenException()
		{
		}

		public ForbiddenException(string message)
			: base(message)
		{
		}

		public ForbiddenException(ITranslationEngine engine, string termId, string defaultText)
			: base(engine, termId, defaultText)
		{
		}

		public ForbiddenException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
