using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using ADCommonType;

namespace DiagnosticPlugin
{
	/// <summary>
	/// All device class are inherit from this class
	/// </summary>
	public class Device
	{
		public string m_Name = String.Empty;
		public string m_DeviceTypeForMulitDevice = String.Empty;
		public string m_Type = String.Empty;
		public string m_Manufacturer = String.Empty;
		public string m_HWIDs = String.Empty;
		
		public List<string> m_CustomizeData = new List<string> ();

		public List<TestItemFromPlugin> m_TestItemFormPluginList;

		//new added for MultiDevice
		public List<DeviceInfo> m_HWInfo;
		public ExecutionTime Etime;


		/// <summary>
		/// The constructor of device class
		/// </summary>
		public Device ()
		{
			m_HWInfo = new List<DeviceInfo> ();
			m_TestItemFormPluginList = new List<TestItemFromPlugin> ();
		}
		
		public virtual bool IsTestSupport (string testName)
		{
			return true;
		}

		/// <summary>
		/// Returns true when a key with this SystemInfoKey member name exists. result tells whether
		/// its value is exactly equal, case-sensitive.
		/// </summary>
		public bool IsFoundInBasicSysInfo (Dictionary<SystemInfoKey, string> dBasicSysInfos, string key, string value, ref bool result)
		{
			result = false;
			foreach (var iter in dBasicSysInfos) {
				if (iter.Key.ToString () == key) {
					if (iter.Value == value)
						result = true;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// SQL LIKE style, case-insensitive whole-string match: % matches any run, _ matches one
		/// character, and every other regex metacharacter is taken literally. For example, "intel%"
		/// matches "Intel(R) Wi-Fi", and "a_c" matches "ABC" but not "abbc". A null argument
		/// throws.
		/// </summary>
		public bool StringLike (string toSearch, string toFind)
		{
			toSearch = toSearch.ToLower (CultureInfo.InvariantCulture);
			toFind = toFind.ToLower (CultureInfo.InvariantCulture);
			//dont care about whether toFind have wildcard or not.
			//dont care about whether toFind have any invalid regex pattern.
			return new Regex ("\\A" + new Regex (@"\.|\$|\^|\{|\[|\(|\||\)|\*|\+|\?|\\")
				.Replace (toFind, ch => @"\" + ch).Replace ('_', '.').Replace ("%", ".*") + "\\z", RegexOptions.Singleline)
					  .IsMatch (toSearch);
		}

		/// <summary>
		/// Same contract as IsFoundInBasicSysInfo, but against m_HWInfo: only the first entry with
		/// the key is tested, and the match uses StringLike.
		/// </summary>
		public bool IsFoundInDeviceInfo (string key, string value, ref bool result)
		{
			result = false;
			foreach (var iter in m_HWInfo) {
				if (iter.m_key.ToString () == key) {
					if (StringLike (iter.m_value, value))
						result = true;
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// If all property are true, return true;
		/// </summary>
		public bool AndCheck (List<InExProperty> lANDInExList, Dictionary<SystemInfoKey, string> dBasicSysInfos)
		{
			foreach (var andItem in lANDInExList) {
				bool bFound = false;//found in the key or not
				bool bSame = IsFoundInBasicSysInfo (dBasicSysInfos, andItem.m_Key, andItem.m_Value, ref bFound);
				// A key found in the system info with a different value fails the whole AND. Only
				// a key absent there falls through to the device's own hardware info.
				if (bFound == false) {
					if (bSame) {//same but found nothing.
						return false;
					} else {
						bSame = IsFoundInDeviceInfo (andItem.m_Key, andItem.m_Value, ref bFound);
						if (bFound == false) {
							if (bSame) {
								return false;
							}
							// A key missing from both sources is only logged, so the term counts
							// as satisfied and a misspelt key never fails the check.
							LogDebug.Log.e ("Device.AndCheck: inEx_and.m_Key(" + andItem.m_Key + ") not found! Maybe config error!");
						}
					}
				}
			}
			return true;
		}

		public bool OrCheck (List<LogicInExProperty> lORInExList, Dictionary<SystemInfoKey, string> dBasicSysInfos)
		{
			bool bResult = false;
			// The first OR branch whose AND terms pass and whose nested rule exists wins. An empty
			// list yields false.
			foreach (var orItem in lORInExList) {
				// xyz | qwe => inList = false 
				// xyz | qwe | key => inList = true   (Exclude)   => not exist
				// xyz | qwe | key => inList = false  (Include)   => exist
				if (AndCheck (orItem.m_ANDInExPropertyList, dBasicSysInfos)) {//&& logic
					bResult = InExCheckExist (orItem.m_InExclusion, dBasicSysInfos);
					if (bResult == true)
						break;
				}
			}
			return bResult;
		}


		/// <summary>
		/// true => exist, false => not exist
		/// if there is nothing to check, return true
		/// </summary>
		public bool InExCheckExist (InExclusion inExclusion, Dictionary<SystemInfoKey, string> dBasicSysInfos)
		{
			// No rules means supported, so an exclusion with no OR terms excludes nothing.
			if (inExclusion == null || inExclusion.m_ORInExclusionList == null || inExclusion.m_ORInExclusionList.Count == 0)
				return true;
			bool bResult = OrCheck (inExclusion.m_ORInExclusionList, dBasicSysInfos);
			if (inExclusion.m_IsInclude) {
				//include
				return bResult;
			} else {
				//exclude
				return !bResult;
			}
		}

		/// <summary>
		/// verify whether the Device is supported according to the external config file
		/// </summary>
		public bool IsDeviceCheckSupport (Dictionary<SystemInfoKey, string> dBasicSysInfos, string testItem, ref string errorMessage)
		{
			errorMessage = String.Empty;
			ExternalConfigParser ext = ExternalConfigParser.GetInstance ();
			// The config is reloaded on every call.
			ext.LoadConfig ();
			foreach (var inExConfig in ext.m_InExclusionConfigList) {
				if (inExConfig.m_DeviceType == m_Type) {//find DEVICE
					foreach (var deviceCheck in inExConfig.m_DeviceCheckList) {
						//contains = if some device has multi-test item, only one is considered.
						if (deviceCheck.m_TestItem.Contains(testItem) && InExCheckExist (deviceCheck.m_InExclusion, dBasicSysInfos)) {
							foreach (var inventory in deviceCheck.m_InventoryList) {
								bool bFound = false;//found in the key or not
								// An inventory key fails only when it is present with a
								// non-matching value. Both sources are checked, and a mismatch in
								// either one fails.
								if (IsFoundInBasicSysInfo (dBasicSysInfos, inventory.m_Key, inventory.m_Value, ref bFound) && !bFound) {
									errorMessage = deviceCheck.m_FailMessage;
									return false;
								}
								if (IsFoundInDeviceInfo (inventory.m_Key, inventory.m_Value, ref bFound) && !bFound) {
									errorMessage = deviceCheck.m_FailMessage;
									return false;
								}
								//continue to do the other comparision
							}
						}
					}
				}
			}
			return true;
		}

		public static string GetHardwareID (string m_ModelName)
		{
			return String.Empty;
		}

		public void GenerateDeviceTypeForMulitDevice (int count)
		{
			// For example, type "Disk", count 2 and name "SSD" give "Disk(2): SSD".
			m_DeviceTypeForMulitDevice = String.Format ("{0}({1}): {2}", m_Type, count, m_Name);
		}

		public static string GetModleNameFromDeviceTypeForMulitDevice (string DeviceTypeForMulitDevice)
		{
			try {
				string[] Separator = { ": " };
				// Only the text between the first and second ": " is returned, so a name
				// containing ": " comes back cut short. No separator, or null input, gives an
				// empty string.
				string[] DeviceTypeArray = DeviceTypeForMulitDevice.Split (Separator, StringSplitOptions.None);

				if (DeviceTypeArray.Length > 1) {
					return DeviceTypeArray [1];
				} else {
					return String.Empty;
				}
					
			} catch (Exception e) {
				LogDebug.Log.e ("GetModleNameFromDeviceTypeForMulitDevice()", e);
				return String.Empty;
			}
		}
	}
}
