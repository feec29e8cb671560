/*
 * Encrypts short texts (stored passwords, small data files) with AES-256 in CBC mode and returns
 * them as Base64, and decrypts them again. The keys are derived in code from a fixed passphrase
 * (PBKDF2), so values can be read back by any copy of this library but not by other programs; it
 * hides the values, it does not protect them from someone who has the library. Each call uses a
 * fresh random IV, so the same text gives a different Base64 string every time. Layout: IV (16
 * bytes), cipher text, HMAC-SHA256 of both (32 bytes), so a damaged value is refused rather than
 * decrypted to garbage. Texts encrypted by older versions of the product cannot be read.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GenLib.Utils
{
    public static class EncryptionManagement
    {
        const string LogSource = "EncryptionManagement";
        const int IvLength = 16;
        const int BlockLength = 16;
        const int MacLength = 32;

        static readonly byte[] s_encryptionKey;
        static readonly byte[] s_macKey;

        static EncryptionManagement()
        {
            byte[] salt = Encoding.UTF8.GetBytes("GenLib.Utils.EncryptionManagement.Salt");
            using (var kdf = new Rfc2898DeriveBytes("GenLib local data key: not a secret, only hides stored values", salt, 10000))
            {
                s_encryptionKey = kdf.GetBytes(32);
                s_macKey = kdf.GetBytes(32);
            }
        }

        /// <summary>
        /// Null stays null. The text is encoded as UTF-8 before encryption.
        /// </summary>
        public static string EncryptToBase64(string plainText)
        {
            if (plainText == null) return null;
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(plainText)));
        }

        /// <summary>
        /// Null stays null and an empty string stays empty. A value that is not Base64, is damaged
        /// or was not made with this key gives null, and the failure is logged.
        /// </summary>
        public static string DecryptFromBase64(string base64)
        {
            if (base64 == null) return null;
            if (base64.Length == 0) return String.Empty;
            try
            {
                return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(base64)));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                Logger.Warn(LogSource, $"Cannot decrypt value: {ex.Message}");
                return null;
            }
        }

        static byte[] Encrypt(byte[] plain)
        {
            using (var aes = CreateAes())
            using (var output = new MemoryStream())
            {
                aes.GenerateIV();
                output.Write(aes.IV, 0, IvLength);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    output.Write(cipher, 0, cipher.Length);
                }
                byte[] mac = ComputeMac(output.GetBuffer(), (int)output.Length);
                output.Write(mac, 0, mac.Length);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Throws CryptographicException when the data has the wrong length, fails the HMAC check
        /// or does not decrypt.
        /// </summary>
        static byte[] Decrypt(byte[] data)
        {
            int cipherLength = data.Length - IvLength - MacLength;
            if (cipherLength < BlockLength || cipherLength % BlockLength != 0)
                throw new CryptographicException("Encrypted data has the wrong length.");

            byte[] expected = ComputeMac(data, IvLength + cipherLength);
            int difference = 0;
            for (int i = 0; i < MacLength; i++)
            {
                difference |= expected[i] ^ data[IvLength + cipherLength + i];
            }
            if (difference != 0) throw new CryptographicException("Encrypted data is damaged or was made with another key.");

            using (var aes = CreateAes())
            {
                byte[] iv = new byte[IvLength];
                Buffer.BlockCopy(data, 0, iv, 0, IvLength);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, IvLength, cipherLength);
                }
            }
        }

        static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Key = s_encryptionKey;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }

        static byte[] ComputeMac(byte[] data, int count)
        {
            using (var hmac = new HMACSHA256(s_macKey))
            {
                return hmac.ComputeHash(data, 0, count);
            }
        }
    }
}
