using System;
using System.Globalization;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// Helpers of the analytics clients.
    /// </summary>
    public class Tools
    {
        private readonly ReadWriteIni _ini = new ReadWriteIni();

        /// <summary>
        /// The custom value sent with a hit: brand and model, only when the user agreed to send
        /// user data ([GA] SendUserData=true); "" otherwise.
        /// </summary>
        public string UserInfoHandle()
        {
            if (!_ini.GetIni("GA", "SendUserData", ReadWriteIni.IniLocation.Auto).Equals("true"))
            {
                return string.Empty;
            }
            return CheckEnvironment.Instance.CheckBrand() + "_" + CheckEnvironment.Instance.CheckModelTypeStr();
        }

        /// <summary>True the first time the program is launched for this user, as [GA] FisrtLaunch records.</summary>
        public bool CheckFirstLaunch()
        {
            if (_ini.GetIni("GA", "FisrtLaunch", ReadWriteIni.IniLocation.Auto).Equals("false"))
            {
                return false;
            }
            _ini.WriteIni("GA", "FisrtLaunch", "false", ReadWriteIni.IniLocation.Auto);
            return true;
        }

        /// <summary>The ISO code of the user's country, e.g. "US".</summary>
        public static string GetCountry()
        {
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }

        /// <summary>The ISO code of the UI language, e.g. "en".</summary>
        public static string GetLanguage()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        public static string GetOS()
        {
            return OSVersion.Instance.GetOSVersion().ToString();
        }

        /// <summary>The machine's serial number (WMI Win32_ComputerSystemProduct), "" when unknown.</summary>
        public static string getSN()
        {
            string serial = "";
            try
            {
                HardwareDeviceManager.Get_WMI_Info("select * from Win32_ComputerSystemProduct", "IdentifyingNumber", ref serial);
            }
            catch (Exception e)
            {
                LogDebug.Log.e("[Tools] getSN()", e);
            }
            return serial;
        }

        public static string GetBrand()
        {
            return CheckEnvironment.Instance.CheckBrand();
        }

        public static bool NetworkExist()
        {
            return NetWorkStatus.IsNetworkAvailable(0, false);
        }

        /// <summary>The analytics domain hash of a host name.</summary>
        public string domainhash(string domain)
        {
            return new Analytics().domainhash(domain);
        }
    }
}
