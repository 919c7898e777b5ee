/*
 * Static helpers for a recovery plug-in. They convert status, install-period and validation
 * strings to and from enums, delete, copy and rename files and folders, and run external tools.
 * The disk helpers write a diskpart script to a randomly named file and run DISKPART through
 * RunProcess. RunProcess and RunProcessWithoutWaiting pass the executable through ConvertPath
 * first, so placeholders and the sysnative redirect apply to every tool they launch. DeleteFolder
 * falls back to RunCommand when the managed delete throws. Each Read* method parses any casing of
 * the string its Get*String partner writes, so the pairs round-trip.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;
using System.Reflection;
using System.Management;

namespace Alririo.CareCenter.ACCRecoveryPlg
{
    /// <summary>
    /// Every member is static except ComputeMD5Hash, which needs an instance.
    /// </summary>
    public class CommUtils
    {
        /// <summary>
        /// Parses a preload status case-insensitively. Null and unknown text both give UNDEFINED,
        /// so callers cannot tell a missing value from a misspelled one.
        /// </summary>
        public static PRELOADSTATUS ReadPreloadStatus(string PreloadStatus)
        {
            if (PreloadStatus == null)
            {
                return PRELOADSTATUS.UNDEFINED;
            }

            switch (PreloadStatus.ToUpper())
            {
                case "MANAGERX_DONE":
                    return PRELOADSTATUS.MANAGERX_DONE;
                case "PRELOADRCDX_PHASE1_DONE":
                    return PRELOADSTATUS.PRELOADRCDX_PHASE1_DONE;
                case "PRELOADRCDX_PHASE2_DONE":
                    return PRELOADSTATUS.PRELOADRCDX_PHASE2_DONE;
                case "ALAUNCHX_DONE":
                    return PRELOADSTATUS.ALAUNCHX_DONE;
                default:
                    return PRELOADSTATUS.UNDEFINED;
            }
        }

        /// <summary>
        /// Writes the mixed-case form that ReadPreloadStatus accepts back; for example
        /// "PreloadRCDX_Phase1_Done" upper-cases to "PRELOADRCDX_PHASE1_DONE". UNDEFINED gives an
        /// empty string, which reads back as UNDEFINED.
        /// </summary>
        public static string GetPreloadStatusString(PRELOADSTATUS PreloadStatus)
        {
            switch (PreloadStatus)
            {
                case PRELOADSTATUS.ALAUNCHX_DONE:
                    return "AlaunchX_Done";
                case PRELOADSTATUS.MANAGERX_DONE:
                    return "ManagerX_Done";
                case PRELOADSTATUS.PRELOADRCDX_PHASE1_DONE:
                    return "PreloadRCDX_Phase1_Done";
                case PRELOADSTATUS.PRELOADRCDX_PHASE2_DONE:
                    return "PreloadRCDX_Phase2_Done";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Wipes the given disk and leaves it with one primary partition formatted with FileSystem.
        /// Every partition on the disk is lost.
        /// </summary>
        public static void CleanAndFormat(uint Disk, string FileSystem = "ntfs")
        {
            string tempfile;

            // GetRandomFileName returns a bare name, so the script is created in the current
            // directory; the loop picks again until no file by that name is there.
            do
            {
                tempfile = Path.GetRandomFileName();
            }
            while (File.Exists(tempfile));

            using (StreamWriter sw = new StreamWriter(tempfile))
            {
                sw.WriteLine("select disk " + Disk);
                sw.WriteLine("clean");
                sw.WriteLine("create partition primary");
                sw.WriteLine("format fs=" + FileSystem + " quick");
                sw.Close();
            }

            // DISKPART's exit code decides success; any nonzero code becomes an exception carrying
            // the disk number.
            if (RunProcess("DISKPART", "/s " + tempfile, true, false) != 0)
            {
                throw new Exception("Failed cleaning and formating disk " + Disk);
            }

            File.Delete(tempfile);
        }

        /// <summary>
        /// Returns the file's MD5 as 32 uppercase hex digits, or null when the name is null, empty
        /// or not an existing file.
        /// </summary>
        public string ComputeMD5Hash(string FullFileName)
        {
            if (FullFileName == null || FullFileName.Length == 0)
            {
                return null;
            }

            if (!File.Exists(FullFileName))
            {
                return null;
            }

            MD5CryptoServiceProvider objmd5 = new MD5CryptoServiceProvider();

            // FileShare.Read lets other readers keep the file open while it is hashed, and the
            // 8192-byte buffer sets the read size.
            using (FileStream sourceStream = new FileStream(FullFileName, FileMode.Open, FileAccess.Read, FileShare.Read, 8192))
            {
                objmd5.ComputeHash(sourceStream);
                sourceStream.Close();
            }

            byte[] buf = objmd5.Hash;
            StringBuilder builder = new StringBuilder();
            foreach (byte data in buf)
            {
                // X2 pads every byte to two uppercase digits, so byte 0x0A becomes "0A" and the
                // result length is always twice the hash length.
                builder.Append(string.Format("{0:X2}", data));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Replaces every character Windows forbids in a file name with the replacement. With the
        /// default space, "a:b?.txt" becomes "a b .txt".
        /// </summary>
        public static string ConvertInvalidFileName(string FileName, char replacement = ' ')
        {
            if (FileName == null)
            {
                return null;
            }

            foreach (char invalid in Path.GetInvalidFileNameChars())
            {
                FileName = FileName.Replace(invalid, replacement);
            }

            return FileName;
        }

        /// <summary>
        /// Like ConvertInvalidFileName but uses the smaller path-invalid set, so separators and the
        /// drive colon survive.
        /// </summary>
        public static string ConvertInvalidPathName(string PathName, char replacement = ' ')
        {
            if (PathName == null)
            {
                return null;
            }

            foreach (char invalid in Path.GetInvalidPathChars())
            {
                PathName = PathName.Replace(invalid, replacement);
            }

            return PathName;
        }

        /// <summary>
        /// Expands the %RELATIVE_PATH% and %APPLICATION_PATH% placeholders in any casing. The
        /// second one becomes the folder of the assembly holding this code.
        /// </summary>
        public static string ConvertPath(string PathName)
        {
            if (PathName == null)
            {
                return null;
            }

            PathName = Regex.Replace(PathName, "%RELATIVE_PATH%", ".", RegexOptions.IgnoreCase);
            PathName = Regex.Replace(PathName, "%APPLICATION_PATH%", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), RegexOptions.IgnoreCase);
            // A 32-bit process on 64-bit Windows has System32 redirected to SysWOW64. Rewriting it
            // to the sysnative alias reaches the 64-bit System32. For example,
            // "c:/windows/system32/dism.exe" becomes "c:/windows/sysnative/dism.exe". Only paths
            // that start with a drive letter are rewritten.
            if (!Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
            {
                PathName = Regex.Replace(PathName, @"^([A-Z])\:([\\\/])windows([\\\/])system32", "$1:$2windows$3sysnative", RegexOptions.IgnoreCase);
            }
            return PathName;
        }

        /// <summary>
        /// Empties the folder and keeps the folder itself. Subfolders are removed recursively
        /// first, then the top-level files. An empty string also throws ArgumentNullException.
        /// </summary>
        public static void DeleteAllFilesInFolder(string FolderPath)
        {
            if (FolderPath == null || FolderPath.Length == 0)
            {
                throw new ArgumentNullException("FolderPath", "FolderPath cannot be null or empty string.");
            }

            if (!Directory.Exists(FolderPath))
            {
                throw new DirectoryNotFoundException("The folder '" + FolderPath + "' does not exist.");
            }

            string[] folders = Directory.GetDirectories(FolderPath);

            foreach (string dir in folders)
            {
                Directory.Delete(dir, true);
            }

            string[] files = Directory.GetFiles(FolderPath);

            foreach (string file in files)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Returns true when the managed recursive delete succeeds. If that delete throws, the
        /// method tries cmd's rmdir /s /q. It then returns false when rmdir exits nonzero, and
        /// throws UnauthorizedAccessException with both messages only when cmd itself cannot run.
        /// </summary>
        public static bool DeleteFolder(string FolderPath)
        {
            if (FolderPath == null || FolderPath.Length == 0)
            {
                throw new ArgumentNullException("FolderPath", "FolderPath cannot be null or empty string.");
            }

            if (!Directory.Exists(FolderPath))
            {
                throw new DirectoryNotFoundException("The folder '" + FolderPath + "' does not exist.");
            }

            try
            {
                Directory.Delete(FolderPath, true);

                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    return (RunCommand("rmdir \"" + FolderPath + "\" /s /q") == 0);
                }
                catch (Exception ex2)
                {
                    throw new UnauthorizedAccessException(ex.Message + ". " + ex2.Message);
                }
            }
        }

        /// <summary>
        /// The '/' and ':' in a custom format are replaced by the current culture's date and time
        /// separators, so the exact text can vary by locale.
        /// </summary>
        public static string GetDateTime()
        {
            DateTime datetime = DateTime.Now;

            // "HH" is the 24-hour clock, so the timestamps sort in time order.
            return String.Format("{0:yyyy/MM/dd HH:mm:ss}", datetime);
        }

        /// <summary>
        /// Maps a path on C: to its place in the Preload OEM tree: Windows-folder paths go under
        /// $oem$\$$ and other C: paths under $oem$\$1. For example, C:\Windows\System32 becomes
        /// \Preload\$oem$\$$\System32, and C:\Temp\a becomes \Preload\$oem$\$1\Temp\a. Paths on
        /// other drives come back unchanged.
        /// </summary>
        public static string GetOEMPreloadPath(string TruePath)
        {
            if (TruePath == null)
            {
                throw new ArgumentNullException("TruePath", "TruePath cannot be null.");
            }

            // In the replacement, "$$" writes one literal '$' and "$1" inserts the captured rest
            // of the path. C:\WindowsOld fails the first pattern, because anything after "Windows"
            // must begin with a backslash, and falls through to the second.
            TruePath = Regex.Replace(TruePath, @"^C:\\Windows((\\.*)*)$", @"\Preload\$oem$$\$$$$$1", RegexOptions.IgnoreCase);
            // Runs on the output of the first replace. A path rewritten there starts with
            // "\Preload", no longer matches "^C:", and so is not rewritten twice.
            TruePath = Regex.Replace(TruePath, @"^C:((\\.*)*)$", @"\Preload\$$oem$$\$$1$1", RegexOptions.IgnoreCase);

            return TruePath;
        }

        /// <summary>
        /// Strips a leading letter and volume separator. "D:\data\x" becomes "\data\x", and a path
        /// without a drive letter is returned as is.
        /// </summary>
        public static string GetPathWithoutDiskID(string FullPath)
        {
            if (FullPath == null)
            {
                throw new ArgumentNullException("FullPath", "FullPath cannot be null.");
            }

            return Regex.Replace(FullPath, @"^[a-zA-Z]" + Path.VolumeSeparatorChar, "");
        }

        /// <summary>
        /// Copies Source into Destination recursively. When Copy is false, the whole Source tree is
        /// deleted afterwards. Destination folders are created as needed. With Overwrite false, an
        /// existing destination file makes File.Copy throw part way through.
        /// </summary>
        public static void MoveFolder(string Source, string Destination, bool Copy = true, bool Overwrite = true)
        {
            if (Source == null)
            {
                throw new ArgumentNullException("Source", "The source is null.");
            }

            if (Destination == null)
            {
                throw new ArgumentNullException("Destination", "The destination is null.");
            }

            if (!Directory.Exists(Source))
            {
                throw new DirectoryNotFoundException("The folder '" + Source + "' does not exist.");
            }

            // Both sides are compared as full paths, ignoring case, so "C:\a" and "c:\A\" count as
            // the same folder and are rejected.
            if (String.Compare(Path.GetFullPath(Source), Path.GetFullPath(Destination), true) == 0)
            {
                throw new Exception("Source folder and destination folder are the same.");
            }

            if (!Directory.Exists(Destination))
            {
                Directory.CreateDirectory(Destination);
            }

            // copy or move sub folder of the top folder
            string[] folders = Directory.GetDirectories(Source);

            foreach (string dir in folders)
            {
                // Substring keeps the separator that follows Source, so Source "C:\a" with dir
                // "C:\a\b" and Destination "D:\x" gives "D:\x/\b". Nested calls always copy, and
                // the single recursive delete at the top removes the whole tree when moving.
                MoveFolder(dir, Destination + "/" + dir.Substring(Source.Length), true, Overwrite);
            }

            // copy or move sub files of the top folder
            string[] files = Directory.GetFiles(Source);

            foreach (string file in files)
            {
                string dest = Destination + "/" + file.Substring(Source.Length);

                File.Copy(file, dest, Overwrite);
            }

            //remove the top folder
            if (Copy == false)
            {
                // Runs only after every file and subfolder has been copied, so an exception during
                // copying leaves Source intact.
                Directory.Delete(Source, true);
            }
        }

        /// <summary>
        /// Asks shutdown for a restart after Timeout seconds, adding /f when ForceRestart is set.
        /// For example, Timeout 30 with force gives "/r /t 30 /f".
        /// </summary>
        public static void Reboot(bool ForceRestart = false, uint Timeout = 0)
        {
            string arguments;

            arguments = "/r /t " + Timeout;

            if (ForceRestart)
            {
                arguments += " /f";
            }

            try
            {
                // Only a failure to start shutdown is caught, because the process is not awaited.
                // wpeutil reboot is then tried, and a failure there propagates.
                RunProcessWithoutWaiting("shutdown", arguments, true, false);
            }
            catch
            {
                RunProcessWithoutWaiting("wpeutil", "reboot", true, false);
            }
        }

        /// <summary>
        /// Starts the executable, blocks until it exits and returns its exit code. A start failure
        /// is rethrown as an Exception naming the file and arguments. A null Arguments is sent as
        /// an empty string.
        /// </summary>
        public static int RunProcess(string ExecuteFile, string Arguments = null, bool CreateNoWindow = true, bool UseShellExecute = false)
        {
            if (ExecuteFile == null || ExecuteFile.Length == 0)
            {
                throw new ArgumentNullException("ExecuteFile", "The ExecuteFile cannot be null or empty string.");
            }

            // Applied here so placeholders and the sysnative rewrite work for every tool this
            // class launches by path.
            ExecuteFile = ConvertPath(ExecuteFile);

            using (Process proc = new Process())
            {
                proc.StartInfo.CreateNoWindow = CreateNoWindow;
                proc.StartInfo.UseShellExecute = UseShellExecute;
                proc.StartInfo.FileName = ExecuteFile;
                proc.StartInfo.Arguments = Arguments ?? string.Empty;

                try
                {
                    proc.Start();
                    proc.WaitForExit();
                }
                catch (Exception ex)
                {
                    throw new Exception("Cannot run process '" + ExecuteFile + "' with arguments '" + Arguments + "'. " + ex.Message);
                }

                return proc.ExitCode;
            }
        }

        /// <summary>
        /// Starts the process and returns at once. The exit code is never read and the Process
        /// object is not disposed here. Only a start failure is reported, rethrown with the file
        /// and arguments.
        /// </summary>
        public static void RunProcessWithoutWaiting(string ExecuteFile, string Arguments = null, bool CreateNoWindow = true, bool UseShellExecute = false)
        {
            if (ExecuteFile == null || ExecuteFile.Length == 0)
            {
                throw new ArgumentNullException("ExecuteFile", "The ExecuteFile cannot be null or empty string.");
            }

            ExecuteFile = ConvertPath(ExecuteFile);

            Process proc = new Process();

            proc.StartInfo.CreateNoWindow = CreateNoWindow;
            proc.StartInfo.UseShellExecute = UseShellExecute;
            proc.StartInfo.FileName = ExecuteFile;
            proc.StartInfo.Arguments = Arguments;

            try
            {
                proc.Start();
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot run process '" + ExecuteFile + "' with arguments '" + Arguments + "'. " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the text through cmd.exe /C, so shell built-ins such as rmdir work, and returns
        /// cmd's exit code. Unlike RunProcess, the text is not passed through ConvertPath.
        /// </summary>
        public static int RunCommand(string Command, bool CreateNoWindow = true, bool UseShellExecute = false)
        {
            if (Command == null || Command.Length == 0)
            {
                throw new ArgumentNullException("Command", "The Command cannot be null or empty string.");
            }

            using (Process proc = new Process())
            {
                proc.StartInfo.CreateNoWindow = CreateNoWindow;
                proc.StartInfo.UseShellExecute = UseShellExecute;
                proc.StartInfo.FileName = "cmd.exe";
                proc.StartInfo.Arguments = "/C " + Command;
                try
                {
                    proc.Start();
                    proc.WaitForExit();
                }
                catch (Exception ex)
                {
                    throw new Exception("Cannot run command '" + Command + "'. " + ex.Message);
                }

                return proc.ExitCode;
            }
        }

        /// <summary>
        /// Joins the arguments with single spaces and adds no quoting, so any argument that
        /// contains spaces must already carry its own quotes. A null array runs DISM with no
        /// arguments.
        /// </summary>
        public static int RunDism(string[] Arguments)
        {
            return RunProcess(Config.DISM, Arguments == null ? "" : String.Join(" ", Arguments));
        }

        /// <summary>
        /// Marks a partition active through a diskpart script, like CleanAndFormat. Partition must
        /// be 1 to 128, since diskpart numbers partitions from 1. Disk defaults to 0.
        /// </summary>
        public static void SetActivePartition(uint Partition, uint Disk = 0)
        {
            string tempfile;

            if (Partition == 0 || Partition > 128)
            {
                throw new ArgumentException("Invalid partition index.", "Partition");
            }

            do
            {
                tempfile = Path.GetRandomFileName();
            }
            while (File.Exists(tempfile));

            using (StreamWriter sw = new StreamWriter(tempfile))
            {
                sw.WriteLine("select disk " + Disk);
                sw.WriteLine("select partition " + Partition);
                sw.WriteLine("active");
                sw.Close();
            }

            if (RunProcess("DISKPART", "/s " + tempfile, true, false) != 0)
            {
                throw new Exception("Failed setting disk=" + Disk + " partition=" + Partition + " active.");
            }

            File.Delete(tempfile);
        }

        /// <summary>
        /// Parses an install period case-insensitively; null and unrecognised text give UNDEFINED.
        /// </summary>
        public static INSTALLPERIOD ReadPeriod(string Period)
        {
            if (Period == null)
            {
                return INSTALLPERIOD.UNDEFINED;
            }

            switch (Period.ToUpper())
            {
                case "NO":
                    return INSTALLPERIOD.NO;
                case "WINPE":
                    return INSTALLPERIOD.WINPE;
                case "SCD_WINPE":
                    return INSTALLPERIOD.SCD_WINPE;
                case "AUDITALAUNCH":
                    return INSTALLPERIOD.AUDITALAUNCH;
                case "BEFOREOOBE":
                    return INSTALLPERIOD.BEFOREOOBE;
                case "USERALAUNCH":
                    return INSTALLPERIOD.USERALAUNCH;
                case "FIRSTBOOT":
                    return INSTALLPERIOD.FIRSTBOOT;
                case "LPCD_POSTOOBE":
                    return INSTALLPERIOD.LPCD_POSTOOBE;
                case "MULTIPLE":
                    return INSTALLPERIOD.MULTIPLE;
                default:
                    return INSTALLPERIOD.UNDEFINED;
            }
        }

        /// <summary>
        /// Each string here upper-cases to a case label in ReadPeriod, so for example "SCD_WinPE"
        /// reads back as SCD_WINPE. UNDEFINED writes an empty string and reads back unchanged.
        /// </summary>
        public static string GetPeriodString(INSTALLPERIOD Period)
        {
            switch (Period)
            {
                case INSTALLPERIOD.NO:
                    return "NO";
                case INSTALLPERIOD.WINPE:
                    return "WinPE";
                case INSTALLPERIOD.SCD_WINPE:
                    return "SCD_WinPE";
                case INSTALLPERIOD.AUDITALAUNCH:
                    return "AuditAlaunch";
                case INSTALLPERIOD.BEFOREOOBE:
                    return "BeforeOOBE";
                case INSTALLPERIOD.USERALAUNCH:
                    return "UserAlaunch";
                case INSTALLPERIOD.FIRSTBOOT:
                    return "FirstBoot";
                case INSTALLPERIOD.LPCD_POSTOOBE:
                    return "LPCD_PostOOBE";
                case INSTALLPERIOD.MULTIPLE:
                    return "Multiple";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Null gives METHOD_UNDEFINE, but an empty string is taken as METHOD_NONE, so a blank
        /// setting means "no validation" rather than an unknown method.
        /// </summary>
        public static VALIDATIONMETHOD ReadValidation(string Validation)
        {
            if (Validation == null)
            {
                return VALIDATIONMETHOD.METHOD_UNDEFINE;
            }

            switch (Validation.ToUpper())
            {
                case "METHOD_REGISTRY":
                    return VALIDATIONMETHOD.METHOD_REGISTRY;
                case "METHOD_WMI":
                    return VALIDATIONMETHOD.METHOD_WMI;
                case "METHOD_DRIVER":
                    return VALIDATIONMETHOD.METHOD_DRIVER;
                case "":
                case "METHOD_NONE":
                    return VALIDATIONMETHOD.METHOD_NONE;
                default:
                    return VALIDATIONMETHOD.METHOD_UNDEFINE;
            }
        }

        /// <summary>
        /// METHOD_UNDEFINE and any other unlisted value write an empty string, which ReadValidation
        /// parses as METHOD_NONE rather than METHOD_UNDEFINE.
        /// </summary>
        public static string GetValidationString(VALIDATIONMETHOD Validation)
        {
            switch (Validation)
            {
                case VALIDATIONMETHOD.METHOD_DRIVER:
                    return "METHOD_DRIVER";
                case VALIDATIONMETHOD.METHOD_NONE:
                    return "METHOD_NONE";
                case VALIDATIONMETHOD.METHOD_REGISTRY:
                    return "METHOD_REGISTRY";
                case VALIDATIONMETHOD.METHOD_WMI:
                    return "METHOD_WMI";
                default:
                    return string.Empty;
            }
        }
    }
}
