/*
 * Collects the distinct user names that own running explorer.exe processes. It finds them with a
 * WMI query on Win32_Process and calls GetOwner on each result. The names go into a static list
 * that all instances share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Alririo.CareCenter.ACCRecoveryPlg
{
    public class DetectExplorer
    {
        /// <summary>
        /// Static, so every instance sees the same list. Each DetectExplorerOwner call clears it
        /// and then replaces it.
        /// </summary>
        public static List<string> ProcessUsers = new List<string>();
        public string CurrentUserName = Environment.UserName;

        #region DetectExplorerOwner
        public List<string> DetectExplorerOwner()
        {
            ProcessUsers.Clear();

            try
            {
                SelectQuery sQuery = new SelectQuery("SELECT * FROM Win32_Process WHERE Name = 'explorer.exe'");
                ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(sQuery);

                foreach (ManagementObject oReturn in moSearcher.Get())
	            {
                    // GetOwner fills this array with the owner's user name at index 0 and its
                    // domain at index 1.
                    string[] stringowner = new string[2];

                    //get the ‘owner’ of the process 
                    oReturn.InvokeMethod("GetOwner", stringowner);

                    ProcessUsers.Add(stringowner[0]);
                }
                // Two explorer.exe processes for one user give that user only one entry here.
                ProcessUsers = ProcessUsers.Distinct().ToList();
            }
            catch
            {
                // On any exception the list ends up holding one null entry, because the elements
                // of a new string array start as null.
                ProcessUsers.Clear();
                string[] stringowner = new string[2];
                ProcessUsers.Add(stringowner[0]);
            }
            
            return ProcessUsers;
        }
        #endregion
    }
}
