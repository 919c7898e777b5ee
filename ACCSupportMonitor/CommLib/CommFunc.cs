/*
 * Reads brand and integer settings from the local-machine registry and writes optional log lines.
 * Registry reads try the native key first and then the Wow6432Node view, and any registry error is
 * swallowed into a default: BrandSetting value 0, or -1. WriteLog checks IsLogEnabled on every
 * call. It then appends to a per-user text file in a CommDef log folder while holding a named
 * mutex, so processes using that name don't interleave their writes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Management;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Threading;
using Microsoft.Win32;

namespace CommLib
{
	public class CommFunc
	{
		private static string strMachineUUID = string.Empty;

		/// <summary>
		/// Maps the numeric Brand registry value to BrandSetting: "1" gives Gateway, "2" gives
		/// Founder, and anything else, a missing value or an error gives Alririo. bConsole only
		/// selects which key-name constants are used, and both sets currently hold the same paths.
		/// </summary>
		public static BrandSetting CheckBrand( bool bConsole )
		{
            BrandSetting Brand = BrandSetting.Brand_Alririo;
            string strReg86 = string.Empty;
            string strReg = string.Empty;
            if (bConsole)
            {
                strReg = CommDef._RegPath;
                strReg86 = CommDef._RegPath_WOW64;
            }
            else
            {
                strReg = CommDef._RegPath_Agent;
				strReg86 = CommDef._RegPath_WOW64_Agent;
            }
			
			object objBrand = null;

			try
			{
				// A missing key gives null, so GetValue throws and objBrand stays null, which
				// triggers the 32-bit view lookup below.
				RegistryKey reg = Registry.LocalMachine.OpenSubKey( strReg, false );
				objBrand = reg.GetValue( CommDef._RegKey_Brand );
                reg.Close();
			}
			catch
			{
				objBrand = null;
			}

            try
            {
                // The fallback runs only when the native key gave nothing, not when it held an
                // unexpected value.
                if (objBrand == null)
                {
					RegistryKey reg86 = Registry.LocalMachine.OpenSubKey(strReg86, false);
                    objBrand = reg86.GetValue(CommDef._RegKey_Brand);
					reg86.Close();
                }
            }
            catch
            {
                objBrand = null;
            }
			
			try
			{
				if (objBrand != null)
				{
					// ToString makes a numeric 1 and the string "1" compare the same; the match is
					// exact, so " 1" or "01" fall to the default.
					string BrandName = objBrand.ToString();
					
					if (BrandName.Equals("1"))
					{
						Brand = BrandSetting.Brand_Gateway;
					}
					else if (BrandName.Equals("2"))
					{
						Brand = BrandSetting.Brand_Founder;
					}
					else
					{
						Brand = BrandSetting.Brand_Alririo;
					}
				}
			}
			catch
			{
			}

			return Brand;
		}

        /// <summary>
        /// Turns CheckBrand's result into a fixed company string; bConsole is passed through only
        /// to choose the registry paths.
        /// </summary>
        public static string GetBrandCompanyString(bool bConsole)
		{
            BrandSetting Brand = CheckBrand(bConsole);
			string CompanyString = string.Empty;

			switch( Brand )
			{
			case BrandSetting.Brand_Alririo		:	CompanyString = "Alririo Incorporated";	break;
			case BrandSetting.Brand_Gateway		:	CompanyString = "Gateway Incorporated";	break;
			case BrandSetting.Brand_Founder		:	CompanyString = "Founder Incorporated";	break;
			default								:	CompanyString = "Alririo Incorporated";	break;
			}

			return CompanyString;
		}

		/// <summary>
		/// Returns the int stored under key, or -1 when the key is missing, the value is absent or
		/// not an int, or any error occurs. A QWORD is boxed as long and fails the int test. A
		/// stored -1 can't be told apart from these cases.
		/// </summary>
		public static int GetLocalMachineRegistry_Int(string KeyPath, string KeyPath86, string key)
		{
			try
			{
				RegistryKey myKey = Registry.LocalMachine.OpenSubKey(KeyPath, false);
				if (null == myKey)
				{
					// KeyPath86 is tried only when KeyPath itself is missing; a present key
					// without the value returns -1 without trying KeyPath86.
					myKey = Registry.LocalMachine.OpenSubKey(KeyPath86, false);
				}
				if (null != myKey)
				{
					object b = myKey.GetValue(key);
					if (null != b && b is int)
					{
						myKey.Close();
						return (int)b;
					}
				}
				return -1;
			}
			catch
			{
				return -1;
			}
		}

        private static void WriteLog(int lvl, bool isConsole, string szLog)
        {
            if (IsLogEnabled(isConsole) == true)
            {
                // A named mutex is visible across processes, so every writer using this name takes
                // turns appending.
                const string MUTEX_NAME = @"SMBITApplication-8DB869EA-3068-4e1f-A494-DD8BB0B2E7CE";

                string LogPath = string.Empty;
                if (isConsole)
                {
                    // The file name includes Environment.UserName, so each account writes its own
                    // file in the shared folder.
                    LogPath = Path.Combine(CommDef.DBPath(), Environment.UserName + "_CommLib.txt");
                }
                else
                {
                    LogPath = Path.Combine(CommDef.DBPath_Agent(), Environment.UserName + "_CommLib.txt");
                }

                string strLevel = string.Empty;
                // Levels are 0 info, 1 warning, 2 error and 3 exception; any other number logs as
                // info. The labels are padded to one width so the columns line up.
                switch(lvl)
                {
                case 3:
                    strLevel = "[Exception]";
                    break;
                case 2:
                    strLevel = "[Error    ]";
                    break;
                case 1:
                    strLevel = "[Warning  ]";
                    break;
                case 0:
                default:
                    strLevel = "[Info     ]";
                    break;
                }

                using(var m_Mutex = new Mutex(false/*Not initial*/, MUTEX_NAME))
                {
                    m_Mutex.WaitOne();
                    try
                    {
                        using( StreamWriter w = File.AppendText(LogPath) )
                        {
                            // Invariant formatting keeps the timestamp layout independent of
                            // locale; FFFFFFF prints up to seven fraction digits and drops
                            // trailing zeros.
                            string szLog2 = string.Format("{0}[{1}] {2}", strLevel, DateTime.Now.ToString("MM/dd/yyyy,HH:mm:ss.FFFFFFF", DateTimeFormatInfo.InvariantInfo), szLog);
                            w.WriteLine(szLog2);
                        }
                    }
                    catch{}

                    // Write failures are swallowed above, so the mutex is still released when the
                    // append fails.
                    m_Mutex.ReleaseMutex();
                }
            }
        }

        private static bool IsLogEnabled(bool isConsole)
        {
            bool bRet = false;
            try
            {
				RegistryKey myKey;
				if (isConsole)
				{
					myKey = Registry.LocalMachine.OpenSubKey(CommDef._RegPath_Log, false);
				}
				else
				{
					myKey = Registry.LocalMachine.OpenSubKey(CommDef._RegPath_Log_Agent, false);
				}

				// Logging is on only when EnableLog reads exactly "1", as a string or as the
				// number 1. A missing key or value throws on the null and leaves bRet false.
				if (0 == myKey.GetValue(CommDef._RegKey_Log).ToString().CompareTo("1"))
                {
                    bRet = true;
                }

                myKey.Close();
            }
            catch { }

            return bRet;
        }
	}
}
