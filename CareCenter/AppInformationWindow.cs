/*
 * Implements the settings panel as a user control that starts hidden and is shown or hidden by
 * Show. Its headings come from application string resources. The background and help icon are
 * loaded from image folders chosen by model type and display DPI. Plugins add SettingByPlg entries
 * through the insert methods, each of which places entries at index 2 of its stack. Closing hides
 * the panel and empties the message grid. Clicking the help icon opens a dialog explaining how the
 * smart tune-up works.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUtilities;
using static Alririo.CareCenter.Plugin.ACCPlugin;

namespace Alririo.CareCenter.CareCenter
{
    /// <summary>
    /// AppInformationWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AppInformationWindow : UserControl
    { 

        /// <summary>
        /// Evaluated once when the type is first used. Anything above 144 maps to "192", and
        /// otherwise the DPI itself is used as text, e.g. 120 gives "120" and 168 gives "192". The
        /// result is a folder name in the image paths below.
        /// </summary>
        private static string DPI = ACtCLib.CommLib.UIDPI() > 144 ? "192" : ACtCLib.CommLib.UIDPI().ToString();
        /// <summary>
        /// Gives "ACC" for the Consumer model and "ACtC" for any other model. This selects the
        /// image folder for the help icon.
        /// </summary>
        private static string Evr = CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "ACC" : "ACtC";
        private MainWindow _pMainWindow;

        /// <summary>
        /// Each of the first three labels is replaced only when its resource resolves to a string,
        /// otherwise the XAML text stays. The smart-notify title uses FindResource, which throws if
        /// the key is missing. Replace then strips the exact, case-sensitive token "%Product
        /// name%".
        /// </summary>
        private void MUISettings()
        {
            if ((Application.Current.Resources["MUI_Notification_Settings"] as string) != null)
            {
                NotifyText.Text = Application.Current.Resources["MUI_Notification_Settings"] as string;
            }
            if ((Application.Current.Resources["MUI_HardwareHealthIndicator"] as string) != null)
            {
                HWMText.Text = Application.Current.Resources["MUI_HardwareHealthIndicator"] as string;
            }
            if ((Application.Current.Resources["MUI_Settings_Title"] as string) != null)
            {
                SettingText.Text = Application.Current.Resources["MUI_Settings_Title"] as string;
            }            
            SmartNotifyText.Text = ((string)Application.Current.FindResource("MUI_SmartTune_Title")).Replace("%Product name%","");
        }

        private ReadWriteIni _iniSetConfig = new ReadWriteIni();
        private CareCenterCommon _Common = new CareCenterCommon();

        /// <summary>
        /// Info_Window declares the same pair of exit-code values and compares incoming update
        /// status against them.
        /// </summary>
        private enum SelfUpdate_ExitValue
        {
            NO_NetWork = 1124,
            NO_NewVersion = 1125
        }

        public AppInformationWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes to named elements that exist only
            // once the XAML is loaded.
            MUISettings();
            _pMainWindow = mainWindow;
            GATipText.Text = "Send us information to help improve Alririo Control Center. The data we collect is confidential and won't be used to contact you.";
            _iniSetConfig.GetIni(_Common.m_strSection, _Common.m_strKey_AutoUpdate, ReadWriteIni.IniLocation.Auto);

            // For example, a Consumer model at 96 DPI loads .../ACC/.../96/bg_setting.png, and
            // other models load the ACtC folder.
            if (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer")
            {
                this.bgImg.Source = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + DPI + "/bg_setting.png", UriKind.Relative));
            }
            else
            {
                this.bgImg.Source = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACtC/Alririo/" + DPI + "/bg_setting.png", UriKind.Relative));
            }

            // When IsArbic reports true, the background is mirrored so it matches right-to-left
            // layout.
            if (CheckEnvironment.Instance.IsArbic())
            {
                bgImg.FlowDirection = FlowDirection.RightToLeft;
            }

            btn_smartInfo.Source = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/" + Evr + "/Alririo/" + DPI + "/icon_help.png", UriKind.Relative));
        }


        /// <summary>
        /// Toggles visibility. The page-view event is sent only on the hidden-to-visible
        /// transition, through the shared GA_Setting client.
        /// </summary>
        public void Show()
        {
            if (this.Visibility == Visibility.Visible)
            {
                this.Visibility = Visibility.Hidden;
            }
            else
            {
                this.Visibility = Visibility.Visible;
                //<GA:Setting>
                GA_Setting.Inst.ga_name.SendData(GADefine.ActionName.Setting, GADefine.ActionValue.Page_view, null); //GA_TotalStatistics:  PageView (Setting)
                //</GA:Setting>
            }
        }

        /// <summary>
        /// Also empties and collapses gd_MassageBox so that no stale message content remains when
        /// the panel is opened again.
        /// </summary>
        private void btn_CloseSetting_Click(object sender, RoutedEventArgs e)
        {
            gd_MassageBox.Children.Clear();
            gd_MassageBox.Visibility = Visibility.Collapsed;
            this.Visibility = Visibility.Hidden;
        }

        private void CheckMassage_Click_OK(object sender, RoutedEventArgs e)
        {
            gd_MassageBox.Children.Clear();
            gd_MassageBox.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Keeps the control out of view from creation until Show is first called.
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Every entry goes to index 2, so the stack's first two children stay on top and the list
        /// ends up reversed. For [A, B], A is inserted at 2, then B at 2, pushing A to 3. The stack
        /// must already hold at least two children, or Insert throws.
        /// </summary>
        public void insertSetting(List<SettingByPlg> settingList)
        {
            foreach (SettingByPlg tmp in settingList)
            {
                settingStack.Children.Insert(2, tmp);
            }
        }
        /// <summary>
        /// Same index-2 insertion and reversal as insertSetting, applied to the smart-settings
        /// stack.
        /// </summary>
        public void insertSmartSetting(List<SettingByPlg> settingList)
        {
            foreach (SettingByPlg tmp in settingList)
            {
                SmartsettingStack.Children.Insert(2, tmp);
            }
        }
        /// <summary>
        /// Inserts the single entry at index 2 and then makes the hardware stack visible.
        /// </summary>
        public void insertHWSetting(SettingByPlg hwSetting)
        {
            HWSettingStack.Children.Insert(2, hwSetting);
            HWSettingStack.Visibility = Visibility.Visible;
        }

        private void SMARTinfo_click(object sender, MouseButtonEventArgs e)
        {
            // Builds the arguments for an empty title, the how-it-works text and an OK button
            // label, all except the title read from resources.
            DialogType_S.arg tmp_obj = new DialogType_S.arg(
                 "", (string)Application.Current.FindResource("MUI_SMART_TUNUP_HOW_IT_WORKS"), 
                 (string)Application.Current.FindResource("MUI_OK"));

            Dialog.Box._Show(Dialog.Type.DialogType_S, tmp_obj);
        }
    }
}
