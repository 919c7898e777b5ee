/*
 * Builds the main window while a launch window is on screen, loading the plug-ins first, then the
 * board that fits the model type, the title row and the settings and about overlays. Window_Loaded
 * then ends the launch window's loading, asks once for consent to send usage data, and may show a
 * promotion window. ClickPlugin and RestoreUI swap the board for a plug-in's page and back on the
 * UI thread, recording which is shown in _mainPage. Closing the window releases every loaded
 * plug-in and ends the application.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.Plugin;
using LogDebug;

namespace Alririo.CareCenter.CareCenter
{
    /// <summary>
    /// The main window: the tile board of the plug-ins, and over it the title row and the page of
    /// the plug-in opened, the settings and the about overlays.
    /// </summary>
    public partial class MainWindow : Window, IACCPluginUser
    {
        public enum MoveDirection
        {
            Left,
            Right,
            Up,
            Down
        }

        public enum MAIN_PAGE
        {
            MAIN,
            PLUGIN
        }

        /// <summary>
        /// Static and set once in the constructor: the brand name plus " Care Center" for ACC
        /// models, else " Control Center".
        /// </summary>
        public static string _productName;
        /// <summary>
        /// Filled only by LoadPlugins; each entry already has this window as its user and is
        /// released when the window closes.
        /// </summary>
        public List<ACCPlugin> m_lPlugins = new List<ACCPlugin>();
        public ACCPlugin.ModelType _modelType;

        /// <summary>
        /// Static so SendGAClickPlugin needs no instance; null until the first MainWindow is
        /// constructed.
        /// </summary>
        private static GAFactory.IGA _gaMainUI;
        private MAIN_PAGE _mainPage = MAIN_PAGE.MAIN;
        private LaunchWindow _launchWindow;
        private TitleRow _titleRow;
        private AppInformationWindow _appInformationWindow;
        private Info_Window _infoWindow;

        public MainWindow()
        {
            // Taken before anything else so the time Window_Loaded logs covers the whole
            // construction.
            CareCenterCommon.m_ACCStartTime = DateTime.Now;
            _launchWindow = new LaunchWindow();
            _launchWindow.Event_Click_Close += (s, e) => Application.Current.Shutdown();
            _launchWindow.Show();

            InitializeComponent();
            _modelType = CheckEnvironment.Instance.CheckModelType();
            _productName = EnvironmentHelper._Instance.GetCurrentBrandName() + (_modelType == ACCPlugin.ModelType.ACC ? " Care Center" : " Control Center");
            Title = _productName;
            btn_Setting.Content = (string)FindResource("MUI_Settings_Title");
            btn_About.Content = ((string)FindResource("MUI_About")).Replace("%Product Name%", _productName);
            _gaMainUI = new GAFactory().CreateGAClient(GADefine.KeyName.MainUI);
            // Runs before either board is built, so m_lPlugins is complete when the board loads
            // its tiles.
            LoadPlugins();

            if (_modelType == ACCPlugin.ModelType.ACC)
            {
                MainBoard board = new MainBoard(this);
                gd_MainBoard.Content = board;
                board.LoadPluginTile();
            }
            else
            {
                MainBoardACtC board = new MainBoardACtC(this);
                gd_MainBoard.Content = board;
                // The ACC board loads its tiles on the UI thread before the constructor returns;
                // this board loads them on a background thread, which does not keep the process
                // alive at exit.
                new Thread(board.LoadPluginTile) { IsBackground = true }.Start();
            }

            _titleRow = new TitleRow(this);
            gd_TitleRow.Content = _titleRow;
            _appInformationWindow = new AppInformationWindow(this);
            gd_Setting.Content = _appInformationWindow;
            _infoWindow = new Info_Window(this);
            gd_Info.Content = _infoWindow;
        }

        /// <summary>
        /// The plug-ins are the ACCPlugin classes of the *Plg.dll assemblies beside the program
        /// that support this machine.
        /// </summary>
        private void LoadPlugins()
        {
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*Plg.dll"))
            {
                // If a file fails to load, or a type throws while being created or checked, the
                // error is logged and the rest of that file is skipped; plug-ins already added
                // from it stay in the list.
                try
                {
                    foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                    {
                        if (!type.IsAbstract && typeof(ACCPlugin).IsAssignableFrom(type))
                        {
                            // Needs a public parameterless constructor; without one this throws
                            // and the catch below handles it.
                            ACCPlugin plugin = (ACCPlugin)Activator.CreateInstance(type);
                            // A plug-in that does not support this machine is dropped without
                            // SetPluginUser, so Window_Closed never releases it.
                            if (plugin.SupportEnvironment())
                            {
                                plugin.SetPluginUser(this);
                                m_lPlugins.Add(plugin);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.e("[MainWindow] Load plug-in " + file + " fail.", ex);
                }
            }
            Log.i("[MainWindow] Plug-ins loaded: " + m_lPlugins.Count);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CareCenterCommon.m_ACCLoadedTime = DateTime.Now;
            Log.i("[MainWindow] Loaded in " + (CareCenterCommon.m_ACCLoadedTime - CareCenterCommon.m_ACCStartTime).TotalMilliseconds + " ms");
            _launchWindow.LoadedEnd();
            Activate();

            CareCenterCommon common = new CareCenterCommon();
            ReadWriteIni ini = new ReadWriteIni();
            // The question is asked only while the consent key is empty; an answer other than Yes
            // or No writes nothing, so it is asked again at the next launch.
            if (ini.GetIni(common.m_strSection_GA, common.m_strKey_GASend, ReadWriteIni.IniLocation.Auto) == "")
            {
                MessageBoxResult consent = AppWarningWindow.CheckFirstShow("", this);
                if (consent == MessageBoxResult.Yes || consent == MessageBoxResult.No)
                {
                    ini.WriteIni(common.m_strSection_GA, common.m_strKey_GASend, consent == MessageBoxResult.Yes ? "true" : "false", ReadWriteIni.IniLocation.Auto);
                }
            }

            if (EnvironmentHelper._Instance.Get_IS_Need_To_Launch_Promote_Window())
            {
                SModeChangeWindow promote = new SModeChangeWindow { Owner = this };
                promote.Event_Click_Close += (s, args) => promote.Close();
                promote.Show();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Every plug-in is released before Shutdown, which ends the application even if other
            // windows are still open.
            foreach (ACCPlugin plugin in m_lPlugins)
            {
                plugin.Release();
            }
            Application.Current.Shutdown();
        }

        public static void SendGAClickPlugin(string pluginTypeName)
        {
            if (_gaMainUI != null)
            {
                _gaMainUI.SendData(GADefine.ActionName.MainUIClicked_Plugin, GADefine.ActionValue.UnSet, pluginTypeName);
            }
        }

        /// <summary>
        /// Shows a plug-in's page in place of the board, sliding in towards the direction given
        /// (time × 0.3 s), and marks the plug-in's title button.
        /// </summary>
        public void ClickPlugin(FrameworkElement page, string pluginName, MoveDirection direction, double time = 1)
        {
            // Invoke runs the change on the window's thread and blocks the caller until it is
            // done, so callers on other threads can use it.
            Dispatcher.Invoke(() =>
            {
                _infoWindow.Visibility = Visibility.Hidden;
                _appInformationWindow.Visibility = Visibility.Hidden;
                gd_PluginPage.Content = page;
                gd_MainBoard.Visibility = Visibility.Collapsed;
                gd_PluginPage.Visibility = gd_TitleRow.Visibility = Visibility.Visible;
                _mainPage = MAIN_PAGE.PLUGIN;
                _titleRow.EnablePluginButton(pluginName);

                // Left and Up start one window width or height on the positive side, Right and
                // Down on the negative side, and all slide to 0; with time 1 the slide lasts 0.3
                // s, with time 2 it lasts 0.6 s.
                bool vertical = direction == MoveDirection.Up || direction == MoveDirection.Down;
                double distance = vertical ? ActualHeight : ActualWidth;
                TranslateTransform slide = new TranslateTransform();
                // A new transform on each call replaces any slide still running from an earlier
                // call.
                gd_PluginPage.RenderTransform = slide;
                slide.BeginAnimation(vertical ? TranslateTransform.YProperty : TranslateTransform.XProperty,
                    new DoubleAnimation(direction == MoveDirection.Left || direction == MoveDirection.Up ? distance : -distance, 0, TimeSpan.FromSeconds(time * 0.3)));
            });
        }

        public MAIN_PAGE GetMainPageStatus()
        {
            return _mainPage;
        }

        /// <summary>Back from a plug-in's page to the board.</summary>
        public void RestoreUI()
        {
            Dispatcher.Invoke(() =>
            {
                // Clearing the content drops the page; the settings and about overlays are left as
                // they are.
                gd_PluginPage.Content = null;
                gd_PluginPage.Visibility = gd_TitleRow.Visibility = Visibility.Collapsed;
                gd_MainBoard.Visibility = Visibility.Visible;
                _mainPage = MAIN_PAGE.MAIN;
            });
        }

        private void btn_Setting_Click(object sender, RoutedEventArgs e)
        {
            _appInformationWindow.Show();
        }

        private void btn_About_Click(object sender, RoutedEventArgs e)
        {
            _infoWindow.Show();
        }
    }
}
