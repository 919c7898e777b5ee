/*
 * Holds two lazily created singletons, each wrapping an analytics client for the Information or
 * Setting key. Also holds the About panel, Info_Window. Its constructor fills the title and
 * version texts from resources and the registry, and mirrors the auto-update checkbox to and from
 * the INI setting. It also starts a pipe server on the self-update control pipe. Clicking
 * check-for-updates swaps the button for a waiting animation and sends a request on the
 * self-update service pipe. The status reply arrives through the pipe handler, which may show a
 * dialog and then restores the button.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUtilities;
using Microsoft.Win32;

using static Alririo.CareCenter.Plugin.ACCPlugin;

namespace Alririo.CareCenter.CareCenter
{
    // Global:GA about info use
    public class GA_Info
    {
        /// <summary>
        /// Used only by the private constructor to create the client.
        /// </summary>
        GAFactory gaFactory = new GAFactory();
        public GAFactory.IGA ga_name;

        private static GA_Info _instance;

        // 外部使用此屬性來訪問 ga_name
        public static GA_Info Inst
        {
            // Creates the instance on first access, and every later access returns that same
            // object, so one client exists per key.
            get
            {
                // 如果 _instance 為空，創建該實例
                if (_instance == null)
                {
                    _instance = new GA_Info();
                }
                return _instance;
            }
        }

        // 私有构造函数以防止在外部实例化
        private GA_Info()
        {
            // Runs once per process, binding this singleton's client to the Information key.
            ga_name = gaFactory.CreateGAClient(GADefine.KeyName.Information);
        }
    }

    // Global:GA about setting use
    public class GA_Setting
    {
        GAFactory gaFactory = new GAFactory();
        public GAFactory.IGA ga_name;

        private static GA_Setting _instance;

        // 外部使用此屬性來訪問 ga_name
        public static GA_Setting Inst
        {
            get
            {
                // 如果 _instance 為空，創建該實例
                if (_instance == null)
                {
                    _instance = new GA_Setting();
                }
                return _instance;
            }
        }

        // 私有构造函数以防止在外部实例化
        private GA_Setting()
        {
            // Same pattern as GA_Info but keyed to Setting. AppInformationWindow.Show sends its
            // page views through this client.
            ga_name = gaFactory.CreateGAClient(GADefine.KeyName.Setting);
        }
    }

    public partial class Info_Window : UserControl
    {

        private enum SelfUpdate_ExitValue
        {
            NO_NetWork = 1124,
            NO_NewVersion = 1125
        }

        /// <summary>
        /// Same DPI-to-folder rule as the settings panel: above 144 becomes "192", otherwise the
        /// value itself.
        /// </summary>
        private static string DPI = ACtCLib.CommLib.UIDPI() > 144 ? "192" : ACtCLib.CommLib.UIDPI().ToString();

        private MainWindow _pMainWindow;
        private ReadWriteIni _iniSetConfig = new ReadWriteIni();
        private CareCenterCommon _Common = new CareCenterCommon();

        /// <summary>
        /// Kept for the window's lifetime so that status messages on the control pipe keep reaching
        /// the handler.
        /// </summary>
        private ACCPipes.PipeServer _pipeServer;

        public Info_Window(MainWindow mainWindow)
        {
            InitializeComponent();
            if (CheckEnvironment.Instance.CheckModelType() == ModelType.Consumer)
            {
                // Consumer models use the white style of the waiting animation.
                this.waiting_Chk.Type = WaitingAnimation.WattingStyle.white;
            }
            _pMainWindow = mainWindow;

            string tmpAbout =string.Empty;
            try
            {
                // FindResource throws when the key is missing, so the catch falls back to an
                // English template. Either way the exact token "%Product Name%" is then replaced
                // by MainWindow._productName.
                tmpAbout = (string)Application.Current.FindResource("MUI_About");
            }
            catch (Exception ex)
            {
                tmpAbout = "About %Product Name%";
            }
            string tmpName = MainWindow._productName;
            tb_Title.Text = tmpAbout.Replace("%Product Name%", tmpName);
            tb_Version.Text =
                (string)Application.Current.FindResource("MUI_Version") + ": " + CheckEnvironment.Instance.GetUWPVersion();//111.22.22.00
            // The service version line is filled only outside S mode. In S mode it is collapsed
            // below instead.
            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                tb_Version_service.Text =
                    (string)Application.Current.FindResource("MUI_Version") + " (" + (string)Application.Current.FindResource("MUI_Service") + "): " + GetAppVersion();//v5.17.0924;
            }
            tb_AutoUpdate.Text = (string)Application.Current.FindResource("MUI_AutoUpdate");
            btn_ChkUpdate.Content = (string)Application.Current.FindResource("MUI_CheckForUpdates");
            btn_CloseSetting.Content = (string)Application.Current.FindResource("MUI_GREG_Close");
            GATipText.Text = "Send us information to help improve Alririo Control Center. The data we collect is confidential and won't be used to contact you.";
            PrivacyPolicy_Btn.Content = (string)Application.Current.FindResource("MUI_GREG_PrivacyPolicy");
            // Only the exact, case-sensitive text "false" unchecks the box. Any other returned
            // string, e.g. "true" or "False", leaves it checked.
            if (_iniSetConfig.GetIni(_Common.m_strSection, _Common.m_strKey_AutoUpdate, ReadWriteIni.IniLocation.Auto).Equals("false"))
            {
                chk_AutoUpdate.IsChecked = false;
            }
            else
            {
                chk_AutoUpdate.IsChecked = true;
            }
            // The checkbox uses separate styles for its two states, so the style has to be set
            // after every state change.
            if (chk_AutoUpdate.IsChecked == false)
            {
                chk_AutoUpdate.Style = (Style)Application.Current.FindResource("BrandCheckBox_unChecked");
            }
            else
            {
                chk_AutoUpdate.Style = (Style)Application.Current.FindResource("BrandCheckBox_Checked");
            }

            // Writes the state back as "true" or "false", so a stored value other than "false" is
            // normalised to "true" at startup.
            WriteConfig();//寫入GA狀態

            if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                tb_Version_service.Visibility = Visibility.Collapsed;
            }

            if (CheckEnvironment.Instance.CheckModelType() == ModelType.Consumer)
            {
                bgImg.Source = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/"+DPI+"/bg_info.png", UriKind.Relative));
            }
            else
            {
                bgImg.Source = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACtC/Alririo/" + DPI + "/bg_info.png", UriKind.Relative));
            }
            if (CheckEnvironment.Instance.IsArbic())
            {
                bgImg.FlowDirection = FlowDirection.RightToLeft;
            }
            
            // Listens on the control pipe, not the service pipe that btn_ChkUpdate_Click sends to.
            // Status replies therefore come back through _pipeServer_PipeMessage.
            _pipeServer = new ACCPipes.PipeServer();
            _pipeServer.Listen(ACCPipes.PipeDef._ACCPipeName_SelfUpdateControl);
            _pipeServer.PipeMessage_UI_To_BG += new ACCPipes.DelegateMessage_UI_To_BG(_pipeServer_PipeMessage);
        }

        /// <summary>
        /// Logs every message and ignores Null. For SelfUpdateStatus the first argList item must be
        /// a boxed int. For example, 1124 shows the connection-error dialog, 1125 sends a "no
        /// update" event and shows the up-to-date dialog, and any other code shows nothing.
        /// </summary>
        private void _pipeServer_PipeMessage(ACCPipes.TransferData args)
        {
            LogDebug.Log.i("[Main_UI_Info] _pipeServer_PipeMessage args ==> " + args.Command);
            if (args.Command == ACCPipes.Commands.Null)
                { return; }

            switch (args.Command)
            {
                case ACCPipes.Commands.SelfUpdateStatus:
                    int tmp_Exit_Code = (int)((List<object>)args.argList)[0];
                    // The dialogs are created through the UI dispatcher, because this handler is
                    // invoked by the pipe server rather than from a UI event.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (tmp_Exit_Code == (int)SelfUpdate_ExitValue.NO_NetWork) //Can't connect internet
                        {
                            DialogType_B_oneBtn.arg tmp_obj = new DialogType_B_oneBtn.arg(
                                " ", (string)Application.Current.FindResource("Support_LinkError"), DialogType_B.img.info,
                                (string)Application.Current.FindResource("MUI_OK"));
                            Dialog.Box._Show(Dialog.Type.DialogType_B_oneBtn, tmp_obj);

                        }
                        else if (tmp_Exit_Code == (int)SelfUpdate_ExitValue.NO_NewVersion)
                        {
                            GA_Info.Inst.ga_name.SendData(GADefine.ActionName.Information, GADefine.ActionValue.Check_for_updates, "no update");

                            DialogType_B_oneBtn.arg tmp_obj = new DialogType_B_oneBtn.arg(
                                " ", (string)Application.Current.FindResource("ACC_NoNeedUpdate"), DialogType_B.img.info,
                                (string)Application.Current.FindResource("MUI_OK"));
                            Dialog.Box._Show(Dialog.Type.DialogType_B_oneBtn, tmp_obj);
                        }
                        
                    });
                    // Runs for every status code, including those with no dialog, so the waiting
                    // animation always ends once a status arrives.
                    ChangeChkUpdateStatus(false);
                    break;
            }
        }

        public void Show()
        {
            if (Visibility == Visibility.Visible)
            {
                Visibility = Visibility.Hidden;
            }
            else
            {
                // The Information page view is sent only when the panel goes from hidden to
                // visible.
                Visibility = Visibility.Visible;
                //<GA:DetailedInfo>
                GA_Info.Inst.ga_name.SendData(GADefine.ActionName.Information, GADefine.ActionValue.Page_view, null); //GA_TotalStatistics:  PageView (Detailed Information)
                //</GA:DetailedInfo>
            }
        }

        /// <summary>
        /// Picks the uninstall GUID by model type: Consumer gets one GUID and every other model the
        /// second. DisplayVersion is read first from the 32-bit Wow6432Node view, then from the
        /// native view. Registry.GetValue returns null when the key or value is absent, so the
        /// result is an empty string if neither view has it.
        /// </summary>
        private string GetAppVersion()
        {
            ModelType tmptypeValue = CheckEnvironment.Instance.CheckModelType();
            string strGuid = "{AFB52E98-7597-4484-9202-58F0FD3512ED}";  //Alririo Control Center
            if (tmptypeValue == ModelType.Consumer)
            {
                strGuid = "{AFB52E98-7597-4484-9202-58F0FD3512ED}";
            }
            else //Commercial
            {
                strGuid = "{3F567CF1-F0C6-4BC5-99E2-28CF97003985}";
            }
            string strVersion = string.Empty;

            object verValue = null;

            verValue = Registry.GetValue(string.Concat("HKEY_LOCAL_MACHINE","\\",
                string.Format(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{0}", strGuid)), "DisplayVersion", null);
            if (verValue != null)
            {
                strVersion = Convert.ToString(verValue);
            }
            if (verValue == null)
            {
                verValue = Registry.GetValue(string.Concat("HKEY_LOCAL_MACHINE","\\",
                    string.Format(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0}", strGuid)), "DisplayVersion", null);
                if (verValue != null)
                {
                    strVersion = Convert.ToString(verValue);
                }
            }


            return strVersion;
        }

        private void btn_CloseSetting_Click(object sender, RoutedEventArgs e)
        {
            // Empties the message grid as well as hiding the panel, matching the settings panel's
            // close behaviour.
            gd_MassageBox.Children.Clear();
            gd_MassageBox.Visibility = Visibility.Collapsed;
            Visibility = Visibility.Hidden;


        }

        //<GA:DetailedInfo_Event>
        private void btn_ChkUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The self-update service answers on the pipe this window listens to.
            ChangeChkUpdateStatus(true);
            // The waiting state is set before sending so the button is hidden while a check is
            // pending. A failed send restores the button at once instead of waiting for a status
            // message.
            ACCPipes.TransferData request = new ACCPipes.TransferData() { Command = ACCPipes.Commands.SelfUpdateCheck, argList = new List<object>() };
            if (!ACCPipes.PipeClient.Send(ACCPipes.PipeDef._ACCPipeName_SelfUpdateService, request))
            {
                ChangeChkUpdateStatus(false);
            }
        }
        //</GA:DetailedInfo_Event>
        private void ChangeChkUpdateStatus(bool bstatus)
        {
            // Marshals onto the UI dispatcher so the pipe handler can also call it. True hides the
            // button and shows the waiting animation, and false does the reverse.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (bstatus == true)
                {
                    btn_ChkUpdate.Visibility = Visibility.Collapsed;
                    this.waiting_Chk.Visibility = Visibility.Visible;
                }
                else
                {
                    btn_ChkUpdate.Visibility = Visibility.Visible;
                    this.waiting_Chk.Visibility = Visibility.Collapsed;
                }
            });
        }

        private void CheckMassage_Click_OK(object sender, RoutedEventArgs e)
        {
            gd_MassageBox.Children.Clear();
            gd_MassageBox.Visibility = Visibility.Collapsed;
        }

        private void chk_AutoUpdate_Click(object sender, RoutedEventArgs e)
        {
            // WPF has already toggled IsChecked before Click fires, so the style and the
            // "select"/"unselect" event follow the new state before it is saved.
            if (chk_AutoUpdate.IsChecked == false)
            {
                chk_AutoUpdate.Style = (Style)Application.Current.FindResource("BrandCheckBox_unChecked");
                GA_Info.Inst.ga_name.SendData(GADefine.ActionName.Information, GADefine.ActionValue.Auto_update, "unselect");
            }
            else
            {
                chk_AutoUpdate.Style = (Style)Application.Current.FindResource("BrandCheckBox_Checked");
                GA_Info.Inst.ga_name.SendData(GADefine.ActionName.Information, GADefine.ActionValue.Auto_update, "select");
            }
            WriteConfig();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // Keeps the panel out of view until Show is first called.
            this.Visibility = System.Windows.Visibility.Hidden;

        }
        void WriteConfig()
        {
            // Only an IsChecked of true writes "true". Both false and null write "false".
            if (chk_AutoUpdate.IsChecked == true)
            {
                _iniSetConfig.WriteIni(_Common.m_strSection, _Common.m_strKey_AutoUpdate, "true", ReadWriteIni.IniLocation.Auto);
            }
            else
            {
                _iniSetConfig.WriteIni(_Common.m_strSection, _Common.m_strKey_AutoUpdate, "false", ReadWriteIni.IniLocation.Auto);
            }
        }

        /// <summary>
        /// Clicking the label toggles the checkbox by hand and saves the new state. Unlike a direct
        /// checkbox click, it sends no analytics event.
        /// </summary>
        private void tb_AutoUpdate_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (chk_AutoUpdate.IsChecked == true)
            {
                chk_AutoUpdate.IsChecked = false;
                chk_AutoUpdate.Style = (Style)Application.Current.FindResource("BrandCheckBox_unChecked");
            }
            else
            {
                chk_AutoUpdate.IsChecked = true;
                chk_AutoUpdate.Style = (Style)Application.Current.FindResource("BrandCheckBox_Checked");
            }
            WriteConfig();
        }

        /// <summary>
        /// Inserts each entry at index 2, so entries appear in reverse order, and the stack must
        /// already hold at least two children.
        /// </summary>
        public void insertSetting(List<SettingByPlg> settingList)
        {
            foreach (SettingByPlg tmp in settingList)
            {
                settingStack.Children.Insert(2, tmp);
            }
        }

        private void GoLink_PrivacyPolicy(object sender, RoutedEventArgs e)
        {
            // Opens the privacy-policy address with the system's default handler. The event is
            // marked handled whether or not the launch throws, and any exception is swallowed.
            try
            {
                System.Diagnostics.Process.Start("https://go.vendor.example/privacy");
                e.Handled = true;
            }
            catch (Exception ex)
            {
                
                e.Handled = true;
            }
            e.Handled = true;
        }
    }
}
