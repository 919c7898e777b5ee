using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Alririo.CareCenter.ACCRecoveryPlg
{
    /// <summary>
    /// Password encryption of module files: AES-256-CBC with the key hashed from the password
    /// (SHA-256 of its UTF-16 text); the file holds the 16-byte IV, then the ciphertext.
    /// </summary>
    public static class CryptData
    {
        /// <summary>
        /// Encrypts the whole file in memory. The output is the 16-byte IV followed by the
        /// ciphertext. With the default CBC mode and PKCS7 padding, a 20-byte file pads to 32 bytes
        /// and is written as 48. A fresh IV is made on each call, so the same file and password
        /// give different output every time.
        /// </summary>
        public static CRYPTRESULT EncryptFile(string sourceFile, string destinationFile, string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return CRYPTRESULT.CRYPT_STRINGNULL;
            }
            byte[] plain;
            try
            {
                plain = File.ReadAllBytes(sourceFile);
            }
            catch (Exception)
            {
                return CRYPTRESULT.CRYPT_OPEN_FAIL;
            }
            byte[] cipher;
            using (Aes aes = CreateAes(password))
            {
                // CreateAes returns null only when setting up the key throws a
                // CryptographicException.
                if (aes == null)
                {
                    return CRYPTRESULT.CRYPT_DERIVEKEY_FAIL;
                }
                try
                {
                    // The IV must be generated before CreateEncryptor, because the encryptor takes
                    // the IV it has at creation. The same aes.IV is then copied in front of the
                    // body.
                    aes.GenerateIV();
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    {
                        byte[] body = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                        cipher = new byte[aes.IV.Length + body.Length];
                        aes.IV.CopyTo(cipher, 0);
                        body.CopyTo(cipher, aes.IV.Length);
                    }
                }
                catch (CryptographicException)
                {
                    return CRYPTRESULT.CRYPT_ENCRYPT_FAIL;
                }
            }
            // The destination is written only after encryption succeeds, so any earlier failure
            // leaves it untouched.
            try
            {
                File.WriteAllBytes(destinationFile, cipher);
            }
            catch (Exception)
            {
                return CRYPTRESULT.CRYPT_SAVE_FAIL;
            }
            return CRYPTRESULT.CRYPT_SUCCESS;
        }

        /// <summary>Decrypts a file into text, in the encoding its byte order mark gives (UTF-8 without one).</summary>
        public static CRYPTRESULT DecryptFile(string file, ref string plainText, string password)
        {
            // plainText is assigned only on success and keeps its old value on every failure.
            if (string.IsNullOrEmpty(password))
            {
                return CRYPTRESULT.CRYPT_STRINGNULL;
            }
            byte[] cipher;
            try
            {
                cipher = File.ReadAllBytes(file);
            }
            catch (Exception)
            {
                return CRYPTRESULT.CRYPT_OPEN_FAIL;
            }
            using (Aes aes = CreateAes(password))
            {
                if (aes == null)
                {
                    return CRYPTRESULT.CRYPT_DERIVEKEY_FAIL;
                }
                try
                {
                    // The first 16 bytes are the IV that EncryptFile wrote. A file shorter than 16
                    // bytes makes Array.Copy throw, and a wrong password usually fails at
                    // unpadding. Both return CRYPT_DECRYPT_FAIL.
                    byte[] iv = new byte[16];
                    Array.Copy(cipher, iv, iv.Length);
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    using (StreamReader reader = new StreamReader(new MemoryStream(decryptor.TransformFinalBlock(cipher, 16, cipher.Length - 16)), Encoding.UTF8, true))
                    {
                        plainText = reader.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    return CRYPTRESULT.CRYPT_DECRYPT_FAIL;
                }
            }
            return CRYPTRESULT.CRYPT_SUCCESS;
        }

        private static Aes CreateAes(string password)
        {
            try
            {
                Aes aes = Aes.Create();
                using (SHA256 hash = SHA256.Create())
                {
                    // SHA-256 gives 32 bytes, so the key is AES-256. Both directions must hash the
                    // same UTF-16 encoding of the password, or decryption fails.
                    aes.Key = hash.ComputeHash(Encoding.Unicode.GetBytes(password));
                }
                return aes;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
