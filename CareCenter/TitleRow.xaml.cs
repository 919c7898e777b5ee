/*
 * Builds and drives the title bar of tile buttons, one for each plugin type the main window has
 * loaded, and tracks which tile is highlighted. The constructor shows and labels only the tiles
 * whose plugin is present in _pMainWindow.m_lPlugins, saving each tile's starting Foreground and
 * BorderBrush in _lPluginButtonBackup. It then attaches shared hover and mouse-up handlers and
 * applies styles or a brand accent colour by model type. Selection state lives in three fields:
 * _preBtn (the tile hover ignores), _strCurrentPlugName (the PluginType name used to restore the
 * old tile) and _currentViewPlugin. EnablePluginButton restores the previous tile from the backup
 * before painting the new one. ClickPlugin asks the main window to slide in the chosen plugin's
 * UI.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using Alririo.CareCenter.Plugin;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Timers;
using System.Windows.Markup;
using System.Windows.Threading;

using System.Collections.Generic;
using System.Linq;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.CareCenter
{
    /// <summary>
    /// TitleRow.xaml 的互動邏輯
    /// </summary>
    public partial class TitleRow : UserControl
    {
        #region Local variable
        /// <summary>
        /// 主畫面
        /// </summary>
        private MainWindow _pMainWindow;
        private MainWindow.MoveDirection _enDirection = MainWindow.MoveDirection.Left;

        /// <summary>
        /// 加載外掛動畫
        /// </summary>
        private ThicknessAnimation _pThickAnimation;

        /// <summary>
        /// Empty until EnablePluginButton first matches a plugin; after that it holds a PluginType
        /// member name. BackToDefaultSetting, ClickPlugin and GetCurrentPlugName all read it.
        /// </summary>
        private string _strCurrentPlugName = string.Empty;

        /// <summary>
        /// Filled once by InitCreatePluginButton with one entry per recognised plugin, in
        /// plugin-list order. BackToDefaultSetting looks entries up by Tag with List.Find, so if
        /// one type appeared twice, the first entry would win.
        /// </summary>
        private List<TileButtonParameter> _lPluginButtonBackup = new List<TileButtonParameter>();
        /// <summary>
        /// The tile treated as selected. The hover handlers leave its background alone, and
        /// ClickPlugin ignores clicks on it. It starts null and is set by the mouse-up handler,
        /// SetCurrentButton and UpdateHWMonitoring.
        /// </summary>
        private Button _preBtn = null;

        /// <summary>
        /// Set by EnablePluginButton and ClickPlugin to the plugin whose view was last chosen.
        /// UpdateHWMonitoring reads it to decide whether hiding the hardware-monitoring tile must
        /// move the view elsewhere.
        /// </summary>
        public ACCPlugin _currentViewPlugin;
        #endregion

        #region Construct
        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="mainWindow">主畫面|main window</param>
        public TitleRow(MainWindow mainWindow)
        {
            // InitializeComponent must run first, because every named tile field used below is
            // created by it.
            InitializeComponent();

            _pMainWindow = mainWindow;
            // FindResource throws if the key cannot be found in the resource lookup, so a missing
            // MUI_Home entry stops construction here.
            btn_Home.Content = (string)this.FindResource("MUI_Home");

            // This runs before the Normal-model styles further down are applied, so the saved
            // brushes are the values the tiles had straight after InitializeComponent, not those
            // of the later styles.
            InitCreatePluginButton();

            _pThickAnimation = new ThicknessAnimation();
            _pThickAnimation.Completed += new EventHandler(ThicknessAnimation_Completed);

            #region Fix CR:greek - modify TileButton FontSize
            // For a specific culture such as "el-GR" the parent culture's name is "el", so this
            // matches Greek UI cultures. A neutral "el" culture has the invariant culture as
            // parent and does not match. Only these five tiles are resized; the other five keep
            // their XAML font size.
            if (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.Equals("el", StringComparison.OrdinalIgnoreCase) == true)
            {
                this.My_SystemButton.FontSize = 15;
                this.PC_CheckupButton.FontSize = 15;
                this.Tune_UpButton.FontSize = 15;
                this.Update_Button.FontSize = 15;
                this.Support_Button.FontSize = 15;
            }
            #endregion

            // All ten plugin tiles share the same three handlers, so they also share one _preBtn
            // selection. The Home button gets none of them.
            AddButtonEvent(ref this.My_SystemButton);
            AddButtonEvent(ref this.btn_HWMonitoring);

            AddButtonEvent(ref this.Tune_UpButton);
            AddButtonEvent(ref this.btn_AOMAgent);

            AddButtonEvent(ref this.Update_Button);
            AddButtonEvent(ref this.btn_RecoveryManagement);

            AddButtonEvent(ref this.btn_SoftwareAssembler);
            AddButtonEvent(ref this.btn_ControlPanel);

            AddButtonEvent(ref this.PC_CheckupButton);
            AddButtonEvent(ref this.Support_Button);

            // Normal models swap six tiles to the "Un…" styles. Any other model type keeps the
            // XAML styles and instead picks the accent colour used for highlighted tiles.
            if (_pMainWindow._modelType == ACCPlugin.ModelType.Normal)
            {
                this.My_SystemButton.Style = (Style)this.FindResource("UnMySystemTileButton");
                this.PC_CheckupButton.Style = (Style)this.FindResource("UnCheckupTileButton");
                this.Tune_UpButton.Style = (Style)this.FindResource("UnTuneUpTileButton");
                this.Update_Button.Style = (Style)this.FindResource("UnUpdateTileButton");
                this.Support_Button.Style = (Style)this.FindResource("UnSupportTileButton");
                this.btn_RecoveryManagement.Style = (Style)this.FindResource("UnRecoveryTileButton");
            }
            else
            {
                // The substring tests are case-sensitive and checked in order. If none of them
                // matches, _ACtC_Color keeps its field initialiser.
                string brand = CheckEnvironment.Instance.CheckBrand();
                if (brand.Contains("alririo")) { _ACtC_Color = "#FF83B81A"; }
                else if (brand.Contains("gateway")) { _ACtC_Color = "#FF83B81A"; }
                else if (brand.Contains("packard bell")) { _ACtC_Color = "#FF83B81A"; }
                else if (brand.Contains("founder")) { _ACtC_Color = "#FFEA5703"; }
            }
        }

        /// <summary>
        /// Only subscribes handlers, so calling it twice on the same tile would make each handler
        /// run twice per event.
        /// </summary>
        private void AddButtonEvent(ref Button btn)
        {
            btn.MouseEnter += Button_MouseEnter;
            btn.MouseLeave += Button_MouseLeave;
            btn.MouseLeftButtonUp += Button_MouseLeftButtonUp;
            
        }

        /// <summary>
        /// Each of the three mouse handlers has its own lock object, so they do not exclude one
        /// another; each lock only serialises its own handler.
        /// </summary>
        private object _lockButton_MouseLeftButtonUp = new object();
        private void Button_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            lock (_lockButton_MouseLeftButtonUp) {
                Button btn = sender as Button;
                if (btn != null) {
                    BrushConverter converter = new BrushConverter();

                    // On mouse-up the tile gets the selected background: dark grey for BW models,
                    // transparent otherwise. Recording it as _preBtn then keeps the hover handlers
                    // from overwriting that colour until another tile becomes _preBtn.
                    if (_pMainWindow._modelType == ACCPlugin.ModelType.BW) {
                        btn.Background = (Brush)converter.ConvertFromString("#FF2E2E2E");
                    }
                    else {
                        btn.Background = (Brush)converter.ConvertFromString("#00000000");
                    }
                        
                    _preBtn = btn;
                }
            }
        }

        /// <summary>
        /// Accent colour for the highlighted tile's Foreground and BorderBrush on BW models, used
        /// by EnablePluginButton. The constructor may replace it by brand on non-Normal models.
        /// </summary>
        private string _ACtC_Color = "#FF88BA16";

        private object _lockButton_MouseEnter = new object();
        /// <summary>
        /// Gives a hovered tile a hover background: mid grey on BW models, light grey otherwise.
        /// </summary>
        private void Button_MouseEnter(object sender, MouseEventArgs e) {
            lock (_lockButton_MouseEnter) {
                Button btn = sender as Button;

                // This comparison comes before the null check, so a non-Button sender returns here
                // while _preBtn is still null.
                if (_preBtn == btn) { return; }

                if (btn != null) {
                    BrushConverter converter = new BrushConverter();

                    if (_pMainWindow._modelType == ACCPlugin.ModelType.BW) {
                        btn.Background = (Brush)converter.ConvertFromString("#FF4D4D4D");
                    }
                    else {
                        btn.Background = (Brush)converter.ConvertFromString("#FFEEEEEE");
                    }
                }
            }
        }

        private object _lockButton_MouseLeave = new object();
        /// <summary>
        /// Clears the hover background when the pointer leaves, unless the tile is the selected
        /// one.
        /// </summary>
        private void Button_MouseLeave(object sender, MouseEventArgs e) {
            lock (_lockButton_MouseLeave) {
                Button btn = sender as Button;

                if (_preBtn == btn) { return; }

                if (btn != null) {
                    BrushConverter converter = new BrushConverter();
                    // Leaving always sets a transparent background, whatever the model type, so a
                    // BW tile that was hovered ends up transparent rather than dark.
                    btn.Background = (Brush)converter.ConvertFromString("#00000000");
                }
            }
        }
        #endregion

        private void ThicknessAnimation_Completed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// For each loaded plugin of a known type, this labels and shows its tile, stores the
        /// PluginType enum value in the tile's Tag, and saves a backup keyed by that enum's name. A
        /// tile whose plugin is absent keeps whatever Tag and Visibility the XAML gave it, and
        /// plugin types not listed in the switch are ignored.
        /// </summary>
        private void InitCreatePluginButton()
        {
            // With no plugin list, no tiles are shown and the backup stays empty, so
            // BackToDefaultSetting will never find anything to restore.
            if (_pMainWindow.m_lPlugins == null) { return; }

            foreach (ACCPlugin item in _pMainWindow.m_lPlugins)
            {
                switch (item.GetPluginType())
                {
                    case ACCPlugin.PluginType.MySystem: //0
                        this.tb_MySystem.Text = item.GetName();
                        this.My_SystemButtonItemsControl.Visibility = Visibility.Visible;
                        // The tile's Tag holds the boxed enum value, while the backup stores its
                        // ToString() name. ClickPlugin compares on that name, and
                        // BackToDefaultSetting parses it back to the enum.
                        this.My_SystemButton.Tag = ACCPlugin.PluginType.MySystem;
                        TileButtonParameter prm_0 = new TileButtonParameter();
                        prm_0.Tag = this.My_SystemButton.Tag.ToString();
                        // Saving Foreground and BorderBrush here lets BackToDefaultSetting write
                        // them back later as local values. Local values take precedence over style
                        // setters, so they show regardless of the tile's style.
                        prm_0.Foreground = this.My_SystemButton.Foreground;
                        prm_0.BorderBrush = this.My_SystemButton.BorderBrush;
                        this.My_SystemButton.Visibility = System.Windows.Visibility.Visible;
                        _lPluginButtonBackup.Add(prm_0);
                        break;

                    case ACCPlugin.PluginType.HWMonitoring:
                        this.tb_HWMonitoring.Text = item.GetName();
                        HWMonitoringItemsControl.Visibility = Visibility.Visible;
                        this.btn_HWMonitoring.Tag = ACCPlugin.PluginType.HWMonitoring;
                        TileButtonParameter prm_14 = new TileButtonParameter();
                        prm_14.Tag = this.btn_HWMonitoring.Tag.ToString();
                        prm_14.Foreground = this.btn_HWMonitoring.Foreground;
                        prm_14.BorderBrush = this.btn_HWMonitoring.BorderBrush;
                        this.btn_HWMonitoring.Visibility = System.Windows.Visibility.Visible;
                        _lPluginButtonBackup.Add(prm_14);
                        break;

                    case ACCPlugin.PluginType.TuneUp: //2
                        this.tb_Tuneup.Text = item.GetName();
                        Tune_UpButtonItemsControl.Visibility = Visibility.Visible;
                        this.Tune_UpButton.Tag = ACCPlugin.PluginType.TuneUp;
                        TileButtonParameter prm2 = new TileButtonParameter();
                        prm2.Tag = this.Tune_UpButton.Tag.ToString();
                        prm2.Foreground = this.Tune_UpButton.Foreground;
                        prm2.BorderBrush = this.Tune_UpButton.BorderBrush;
                        this.Tune_UpButton.Visibility = System.Windows.Visibility.Visible;
                        _lPluginButtonBackup.Add(prm2);
                        break;

                    case ACCPlugin.PluginType.AOMAgent:
                        this.tb_AOMAgent.Text = item.GetName();
                        AOMAgentItemsControl.Visibility = Visibility.Visible;
                        this.btn_AOMAgent.Tag = ACCPlugin.PluginType.AOMAgent;
                        TileButtonParameter prm_7 = new TileButtonParameter();
                        prm_7.Tag = this.btn_AOMAgent.Tag.ToString();
                        prm_7.Foreground = this.btn_AOMAgent.Foreground;
                        prm_7.BorderBrush = this.btn_AOMAgent.BorderBrush;
                        this.btn_AOMAgent.Visibility = System.Windows.Visibility.Visible;
                        _lPluginButtonBackup.Add(prm_7);
                        break;

                    case ACCPlugin.PluginType.Update: //3
                        this.tb_Update.Text = item.GetName();
                        Update_ButtonItemsControl.Visibility = Visibility.Visible;
                        this.Update_Button.Tag = ACCPlugin.PluginType.Update;
                        TileButtonParameter prm4 = new TileButtonParameter();
                        prm4.Tag = this.Update_Button.Tag.ToString();
                        prm4.Foreground = this.Update_Button.Foreground;
                        prm4.BorderBrush = this.Update_Button.BorderBrush;
                        this.Update_Button.Visibility = System.Windows.Visibility.Visible;
                        _lPluginButtonBackup.Add(prm4);
                        break;

                    case ACCPlugin.PluginType.RecoveryManagement:
                        this.tb_RecoveryManagement.Text = item.GetName();
                        RecoveryManagementItemsControl.Visibility = Visibility.Visible;
                        this.btn_RecoveryManagement.Tag = ACCPlugin.PluginType.RecoveryManagement;
                        TileButtonParameter prm_13 = new TileButtonParameter();
                        prm_13.Tag = this.btn_RecoveryManagement.Tag.ToString();
                        prm_13.Foreground = this.btn_RecoveryManagement.Foreground;
                        prm_13.BorderBrush = this.btn_RecoveryManagement.BorderBrush;
                        this.btn_RecoveryManagement.Visibility = System.Windows.Visibility.Visible;
                        _lPluginButtonBackup.Add(prm_13);
                        break;

                    case ACCPlugin.PluginType.SoftwareAssembler:
                        this.tb_SoftwareAssembler.Text = item.GetName();
                        SoftwareAssemblerItemsControl.Visibility = Visibility.Visible;
                        this.btn_SoftwareAssembler.Tag = ACCPlugin.PluginType.SoftwareAssembler;
                        TileButtonParameter prm_11 = new TileButtonParameter();
                        prm_11.Tag = this.btn_SoftwareAssembler.Tag.ToString();
                        prm_11.Foreground = this.btn_SoftwareAssembler.Foreground;
                        prm_11.BorderBrush = this.btn_SoftwareAssembler.BorderBrush;
                        this.btn_SoftwareAssembler.Visibility = System.Windows.Visibility.Visible;
                        _lPluginButtonBackup.Add(prm_11);
                        break;

                    case ACCPlugin.PluginType.ControlPanel:
                        this.tb_ControlPanel.Text = item.GetName();
                        ControlPanelItemsControl.Visibility = Visibility.Visible;
                        this.btn_ControlPanel.Tag = ACCPlugin.PluginType.ControlPanel;
                        TileButtonParameter prm_5 = new TileButtonParameter();
                        prm_5.Tag = this.btn_ControlPanel.Tag.ToString();
                        prm_5.Foreground = this.btn_ControlPanel.Foreground;
                        prm_5.BorderBrush = this.btn_ControlPanel.BorderBrush;
                        this.btn_ControlPanel.Visibility = System.Windows.Visibility.Visible;
                        _lPluginButtonBackup.Add(prm_5);
                        break;

                    case ACCPlugin.PluginType.PC_Checkup:
                        this.tb_Checkup.Text = item.GetName();
                        PC_CheckupButtonItemsControl.Visibility = Visibility.Visible;
                        this.PC_CheckupButton.Tag = ACCPlugin.PluginType.PC_Checkup;
                        TileButtonParameter prm_1 = new TileButtonParameter();
                        prm_1.Tag = this.PC_CheckupButton.Tag.ToString();
                        prm_1.Foreground = this.PC_CheckupButton.Foreground;
                        prm_1.BorderBrush = this.PC_CheckupButton.BorderBrush;
                        this.PC_CheckupButton.Visibility = System.Windows.Visibility.Visible;
                        _lPluginButtonBackup.Add(prm_1);
                        break;

                    case ACCPlugin.PluginType.Support: //4
                        this.tb_Support.Text = item.GetName();
                        Support_ButtonItemsControl.Visibility = Visibility.Visible;
                        this.Support_Button.Tag = ACCPlugin.PluginType.Support;
                        TileButtonParameter prm_4 = new TileButtonParameter();
                        prm_4.Tag = this.Support_Button.Tag.ToString();
                        prm_4.Foreground = this.Support_Button.Foreground;
                        prm_4.BorderBrush = this.Support_Button.BorderBrush;
                        this.Support_Button.Visibility = System.Windows.Visibility.Visible;
                        _lPluginButtonBackup.Add(prm_4);
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the hardware-monitoring tile when state is true, and collapses it when false. When
        /// it is hidden while that plugin's view is on screen, the view moves to the My System
        /// tile.
        /// </summary>
        public void UpdateHWMonitoring(bool state)
        {
            if (state)
            {
                btn_HWMonitoring.Visibility = Visibility.Visible;
            }
            else
            {
                btn_HWMonitoring.Visibility = Visibility.Collapsed;
                // The switch happens only when all three hold: a plugin is being viewed, it is the
                // HWMonitoring one, and the main window reports its PLUGIN page. Otherwise the
                // tile is simply collapsed.
                if (_currentViewPlugin != null && _currentViewPlugin.GetPluginType() == ACCPlugin.PluginType.HWMonitoring && _pMainWindow.GetMainPageStatus() == MainWindow.MAIN_PAGE.PLUGIN)
                {
                    LogDebug.Log.i("[TitleRow]" + _pMainWindow.GetMainPageStatus().ToString());
                    // ClickPlugin returns at once if My_SystemButton has no Tag, which is the case
                    // when InitCreatePluginButton did not see a MySystem plugin and the XAML set
                    // none.
                    ClickPlugin(My_SystemButton, new RoutedEventArgs());
                    // Set after the call, because ClickPlugin ignores a sender that is already
                    // _preBtn.
                    _preBtn = My_SystemButton;
                }
            }
        }

        private object _lockEnablePluginButton = new object();
        /// <summary>
        /// 利用外掛的名稱，來開啟該外掛的標題列按鈕
        /// </summary>
        /// <param name="targetPluginName"></param>
        public void EnablePluginButton(string targetPluginName)
        {
            lock (_lockEnablePluginButton)
            {
                foreach (ACCPlugin item in _pMainWindow.m_lPlugins)
                {
                    // The match is on the plugin's display name, ignoring case under the current
                    // culture. Every plugin in the list is checked, so if two share a name both
                    // are processed and the last one's state remains.
                    if (targetPluginName.Equals(item.GetName(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The previous tile is restored before the new one is painted. Enabling
                        // the same plugin twice therefore restores its tile and then paints it
                        // again.
                        _currentViewPlugin = item;
                        BackToDefaultSetting(_strCurrentPlugName);
                        switch (item.GetPluginType())
                        {
                            case ACCPlugin.PluginType.MySystem:
                                BrushConverter converter = new BrushConverter();
                                // Each plugin type has its own highlight foreground on a light
                                // grey background. On BW models the block below replaces these
                                // with a dark background and the accent colour for foreground and
                                // border. BorderBrush is changed only on BW models.
                                this.My_SystemButton.Foreground = (Brush)converter.ConvertFromString("#FF83B81A");
                                this.My_SystemButton.Background = (Brush)converter.ConvertFromString("#FFE7E7E7");
                                if (_pMainWindow._modelType == ACCPlugin.ModelType.BW)
                                {
                                    My_SystemButton.Background = (Brush)converter.ConvertFromString("#FF2E2E2E");
                                    My_SystemButton.Foreground = (Brush)converter.ConvertFromString(_ACtC_Color);
                                    My_SystemButton.BorderBrush = (Brush)converter.ConvertFromString(_ACtC_Color);


                                }
                                // Marking the tile as _preBtn stops the hover handlers from
                                // overwriting the highlight just painted.
                                SetCurrentButton(My_SystemButton);
                                break;

                            case ACCPlugin.PluginType.HWMonitoring:
                                BrushConverter converter9 = new BrushConverter();
                                this.btn_HWMonitoring.Foreground = (Brush)converter9.ConvertFromString("#FF83B81A");
                                this.btn_HWMonitoring.Background = (Brush)converter9.ConvertFromString("#FFE7E7E7");
                                if (_pMainWindow._modelType == ACCPlugin.ModelType.BW)
                                {
                                    btn_HWMonitoring.Background = (Brush)converter9.ConvertFromString("#FF2E2E2E");
                                    btn_HWMonitoring.Foreground = (Brush)converter9.ConvertFromString(_ACtC_Color);
                                    btn_HWMonitoring.BorderBrush = (Brush)converter9.ConvertFromString(_ACtC_Color);


                                }
                                SetCurrentButton(btn_HWMonitoring);
                                break;

                            case ACCPlugin.PluginType.TuneUp:
                                BrushConverter converter2 = new BrushConverter();
                                this.Tune_UpButton.Foreground = (Brush)converter2.ConvertFromString("#FFED4C28");
                                this.Tune_UpButton.Background = (Brush)converter2.ConvertFromString("#FFE7E7E7");
                                if (_pMainWindow._modelType == ACCPlugin.ModelType.BW)
                                {
                                    Tune_UpButton.Background = (Brush)converter2.ConvertFromString("#FF2E2E2E");
                                    Tune_UpButton.Foreground = (Brush)converter2.ConvertFromString(_ACtC_Color);
                                    Tune_UpButton.BorderBrush = (Brush)converter2.ConvertFromString(_ACtC_Color);


                                }
                                SetCurrentButton(Tune_UpButton);
                                break;

                            case ACCPlugin.PluginType.AOMAgent:
                                BrushConverter converter7 = new BrushConverter();
                                this.btn_AOMAgent.Foreground = (Brush)converter7.ConvertFromString("#FFED4C28");
                                this.btn_AOMAgent.Background = (Brush)converter7.ConvertFromString("#FFE7E7E7");
                                if (_pMainWindow._modelType == ACCPlugin.ModelType.BW)
                                {
                                    btn_AOMAgent.Background = (Brush)converter7.ConvertFromString("#FF2E2E2E");
                                    btn_AOMAgent.Foreground = (Brush)converter7.ConvertFromString(_ACtC_Color);
                                    btn_AOMAgent.BorderBrush = (Brush)converter7.ConvertFromString(_ACtC_Color);


                                }
                                SetCurrentButton(btn_AOMAgent);
                                break;

                            case ACCPlugin.PluginType.Update:
                                BrushConverter converter3 = new BrushConverter();
                                this.Update_Button.Foreground = (Brush)converter3.ConvertFromString("#FF49B8DA");
                                this.Update_Button.Background = (Brush)converter3.ConvertFromString("#FFE7E7E7");
                                if (_pMainWindow._modelType == ACCPlugin.ModelType.BW)
                                {
                                    Update_Button.Background = (Brush)converter3.ConvertFromString("#FF2E2E2E");
                                    Update_Button.Foreground = (Brush)converter3.ConvertFromString(_ACtC_Color);
                                    Update_Button.BorderBrush = (Brush)converter3.ConvertFromString(_ACtC_Color);


                                }
                                SetCurrentButton(Update_Button);
                                break;

                            case ACCPlugin.PluginType.RecoveryManagement:
                                BrushConverter converter5 = new BrushConverter();
                                this.btn_RecoveryManagement.Foreground = (Brush)converter5.ConvertFromString("#FF15BCAA");
                                this.btn_RecoveryManagement.Background = (Brush)converter5.ConvertFromString("#FFE7E7E7");
                                if (_pMainWindow._modelType == ACCPlugin.ModelType.BW)
                                {
                                    btn_RecoveryManagement.Background = (Brush)converter5.ConvertFromString("#FF2E2E2E");
                                    btn_RecoveryManagement.Foreground = (Brush)converter5.ConvertFromString(_ACtC_Color);
                                    btn_RecoveryManagement.BorderBrush = (Brush)converter5.ConvertFromString(_ACtC_Color);


                                }
                                SetCurrentButton(btn_RecoveryManagement);
                                break;

                            case ACCPlugin.PluginType.SoftwareAssembler:
                                BrushConverter converter8 = new BrushConverter();
                                this.btn_SoftwareAssembler.Foreground = (Brush)converter8.ConvertFromString("#FF49B8DA");
                                this.btn_SoftwareAssembler.Background = (Brush)converter8.ConvertFromString("#FFE7E7E7");
                                if (_pMainWindow._modelType == ACCPlugin.ModelType.BW)
                                {
                                    btn_SoftwareAssembler.Background = (Brush)converter8.ConvertFromString("#FF2E2E2E");
                                    btn_SoftwareAssembler.Foreground = (Brush)converter8.ConvertFromString(_ACtC_Color);
                                    btn_SoftwareAssembler.BorderBrush = (Brush)converter8.ConvertFromString(_ACtC_Color);


                                }
                                SetCurrentButton(btn_SoftwareAssembler);
                                break;

                            case ACCPlugin.PluginType.ControlPanel:
                                BrushConverter converter4 = new BrushConverter();
                                this.btn_ControlPanel.Foreground = (Brush)converter4.ConvertFromString("#FFFFC641");
                                this.btn_ControlPanel.Background = (Brush)converter4.ConvertFromString("#FFE7E7E7");
                                if (_pMainWindow._modelType == ACCPlugin.ModelType.BW)
                                {
                                    btn_ControlPanel.Background = (Brush)converter4.ConvertFromString("#FF2E2E2E");
                                    btn_ControlPanel.Foreground = (Brush)converter4.ConvertFromString(_ACtC_Color);
                                    btn_ControlPanel.BorderBrush = (Brush)converter4.ConvertFromString(_ACtC_Color);


                                }
                                SetCurrentButton(btn_ControlPanel);
                                break;

                            case ACCPlugin.PluginType.PC_Checkup:
                                BrushConverter converter_1 = new BrushConverter();
                                this.PC_CheckupButton.Foreground = (Brush)converter_1.ConvertFromString("#FFFFAE00");
                                this.PC_CheckupButton.Background = (Brush)converter_1.ConvertFromString("#FFE7E7E7");
                                if (_pMainWindow._modelType == ACCPlugin.ModelType.BW)
                                {
                                    PC_CheckupButton.Background = (Brush)converter_1.ConvertFromString("#FF2E2E2E");
                                    PC_CheckupButton.Foreground = (Brush)converter_1.ConvertFromString(_ACtC_Color);
                                    PC_CheckupButton.BorderBrush = (Brush)converter_1.ConvertFromString(_ACtC_Color);


                                }
                                SetCurrentButton(PC_CheckupButton);
                                break;

                            case ACCPlugin.PluginType.Support:
                                BrushConverter converter6 = new BrushConverter();
                                this.Support_Button.Foreground = (Brush)converter6.ConvertFromString("#FF8F469A");
                                this.Support_Button.Background = (Brush)converter6.ConvertFromString("#FFE7E7E7");
                                if (_pMainWindow._modelType == ACCPlugin.ModelType.BW)
                                {
                                    Support_Button.Background = (Brush)converter6.ConvertFromString("#FF2E2E2E");
                                    Support_Button.Foreground = (Brush)converter6.ConvertFromString(_ACtC_Color);
                                    Support_Button.BorderBrush = (Brush)converter6.ConvertFromString(_ACtC_Color);


                                }
                                SetCurrentButton(Support_Button);
                                break;
                        }

                        // This stores the enum member name, not the display name.
                        // BackToDefaultSetting and ClickPlugin both compare against that form.
                        _strCurrentPlugName = item.GetPluginType().ToString();
                    }
                }
            }
        }

        private object _lockClickPlugin = new object();

        /// <summary>
        /// 點選標題列按鈕的話，就會呼叫該外掛並放入TabControl內
        /// </summary>
        /// <param name="sender">按鈕本身</param>
        /// <param name="e"></param>
        public void ClickPlugin(object sender, RoutedEventArgs e)
        {
            // Runs for a tile click. It returns early on a non-Button sender, a tile without a
            // Tag, or the tile already in _preBtn. It does not itself update _preBtn or
            // _strCurrentPlugName, which change through EnablePluginButton and the other setters.
            lock (_lockClickPlugin)
            {
                var temp = sender as Button;
                if (temp == null) { return; }
                if (temp.Tag == null) { return; }

                if (_preBtn == temp) { return; }

                if (temp != null)
                {
                    BrushConverter converter = new BrushConverter();

                    // Only on BW models: every Button that is a direct child of sp_HomeRow is
                    // reset to the dark unselected look, and then the clicked tile is painted.
                    foreach (var item in sp_HomeRow.Children)
                    {
                        Button tmp = item as Button;
                        if (tmp != null)
                        {
                            if (_pMainWindow._modelType == ACCPlugin.ModelType.BW)
                            {
                                tmp.Background = (Brush)converter.ConvertFromString("#FF222222");
                                tmp.Foreground = (Brush)converter.ConvertFromString("#FF999999");
                            }
                        }
                    }

                    // The clicked tile gets the same highlight foreground in both modes; only its
                    // background differs.
                    if (_pMainWindow._modelType == ACCPlugin.ModelType.BW)
                    {
                        temp.Background = (Brush)converter.ConvertFromString("#FF2E2E2E");
                        temp.Foreground = (Brush)converter.ConvertFromString("#FF9bd71E");
                    }
                    else
                    {
                        temp.Background = (Brush)converter.ConvertFromString("#00000000");
                        temp.Foreground = (Brush)converter.ConvertFromString("#FF9bd71E");
                    }
                }

                

                // Tag holds the PluginType value set in InitCreatePluginButton, so this yields its
                // member name. The loop below compares that name case-insensitively with each
                // plugin's type name.
                string pluginType = (sender as Button).Tag.ToString();

                //尋找找符合的視窗
                foreach (ACCPlugin item in _pMainWindow.m_lPlugins)
                {
                    if (string.Compare(item.GetPluginType().ToString(), pluginType, true) == 0)
                    {
                        // The wait cursor is set as soon as a matching plugin is found, before its
                        // UI component is requested, and cleared once the component is built.
                        this.Cursor = System.Windows.Input.Cursors.Wait; //加上滑鼠指標為等待

                        // The empty string is the argument passed to every plugin here. Setting
                        // Cursor to null afterwards lets the control fall back to the cursor it
                        // inherits.
                        FrameworkElement tmp = item.GetUIComponent(String.Empty) as FrameworkElement;
                        this.Cursor = null;
                        //如果是UIElement就加入該畫面
                        if (tmp != null)
                        {
                            // When the matched plugin is already the one recorded in
                            // _strCurrentPlugName, this returns, and the component fetched just
                            // above goes unused.
                            if (string.Compare(_strCurrentPlugName, item.GetPluginType().ToString(), true) == 0)
                            {
                                return;
                            }

                            _currentViewPlugin = item;
                            // Reports the plugin type name through MainWindow.SendGAClickPlugin
                            // before the view is switched.
                            MainWindow.SendGAClickPlugin(item.GetPluginType().ToString());

                            // This picks the slide direction by enum order: a target type with a
                            // higher PluginType value than the current one slides in with
                            // MoveDirection.Left, and a lower or equal one with
                            // MoveDirection.Right. For example, going from a type of value 0 to
                            // one of value 2 uses Left, and going back from 2 to 0 uses Right.
                            // An empty _strCurrentPlugName, before any plugin was highlighted, also
                            // uses Left; otherwise it holds a PluginType member name.
                            if (_strCurrentPlugName == string.Empty || item.GetPluginType().CompareTo(Enum.Parse(typeof(ACCPlugin.PluginType), _strCurrentPlugName, true)) > 0)
                            {
                                // This hands the built element, the plugin's display name, the
                                // slide direction and the value 1.5 to the main window, which
                                // performs the actual view change.
                                _pMainWindow.ClickPlugin(tmp, item.GetName(),MainWindow.MoveDirection.Left, 1.5);
                            }
                            else
                            {
                                _pMainWindow.ClickPlugin(tmp, item.GetName(), MainWindow.MoveDirection.Right, 1.5);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the main window to restore its home UI. It does not clear _preBtn or
        /// _strCurrentPlugName here.
        /// </summary>
        private void btn_Home_Click(object sender, RoutedEventArgs e)
        {
            _pMainWindow.RestoreUI();
        }

        #region UI related functions

        /// <summary>
        /// Puts the tile named by strCurrentPlugName back to its saved Foreground and BorderBrush.
        /// Its background becomes dark on BW models (the same colour ClickPlugin gives unselected
        /// tiles) and transparent otherwise.
        /// </summary>
        private void BackToDefaultSetting(string strCurrentPlugName)
        {
            // An empty name means no tile has been highlighted yet, so there is nothing to
            // restore.
            if (strCurrentPlugName == string.Empty) { return; }

            BrushConverter converter = new BrushConverter();
            // string.Equals here is ordinal and case-sensitive. That works because both sides come
            // from PluginType.ToString(): the backup Tag from InitCreatePluginButton, and the
            // argument from _strCurrentPlugName.
            var tmp = _lPluginButtonBackup.Find(item => item.Tag.Equals(strCurrentPlugName));
            // A null result means the named plugin had no tile backup, for example because its
            // type is not handled in InitCreatePluginButton. Nothing is changed then.
            if (tmp == null) { return; }
            // The case-sensitive parse cannot fail here, because the Tag was produced from a
            // PluginType value in the first place.
            ACCPlugin.PluginType curType = (ACCPlugin.PluginType)Enum.Parse(typeof(ACCPlugin.PluginType), tmp.Tag, false);

            if (_pMainWindow._modelType == ACCPlugin.ModelType.BW)
            {
                switch (curType)
                {
                    case ACCPlugin.PluginType.TuneUp: //2
                        Tune_UpButton.Foreground = tmp.Foreground;
                        Tune_UpButton.BorderBrush = tmp.BorderBrush;
                        Tune_UpButton.Background = (Brush)converter.ConvertFromString("#FF222222");
                        break;

                    case ACCPlugin.PluginType.PC_Checkup:
                        PC_CheckupButton.Foreground = tmp.Foreground;
                        PC_CheckupButton.BorderBrush = tmp.BorderBrush;
                        PC_CheckupButton.Background = (Brush)converter.ConvertFromString("#FF222222");
                        break;

                    case ACCPlugin.PluginType.ControlPanel:
                        btn_ControlPanel.Foreground = tmp.Foreground;
                        btn_ControlPanel.BorderBrush = tmp.BorderBrush;
                        btn_ControlPanel.Background = (Brush)converter.ConvertFromString("#FF222222");
                        break;

                    case ACCPlugin.PluginType.MySystem: //0
                        My_SystemButton.Foreground = tmp.Foreground;
                        My_SystemButton.BorderBrush = tmp.BorderBrush;
                        My_SystemButton.Background = (Brush)converter.ConvertFromString("#FF222222");
                        break;

                    case ACCPlugin.PluginType.Support: //4
                        Support_Button.Foreground = tmp.Foreground;
                        Support_Button.BorderBrush = tmp.BorderBrush;
                        Support_Button.Background = (Brush)converter.ConvertFromString("#FF222222");
                        break;

                    case ACCPlugin.PluginType.Update: //3
                        Update_Button.Foreground = tmp.Foreground;
                        Update_Button.BorderBrush = tmp.BorderBrush;
                        Update_Button.Background = (Brush)converter.ConvertFromString("#FF222222");
                        break;

                    case ACCPlugin.PluginType.HWMonitoring: //14
                        btn_HWMonitoring.Foreground = tmp.Foreground;
                        btn_HWMonitoring.BorderBrush = tmp.BorderBrush;
                        btn_HWMonitoring.Background = (Brush)converter.ConvertFromString("#FF222222");
                        break;

                    case ACCPlugin.PluginType.AOMAgent: //12
                        btn_AOMAgent.Foreground = tmp.Foreground;
                        btn_AOMAgent.BorderBrush = tmp.BorderBrush;
                        btn_AOMAgent.Background = (Brush)converter.ConvertFromString("#FF222222");
                        break;

                    case ACCPlugin.PluginType.RecoveryManagement: //13
                        btn_RecoveryManagement.Foreground = tmp.Foreground;
                        btn_RecoveryManagement.BorderBrush = tmp.BorderBrush;
                        btn_RecoveryManagement.Background = (Brush)converter.ConvertFromString("#FF222222");
                        break;

                    case ACCPlugin.PluginType.SoftwareAssembler: //11
                        btn_SoftwareAssembler.Foreground = tmp.Foreground;
                        btn_SoftwareAssembler.BorderBrush = tmp.BorderBrush;
                        btn_SoftwareAssembler.Background = (Brush)converter.ConvertFromString("#FF222222");
                        break;
                }
            }
            else
            {
                // Same restore as the BW branch, but with a fully transparent background (alpha
                // 00).
                switch (curType)
                {
                    case ACCPlugin.PluginType.TuneUp: //2
                        Tune_UpButton.Foreground = tmp.Foreground;
                        Tune_UpButton.BorderBrush = tmp.BorderBrush;
                        Tune_UpButton.Background = (Brush)converter.ConvertFromString("#00000000");
                        break;

                    case ACCPlugin.PluginType.PC_Checkup:
                        PC_CheckupButton.Foreground = tmp.Foreground;
                        PC_CheckupButton.BorderBrush = tmp.BorderBrush;
                        PC_CheckupButton.Background = (Brush)converter.ConvertFromString("#00000000");
                        break;

                    case ACCPlugin.PluginType.ControlPanel:
                        btn_ControlPanel.Foreground = tmp.Foreground;
                        btn_ControlPanel.BorderBrush = tmp.BorderBrush;
                        btn_ControlPanel.Background = (Brush)converter.ConvertFromString("#00000000");
                        break;

                    case ACCPlugin.PluginType.MySystem: //0
                        My_SystemButton.Foreground = tmp.Foreground;
                        My_SystemButton.BorderBrush = tmp.BorderBrush;
                        My_SystemButton.Background = (Brush)converter.ConvertFromString("#00000000");
                        break;

                    case ACCPlugin.PluginType.Support: //4
                        Support_Button.Foreground = tmp.Foreground;
                        Support_Button.BorderBrush = tmp.BorderBrush;
                        Support_Button.Background = (Brush)converter.ConvertFromString("#00000000");
                        break;

                    case ACCPlugin.PluginType.Update: //3
                        Update_Button.Foreground = tmp.Foreground;
                        Update_Button.BorderBrush = tmp.BorderBrush;
                        Update_Button.Background = (Brush)converter.ConvertFromString("#00000000");
                        break;

                    case ACCPlugin.PluginType.HWMonitoring: //14
                        btn_HWMonitoring.Foreground = tmp.Foreground;
                        btn_HWMonitoring.BorderBrush = tmp.BorderBrush;
                        btn_HWMonitoring.Background = (Brush)converter.ConvertFromString("#00000000");
                        break;

                    case ACCPlugin.PluginType.AOMAgent: //12
                        btn_AOMAgent.Foreground = tmp.Foreground;
                        btn_AOMAgent.BorderBrush = tmp.BorderBrush;
                        btn_AOMAgent.Background = (Brush)converter.ConvertFromString("#00000000");
                        break;

                    case ACCPlugin.PluginType.RecoveryManagement: //13
                        btn_RecoveryManagement.Foreground = tmp.Foreground;
                        btn_RecoveryManagement.BorderBrush = tmp.BorderBrush;
                        btn_RecoveryManagement.Background = (Brush)converter.ConvertFromString("#00000000");
                        break;

                    case ACCPlugin.PluginType.SoftwareAssembler: //11
                        btn_SoftwareAssembler.Foreground = tmp.Foreground;
                        btn_SoftwareAssembler.BorderBrush = tmp.BorderBrush;
                        btn_SoftwareAssembler.Background = (Brush)converter.ConvertFromString("#00000000");
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the PluginType member name of the highlighted tile, or an empty string if
        /// EnablePluginButton has not matched any plugin yet.
        /// </summary>
        public string GetCurrentPlugName()
        {
            return _strCurrentPlugName;
        }

        /// <summary>
        /// Used by EnablePluginButton after painting a tile, so later hover events and repeat
        /// clicks skip that tile.
        /// </summary>
        private void SetCurrentButton(Button btn) {
            _preBtn = btn;
        }

        #endregion
        /// <summary>
        /// Snapshot of one tile's look, taken at startup and keyed by Tag. BackToDefaultSetting
        /// reads its Foreground and BorderBrush back onto the tile.
        /// </summary>
        private class TileButtonParameter
        {
            /// <summary>
            /// PluginType member name, for example "MySystem". It must match what
            /// _strCurrentPlugName stores for the restore lookup to succeed.
            /// </summary>
            public string Tag { get; set; }
            public double FontSize { get; set; }
            public FontWeight FontWeight { get; set; }
            public Brush Foreground { get; set; }
            public Thickness Margin { get; set; }
            public Brush BorderBrush { get; set; }
        }
    }
}
