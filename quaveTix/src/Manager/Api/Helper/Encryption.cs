/*
 * Encrypts a string with Rijndael in CBC mode using a 256-bit key, a 256-bit block and zero
 * padding, and returns the ciphertext as Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace quaveTix.Manager.api.Helper {
    public static class Encryption {
        private static string key = "ENCRYPTION_KEY_PLACEHOLDER_00000";
        private static string iv = "ENCRYPTION_IV_PLACEHOLDER_000000";

        public static string Encrypt(string plainString) {
            var toEncrypt = plainString;

            var rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.Padding = PaddingMode.Zeros;
            rijndaelManaged.Mode = CipherMode.CBC;
            rijndaelManaged.KeySize = 256;
            // A 256-bit block is Rijndael outside the AES block size, so the IV must be 32 bytes
            // as well; the key and IV strings are converted with ASCII and must each yield exactly
            // 32 bytes.
            rijndaelManaged.BlockSize = 256;
            var key1 = Encoding.ASCII.GetBytes(key);
            var iv1 = Encoding.ASCII.GetBytes(iv);

            var cryptoTransform = rijndaelManaged.CreateEncryptor(key1, iv1);
            var memoryStream = new MemoryStream();
            var cryptoStream =
                new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
            // ASCII encoding turns any non-ASCII character into '?' before it is encrypted.
            var bytes = Encoding.ASCII.GetBytes(toEncrypt);
            cryptoStream.Write(bytes, 0, bytes.Length);
            cryptoStream.FlushFinalBlock();

            return Convert.ToBase64String(memoryStream.ToArray());
        }

        public static string Decrypt(string encryptedString) { return encryptedString; }
    }
}
