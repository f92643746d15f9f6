/*
 * Token error under CalvetroAuthenticationException, so authentication, connection and
 * CalvetroException handlers all catch it; constructors only forward.
 */
namespace CyveTix.Exceptions
{
	using System;
	using DataSources.Interfaces;

	/// <summary>
	/// The rest token exception.
	/// </summary>
	public class TokenException : CalvetroAuthenticationException
	{
		public TokenException()
		{
		}

		public TokenException(string message)
			: base(message)
		{
		}

		public TokenException(ITranslationEngine engine, string termId, string defaultText)
			: base(engine, termId, defaultText)
		{
		}

		public TokenException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
