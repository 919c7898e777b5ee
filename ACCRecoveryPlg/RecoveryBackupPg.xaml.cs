/*
 * A WPF page offering four backup actions: rebooting into the advanced startup options, opening
 * the Windows backup settings, running the system image wizard, and copying the driver folder to a
 * folder the user picks. Each click handler except the reboot first reports an analytics event
 * through _pRecoveryManager.gaSend. Long-running work goes to a worker thread, and any UI change
 * from there is marshalled back through the Dispatcher. The driver copy depends on the first
 * Loaded event: BackupLoaded starts a WMI lookup of optical drives and counts the source files.
 * BackupDrvBtn_Click then rejects an optical target, starts ThreadToCopyFunction and shows a
 * progress dialog that recursiveCopy updates. The flag bContinueToCopy, the counters and DrvProg
 * are shared between the UI thread and the copy thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Reflection;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCUIElements;
using LogDebug;

namespace Alririo.CareCenter.ACCRecoveryPlg
{
    /// <summary>
    /// Interaction logic for "RecoveryBackupPg.xaml"
    /// </summary>    
    public partial class RecoveryBackupPg : PageControl
    {
        /// <summary>
        /// Makes BackupLoaded do its work only once, even when Loaded fires again after the page is
        /// re-added to a panel.
        /// </summary>
        private bool _bInitialLoaded = false;
        /// <summary>
        /// Popup texts filled by GetMUI and used by AboutBackup_Click; they stay empty if the
        /// resource lookup fails before reaching them.
        /// </summary>
        private string _strPopupTitleText = "";
        private string _strPopupContentText = "";
        private string _strProductName = "";
        private string _strPopupBtnText = "";
        /// <summary>
        /// Section and key under which RecoveryDriveBtn_Click records "DONE" before opening the
        /// backup settings.
        /// </summary>
        private string strIniSection = "BackupNotify";
        private string strIniKey = "NotifyCreateDFB";
        private ReadWriteIni _iniSetConfig = new ReadWriteIni();

        private RecoveryManager _pRecoveryManager;
        /// <summary>
        /// Drive values from the Win32_CDROMDrive query, such as "D:", filled on a background
        /// thread and compared against the first two characters of the chosen path.
        /// </summary>
        private List<string> lstr_CDROM = new List<string>();
        /// <summary>
        /// Number of files under DrvSourceFolder, all subfolders included, counted once on first
        /// load; it stays 0 if the folder is missing or the count fails.
        /// </summary>
        private int _intCopyingTotal = 0;
        /// <summary>
        /// Files copied so far; reset at the start and end of each copy and shown as
        /// "current/total".
        /// </summary>
        private int _intCopyingCurrent = 0;
        private bool _bInitialCopy = true;
        /// <summary>
        /// Progress control for the current copy; it is created before the copy thread starts,
        /// because recursiveCopy's dispatched updates call it.
        /// </summary>
        private DriverCopyControl DrvProg;
        /// <summary>
        /// Destination chosen in the folder dialog; the copy thread appends a backslash to it.
        /// </summary>
        private string strCopyTo = "";
        /// <summary>
        /// Checked each time recursiveCopy is entered, so clearing it stops the walk at the next
        /// directory rather than mid-directory.
        /// </summary>
        private bool bContinueToCopy = true;
        /// <summary>
        /// Holds the most recently started worker for the recovery drive or system image action.
        /// </summary>
        public System.Threading.Thread currentOther;
        private string BackuptoolPath = @"C:\OEM\Tools\BackupTool\FactoryDefaultBackupTool.exe";
        /// <summary>The drivers and applications the driver backup copies.</summary>
        public static string DrvSourceFolder = @"C:\OEM\CaringCenter\DRV";
         public RecoveryBackupPg(RecoveryManager recoveryManager)
        {
            // GetMUI must run after InitializeComponent because it writes into the named text
            // blocks that InitializeComponent creates.
            LoadResource();
            InitializeComponent();
            GetMUI();
            // The manager must be set before any button handler runs, since every click handler
            // reports through _pRecoveryManager.gaSend.
            _pRecoveryManager = recoveryManager;          
        }
        /// <summary>
        /// Makes this page the only child of the panel returned by the previous control's
        /// GetUIComponent; it returns false if there is no previous control or that component is
        /// not a Panel.
        /// </summary>
        public override bool ShowPage()
        {     
            if (_pPrevious == null)
            {
                return false;
            }
            Panel thisParent = _pPrevious.GetUIComponent() as Panel;
            if (thisParent == null)
            {
                return false;
            }
            thisParent.Children.Clear();
            thisParent.Children.Add(this);
            return true;
        }
        private void AdvancedRecoveryBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process p = new Process();
                // The shutdown flags ask for an immediate (/t 00) forced (/f) restart (/r) into
                // the advanced boot options menu (/o). Unlike the other actions, no analytics
                // event is sent.
                p.StartInfo.FileName = @"C:\Windows\system32\shutdown.exe";
                p.StartInfo.Arguments = "/r /o /f /t 00";
                p.Start();
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[Advanced Resotre Options]Error Occured, exception:" +ex.ToString());
            }           
        }
        private void RecoveryDriveBtn_Click(object sender, RoutedEventArgs e)
        {
            _pRecoveryManager.gaSend.SendData(GADefine.ActionName.Recovery_Management, GADefine.ActionValue.Create_Factory_Default_Back_up);
            // The marker is written before the worker starts, so it is recorded even if opening
            // the settings page fails.
            _iniSetConfig.WriteIni(strIniSection, strIniKey, "DONE", ReadWriteIni.IniLocation.System);
            System.Threading.Thread worker = new System.Threading.Thread(this.RecoveryDriveThread);
            currentOther = worker;
            worker.Start();
        }
        /// <summary>
        /// Runs off the UI thread. The catch resets the execution state to ES_CONTINUOUS alone, so
        /// an exception after the keep-awake request does not leave the system held awake.
        /// </summary>
        private void RecoveryDriveThread()
        {
            try
            {
                SystemRecovery();
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[Create Factory Default Backup]Error Occured, exception:" + ex.ToString());
                SetThreadState.SetThreadExecutionState(SetThreadState.EXECUTION_STATE.ES_CONTINUOUS);
            }
        }
        /// <summary>
        /// Process.Start on the ms-settings URI returns once the page is launched, so the
        /// keep-awake state covers only the launch. The empty catch lets the reset below still run
        /// when the launch fails.
        /// </summary>
        private void SystemRecovery()
        {
            SetThreadState.SetThreadExecutionState(SetThreadState.EXECUTION_STATE.ES_CONTINUOUS | SetThreadState.EXECUTION_STATE.ES_SYSTEM_REQUIRED | SetThreadState.EXECUTION_STATE.ES_DISPLAY_REQUIRED);
            try
            {
                Process.Start("ms-settings:backup");
            }
            catch (Exception)
            {}
            SetThreadState.SetThreadExecutionState(SetThreadState.EXECUTION_STATE.ES_CONTINUOUS); //allow go to sleep
        }

        private void SystemImageBtn_Click(object sender, RoutedEventArgs e)
        {
            _pRecoveryManager.gaSend.SendData(GADefine.ActionName.Recovery_Management, GADefine.ActionValue.Create_System_Image_Back_up);
            System.Threading.Thread worker = new System.Threading.Thread(this.SystemImageThread);
            currentOther = worker;
            worker.Start();
        }
        /// <summary>
        /// WaitForExit keeps this worker blocked until the wizard closes, so the system and display
        /// stay awake for the whole wizard. The state is reset only afterward.
        /// </summary>
        private void SystemImageThread()
        {
            try
            {
                SetThreadState.SetThreadExecutionState(SetThreadState.EXECUTION_STATE.ES_CONTINUOUS | SetThreadState.EXECUTION_STATE.ES_SYSTEM_REQUIRED | SetThreadState.EXECUTION_STATE.ES_DISPLAY_REQUIRED);

                Process proc = new Process();
                proc.StartInfo.FileName = @"C:\Windows\system32\sdclt.exe";
                proc.StartInfo.Arguments = "/BLBBACKUPWIZARD";
                proc.Start();
                proc.WaitForExit();

                SetThreadState.SetThreadExecutionState(SetThreadState.EXECUTION_STATE.ES_CONTINUOUS);//allow go to sleep
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[Create System Image backup]Error Occured, exception:" + ex.ToString());
                SetThreadState.SetThreadExecutionState(SetThreadState.EXECUTION_STATE.ES_CONTINUOUS);
            }
        }
        /// <summary>
        /// The style keys come from the merged style dictionary loaded by LoadResource.
        /// </summary>
        void ShowFunctionArea(StackPanel BtnArea, Image BtnIcon, TextBlock BtnText, bool ShowOrHide)
        {
            if (ShowOrHide)
            {
                BtnArea.Visibility = Visibility.Visible;
                BtnIcon.Style = FindResource("MoreIcon_press") as Style;
                BtnText.Style = FindResource("FontGreen") as Style;
            }
            else
            {
                BtnArea.Visibility = Visibility.Collapsed;
                BtnIcon.Style = FindResource("MoreIcon") as Style;
                BtnText.Style = FindResource("FontGray") as Style;
            }
        }
        /// <summary>
        /// Merges a DPI-specific style file into this page's resources. The brand string is used
        /// only in the log message.
        /// </summary>
        public void LoadResource()
        {
            const string def_version = "AlririoStyle_96.xaml";

            int dpi = 96;
            string brand = "Alririo";

            ResourceDictionary stylePath = new ResourceDictionary(); //BrandName_XXX.xaml
            dpi = CheckEnvironment.Instance.CheckDPI();
            brand = CheckEnvironment.Instance.CheckBrand().Replace(" ", string.Empty);

            //Load brand's Style
            try
            {
                // Picks the style file by the reported DPI, e.g. 120 gives AlririoStyle_120.xaml;
                // if building this URI throws, the 96-DPI file is used instead.
                stylePath.Source = new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/AlririoStyle_" + dpi + ".xaml");
            }
            catch (Exception ex)
            {
                // Setting Source loads the dictionary, so an exception here escapes the
                // constructor; RecoveryCg catches and logs it when it builds this page.
                stylePath.Source = new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/" + def_version);
                LogDebug.Log.e("[LoadResource] Exception when Load Style:" + brand + "Style_" + dpi + ".xaml", ex);
            }

            // Clearing first means a repeated call leaves exactly one style dictionary merged.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            if (stylePath != null)
            {
                this.Resources.MergedDictionaries.Add(stylePath);
            }

        }
        public void HideCommercial()
        {
            SystemImageLine.Visibility = Visibility.Collapsed;
            SystemImagePanel.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// BackupDRVLine is also hidden by HideCreateBackup, so either call removes that divider.
        /// </summary>
        public void HideDriverCopy()
        {
            BackupDRVLine.Visibility = Visibility.Collapsed;
            BackupDrvPanel.Visibility = Visibility.Collapsed;
        }
        public void HideCreateBackup()
        {
            BackupDRVLine.Visibility = Visibility.Collapsed;
            CreateBackupPanel.Visibility = Visibility.Collapsed;

            // With the backup-creation panel collapsed, the driver panel's margin is cleared.
            BackupDrvPanel.Margin = new Thickness(0, 0, 0, 0);
        }
        private void GetMUI()
        {
            try
            {
                // FindResource throws for a missing key, which ends the whole block. Strings
                // assigned before the failing key keep their new text, and the rest keep their
                // XAML defaults.
                BackupText.Text = (String)Application.Current.FindResource("MUI_Backup_title");
                RecoveryDriveBtnText.Text = (String)Application.Current.FindResource("MUI_GetStart");
                SystemImageText.Text = (String)Application.Current.FindResource("MUI_SystemImage");
                SystemImageBtnText.Text = (String)Application.Current.FindResource("MUI_GetStart");
                BackupTipTB.Text = (String)Application.Current.FindResource("MUI_Backup_discription");
                SystemImageTipTB.Text = (String)Application.Current.FindResource("MUI_SystemImageTip");  
                

                _strPopupTitleText = (String)Application.Current.FindResource("MUI_AbtBackup");
                _strPopupContentText = (String)Application.Current.FindResource("MUI_Backup_How_Does_It_Works");
                _strPopupBtnText = (String)Application.Current.FindResource("MUI_OK");

                //copy driver
                BackupDrvBtnText.Text = (String)Application.Current.FindResource("MUI_GetStart");
                BackupDrvTipTb.Text = (String)Application.Current.FindResource("MUI_BackUpDrvTip");
                BackupDrvText.Text = (String)Application.Current.FindResource("MUI_BackUpDrv");
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[RecoveryBackupPg] Get MUI error, Exception:" + ex.ToString());
            }
        } 
        private void RecoveryDriveTip_Click(object sender, RoutedEventArgs e)
        {
        }
        private void SystemImageTip_Click(object sender, RoutedEventArgs e)
        {
        }

        private void AboutBackup_Click(object sender, RoutedEventArgs e)
        {
            _pRecoveryManager.gaSend.SendData(GADefine.ActionName.Recovery_Management, GADefine.ActionValue.How_does_it_work);

            // Uses the texts GetMUI stored, so missing resources show an empty dialog rather than
            // throwing.
            DialogType_S.arg diaArg = new DialogType_S.arg(_strPopupTitleText, _strPopupContentText, _strPopupBtnText);
            Dialog.Box._Show(Dialog.Type.DialogType_S, diaArg);
        }

        /// <summary>
        /// Body of the copy thread. It resets the counter, re-arms bContinueToCopy and copies the
        /// driver folder's contents directly into the chosen folder. The specific exception types
        /// are caught before IOException because PathTooLongException derives from it. Each warning
        /// dialog is shown through the Dispatcher since this is not the UI thread.
        /// </summary>
        public void ThreadToCopyFunction(DialogType_A2 progressDialog)
        {
            _intCopyingCurrent = 0;
            try
            {
                bContinueToCopy = true;
                recursiveCopy(DrvSourceFolder, strCopyTo + "\\");
            }
            catch (UnauthorizedAccessException ex)
            {
                LogDebug.Log.e("[Backup Driver Error]Exception:" + ex.ToString());
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DialogType_B_oneBtn.arg diaArg = new DialogType_B_oneBtn.arg((String)Application.Current.FindResource("Warning"), (String)Application.Current.FindResource("MUI_CanNotAccess"), "warning", (String)Application.Current.FindResource("MUI_OK"));
                    Dialog.Box._Show(Dialog.Type.DialogType_B_oneBtn, diaArg);
                }));
            }
            catch (PathTooLongException ex)
            {
                LogDebug.Log.e("[Backup Driver Error]Exception:" + ex.ToString());
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DialogType_B_oneBtn.arg diaArg = new DialogType_B_oneBtn.arg((String)Application.Current.FindResource("Warning"), (String)Application.Current.FindResource("MUI_PathTooLong"), "warning", (String)Application.Current.FindResource("MUI_OK"));
                    Dialog.Box._Show(Dialog.Type.DialogType_B_oneBtn, diaArg);
                }));
            }
            catch (IOException ex)
            {
                LogDebug.Log.e("[Backup Driver Error]Exception:" + ex.ToString());
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DialogType_B_oneBtn.arg diaArg = new DialogType_B_oneBtn.arg((String)Application.Current.FindResource("Warning"), (String)Application.Current.FindResource("MUI_IOException"), "warning", (String)Application.Current.FindResource("MUI_OK"));
                    Dialog.Box._Show(Dialog.Type.DialogType_B_oneBtn, diaArg);
                }));

            }
            catch (System.Threading.ThreadAbortException ex)
            {
                // A ThreadAbortException is raised again at the end of this catch, so after an
                // abort the closing call below never runs.
                LogDebug.Log.i("[Backup Driver Stop]User Stop,System display:" + ex.ToString());
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[Backup Driver Error]Exception:" + ex.ToString());
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DialogType_B_oneBtn.arg diaArg = new DialogType_B_oneBtn.arg((String)Application.Current.FindResource("Warning"), (String)Application.Current.FindResource("MUI_ErrorPath"), "warning", (String)Application.Current.FindResource("MUI_OK"));
                    Dialog.Box._Show(Dialog.Type.DialogType_B_oneBtn, diaArg);
                }));                
            }           
 
            // Reached after a normal finish or a handled error; closes the progress dialog on the
            // UI thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                progressDialog.Close();
            }));
        }

        private void BackupDrvBtn_Click(object sender, RoutedEventArgs e)
        {
            _pRecoveryManager.gaSend.SendData(GADefine.ActionName.Recovery_Management, GADefine.ActionValue.Create_Wifi_LAN_Drivers_Back_up);
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowDialog();
            // The result of ShowDialog is ignored; cancelling leaves SelectedPath empty, which
            // returns here.
            if (dialog.SelectedPath == null || dialog.SelectedPath.Length == 0)
                return;
            // The drive prefix is the first two characters, for example "E:\Backup" gives "E:",
            // which CheckODD matches against the WMI drive list.
            string drive = dialog.SelectedPath.Substring(0, 2);
            strCopyTo = dialog.SelectedPath;
            if (CheckODD(drive))
            {
                DialogType_B_oneBtn.arg diaArg = new DialogType_B_oneBtn.arg((String)Application.Current.FindResource("Warning"), (String)Application.Current.FindResource("MUI_InavlidPath"), "warning", (String)Application.Current.FindResource("MUI_OK"));
                Dialog.Box._Show(Dialog.Type.DialogType_B_oneBtn, diaArg);
                return;
            }
            else
            {
                LogDebug.Log.i("[Backup Driver]Start");
                // The copy thread starts before the dialog is shown, so copying begins at once.
                DialogType_A2 diaShow = new DialogType_A2();
                DrvProg = new DriverCopyControl();
                DialogType_A2.arg dlgArg = new DialogType_A2.arg("", DrvProg, (String)Application.Current.FindResource("MUI_Cancel"));
                System.Threading.Thread copyThread = new System.Threading.Thread(() => { ThreadToCopyFunction(diaShow); });////宣告Thread物件
                copyThread.Start();
                diaShow.ShowDlg(dlgArg);////要呈現的內容   
                // Any click value other than -1 clears the flag and aborts the copy thread, which
                // ThreadToCopyFunction logs as a user stop.
                if (diaShow.getClickValue() != -1)
                {
                    bContinueToCopy = false;
                    copyThread.Abort();
                }
            }
            LogDebug.Log.i("[Backup Driver]End");
            _intCopyingCurrent = 0; 
        }
        /// <summary>
        /// Compares without case against the optical drives found so far. If the WMI lookup has not
        /// finished, an optical drive may not be listed yet and is not rejected.
        /// </summary>
        private bool CheckODD(string SelectPath)
        {

            if (lstr_CDROM.Count > 0)
            {
                // A copy, as the lookup's thread may still be adding to the list.
                foreach (String Drive in lstr_CDROM.ToArray())
                {
                    if (Drive.Equals(SelectPath, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Subfolders are copied before the files of each folder, and existing files are
        /// overwritten. targetPath always ends in a backslash, so appending the last segment builds
        /// the child target. For example, source subfolder "C:\OEM\CaringCenter\DRV\WLAN" with
        /// target "E:\Backup\" gives "E:\Backup\WLAN\".
        /// </summary>
        public void recursiveCopy(string sourcePath, string targetPath)
        {
            if (bContinueToCopy)
            {
                if (Directory.Exists(sourcePath))
                {
                    if (Directory.Exists(targetPath) == false)
                    {
                        Directory.CreateDirectory(targetPath);
                    }
                    foreach (string s in Directory.GetDirectories(sourcePath))
                    {
                        string mpath = s + "\\";
                        string[] temp = s.Split("\\".ToCharArray());
                        string mtarpath = targetPath + temp[temp.Length - 1] + "\\";
                        recursiveCopy(mpath, mtarpath);
                    }
                    foreach (string fileName in Directory.GetFiles(sourcePath))
                    {
                        string name = Path.GetFileName(fileName);
                        string dest = Path.Combine(targetPath, name);
                        File.Copy(fileName, dest, true);
                        _intCopyingCurrent++;
                        // The lambda reads _intCopyingCurrent when it runs on the UI thread, so
                        // the shown count can be ahead of this file. For example, with 12 files it
                        // might jump from "3/12" straight to "5/12".
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            DrvProg.UpdateProgress(_intCopyingCurrent.ToString() + "/" + _intCopyingTotal.ToString());
                        }));
                    }
                }
            }
        }


        /// <summary>
        /// Adds one entry per returned object. When the property is missing or null, it adds " " in
        /// its place, which never equals a two-letter drive.
        /// </summary>
        private static void Get_WMI_Info(string strQueryLocation, string strQueryNode, ref List<string> strResult)
        {

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(strQueryLocation);
            try
            {
                foreach (ManagementObject wmiObject in searcher.Get())
                {
                    try
                    {
                        strResult.Add(wmiObject[strQueryNode].ToString());
                    }
                    catch
                    {
                        strResult.Add(" ");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed query leaves the list as it is; it runs on a thread of its own, where
                // an exception would end the program.
                LogDebug.Log.e("[Backup Page]WMI query " + strQueryLocation + " error,exception:" + ex.ToString());
            }
        }
        /// <summary>
        /// The WMI thread is not waited on, so the drive list may still be filling when the user
        /// picks a folder.
        /// </summary>
        private void BackupLoaded(object sender, RoutedEventArgs e)
        {
            if (_bInitialLoaded == false)
            {
                System.Threading.Thread WMIInfo = new System.Threading.Thread(delegate()
                {
                    Get_WMI_Info("SELECT * FROM Win32_CDROMDrive", "Drive", ref lstr_CDROM);
                });
                WMIInfo.Start();
                try
                {
                    if (Directory.Exists(DrvSourceFolder))
                    {
                        string[] files = System.IO.Directory.GetFiles(DrvSourceFolder, "*.*", SearchOption.AllDirectories);
                        _intCopyingTotal = files.Length;
                    }
                }
                catch(Exception ex)
                {
                    LogDebug.Log.e("[Backup Page]Get DRV files count error,exception:" + ex.ToString());
                }
                // Set even when counting failed, so a later Loaded event does not retry the count.
                _bInitialLoaded = true;

            }
        }
    }
}
