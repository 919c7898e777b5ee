/*
 * Encrypts and decrypts byte arrays, strings and files with one fixed AES key and IV. The
 * constructor derives both from a built-in passphrase through PBKDF2 (Rfc2898DeriveBytes), then
 * builds a RijndaelManaged provider and one encryptor and one decryptor transform. Every method
 * pushes its data through one of these transforms with a CryptoStream in write mode, and some
 * encrypt methods rebuild the encryptor first. Results come back as Base64 or UTF-8 text, as a
 * file at a given path, as a stream the caller must dispose, or written over the input file.
 * Because key and IV never change, any instance can decrypt another instance's output.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Alririo.CareCenter.ACCUtilities
{
    public class AES
        : IAes
    {
        /// <summary>
        /// Passphrase that both the key and the IV are derived from; any change makes everything
        /// encrypted under the old value undecryptable.
        /// </summary>
        private string SecretKey = @"SECRET_KEY_PLACEHOLDER";

        private byte[] Salt;

        private byte[] KEY;

        private byte[] IV;

        private Rfc2898DeriveBytes RfcKey;

        private Rfc2898DeriveBytes RfcIv;

        private RijndaelManaged AESProvider;

        private ICryptoTransform Encryptor;

        private ICryptoTransform Decryptor;

        

        /// <summary>
        /// Derives the key from the passphrase's UTF-8 bytes and the IV from the same passphrase
        /// reversed, each through its own Rfc2898DeriveBytes with the same fixed salt, so every
        /// construction yields the same 32-byte key and 16-byte IV.
        /// </summary>
        public AES()
        {
            // Fixed salt shared by both derivations; altering it changes the key and IV just as
            // changing the passphrase would.
            this.Salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            this.KEY = Encoding.UTF8.GetBytes(SecretKey);
            this.IV = Encoding.UTF8.GetBytes(Reverse(SecretKey));

            this.RfcKey = new Rfc2898DeriveBytes(KEY, Salt, 128); //used 128 iterations
            this.RfcIv = new Rfc2898DeriveBytes(IV , Salt, 64);   //used 64 iterations

            this.AESProvider = new RijndaelManaged();
            // Key and IV must be assigned before the transforms are created, since CreateEncryptor
            // and CreateDecryptor use the values present at that moment.
            this.AESProvider.Key = this.RfcKey.GetBytes(32); //256 bit
            this.AESProvider.IV = this.RfcIv.GetBytes(16); //128 bit

            Encryptor = (AESProvider.CreateEncryptor());
            Decryptor = (AESProvider.CreateDecryptor());
        }

        /// <summary>
        /// Encrypts the whole array in one pass; the default PKCS7 padding rounds the output up to
        /// the next multiple of 16 bytes, e.g. 20 input bytes give 32 and 32 give 48, before Base64
        /// encoding.
        /// </summary>
        public string EncryptData(byte[] data)
        {
            using (MemoryStream encryptedData = new MemoryStream())
            using (CryptoStream cs = new CryptoStream(encryptedData, this.Encryptor, CryptoStreamMode.Write))
            {
                cs.Write(data, 0, data.Length);
                // ToArray must come after FlushFinalBlock, otherwise the padded last block is
                // still held inside the CryptoStream.
                cs.FlushFinalBlock();

                return Convert.ToBase64String(encryptedData.ToArray());
            }
        }

        /// <summary>
        /// Inverse of EncryptData, reading the plaintext as UTF-8. Base64 decoding sits outside the
        /// try, so malformed input throws FormatException to the caller, while decryption failures
        /// such as bad padding give an empty string. Encrypted empty input also decrypts to an
        /// empty string, so an empty result does not by itself mean failure.
        /// </summary>
        public string DecryptData(string data)
        {
            byte[] encryptData = Convert.FromBase64String(data);
            try
            {               
                using (MemoryStream decryptedData = new MemoryStream())
                using (CryptoStream cs = new CryptoStream(decryptedData, this.Decryptor, CryptoStreamMode.Write))
                {
                    cs.Write(encryptData, 0, encryptData.Length);
                    cs.FlushFinalBlock();

                    return Encoding.UTF8.GetString(decryptedData.ToArray());
                }
            }
            catch (Exception e)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes the UTF-8 bytes of FileContent, encrypted, to OutputFilename, creating or
        /// truncating it. Returns false only for an empty path; other failures, such as a null
        /// FileContent or an unwritable path, surface as exceptions.
        /// </summary>
        public bool EncryptStringToFile(string FileContent, string OutputFilename) 
        {
            bool flag = false;
            if (String.IsNullOrEmpty(OutputFilename))
            {
                return flag;
            }
            using (FileStream OutFS = new FileStream(OutputFilename,
                    FileMode.Create, FileAccess.Write))
            {
                byte[] outDataFile = Encoding.UTF8.GetBytes(FileContent);
                // Replaces the shared encryptor field; later EncryptData calls then use this new
                // transform.
                Encryptor = (AESProvider.CreateEncryptor());
                using (CryptoStream cs = new CryptoStream(OutFS, this.Encryptor,
                    CryptoStreamMode.Write))
                {
                    cs.Write(outDataFile, 0, outDataFile.Length);
                    cs.FlushFinalBlock();
                }
            }

            flag = true;
            return flag;
        }

        /// <summary>
        /// Encrypts a whole file into another file, which is created or overwritten, and
        /// DecryptFile reverses it. Returns false if either path is empty or the input does not
        /// exist.
        /// </summary>
        public bool EncryptFileToFile(string InputFilename, string OutputFilename)
        {
            bool flag = false;
            if (String.IsNullOrEmpty(InputFilename) || String.IsNullOrEmpty(OutputFilename) || !File.Exists(InputFilename))
            {
                return flag;
            }

            using (FileStream InFile = new FileStream(InputFilename,
                    FileMode.Open, FileAccess.Read))
            using (FileStream OutFS = new FileStream(OutputFilename,
                    FileMode.Create, FileAccess.Write))
            {
                byte[] inDataFile = new byte[(int)InFile.Length];

                InFile.Read(inDataFile, 0, inDataFile.Length);
                Encryptor = (AESProvider.CreateEncryptor());
                using (CryptoStream cs = new CryptoStream(OutFS, this.Encryptor,
                    CryptoStreamMode.Write))
                {
                    cs.Write(inDataFile, 0, inDataFile.Length);
                    cs.FlushFinalBlock();
                }
            }

            flag = true;
            return flag;
        }

        /// <summary>
        /// Counterpart of EncryptFileToFile that decrypts the whole input into OutputFilename.
        /// Returns silently when a path is empty or the input is missing. The output file is
        /// created before decryption starts, so it exists even if decryption then throws.
        /// </summary>
        public void DecryptFile(string InputFilename, string OutputFilename)
        {
            if (String.IsNullOrEmpty(InputFilename) || String.IsNullOrEmpty(OutputFilename) || !File.Exists(InputFilename))
            {
                return;
            }
            using (FileStream InFile = new FileStream(InputFilename,
                    FileMode.Open, FileAccess.Read))
            using (FileStream OutFS = new FileStream(OutputFilename,
                    FileMode.Create, FileAccess.Write))
            {
                byte[] inDataFile = new byte[(int)InFile.Length];

                InFile.Read(inDataFile, 0, inDataFile.Length);

                using (CryptoStream cs = new CryptoStream(OutFS, this.Decryptor,
                    CryptoStreamMode.Write))
                {
                    cs.Write(inDataFile, 0, inDataFile.Length);
                    cs.FlushFinalBlock();
                }
            }
        }

        /// <summary>
        /// Encrypts a file in place: reads all of it, rewinds, and writes the ciphertext over the
        /// original bytes. The file is not truncated, but padded ciphertext is always longer than
        /// its plaintext (a 20-byte file becomes 32 bytes), so no original byte is left past its
        /// end.
        /// </summary>
        public bool EncryptFileToFile(string OutputFile)
        {
            bool flag = false;
            if (String.IsNullOrEmpty(OutputFile) || !File.Exists(OutputFile))
            {
                return flag;
            }

            using (FileStream InFile = new FileStream(OutputFile,
                    FileMode.Open, FileAccess.ReadWrite))
            {
                byte[] inDataFile = new byte[(int)InFile.Length];

                InFile.Read(inDataFile, 0, inDataFile.Length);
                // Rewinding makes the ciphertext overwrite the file from the start instead of
                // being appended after the plaintext.
                InFile.Position = 0;

                Encryptor = (AESProvider.CreateEncryptor());
                using (CryptoStream cs = new CryptoStream(InFile, this.Encryptor,
                    CryptoStreamMode.Write))
                {
                    cs.Write(inDataFile, 0, inDataFile.Length);
                    cs.FlushFinalBlock();
                }
            }

            flag = true;
            return flag;
        }

        /// <summary>
        /// Decrypts a whole file in memory and returns the text. StreamReader takes the encoding
        /// from a byte-order mark if one is present and otherwise reads UTF-8. An empty path or a
        /// missing file gives an empty string.
        /// </summary>
        public string DecryptFileToString(string InputFilename)
        {
            if (String.IsNullOrEmpty(InputFilename) || !File.Exists(InputFilename))
            {
                return String.Empty;
            }
            using (MemoryStream str = new MemoryStream())
            using (FileStream InFile = new FileStream(InputFilename,
                    FileMode.Open, FileAccess.Read))
            {
                byte[] inDataFile = new byte[(int)InFile.Length];

                InFile.Read(inDataFile, 0, inDataFile.Length);

                using (CryptoStream cs = new CryptoStream(str, this.Decryptor,
                    CryptoStreamMode.Write))
                {
                    cs.Write(inDataFile, 0, inDataFile.Length);
                    cs.FlushFinalBlock();
                    // Writing left the position at the end, so without the rewind ReadToEnd would
                    // return nothing. Reading happens inside the using block because disposing the
                    // CryptoStream also closes str.
                    str.Position = 0;
                    return new StreamReader(str).ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Like DecryptFileToString, but returns the plaintext as a MemoryStream positioned at 0,
        /// or null for an empty path or a missing file; the caller owns the stream and must dispose
        /// it.
        /// </summary>
        public System.IO.Stream DecryptFileToStream(string InputFilename)
        {
            if (String.IsNullOrEmpty(InputFilename) || !File.Exists(InputFilename))
            {
                return null;
            }

            MemoryStream str = new MemoryStream();
            byte[] inDataFile;
            using (FileStream InFile = new FileStream(InputFilename, FileMode.Open, FileAccess.Read))
            {
                inDataFile = new byte[(int)InFile.Length];
                InFile.Read(inDataFile, 0, inDataFile.Length);
            }
            
            // The CryptoStream is not disposed, because disposing it would also close str, which
            // must be returned open.
            CryptoStream cs = new CryptoStream(str, this.Decryptor, CryptoStreamMode.Write);
            cs.Write(inDataFile, 0, inDataFile.Length);
            cs.FlushFinalBlock();
            str.Position = 0;

            return str;
        }

        /// <summary>
        /// Returns the characters in reverse order, e.g. "abc" gives "cba", which gives the IV
        /// derivation a different input from the key derivation.
        /// </summary>
        private string Reverse(string text) 
        {
            char[] cArray = text.ToCharArray();

            Array.Reverse(cArray);

            return new string(cArray);
        }        
    }
}
