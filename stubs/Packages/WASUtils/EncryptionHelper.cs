// Stand-in for WASUtils (the company's encryption library used by FileHelper): AES-256-GCM with a key derived in code
// from the app's own secret; the output is nonce (12 bytes) + tag (16 bytes) + cipher text.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace WASUtils
{
    public static class EncryptionHelper
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;

        private static readonly byte[] Key = Rfc2898DeriveBytes.Pbkdf2(
            "TrainingByRalsaro.WASUtils.FileKey", Encoding.UTF8.GetBytes("Ralsaro-Training-App"), 10000, HashAlgorithmName.SHA256, 32);

        /// <summary>Encrypts a text.</summary>
        public static byte[] Encrypt(string text)
        {
            var plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
            var result = new byte[NonceSize + TagSize + plain.Length];
            var nonce = new Span<byte>(result, 0, NonceSize);
            RandomNumberGenerator.Fill(nonce);
            using (var aes = new AesGcm(Key, TagSize))
            {
                aes.Encrypt(nonce, plain, new Span<byte>(result, NonceSize + TagSize, plain.Length), new Span<byte>(result, NonceSize, TagSize));
            }
            return result;
        }

        /// <summary>Decrypts what Encrypt made; default(T) when the data was not encrypted by it.</summary>
        public static T Decrypt<T>(byte[] data)
        {
            if (data == null || data.Length < NonceSize + TagSize)
                return default(T);
            var plain = new byte[data.Length - NonceSize - TagSize];
            try
            {
                using (var aes = new AesGcm(Key, TagSize))
                {
                    aes.Decrypt(new ReadOnlySpan<byte>(data, 0, NonceSize), new ReadOnlySpan<byte>(data, NonceSize + TagSize, plain.Length),
                        new ReadOnlySpan<byte>(data, NonceSize, TagSize), plain);
                }
            }
            catch (CryptographicException)
            {
                return default(T);
            }
            var text = Encoding.UTF8.GetString(plain);
            if (typeof(T) == typeof(string))
                return (T)(object)text;
            return JsonSerializer.Deserialize<T>(text);
        }
    }
}
