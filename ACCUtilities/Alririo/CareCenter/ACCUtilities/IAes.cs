/*
 * Contract for encrypting and decrypting between byte arrays, strings, files and streams; two
 * file-encrypting methods report success as a bool.
 */
using System.Security.Cryptography;
using System.IO;

namespace Alririo.CareCenter.ACCUtilities
{
    public interface IAes
    {
        string EncryptData(byte[] data);
        string DecryptData(string data);
        bool EncryptFileToFile(string InputFilename, string OutputFilename);
        bool EncryptStringToFile(string FileContent, string OutputFilename);
        /// <summary>
        /// Unlike the two-path overload, this one names no input, so the implementation must choose
        /// the source.
        /// </summary>
        bool EncryptFileToFile(string OutputFile);
        void DecryptFile(string InputFilename, string OutputFilename);
        string DecryptFileToString(string InputFilename);
        Stream DecryptFileToStream(string InputFilename);
    }
}
