/*
 * A WPF page offering three recovery actions (factory reset, refresh keeping user data, restore
 * point) and an explanatory popup. The constructor loads a DPI-specific style dictionary, builds
 * the XAML, fills texts from application resources and then keeps the RecoveryManager whose gaSend
 * reports each click. ShowPage swaps this page into the previous page's panel. Each action counts
 * explorer owners first and stops with a warning when there is more than one. Factory reset
 * prefers the eRyTool.exe preload tool: a version 3 or later tool runs directly, an older one goes
 * through dual-load detection and an OS-choice dialog, and the Settings recovery page is the
 * fallback.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCRecoveryPlg;
using Alririo.CareCenter.ACCUtilities;
using System.IO;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Windows.Threading;
using static Alririo.CareCenter.ACCUtilities.GADefine;

namespace Alririo.CareCenter.ACCRecoveryPlg
{
    /// <summary>
    /// RecoveryRestorePg.xaml 的互動邏輯
    /// </summary>
    /// 

    public partial class RecoveryRestorePg : PageControl
    {
        /// <summary>
        /// Exit codes read from the preload tool in CheckDualLoad and arguments passed to it by
        /// BackToWin7 and BackToWin8. Only codes 5 and 6 change behaviour on exit, and 1 and 2
        /// serve as arguments.
        /// </summary>
        enum RecoveryParameter
        {
            Win7 = 1,
            Win8 = 2,
            Win7Win8DualLoad = 3,
            Win10 = 4,
            Win7Win10DualLoad = 5,
            Win8Win10DualLoad = 6,
            Unknown = 1024,
        }

        //System
        bool DualLoadWin7 = false;
        bool DualLoadWin8 = false;
        /// <summary>
        /// GetMUI fills these popup strings. If a lookup throws before they are reached, they stay
        /// empty.
        /// </summary>
        private string _strPopupTitleText = "";
        private string _strPopupContentText = "";
        private string _strPopupBtnText = "";
        private string _strProductName = "";
        //Match File
        string NewPreloadToolPath = "C:\\OEM\\Tools\\eRyTool.exe";
        string OldToolWin7Path = "C:\\OEM\\Tools\\RecoveryFromW10ToW7.exe";
        string OldToolWin8Path = "C:\\OEM\\Tools\\RecoveryFromW10ToW8.exe";
        /// <summary>
        /// Every action handler counts the entries returned by DetectExplorerOwner, and more than
        /// one blocks the action.
        /// </summary>
        DetectExplorer _pDetectExplorer = new DetectExplorer();
        //宣告變數
        int _mUserCount;
        private RecoveryManager _pRecoveryManager;

        /// <summary>
        /// LoadResource fills this page's merged dictionaries before the XAML loads. GetMUI must
        /// follow InitializeComponent because it writes to named elements that InitializeComponent
        /// creates. The manager is stored last, so nothing during construction can reach it.
        /// </summary>
        public RecoveryRestorePg(RecoveryManager recoveryManager):base()
        {
            LoadResource();
            InitializeComponent();
            GetMUI();
            
            _pRecoveryManager = recoveryManager;
        }

        /// <summary>
        /// Returns false and changes nothing when there is no previous page or its UI component is
        /// not a Panel. Otherwise it clears that panel and makes this page its only child.
        /// </summary>
        public override bool ShowPage()
        {
            if (_pPrevious == null)
                return false;

            System.Windows.Controls.Panel ownerPanel = _pPrevious.GetUIComponent() as System.Windows.Controls.Panel;
            if (ownerPanel == null)
                return false;

            ownerPanel.Children.Clear();
            ownerPanel.Children.Add(this);

            return true;
        }

        #region EventHandler
        /// <summary>
        /// Example route: the tool exists and reports version 3.2, so it runs and the handler
        /// waits; exit 0 ends here, and exit 1 opens the Settings recovery page. With version 2.x,
        /// CheckDualLoad decides instead. With no tool, the Settings page opens directly.
        /// </summary>
        private void ResetBtn_Click(object sender, RoutedEventArgs e)
        {
            _mUserCount = _pDetectExplorer.DetectExplorerOwner().Count<string>();

            // The usage event is sent before the multi-user check, so it is recorded even when the
            // action is then refused.
            _pRecoveryManager.gaSend.SendData(ActionName.Restore, ActionValue.Restore_System_to_Factory_Default);
            if (_mUserCount > 1)
            {
                DialogType_B_oneBtn.arg di = new DialogType_B_oneBtn.arg(((string)(System.Windows.Application.Current.FindResource("Warning"))), ((string)(System.Windows.Application.Current.FindResource("MUI_MultiLogon"))), "warning", ((string)(System.Windows.Application.Current.FindResource("MUI_OK"))));
                Dialog.Box._Show(DialogType_B_oneBtn.Id, di);
                return;
            }
            if (File.Exists(NewPreloadToolPath))
            {
                // Version 3 or later, or a version that cannot be read, runs the tool directly. An
                // older tool goes through dual-load detection below.
                if (checkNewPreloadToolVer())
                {
                    try
                    {
                        using (Process preloadTool = new Process())
                        {
                            preloadTool.StartInfo.FileName = NewPreloadToolPath;
                            preloadTool.Start();
                            // WaitForExit blocks the UI thread until the tool ends.
                            preloadTool.WaitForExit();
                            // Exit code 0 counts as done. Any other code falls back to the Windows
                            // recovery settings page.
                            if (preloadTool.ExitCode == 0)
                            {
                                LogDebug.Log.i("eRyTool.exe Exit Code is:" + preloadTool.ExitCode);
                            }
                            else
                            {
                                LogDebug.Log.w("eRyTool.exe Exit Code is:" + preloadTool.ExitCode);
                                WindowsReset();
                            }
                        }
                    }
                    catch (Exception _ex_Start_Tool)
                    {
                        // A tool that can't be started or waited on falls back to Windows reset.
                        LogDebug.Log.e("[Restore Factory Setting]eRyTool.exe error, exception:" + _ex_Start_Tool.ToString());
                        WindowsReset();
                    }
                }
                #region dual tool returns the dual load exit code
                else
                {
                    try
                    {
                        // The tool exists on this path, so CheckDualLoad starts it hidden and
                        // judges by its exit code.
                        if (CheckDualLoad())
                        {
                            if (DualLoadWin7)
                            {
                                SelectOSControl selectOS = new SelectOSControl();
                                DialogType_C.arg dg = new DialogType_C.arg("", selectOS, System.Windows.Application.Current.FindResource("MUI_OK") as string);
                                int result = Dialog.Box._Show(DialogType_C.Id, dg);
                                // Closing the dialog with anything other than OK does nothing.
                                // With OK, the older OS goes back to it if selected, and otherwise
                                // the Settings recovery page opens.
                                if (result == (int)MessageBoxResult.OK)
                                {
                                    if (selectOS.GetIsWin7())
                                    {
                                        BackToWin7();
                                    }
                                    else
                                    {
                                        WindowsReset();
                                    }
                                }
                            }
                            else if (DualLoadWin8)
                            {
                                SelectOSControlWin8 selectOSWin8 = new SelectOSControlWin8();
                                DialogType_C.arg dg = new DialogType_C.arg("", selectOSWin8, System.Windows.Application.Current.FindResource("MUI_OK") as string);
                                int result = Dialog.Box._Show(DialogType_C.Id, dg);
                                if (result == (int)MessageBoxResult.OK)
                                {
                                    if (selectOSWin8.GetIsWin8())
                                    {
                                        BackToWin8();
                                    }
                                    else
                                    {
                                        WindowsReset();
                                    }
                                }
                            }
                        }
                        else
                        {
                            WindowsReset();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures here, including a LaunchProc failure from the new-tool route of
                        // BackToWin7 or BackToWin8, are only logged at debug level, and no
                        // fallback runs.
                        LogDebug.Log.d("ResetBtn_Click exception: " + ex);
                    }
                }
                #endregion
            }
            else
            {
                LogDebug.Log.w("eRyTool.exe does not exist");
                WindowsReset();
            }
        }
        #region dual load must select
        /// <summary>
        /// Returns true and sets one flag when the tool's exit code is 5 (Win7 flag) or 6 (Win8
        /// flag); any other code, for example 4, returns false. Without the new tool, an older tool
        /// file on disk decides, with Win7 checked first. Any exception returns false.
        /// </summary>
        private bool CheckDualLoad()
        {
            try
            {
                if (File.Exists(NewPreloadToolPath))
                {
                    // UseShellExecute false together with CreateNoWindow runs the tool without a
                    // console window, unlike the visible run in ResetBtn_Click.
                    Process preloadTool = new Process()
                    {
                        StartInfo = { FileName = NewPreloadToolPath, UseShellExecute = false, CreateNoWindow = true }
                    };

                    preloadTool.Start();
                    preloadTool.WaitForExit();
                    int ExitCode = preloadTool.ExitCode;

                    if (ExitCode == (int)RecoveryParameter.Win7Win10DualLoad)
                    {
                        DualLoadWin7 = true;
                        return true;
                    }
                    else if (ExitCode == (int)RecoveryParameter.Win8Win10DualLoad)
                    {
                        DualLoadWin8 = true;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (File.Exists(OldToolWin7Path))
                    {
                        DualLoadWin7 = true;
                        return true;
                    }
                    else if (File.Exists(OldToolWin8Path))
                    {
                        DualLoadWin8 = true;
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("CheckDualLoad() exception : " + ex);
                return false;
            }
        }
        #endregion
        /// <summary>
        /// The major version, the part of ProductVersion before the first dot, decides. For example,
        /// "2.1.0" gives 2, which is below 3, so the method returns false; "3.0.1" and "10.0" return
        /// true. An empty, missing or non-numeric version throws, the exception is caught, and the
        /// method returns true.
        /// </summary>
        private bool checkNewPreloadToolVer()
        {
            try
            {
                FileVersionInfo VerInfo = FileVersionInfo.GetVersionInfo(NewPreloadToolPath);
                LogDebug.Log.w("eRyTool.exe version is:" + VerInfo.ProductVersion);
                if (int.Parse(VerInfo.ProductVersion.Split('.')[0]) < 3)
                { return false; }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("checkNewPreloadToolVer(): " + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Returns true when the key or its OSFlag value is missing, or when OSFlag is below 100
        /// (99 gives true, 100 gives false). A value that is not a boxed int makes the cast throw,
        /// which ends in false.
        /// </summary>
        private bool CheckUpgrade()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\OEM\\CareCenter"))
                {
                    if (key != null)
                    {
                        if (key.GetValue("OSFlag") != null)
                        {
                            if ((int)key.GetValue("OSFlag") < 100)
                                return true;
                            else
                                return false;
                        }
                        else
                        { return true; }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// Launches the ms-settings:recovery URI, which opens the Settings recovery page. A launch
        /// failure is only logged, so the user gets no message.
        /// </summary>
        private void WindowsReset()
        {
            try
            {
                Process.Start("ms-settings:recovery");
            }
            catch (Exception _ex_Start_Reset)
            {
                LogDebug.Log.e("[Restore Factory Setting]Error Occured, exception:" + _ex_Start_Reset.ToString());
            }
        }

        /// <summary>
        /// With the new tool present, starts it with argument "1" through LaunchProc; otherwise
        /// starts the older Win7 tool with no arguments. Only the older-tool branch has its own
        /// try/catch, so a failure on the new-tool branch propagates to the caller.
        /// </summary>
        private void BackToWin7()
        {
            if (File.Exists(NewPreloadToolPath))
            {
                ProcessStartInfo toolStartInfo = new ProcessStartInfo(NewPreloadToolPath);
                toolStartInfo.Arguments = Convert.ToString((int)RecoveryParameter.Win7);
                Alririo.CareCenter.ACCUtilities.NamePipeManagement.Instance.LaunchProc(toolStartInfo, false, false);
            }
            else
            {
                try
                {
                    ProcessStartInfo oldToolStartInfo = new ProcessStartInfo(OldToolWin7Path);
                    Alririo.CareCenter.ACCUtilities.NamePipeManagement.Instance.LaunchProc(oldToolStartInfo, false, false);
                }
                catch (Exception _ex_Start_NewPreloadTool)
                {
                    LogDebug.Log.e("[Restore To Win7]Error Occured, exception:" + _ex_Start_NewPreloadTool.ToString());
                }
            }
        }

        /// <summary>
        /// Mirrors BackToWin7, with argument "2" and the older Win8 tool.
        /// </summary>
        private void BackToWin8()
        {
            if (File.Exists(NewPreloadToolPath))
            {
                ProcessStartInfo toolStartInfo = new ProcessStartInfo(NewPreloadToolPath);
                toolStartInfo.Arguments = Convert.ToString((int)RecoveryParameter.Win8);
                Alririo.CareCenter.ACCUtilities.NamePipeManagement.Instance.LaunchProc(toolStartInfo, false, false);
            }
            else
            {
                try
                {
                    ProcessStartInfo oldToolStartInfo = new ProcessStartInfo(OldToolWin8Path);
                    Alririo.CareCenter.ACCUtilities.NamePipeManagement.Instance.LaunchProc(oldToolStartInfo, false, false);
                }
                catch (Exception _ex_Start_NewPreloadTool)
                {
                    LogDebug.Log.e("[Restore To Win8]Error Occured, exception:" + _ex_Start_NewPreloadTool.ToString());
                }
            }
        }

        /// <summary>
        /// After the same multi-user check, starts systemreset.exe with -cpl and does not wait for
        /// it to exit.
        /// </summary>
        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            //dected who login system, should occur popup windows.
            _mUserCount = _pDetectExplorer.DetectExplorerOwner().Count<string>();

            _pRecoveryManager.gaSend.SendData(ActionName.Restore, ActionValue.Restore_System_and_Retain_User_Data);
            if (_mUserCount > 1)
            {
                DialogType_B_oneBtn.arg di = new DialogType_B_oneBtn.arg(((string)(System.Windows.Application.Current.FindResource("Warning"))), ((string)(System.Windows.Application.Current.FindResource("MUI_MultiLogon"))), "warning", ((string)(System.Windows.Application.Current.FindResource("MUI_OK"))));
                Dialog.Box._Show(DialogType_B_oneBtn.Id, di);

                return;
            }

            try
            {
                Process systemReset = new Process()
                {
                    StartInfo = { FileName = "C:\\Windows\\system32\\systemreset.exe", Arguments = "-cpl" }
                };

                systemReset.Start();
            }
            catch (Exception _ex_Start_Refresh)
            {
                LogDebug.Log.e("[Customized Restore]Error Occured, exception:" + _ex_Start_Refresh.ToString());
            }

        }

        /// <summary>
        /// After the multi-user check, opens the Control Panel Recovery applet by running
        /// control.exe from Environment.SystemDirectory with "/name Microsoft.Recovery".
        /// </summary>
        private void RestorePointBtn_Click(object sender, RoutedEventArgs e)
        {
            //dected who login system, should occur popup windows.
            _mUserCount = _pDetectExplorer.DetectExplorerOwner().Count<string>();

            _pRecoveryManager.gaSend.SendData(ActionName.Restore, ActionValue.Restore_from_Restore_Point);

            if (_mUserCount > 1)
            {
                DialogType_B_oneBtn.arg di = new DialogType_B_oneBtn.arg(((string)(System.Windows.Application.Current.FindResource("Warning"))), ((string)(System.Windows.Application.Current.FindResource("MUI_MultiLogon"))), "warning", ((string)(System.Windows.Application.Current.FindResource("MUI_OK"))));
                Dialog.Box._Show(DialogType_B_oneBtn.Id, di);
                return;
            }

            try
            {
                Process.Start(System.IO.Path.Combine(Environment.SystemDirectory, "control.exe"), "/name Microsoft.Recovery");
            }
            catch (Exception _ex_Start_RestorePoint)
            {
                LogDebug.Log.e("[Restore Point Menu]Error Occured, exception:" + _ex_Start_RestorePoint.ToString());
            }
        }
        //open popup with DialogType_S
        private void AboutRestore_Click(object sender, RoutedEventArgs e)
        {
            // The popup strings come from GetMUI; if those lookups failed, the dialog shows empty
            // strings.
            _pRecoveryManager.gaSend.SendData(ActionName.Restore, ActionValue.How_does_it_work);
            DialogType_S.arg Dg = new DialogType_S.arg(_strPopupTitleText, _strPopupContentText, _strPopupBtnText);
            Dialog.Box._Show(DialogType_S.Id, Dg);
        }
        #endregion

        #region Function area
        /// <summary>
        /// Toggles a collapsible section. Showing it applies the pressed icon and green text
        /// styles. Hiding it collapses the section so it takes no layout space and applies the gray
        /// styles. FindResource throws if a style key is missing.
        /// </summary>
        private void ShowFunctionArea(StackPanel BtnArea, Image BtnIcon, TextBlock BtnText, bool ShowOrHide)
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
        /// Picks the style dictionary by DPI: a CheckDPI result of 120 loads AlririoStyle_120.xaml
        /// from this assembly, and if that Source assignment throws, the 96 file loads instead. The
        /// brand string appears only in the log message.
        /// </summary>
        public void LoadResource()
        {
            int iDPIValue = 96;
            string strConfigBrand = "Alririo";
            ResourceDictionary ResStyle = new ResourceDictionary();

            iDPIValue = CheckEnvironment.Instance.CheckDPI();
            strConfigBrand = CheckEnvironment.Instance.CheckBrand().Replace(" ", string.Empty);

            try
            {
                ResStyle.Source = new Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/AlririoStyle_" + iDPIValue + ".xaml");
            }
            catch (Exception ex)
            {
                //switch resource to resource 96.
                ResStyle.Source = new Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/AlririoStyle_96.xaml");
                LogDebug.Log.e("[LoadResource] Exception when Load Style:" + strConfigBrand + "Style_" + iDPIValue + ".xaml", ex);
            }

            //Remove the old resource if it has
            if (this.Resources.MergedDictionaries.Count > 0)
                this.Resources.MergedDictionaries.Clear();

            if (ResStyle != null)
                this.Resources.MergedDictionaries.Add(ResStyle);
        }
        
        /// <summary>
        /// hide button and the icon for commercial mode.
        /// </summary>
        public void HideCommercial()
        {
            // Collapsed removes both elements from layout instead of leaving blank space.
            RestorePointLine.Visibility = Visibility.Collapsed;
            RestorePointPanel.Visibility = Visibility.Collapsed;
        }
        #endregion
        #region Local window function area
        /// <summary>
        /// Looks up every text in application-wide resources. The first missing key or non-string
        /// value throws, every later text keeps its XAML value, and the catch only logs the error.
        /// </summary>
        private void GetMUI()
        {
            try
            {
                ResetBtnText.Text = (string)System.Windows.Application.Current.FindResource("MUI_GetStart");
                RefreshText.Text = (string)System.Windows.Application.Current.FindResource("MUI_Refresh");
                RefreshBtnText.Text = (string)System.Windows.Application.Current.FindResource("MUI_GetStart");
                RestorePointText.Text = (string)System.Windows.Application.Current.FindResource("MUI_RestorePoint");
                RestorePointBtnText.Text = (string)System.Windows.Application.Current.FindResource("MUI_GetStart");

                RefreshTipTB.Text = (string)System.Windows.Application.Current.FindResource("MUI_RefreshTip");
                RestorePointTipTB.Text = (string)System.Windows.Application.Current.FindResource("MUI_RestorePointTip");

                _strPopupTitleText = (string)System.Windows.Application.Current.FindResource("MUI_AbtRestore");
                _strPopupContentText = (string)System.Windows.Application.Current.FindResource("MUI_RCY_MGMT_HOW_IT_WORKS");
                _strPopupBtnText = (string)System.Windows.Application.Current.FindResource("MUI_OK");
                ResetText.Text = (string)System.Windows.Application.Current.FindResource("MUI_ResetOrRefresh");
                ResetTipTB.Text = (string)System.Windows.Application.Current.FindResource("MUI_ResetOrRefreshTip");
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[RecoveryBackupPg] Get MUI error, Exception:" + ex.ToString());
            }
        }
        #endregion

        private void ResetTip_Click(object sender, RoutedEventArgs e)
        {
        }

        private void RefreshTip_Click(object sender, RoutedEventArgs e)
        {
        }

        private void RestorePointTip_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
