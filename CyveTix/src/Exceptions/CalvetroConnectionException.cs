/*
 * Connection-level error under CalvetroException, and the base of the authentication and forbidden
 * exceptions.
 */
namespace CyveTix.Exceptions
{
    using System;
    using DataSources.Interfaces;

    public class CalvetroConnectionException : CalvetroException
    {
        public CalvetroConnectionException()
        {
        }

        public CalvetroConnectionException(string message) : base(message)
        {
            Reason = message;
        }

        public CalvetroConnectionException(ITranslationEngine engine, string termId, string defaultText) : base(engine, termId, defaultText)
        {
        }

        public CalvetroConnectionException(string message, Exception innerException) : base(message, innerException)
        {
            Reason = message;
        }

        /// <summary>
        /// Only the two string constructors set this; the parameterless and translation
        /// constructors leave it null, so translated text is found only in Message.
        /// </summary>
        public string Reason { get; set; }
    }
}
