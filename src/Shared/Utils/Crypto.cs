/*
 * Encrypts and decrypts strings with AES under a key derived from a passphrase, returning Base64
 * text. Encrypt prefixes the ciphertext with a random salt, and Decrypt splits that salt off to
 * derive the same key and IV again. Both methods must derive the key and IV in the same order for
 * a round trip to work.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Linq;

namespace Paprika.Shared.Utils
{
    public static class Crypto
    {
        /// <summary>
        /// Salt length in bytes; Decrypt relies on it to find where the ciphertext starts.
        /// </summary>
        private static int saltSize = 32;

        public static string Encrypt (string plainText, string passphrase)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return plainText;
            }

            if (string.IsNullOrEmpty(passphrase))
            {
                throw new ArgumentNullException(nameof(passphrase));
            }

            // Passing a size rather than a salt makes the derivation generate a fresh random salt,
            // so encrypting the same text twice gives different output.
            using var key = new Rfc2898DeriveBytes (passphrase, saltSize);

            byte[] salt = key.Salt;

            var aesKey = key.GetBytes (32);
            // GetBytes continues the derived stream, so the IV is the 16 bytes after the 32-byte
            // key; Decrypt must repeat this exact call order.
            var iv = key.GetBytes (16);

            using (var aes = new AesManaged ())
            {
                using (var encryptor = aes.CreateEncryptor (aesKey, iv))
                using (var memoryStream = new MemoryStream ()) {
                    using (var cryptoStream = new CryptoStream (memoryStream, encryptor, CryptoStreamMode.Write))
                    using (var sw = new StreamWriter(cryptoStream))
                    {
                        // Disposing the writer and crypto stream at the end of this block writes
                        // the final padded block, so the memory stream is read only after it.
                        sw.Write(plainText);
                    }

                    var cipherBytes = memoryStream.ToArray ();

                    // Layout is salt then ciphertext: "hello" pads to one 16-byte AES block, so 32
                    // + 16 = 48 bytes, which become 64 Base64 characters.
                    Array.Resize(ref salt, salt.Length + cipherBytes.Length);
                    Array.Copy(cipherBytes, 0, salt, saltSize, cipherBytes.Length);

                    return Convert.ToBase64String (salt);
                }
            }
        }


        public static string Decrypt (string cipherText, string passphrase)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }

            if (string.IsNullOrEmpty(passphrase))
            {
                throw new ArgumentNullException(nameof(passphrase));
            }

            var full = Convert.FromBase64String (cipherText);

            var salt = full.Take(saltSize).ToArray();
            // Everything after the 32-byte salt is the ciphertext.
            var cipher = full.Skip(saltSize).Take(full.Length - saltSize).ToArray();

            using var key = new Rfc2898DeriveBytes (passphrase, salt);

            var aesKey = key.GetBytes (32);
            var iv = key.GetBytes (16);

            using (var aes = new AesManaged ())
            {
                using (var decryptor = aes.CreateDecryptor (aesKey, iv))
                using (var memoryStream = new MemoryStream (cipher))
                {
                    using (var cryptoStream = new CryptoStream (memoryStream, decryptor, CryptoStreamMode.Read))
                    using (var sr = new StreamReader(cryptoStream))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }
    }
}
