/*
 * Encrypts and decrypts short ASCII strings with one fixed AES key. EncryptASCIIString puts a
 * fresh IV in front of the cipher text, and DecryptASCIIString reads that IV back from the first
 * block. A value can therefore only be read back with the same passphrase and salt that CreateAes
 * uses.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QUALANIX.WinQI.Common
{
    /// <summary>
    /// Encrypts the credentials kept in the configuration file (AES-256-CBC with a key derived
    /// from the product's passphrase; the random IV is stored in front of the cipher text, Base64).
    /// </summary>
    public static class SymmetricEncryptionHelper
    {
        /// <summary>
        /// Together with salt this fixes the key, so changing either makes every value already
        /// stored unreadable.
        /// </summary>
        private const string passphrase = "CHANGE_ME_PASSWORD";
        private static readonly byte[] salt = Encoding.ASCII.GetBytes("QUALANIX.WinQI");

        public static string EncryptASCIIString(string text)
        {
            if (text == null)
                return null;
            using (Aes aes = CreateAes())
            {
                // A new random IV on each call makes the same text encrypt differently every time;
                // the encryptor created below picks up this IV.
                aes.GenerateIV();
                // Under Encoding.ASCII any non-ASCII character becomes '?'.
                byte[] plain = Encoding.ASCII.GetBytes(text);
                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    // The CryptoStream writes the padded final block when it is disposed, which is
                    // why ToArray runs after the inner using; ToArray still works once the
                    // MemoryStream is closed. Example: "sa" is 2 bytes, padded to one 16-byte
                    // block, and with the 16-byte IV gives 32 bytes, 44 Base64 characters.
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// Throws FormatException or CryptographicException when the text was not made by
        /// EncryptASCIIString.
        /// </summary>
        public static string DecryptASCIIString(string base64Text)
        {
            if (base64Text == null)
                return null;
            byte[] data = Convert.FromBase64String(base64Text);
            using (Aes aes = CreateAes())
            {
                // The default 128-bit block size gives a 16-byte IV.
                byte[] iv = new byte[aes.BlockSize / 8];
                if (data.Length < iv.Length)
                    throw new CryptographicException("The text is too short to be encrypted data");
                Array.Copy(data, iv, iv.Length);
                // Must be set before CreateDecryptor, which takes the current key and IV.
                aes.IV = iv;
                using (MemoryStream output = new MemoryStream())
                {
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(data, iv.Length, data.Length - iv.Length);
                    }
                    return Encoding.ASCII.GetString(output.ToArray());
                }
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            // The same passphrase, salt and 1000 iterations always yield the same 32 bytes (an
            // AES-256 key), so encryption and decryption agree; the key is derived again on every
            // call.
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(passphrase, salt, 1000))
            {
                aes.Key = derive.GetBytes(32);
            }
            return aes;
        }
    }
}
