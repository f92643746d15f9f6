/*
 * Produces random identifiers by asking PCLCrypto for random bytes and writing each byte as two
 * lowercase hex digits, so the default 64 bytes yield a 128-character string.
 */
using System.Text;
using PCLCrypto;

namespace CyveTix.Synergy.Helpers
{
    internal static class RandomNumberGenerator
    {
        public static string CreateUniqueId(int length = 64)
        {
            return ByteArrayToString(WinRTCrypto.CryptographicBuffer.GenerateRandom(length));
        }

        static string ByteArrayToString(byte[] array)
        {
            var stringBuilder = new StringBuilder(array.Length * 2);
            foreach (var byteValue in array)
                stringBuilder.AppendFormat("{0:x2}", byteValue);
            return stringBuilder.ToString();
        }
    }
}
