// Stands in for PCLCrypto, the portable cryptography package; it hands on to
// System.Security.Cryptography.
namespace PCLCrypto
{
    public interface ICryptographicBuffer
    {
        byte[] GenerateRandom(int length);
    }

    public static class WinRTCrypto
    {
        public static ICryptographicBuffer CryptographicBuffer { get; } = new CryptographicBufferImplementation();

        private sealed class CryptographicBufferImplementation : ICryptographicBuffer
        {
            public byte[] GenerateRandom(int length) =>
                System.Security.Cryptography.RandomNumberGenerator.GetBytes(length);
        }
    }
}
