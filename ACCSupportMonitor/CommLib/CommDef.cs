/*
 * Collects the file, folder and registry locations used by the registration code, and works out
 * the OEM brand name that many of these paths contain. Every static readonly field is set by the
 * type initializer in the order it appears. As a result, the first use of any CommDef member runs
 * GetBrand, which may read the registry and query WMI, before any path exists. Most file paths
 * build on _ProgramDataRegistrationPath. DBPath and DBPath_Agent build their log folders on first
 * use, create them, and keep the result in private static strings.
 */
using System;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.ServiceModel;
using Microsoft.Win32;

namespace CommLib
{
	/// <summary>
	/// CheckBrand maps the registry text "1" and "2" to the members with those numbers; every other
	/// value, or no value, ends at 0.
	/// </summary>
	public enum BrandSetting
	{
		Brand_Alririo      = 0,
		Brand_Gateway   = 1,
		Brand_Founder   = 2,
	};

	/// <summary>
	/// Only static members are used; the public constructor makes an instance that holds no state.
	/// </summary>
	public class CommDef
	{
        public const string ImportCert = "ImportCert";
        public const string ImportCertResult = "ImportCertResult";

        // Path...
        public static readonly string _ProgramDataPath						= Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        /// <summary>
        /// This line depends on _ProgramDataPath being declared above it, because static fields
        /// initialize top to bottom; if the two were swapped, this concatenation would see null and
        /// produce a path starting with \OEM\ instead of the ProgramData folder. If GetBrand
        /// returns X, the folder is &lt;CommonApplicationData&gt;\OEM\X Registration.
        /// </summary>
        public static readonly string _ProgramDataRegistrationPath			= _ProgramDataPath + @"\OEM\" +  CommDef.GetBrand() + " Registration";								// C:\ProgramData\OEM\...
        public static readonly string _GeographicRegionPath					= _ProgramDataRegistrationPath + @"\GeographicRegion";					// C:\ProgramData\OEM\...\GeographicRegion
        public static readonly string _NoNeedSendOOBEFile                   = _ProgramDataRegistrationPath + @"\NoNeedSendOOBE.dat";
        public static readonly string _RegisterSuccessFile					= _ProgramDataRegistrationPath + @"\RegisterSuccess.dat";
        public static readonly string _DoNotRemindMeFile					= _ProgramDataRegistrationPath + @"\DoNotRemindMe.dat";
        public static readonly string _OOBE_V3_SuccessFile                  = _ProgramDataRegistrationPath + @"\OOBE_V3_SuccessFile.dat";

        /// <summary>
        /// These are fixed folder names; unlike _ProgramDataRegistrationPath, they don't depend on
        /// what GetBrand returns.
        /// </summary>
        public static readonly string _AlririoRegistration						= "Alririo Registration";
        public static readonly string _GatewayRegistration					= "Gateway Registration";
        public static readonly string _CalmelixBellRegistration              = "Calmelix Bell Registration";

        public static readonly string _SerialNumberFile						= _ProgramDataRegistrationPath + @"\SerialNumber.xml";
        public static readonly string _GREGUATEnableFile					= _ProgramDataRegistrationPath + @"\GREGUATEnable.dat";
        public static readonly string _GREG_WS_URL							= _ProgramDataRegistrationPath + @"\GREG_WS_URL.xml";
        public static readonly string _ReserveUserData						= _ProgramDataRegistrationPath + @"\ReserveUserData.dat";
        public static readonly string RegistrationDataXml					= _ProgramDataRegistrationPath + @"\RegistrationData.xml";

        /// <summary>
        /// The path is resolved once, at type initialization, from the profile of the account
        /// running the process, so code running under a service account gets that account's
        /// profile.
        /// </summary>
        public static readonly string _AESpace								= Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\AppData\Local\Packages\AlririoIncorporated.AlririoExplorer_48frkmn4z8aw4\LocalState";
        public static readonly string _AE_NoNeedSendOOBEFile                = _AESpace + @"\NoNeedSendOOBE.dat";

		/// <summary>
		/// Each of these files has a counterpart with the same name under the system directory's
		/// oobe\Info folder, defined below; there the session key file is spelled in lower case.
		/// </summary>
		public static readonly string _OOBE_Timestamp_InProgramData			= _ProgramDataRegistrationPath + @"\timestamp.blob";
		public static readonly string _OOBE_SessionKey_InProgramData		= _ProgramDataRegistrationPath + @"\SessionKey.blob";
		public static readonly string _OOBE_Userdata_InProgramData			= _ProgramDataRegistrationPath + @"\userdata.blob";
		public static readonly string _OOBE_Userchoices_InProgramData		= _ProgramDataRegistrationPath + @"\userchoices.xml";

