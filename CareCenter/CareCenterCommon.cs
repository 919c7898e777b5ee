/*
 * Holds values shared across the application: static start and load timestamps, the application
 * name, two fixed GUID strings, a pipe key and two integer codes, plus per-instance section and
 * key names.
 */
using System;

namespace Alririo.CareCenter.CareCenter
{
    public class CareCenterCommon
    {
        public static DateTime m_ACCStartTime;
        public static DateTime m_ACCLoadedTime;
        public static string APPLICATIONNAME = "Alririo Care Center";
        public const string INSTANCEMUTEXGUID = "{B7DFD44E-D4BE-4DCB-A772-82F6728175A0}";
        public const string INSTANCEMUTEXGUID_ACtC = "{2479B366-F310-4357-B6A5-29DFF66B8057}";
        public static string NAMEPIPE_KEY = "CareCenter";
        public static int GAKey = 1;
        public static int CloseCodebyNamePipe = -1025;

        #region GAKey List
        /// <summary>
        /// These names are instance fields, so reading them needs a CareCenterCommon object, unlike
        /// the statics above.
        /// </summary>
        public string m_strSection = "Main";
        public string m_strKey_AutoUpdate = "AutoUpdate";
        public string m_strSection_GA = "GA";
        public string m_strKey_GASend = "SendUserData";
        public string m_strKey_FirstLaunch = "FisrtLaunch";
        #endregion GAKey List
    }
}
