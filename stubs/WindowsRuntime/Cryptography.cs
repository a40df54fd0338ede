/*
 * Stand-in for the Windows Runtime: the Windows.Security.Cryptography types that CyroNix calls,
 * handing on to System.Security.Cryptography. Not the Windows Runtime itself.
 */
using System.Security.Cryptography;
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static void CopyToByteArray(IBuffer buffer, out byte[] value)
        {
            // Only the stub's own ArrayBuffer is accepted, and any other IBuffer fails the cast,
            // whereas the Windows Runtime takes any buffer.
            value = (byte[])((ArrayBuffer)buffer).Bytes.Clone();
        }
    }
}

namespace Windows.Security.Cryptography.Core
{
    public static class HashAlgorithmNames
    {
        public static string Md5
        {
            get { return "MD5"; }
        }
    }

    public sealed class HashAlgorithmProvider
    {
        private readonly HashAlgorithmName m_Algorithm;

        private HashAlgorithmProvider(HashAlgorithmName algorithm)
        {
            m_Algorithm = algorithm;
        }

        public static HashAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            return new HashAlgorithmProvider(new HashAlgorithmName(algorithm));
        }

        public IBuffer HashData(IBuffer data)
        {
            using (var hash = IncrementalHash.CreateHash(m_Algorithm))
            {
                hash.AppendData(((ArrayBuffer)data).Bytes);
                return new ArrayBuffer(hash.GetHashAndReset());
            }
        }
    }
}