        public static readonly uint _CloseSendingDialog = 1234;
		public static readonly string _OOBE_Timestamp_InSystem32 = Environment.SystemDirectory + @"\oobe\Info\timestamp.blob";
		public static readonly string _OOBE_SessionKey_InSystem32 = Environment.SystemDirectory + @"\oobe\Info\sessionkey.blob";
		public static readonly string _OOBE_Userdata_InSystem32 = Environment.SystemDirectory + @"\oobe\Info\userdata.blob";
		public static readonly string _OOBE_Userchoices_InSystem32 = Environment.SystemDirectory + @"\oobe\Info\userchoices.xml";

        public static readonly string _OOBE_Log_InProgramData = _ProgramDataRegistrationPath + @"\V3_ReturnCode.log";

        public static readonly string _OOBE_Checkbox_InProgramData = _ProgramDataRegistrationPath + @"\Checkbox.xml";

		public static readonly string _OOBE_Checkbox_InSystem32 = Environment.SystemDirectory + @"\oobe\Info\Checkbox.xml";

		public static readonly string PRODUCT_NAME = "Registration";

        // Forgot password web page path...
        public static readonly string _ForgotPassword       = _ProgramDataRegistrationPath + @"\GREG_ForgettenPasswordURL.xml";
		// User registry key
		public static readonly string _UserRegistryPath		= @"Software\OEM\Registration";
		public static readonly string _DoNotRemindMeKey		= "DoNotRemindMeValue";
		public static readonly string _BootTime				= "BootTime";

		public static readonly string _LogPath = _ProgramDataRegistrationPath + @"\Log";
		/// <summary>
		/// This is the cache for DBPath; an empty string means the log folder has not been resolved
		/// yet.
		/// </summary>
		private static string strRetPath = string.Empty;

		/// <summary>
		/// Returns _LogPath and creates the folder only on the first call; later calls return the
		/// cached string without checking that the folder still exists. Directory.CreateDirectory
		/// also creates any missing parents, such as the brand Registration folder.
		/// </summary>
		public static string DBPath()
		{
			if( string.IsNullOrEmpty( strRetPath ) )
			{
				strRetPath = _LogPath;

				if( false == Directory.Exists( strRetPath ) )
				{
					Directory.CreateDirectory( strRetPath );
				}
				return strRetPath;
			}
			else
			{
				return strRetPath;
			}
		}

        private static readonly string _LogPath_Agent = @"\OEM\Registration\Log";
        private static string strRetPath_Agent = string.Empty;

        /// <summary>
        /// Builds &lt;CommonApplicationData&gt;\OEM\Registration\Log, which leaves out the brand,
        /// unlike DBPath, so the two methods can point at different folders; it caches the result
        /// in strRetPath_Agent the same way.
        /// </summary>
        public static string DBPath_Agent()
        {
            if (string.IsNullOrEmpty(strRetPath_Agent))
            {
                strRetPath_Agent = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                strRetPath_Agent += _LogPath_Agent;

                if (false == Directory.Exists(strRetPath_Agent))
                {
                    Directory.CreateDirectory(strRetPath_Agent);
                }
                return strRetPath_Agent;
            }
            else
            {
                return strRetPath_Agent;
            }
        }

        /// <summary>
        /// This value name differs from _RegKey_Log, which is the name CommFunc.IsLogEnabled
        /// actually reads.
        /// </summary>
        public static readonly string RegistryName_LogEnabled = "LogEnabled";
        public static readonly string _RegPath_Log = @"Software\OEM\Registration\Log";
        public static readonly string _RegPath = @"Software\OEM\Registration";
        /// <summary>
        /// The Wow6432Node form is the 32-bit registry view, which CheckBrand reads when the native
        /// key gives no value.
        /// </summary>
        public static readonly string _RegPath_WOW64 = @"Software\Wow6432Node\OEM\Registration";

        public static readonly string _RegPath_Log_Agent = @"Software\OEM\Registration\Log";
        public static readonly string _RegPath_Agent = @"Software\OEM\Registration";
        public static readonly string _RegPath_WOW64_Agent = @"Software\Wow6432Node\OEM\Registration";
        public static readonly string _RegPath_Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// GetExecutingAssembly returns the assembly that contains CommDef, so the icons are looked
        /// for next to that library file, not necessarily next to the running executable.
        /// </summary>
        public static readonly string _AppIcon_A = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\app_icon_a.ico";
        public static readonly string _AppIcon_G = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\app_icon_g.ico";
        public static readonly string _AppIcon_P = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\app_icon_p.ico";

