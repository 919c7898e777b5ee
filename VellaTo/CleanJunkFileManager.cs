/*
 * Finds and deletes junk in three places and measures how many bytes each would free: the Internet
 * Explorer, Firefox and Chrome cache folders, the recycle bin, and files in the local Temp folder
 * that are more than seven days old. The GetXxxCachePath methods list a folder only when it
 * exists, and for Firefox and Chrome only when an uninstall registry entry for that browser is
 * found. ClearBrowserCache and GetBrowserCacheSize both walk those same lists. The Temp cleaner
 * and its size count share one age rule through c_AccessDate, so a size taken before a clean
 * covers the files the clean goes for. The cleaners swallow per-file and per-folder errors and
 * keep going, so a locked file leaves only itself behind.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace VellaTo
{
    public class CleanJunkFileManager
    {
        private static string NAME = "[CleanJunkFileManager] ";
        private static CleanJunkFileManager _pCleanJunkFileManager = null;
        private static object _pInstanceLock = new object();
        //recycle bin datatype and function
        private enum RecycleFlags : uint
        {
            /// <summary>
            /// CleanRecycleBin ORs these flags so the shell empties the bin with no confirmation
            /// dialog, progress window or sound; each flag is a separate bit, so they combine.
            /// </summary>
            SHERB_NOCONFIRMATION = 0x00000001,
            SHERB_NOPROGRESSUI = 0x00000002,
            SHERB_NOSOUND = 0x00000004
        }

        /// <summary>
        /// Returns an HRESULT, where 0 means success; CleanRecycleBin turns that into its bool
        /// result.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, RecycleFlags dwFlags);

        /// <summary>
        /// Sequential layout with Pack = 4 puts the long fields at offsets 4 and 12, right after
        /// cbSize. The struct is then 20 bytes, not the 24 that 8-byte alignment would give.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct SHQUERYRBINFO
        {
            public int cbSize;
            public long i64Size;
            public long i64NumItems;
        }

        //DLL Import [Firefox]
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        //DLL Import [Chrome]
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(int Section, string Key, string Value, [MarshalAs(UnmanagedType.LPArray)] byte[] Result, int Size, string FileName);

        //DLL Import [Chrome (old)]
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, SetLastError = true)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, string lpReturnString, int nSize, string lpFilename);

        /// <summary>
        /// Double-checked lock: the outer null test avoids taking the lock on every read once the
        /// instance exists. The inner test stops two threads that both saw null from each building
        /// an instance.
        /// </summary>
        public static CleanJunkFileManager Instance
        {
            get
            {
                if (_pCleanJunkFileManager == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pCleanJunkFileManager == null)
                        {
                            _pCleanJunkFileManager = new CleanJunkFileManager();
                        }
                    }
                }
                return _pCleanJunkFileManager;
            }
        }
        /// <summary>
        /// Age limit in days, shared by EmptyDirectoryByAccessDate and CalDirectorySize. A file
        /// qualifies only when more than this many days have passed since both its last write and
        /// its last access; a file written 8 days ago but opened 3 days ago is kept.
        /// </summary>
        const int c_AccessDate = 7;
        /// <summary>
        /// check browser did available
        /// </summary>
        /// <param name="str_Displayname"></param>
        /// <param name="str_Publisher"></param>
        /// <returns></returns>
        private bool CheckBrowserAvailable(string str_Displayname, string str_Publisher)
        {
            // Scans each program listed under the machine-wide Uninstall key and returns true on
            // the first entry whose DisplayName and Publisher contain the given texts, both as
            // case-insensitive substrings. Entries lacking either value are passed over.
            bool bRet = false;
            string strCheckPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

            using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(strCheckPath))
            {
                foreach (string subkeyname in subKey.GetSubKeyNames())
                {
                    string strTmpDisplayName = (string)subKey.OpenSubKey(subkeyname).GetValue("DisplayName");
                    if (strTmpDisplayName != null && strTmpDisplayName.IndexOf(str_Displayname, StringComparison.CurrentCultureIgnoreCase) != -1)
                    {
                        string strTmpPublisher = (string)subKey.OpenSubKey(subkeyname).GetValue("Publisher");
                        if (strTmpPublisher != null && strTmpPublisher.IndexOf(str_Publisher, StringComparison.CurrentCultureIgnoreCase) != -1)
                        {
                            bRet = true;
                            break;
                        }
                    }
                }
            }


            // A match in the first key ends the search; only a miss goes on to the 32-bit view.
            if (bRet)
                return bRet;



            // On a 64-bit system, 32-bit programs register under WOW6432node, so the same scan is
            // repeated there; on a 32-bit system a miss in the first key gives false.
            if (Environment.Is64BitOperatingSystem)
            {
                strCheckPath = @"SOFTWARE\WOW6432node\Microsoft\Windows\CurrentVersion\Uninstall";
                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(strCheckPath))
                {
                    foreach (string subkeyname in subKey.GetSubKeyNames())
                    {
                        string strTmpDisplayName = (string)subKey.OpenSubKey(subkeyname).GetValue("DisplayName");
                        if (strTmpDisplayName != null && strTmpDisplayName.IndexOf(str_Displayname, StringComparison.CurrentCultureIgnoreCase) != -1)
                        {
                            string strTmpPublisher = (string)subKey.OpenSubKey(subkeyname).GetValue("Publisher");
                            if (strTmpPublisher != null && strTmpPublisher.IndexOf(str_Publisher, StringComparison.CurrentCultureIgnoreCase) != -1)
                            {
                                bRet = true;
                                break;
                            }
                        }
                    }
                }
            }
            return bRet;
        }
        /// <summary>
        /// Deletes files under dirPath, recursing into subfolders, then removes each subfolder left
        /// empty; dirPath itself is never removed. With isCheckAccessDate false every file is a
        /// target; with it true, only files past the c_AccessDate limit are.
        /// </summary>
        private void EmptyDirectoryByAccessDate(DirectoryInfo dirPath, bool isCheckAccessDate = false)
        {
            DateTime oToday = DateTime.Now;
            try
            {
                foreach (FileInfo Fl in dirPath.GetFiles())
                {
                    try
                    {
                        TimeSpan spWrite = oToday - Fl.LastWriteTime;
                        TimeSpan spAccess = oToday - Fl.LastAccessTime;

                        // With the flag set, a file must be older than seven days by both its write
                        // and its access time, as CalDirectorySize counts it.
                        if (!isCheckAccessDate || (spWrite.TotalDays > c_AccessDate && spAccess.TotalDays > c_AccessDate))
                        {
                            // Setting attributes to Normal clears the read-only flag, since
                            // FileInfo.Delete throws on a read-only file. The per-file catch lets
                            // one failure skip only that file.
                            File.SetAttributes(Fl.FullName, FileAttributes.Normal);
                            Fl.Delete();
                        }
                    }
                    catch { }
                }
            }
            catch (Exception)
            {
            }
            // A subfolder is emptied by the recursive call before its contents are tested. So a
            // folder whose whole tree was cleared goes in the same pass, while one still holding a
            // young or locked file stays.
            try
            {
                foreach (DirectoryInfo di in dirPath.GetDirectories())
                {
                    try
                    {
                        EmptyDirectoryByAccessDate(di, isCheckAccessDate);
                        if (di.GetFiles().Count() == 0 && di.GetDirectories().Count() == 0)
                            di.Delete();
                    }
                    catch { }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// recure function to empty directory
        /// </summary>
        /// <param name="str_targetPath">target emptdy directory</param>
        /// <returns></returns>
        private bool EmptyDirectory(string str_targetPath)
        {
            // Returns false only when the folder does not exist; otherwise the result is true even
            // if some files or subfolders could not be removed.
            if (!Directory.Exists(str_targetPath))
                return false;

            DirectoryInfo directoryInfo = new DirectoryInfo(str_targetPath);
            try
            {
                // Every file in the top folder is deleted regardless of age; a failure on one
                // file, such as one held open, is ignored and the loop continues.
                foreach (FileInfo fl in directoryInfo.GetFiles())
                {
                    try
                    {
                        fl.Delete();
                    }
                    catch { }
                }
            }
            catch { }

            try
            {
                foreach (DirectoryInfo di in directoryInfo.GetDirectories())
                {
                    try
                    {
                        // A subfolder is first deleted with its whole tree. If that throws,
                        // EmptyDirectory recurses into it to remove what it can, which leaves the
                        // subfolder itself and any locked content in place.
                        di.Delete(true);
                    }
                    catch { EmptyDirectory(di.FullName); }
                }
            }
            catch { }

            return true;
        }
        /// <summary>
        /// public function to clean browser cache, firefox. chrome, ie
        /// </summary>
        /// <returns></returns>
        public bool ClearBrowserCache()
        {
            // Each browser's paths are fetched and emptied in turn: Internet Explorer, then
            // Firefox, then Chrome. A browser with no existing cache folder gives an empty list
            // and adds nothing. The result is true whatever was removed.
            List<string> list_IECachePath = GetIECachePath();
            int iIEPathCount = list_IECachePath.Count();

            for (int i = 0; i < iIEPathCount; ++i)
            {
                EmptyDirectory(list_IECachePath[i]);
            }

            List<string> list_FFCachePath = GetFirefoxCachePath();
            int iFFPathCount = list_FFCachePath.Count();

            for (int i = 0; i < iFFPathCount; ++i)
            {
                EmptyDirectory(list_FFCachePath[i]);
            }

            List<string> list_ChromeCachePath = GetChromeCachePath();
            int iChromePathCount = list_ChromeCachePath.Count();

            for (int i = 0; i < iChromePathCount; ++i)
            {
                EmptyDirectory(list_ChromeCachePath[i]);
            }

            return true;
        }
        /// <summary>
        /// Get IE cache path
        /// </summary>
        /// <returns></returns>
        public List<string> GetIECachePath()
        {
            // Reads the per-user Cache shell folder from the registry and returns it in a list of
            // at most one entry, only if the folder exists. Any exception, such as the key being
            // absent, yields an empty list.
            List<string> list_strPath = new List<string>();
            try
            {
                using (RegistryKey InternetSettingsUserShellKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders"))
                {
                    string valueName = "Cache";
                    string ieCacheFileFolder = InternetSettingsUserShellKey.GetValue(valueName) as string;
                    // An empty registry value falls back to INetCache under the user profile.
                    if (ieCacheFileFolder == string.Empty)
                    {
                        ieCacheFileFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @"AppData\Local\Microsoft\Windows\INetCache");
                    }

                    if (Directory.Exists(ieCacheFileFolder))
                    {
                        list_strPath.Add(ieCacheFileFolder);
                    }
                }

            }
            catch (Exception)
            {

            }
            return list_strPath;
        }
        /// <summary>
        /// Get Firefox cache path
        /// </summary>
        /// <returns></returns>
        public List<string> GetFirefoxCachePath()
        {
            // Only when a Firefox install is found is the Path value of Profile0 read from
            // profiles.ini in roaming application data, up to 255 characters. It is appended after
            // Mozilla\Firefox\ to find that profile's prefs.js and, if needed, its local Cache
            // folder.
            List<string> list_strPath = new List<string>();
            if (CheckBrowserAvailable(@"Mozilla Firefox", @"Mozilla"))
            {
                string ffCacheFileFolder = string.Empty;

                string profilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla\Firefox\profiles.ini");
                if (File.Exists(profilePath))
                {
                    try
                    {
                        StringBuilder lpreturnString = new StringBuilder(255);
                        GetPrivateProfileString("Profile0", "Path", null, lpreturnString, 255, profilePath);

                        string prefsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla\Firefox\" + lpreturnString.ToString() + @"\prefs.js");

                        bool isDefault = false;
                        // Opening prefs.js throws if the file is missing, and the catch below then
                        // returns an empty list.
                        using (StreamReader sr = new StreamReader(prefsPath))
                        {
                            string line;
                            while ((line = sr.ReadLine()) != null)
                            {
                                if (line.IndexOf("browser.cache.disk.parent_directory", StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    // user_pref("browser.cache.disk.parent_directory", "D:\\cache");
                                    // names the folder between the quotes after the comma, its
                                    // escaped backslashes made single; the cache is the Cache
                                    // folder inside it, as in the default place below.
                                    string afterComma = line.Substring(line.IndexOf(","));
                                    // Trimming spaces, commas, closing parentheses, semicolons and
                                    // double quotes from both ends turns text such as ,
                                    // "D:\\cache"); into D:\\cache, whose doubled backslashes are
                                    // made single next.
                                    string parentDirectory = afterComma.Trim(' ', ',', ')', ';', '"');
                                    ffCacheFileFolder = Path.Combine(parentDirectory.Replace("\\\\", "\\"), "Cache");
                                    isDefault = true;
                                    break;
                                }
                            }
                        }

                        // When no parent_directory line was found, the Cache folder of the same
                        // profile under local application data is used instead.
                        if (ffCacheFileFolder == string.Empty || !isDefault)
                        {
                            ffCacheFileFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Mozilla\Firefox\" + lpreturnString.ToString() + @"\Cache");
                        }

                        // Only an existing folder is returned, so the list holds zero or one path.
                        if (Directory.Exists(ffCacheFileFolder))
                        {
                            list_strPath.Add(ffCacheFileFolder);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            return list_strPath;
        }
        /// <summary>
        /// Get Chrme cache folder path
        /// </summary>
        /// <returns></returns>
        public List<string> GetChromeCachePath()
        {
            // The list holds up to two paths, Cache and Media Cache, each only if it exists. Any
            // failure, including a missing ChromeHTML command key, leaves the list empty.
            List<string> list_strPath = new List<string>();
            //we will check register key first, and then default path
            if (CheckBrowserAvailable("Google Chrome", "Google"))
            {
                try
                {
                    string googleCacheFileFolder = string.Empty;
                    using (RegistryKey chromeCommandKey = Registry.ClassesRoot.OpenSubKey(@"ChromeHTML\shell\open\command"))
                    {
                        // The key's unnamed default value holds the open command.
                        string valueName = "";
                        string strGoogleCacheSource = chromeCommandKey.GetValue(valueName) as string ?? string.Empty;
                        string cacheDir = "--disk-cache-dir="; //Find "--disk-cache-dir="
                        int iIndex = strGoogleCacheSource.IndexOf(cacheDir);
                        if (iIndex != -1)
                        {
                            // For a command such as "C:\App\chrome.exe"
                            // --disk-cache-dir="E:\ChromeCache" -- "%1", the first quote at or
                            // after the flag opens E:\ChromeCache and the next quote closes it.
                            int iFirstQuote = strGoogleCacheSource.IndexOf("\"", iIndex);
                            int iSecondQuote = strGoogleCacheSource.IndexOf("\"", iFirstQuote + 1);
                            // The folder is what stands between the quotes.
                            googleCacheFileFolder = strGoogleCacheSource.Substring(iFirstQuote + 1, iSecondQuote - iFirstQuote - 1);
                        }
                        //not found from registry table, use the default path
                        if (googleCacheFileFolder == string.Empty)
                        {
                            googleCacheFileFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Google\Chrome\User Data\Default");
                        }

                        // Cache and Media Cache are looked for inside the chosen folder, whether
                        // it came from the flag or is the default.
                        if (Directory.Exists(googleCacheFileFolder))
                        {
                            string strCachePath = Path.Combine(googleCacheFileFolder, "Cache");
                            string strMediaCachePath = Path.Combine(googleCacheFileFolder, "Media Cache");
                            if (Directory.Exists(strCachePath))
                            {
                                list_strPath.Add(strCachePath);
                            }
                            if (Directory.Exists(strMediaCachePath))
                            {
                                list_strPath.Add(strMediaCachePath);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return list_strPath;
        }
        /// <summary>
        /// public function to clean recycle bin
        /// </summary>
        /// <returns></returns>
        public bool CleanRecycleBin()
        {

            // A null root path asks the shell to empty the recycle bins of all drives; an HRESULT
            // of 0 gives true and any other code gives false.
            if (SHEmptyRecycleBin(IntPtr.Zero, null, RecycleFlags.SHERB_NOCONFIRMATION | RecycleFlags.SHERB_NOPROGRESSUI | RecycleFlags.SHERB_NOSOUND) == 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// public function to clean temporary file
        /// </summary>
        /// <returns></returns>
        public bool CleanTempFolder()
        {
            // Cleans the Temp folder under local application data, the same path GetTempFileSize
            // measures. Only files past the seven-day rule are deleted, along with subfolders left
            // empty. The result is true even when the folder is absent.
            string strTempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Temp");
            if (Directory.Exists(strTempPath))
            {
                EmptyDirectoryByAccessDate(new DirectoryInfo(strTempPath), isCheckAccessDate: true);
            }

            return true;
        }
        /// <summary>
        /// get file size by provide path, return file size(Byte)
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private long GetFileSize(string path)
        {
            // Throws when the file is gone or unreadable; the catch in GetRecycleBinSize then ends
            // its sum.
            FileInfo info = new FileInfo(path);
            return info.Length;
        }
        /// <summary>
        /// get bin size and return bin size(Byte)
        /// </summary>
        /// <returns></returns>
        public long GetRecycleBinSize()
        {
            // Sums the bytes of each item the shell lists in the recycle bin, reached late-bound
            // through the NameSpace method of the Shell.Application COM object. Folders are sized
            // through GetWSHFolderSize and files through FileInfo.Length. An exception at any step
            // stops the loop and returns the bytes summed so far, or 0 if none.
            long binsize = 0;
            try
            {
                int RecycleBin = 10;
                Type shellAppType = Type.GetTypeFromProgID("Shell.Application");
                Object shell = Activator.CreateInstance(shellAppType);
                Shell32.Folder recycleBin = shellAppType.InvokeMember("NameSpace",
                                            System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { RecycleBin }) as Shell32.Folder;

                foreach (Shell32.FolderItem2 fi in recycleBin.Items())
                {
                    if (fi.IsFolder) binsize += GetWSHFolderSize(fi.Path); else binsize += GetFileSize(fi.Path);
                }
                Marshal.FinalReleaseComObject(shell);

            }
            catch (Exception)
            {
            }

            return binsize;
        }
        /// <summary>
        /// get WSHRuntime folder size, and transfer it to long
        /// </summary>
        /// <param name="Fldr"></param>
        /// <returns></returns>
        public long GetWSHFolderSize(string Fldr)
        {
            // Asks the scripting FileSystemObject, created from its class id, for the folder's
            // Size, which covers every file in its tree. A missing folder or any COM failure gives
            // 0.
            try
            {
                if (!Directory.Exists(Fldr))
                    return 0;

                IWshRuntimeLibrary.FileSystemObject FSO = (IWshRuntimeLibrary.FileSystemObject)Activator.CreateInstance(
                Type.GetTypeFromCLSID(Guid.Parse("0D43FE01-F093-11CF-8940-00A0C9054228")));

                dynamic fldr = FSO.GetFolder(Fldr);
                long ret = (long)fldr.Size;
                Marshal.FinalReleaseComObject(FSO);

                return ret;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public long GetBrowserCacheSize()
        {
            // Adds up the same folders ClearBrowserCache empties, counting every file with no age
            // filter. It resolves the paths itself, so calling it before ClearBrowserCache
            // measures what the clear will aim at.
            long iTotalCacheSize = 0;

            List<string> list_IECachePath = GetIECachePath();
            int iIEPathCount = list_IECachePath.Count();



            for (int i = 0; i < iIEPathCount; ++i)
            {
                iTotalCacheSize += CalDirectorySize(new DirectoryInfo(list_IECachePath[i]));
            }

            List<string> list_FFCachePath = GetFirefoxCachePath();
            int iFFPathCount = list_FFCachePath.Count();

            for (int i = 0; i < iFFPathCount; ++i)
            {
                iTotalCacheSize += CalDirectorySize(new DirectoryInfo(list_FFCachePath[i]));
            }

            List<string> list_ChromeCachePath = GetChromeCachePath();
            int iChromePathCount = list_ChromeCachePath.Count();

            for (int i = 0; i < iChromePathCount; ++i)
            {
                iTotalCacheSize += CalDirectorySize(new DirectoryInfo(list_ChromeCachePath[i]));
            }

            return iTotalCacheSize;
        }
        public long GetTempFileSize()
        {
            // Measures the Temp folder that CleanTempFolder cleans, with the same seven-day rule,
            // so the figure covers the files that clean will try to delete; 0 when the folder is
            // missing.
            long iTotalCacheSize = 0;

            string strTempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Temp");
            if (Directory.Exists(strTempPath))
            {
                iTotalCacheSize = CalDirectorySize(new DirectoryInfo(strTempPath), isCheckAccessDate: true);
            }

            return iTotalCacheSize;
        }
        /// <summary>
        /// calculate directory size, and return cache size unit is (Byte)
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        public long CalDirectorySize(DirectoryInfo dirPath, bool isCheckAccessDate = false)
        {
            // Recursively sums file lengths in bytes. A file counts when isCheckAccessDate is
            // false, or when both its write and access times are more than c_AccessDate days back.
            // For example, a 100-byte file untouched for ten days plus a 50-byte file from two
            // days ago gives 150 without the flag and 100 with it.
            long lCacheFileSize = 0;
            DateTime oToday = DateTime.Now;

            try
            {
                foreach (FileInfo Fl in dirPath.GetFiles())
                {
                    TimeSpan spWrite = oToday - Fl.LastWriteTime;
                    TimeSpan spAccess = oToday - Fl.LastAccessTime;

                    if (!isCheckAccessDate || (spWrite.TotalDays > c_AccessDate && spAccess.TotalDays > c_AccessDate))
                    {
                        lCacheFileSize += Fl.Length;
                    }


                }
            }
            catch (Exception)
            {
            }
            // Subfolders are listed in a separate try, so a folder whose files cannot be listed
            // still counts its subfolders, and the reverse.
            try
            {
                foreach (DirectoryInfo directoryInfo in dirPath.GetDirectories())
                {
                    lCacheFileSize += CalDirectorySize(directoryInfo, isCheckAccessDate);
                }
            }
            catch (Exception)
            {
            }

            return lCacheFileSize;
        }
    }
}
