using System;

namespace TorveDor.Survey.Helpers
{

    /// <summary>
    /// Helper extensions
    /// </summary>
    // ReSharper disable once UnusedMember.Global
    public static class Extension
    {
        /// <summary>
        /// Convert a nullable guid to not nullable
        /// </summary>
        public static Guid ToGuid(this Guid? source)
        {
            // A null Guid becomes Guid.Empty, so callers cannot tell "no value" apart from an
            // empty Guid.
            return source ?? Guid.Empty;
        }

        /// <summary>
        /// Returns the <paramref name="source"/>'s Value if set, or the <typeparamref name="T"/>'s default value otherwise.
        /// </summary>
        /// <typeparam name="T">The type of the <paramref name="source"/>'s value.</typeparam>
        /// <param name="source">The source of the value.</param>
        public static T ValueOrDefault<T>(this T? source) where T : struct
        {
            // A null value gives default(T), such as 0 or false, which cannot be told apart from a
            // real default value.
            return source ?? default(T);
        }
    }
}
