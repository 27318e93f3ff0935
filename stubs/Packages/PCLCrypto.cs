// Stands in for the PCLCrypto package (WinRTCrypto MAC signing), handing on to System.Security.Cryptography.
using System;
using System.Security.Cryptography;
using System.Text;

namespace PCLCrypto
{
    /// <summary>
    /// Only HmacSha256 is defined in this stub, and Sign rejects anything else, unlike PCLCrypto,
    /// whose MacAlgorithm also offers other MACs such as HmacSha1 and HmacSha512.
    /// </summary>
    public enum MacAlgorithm { HmacSha256 }

    public interface ICryptographicKey { }

    public interface IMacAlgorithmProvider { ICryptographicKey CreateKey(byte[] keyMaterial); }

    public interface IMacAlgorithmProviderFactory { IMacAlgorithmProvider OpenAlgorithm(MacAlgorithm algorithm); }

    public interface ICryptographicBuffer
    {
        byte[] ConvertStringToBinary(string value, Encoding encoding);
        string EncodeToBase64String(byte[] buffer);
    }

    public interface ICryptographicEngine { byte[] Sign(ICryptographicKey key, byte[] data); }

    public static class WinRTCrypto
    {
        public static IMacAlgorithmProviderFactory MacAlgorithmProvider { get; } = new Impl();
        public static ICryptographicBuffer CryptographicBuffer { get; } = new Impl();
        public static ICryptographicEngine CryptographicEngine { get; } = new Impl();

        private sealed class Key : ICryptographicKey
        {
            public MacAlgorithm Algorithm;
            public byte[] Material;
        }

        private sealed class Impl : IMacAlgorithmProviderFactory, IMacAlgorithmProvider, ICryptographicBuffer, ICryptographicEngine
        {
            private MacAlgorithm algorithm;

            public IMacAlgorithmProvider OpenAlgorithm(MacAlgorithm algorithm) => new Impl { algorithm = algorithm };
            public byte[] ConvertStringToBinary(string value, Encoding encoding) => encoding.GetBytes(value);
            public string EncodeToBase64String(byte[] buffer) => Convert.ToBase64String(buffer);

            public byte[] Sign(ICryptographicKey key, byte[] data)
            {
                var k = (Key)key;
                if (k.Algorithm != MacAlgorithm.HmacSha256)
                    throw new NotSupportedException(k.Algorithm.ToString());
                using (var hmac = new HMACSHA256(k.Material))
                    return hmac.ComputeHash(data);
            }

            public ICryptographicKey CreateKey(byte[] keyMaterial) => new Key { Algorithm = algorithm, Material = (byte[])keyMaterial.Clone() };
        }
    }
}
