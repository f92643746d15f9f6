/*
 * Authentication error under CalvetroConnectionException, so connection handlers also catch it;
 * the constructors only forward, and the string ones thereby set Reason.
 */
namespace CyveTix.Exceptions
{
	using System;
	using DataSources.Interfaces;

	/// <summary>
	/// The rest authentication exception.
	/// </summary>
	public class CalvetroAuthenticationException : CalvetroConnectionException
	{
		public CalvetroAuthenticationException()
		{
		}

		public CalvetroAuthenticationException(string message)
			: base(message)
		{
		}

		public CalvetroAuthenticationException(ITranslationEngine engine, string termId, string defaultText)
			: base(engine, termId, defaultText)
		{
		}

		public CalvetroAuthenticationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