        /// <summary>
        /// RegPath names the Wow6432Node key and RegPath86 the plain key.
        /// </summary>
        public static readonly string RegPath = @"SOFTWARE\Wow6432Node\OEM\Registration";
        public static readonly string RegPath86 = @"SOFTWARE\OEM\Registration";
        public static readonly string _RegKey_Brand = "Brand";
        public static readonly string _RegKey_Log = "EnableLog";
        public static readonly string _RegKey_ConSvcReadyState = "_RegKey_ConSvcReadyState";

		/// <summary>
		/// Returns a normalized brand: "Alririo", "Gateway" or "Calmelix Bell" if the source
		/// contains that word in any case; otherwise the raw text, which may be "". It never
		/// throws, since every failure falls through to the next source.
		/// </summary>
		public static string GetBrand()
		{
			// brand stays empty until a source yields a non-empty string; each later source runs
			// only while it is still empty.
			string brand = "";
			RegistryKey myKey = null;

			string productPath = @"SOFTWARE\OEM\Metadata";

			string productPath86 = @"SOFTWARE\OEM\Metadata";

			string productPath_x86 = @"SOFTWARE\Wow6432Node\OEM\Metadata";

			string productKey = @"Brand";

			try
			{
				// OpenSubKey returns null for a missing key, so GetValue then throws and the catch
				// leaves brand empty for the next source.
				myKey = Registry.LocalMachine.OpenSubKey(productPath, false);
				object b = myKey.GetValue(productKey);
				myKey.Close();
				// Only string values count; a numeric Brand value is ignored here.
				if (null != b && b is string)
				{
					brand = (string)b;
				}
			
			}
			catch (Exception ex)
			{
				ex.ToString();
			}

			if (String.IsNullOrEmpty(brand))
			{
				try
				{
					myKey = Registry.LocalMachine.OpenSubKey(productPath86, false);
					object b = myKey.GetValue(productKey);
					myKey.Close();
					if (null != b && b is string)
					{
						brand = (string)b;
					}

				}
				catch
				{

				}
			}
			if (String.IsNullOrEmpty(brand))
			{
				try
				{
					// The third source is the 32-bit registry view of the Metadata key.
					myKey = Registry.LocalMachine.OpenSubKey(productPath_x86, false);
					object b = myKey.GetValue(productKey);
					myKey.Close();
					if (null != b && b is string)
					{
						brand = (string)b;
					}

				}
				catch
				{

				}
			}
			if (String.IsNullOrEmpty(brand))
			{
				try
				{
					// WMI is queried only when all the registry reads above gave nothing.
					System.Management.ManagementObjectSearcher winmgmtSearcher = new System.Management.ManagementObjectSearcher("select * from Win32_ComputerSystem");   // Win32_ComputerSystem

					// Each returned object overwrites brand, so with several results the last one
					// that has a Manufacturer wins.
					foreach (System.Management.ManagementObject queryObj in winmgmtSearcher.Get())
					{
						try
						{
							if (queryObj.GetPropertyValue("Manufacturer") != null)
							{
								brand = queryObj["Manufacturer"].ToString();
							}
						}
						catch
                        { }

						brand = (brand == null) ? "" : brand;
					}
					winmgmtSearcher.Dispose();
				}
				catch (Exception)
				{
					// A WMI failure resets brand to empty even if an earlier loop pass had already
					// set it.
					brand = "";
				}
			}

			// The tests run in this order on invariant-culture lowercase text, so the result
			// doesn't vary with the machine's locale. A manufacturer string containing two known
			// words maps to the one tested first, and an unmatched string is returned with its
			// original case.
			if (brand.ToLower(CultureInfo.InvariantCulture).Contains("alririo"))
				return "Alririo";

			if (brand.ToLower(CultureInfo.InvariantCulture).Contains("gateway"))
				return "Gateway";

			if (brand.ToLower(CultureInfo.InvariantCulture).Contains("calmelix bell"))
				return "Calmelix Bell";

			return brand;
		}


        /// <summary>
        /// The Guid is parsed from 32 hex digits without hyphens; a malformed literal would throw
        /// during type initialization and make every CommDef member unusable.
        /// </summary>
        public static readonly Guid MigGUID = new Guid("7E9A116996CA4fc89A325F7B3957806C");
        public static readonly string ForbiddenRollbackGUID = "7F6365CA-EEF0-4465-91D3-1EB847B2DE72";
        public static readonly int MANAGED_PC_MAX = 40;
        public CommDef()
		{
		}

        /// <summary>
        /// These are bare file names; the folder they belong to is not part of the array.
        /// </summary>
        public static readonly string[] MigFiles = { "General.db", "SysPolicyProfile.xml", "TaskScheduler.xml" };

		private static string strMigTmpPath = string.Empty;
	}
}
