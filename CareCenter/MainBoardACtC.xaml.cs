/*
 * Builds and maintains the tile board of a WPF user control, with one grid per plugin type whose
 * content comes from the plugins held by the owning MainWindow. LoadPluginTile works out a size
 * for each tile from the plugin count and the device model, arranges the top and side grids, and
 * then queues each plugin's tile build on the dispatcher in a fixed order. Create_PluginTiles
 * picks a target grid, background brush and button style for a plugin type, and
 * Create_PluginTilePage fills the grid and lays a transparent-styled button over it. The press and
 * release handlers swap the grid background. The click handler opens the plugin's page at the
 * index kept in the grid's Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LogDebug;
using Microsoft.Win32;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.Plugin;
using System.Windows.Media;
using System.Threading;

namespace Alririo.CareCenter.CareCenter
{
    /// <summary>
    /// MainBoardActC.xaml 的互動邏輯
    /// </summary>
    public partial class MainBoardACtC : UserControl
    {
        // Holding the pointer of MainWindow
        private MainWindow _pMainWindow = null;

        /// <summary>
        /// Keeps the MainWindow so later calls can read its m_lPlugins list and pass clicks to it;
        /// LoadPluginTile must be called after that list has been filled.
        /// </summary>
        public MainBoardACtC(MainWindow mainWindow)
        {
            // Saving the pointer of MainWindow
            this._pMainWindow = mainWindow;
            // Each log call in this class is guarded by the level check, so the message string is
            // only built when INFO or a finer level is enabled.
            if (Log.Level <= Log.LogLevel.INFO)
            {
                Log.i("[MainBoard] InitializeComponent");
            }
            this.InitializeComponent();
        }


        /// <summary>
        /// Works out tile sizes and layout in four passes over the plugin list, then queues one
        /// tile build per plugin. Every change to a visual element goes through
        /// Dispatcher.BeginInvoke, so this method only queues UI work and does not touch the
        /// controls directly.
        /// </summary>
        public void LoadPluginTile()
        {
            // With no plugin list, nothing is laid out and the grids keep their XAML defaults.
            if (_pMainWindow.m_lPlugins == null)
            {
                return;
            }
            if (Log.Level <= Log.LogLevel.INFO)
            {
                Log.i("[MainBoard.LoadPluginTile] Load Plugin Tile number: " + _pMainWindow.m_lPlugins.Count);
            }

            // Notes whether any plugin is an OEM tile; without one, the main grid gets a 15-unit
            // top margin instead.
            bool OEMProjectExisted = false;
            foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
            {
                if (plugin.GetPluginType() == ACCPlugin.PluginType.OEMTILE)
                {
                    OEMProjectExisted = true;
                }
            }

            if (OEMProjectExisted == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainGrid.Margin = new Thickness(0, 15, 0, 0);
                }), null);
            }
          
            //Register Plugin function to main function.

            List<ACCPlugin.PluginType> PluginTypeFixedTileSize6 = new List<ACCPlugin.PluginType>();
            // These six types share the side area and get small tiles; this list's order sets both
            // their size priority and their left-to-right visibility order below.
            PluginTypeFixedTileSize6.Add(ACCPlugin.PluginType.UPDATE);
            PluginTypeFixedTileSize6.Add(ACCPlugin.PluginType.AOMAgent);
            PluginTypeFixedTileSize6.Add(ACCPlugin.PluginType.SOFTWAREASSEMBLER);
            PluginTypeFixedTileSize6.Add(ACCPlugin.PluginType.CONTROLPANEL);
            PluginTypeFixedTileSize6.Add(ACCPlugin.PluginType.eRECOVERY);
            PluginTypeFixedTileSize6.Add(ACCPlugin.PluginType.SUPPORT);
            // FixedTile counts plugins whose type is one of the six side types. PluginTileNumber
            // counts every plugin except OEM tiles, and it alone decides which layout branch is
            // taken.
            int FixedTile = 0;
            int PluginTileNumber = 0;

            // A plugin is counted once for each entry in the list, so two plugins of the same side
            // type add two to FixedTile.
            foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
            {
                foreach (ACCPlugin.PluginType pt in PluginTypeFixedTileSize6)
                {
                    if (plugin.GetPluginType() == pt)
                    {
                        FixedTile++;
                        break;
                    }
                }
                if (plugin.GetPluginType() != ACCPlugin.PluginType.OEMTILE)
                {
                    PluginTileNumber++;
                }
            }

            // CommonTile is the number of side slots left free, which can be spent on wider tiles.
            // Example: with UPDATE, AOMAgent, SOFTWAREASSEMBLER and SUPPORT present, FixedTile is
            // 4 and CommonTile starts at 6 - 4 = 2.
            int CommonTile = PluginTypeFixedTileSize6.Count - FixedTile;
            Dictionary<ACCPlugin.PluginType, ACCPlugin.TileSize> AllTileSize = new Dictionary<ACCPlugin.PluginType, ACCPlugin.TileSize>();

            // Six or more non-OEM plugins on a tablet give three equal square main tiles and a
            // one-row top grid, with the free side slots kept. Every other case makes MySystem
            // tall, spans the top grid over three rows, moves gdRSCS to column 3 and uses up two
            // of the free slots.
            if (6 <= PluginTileNumber)
            {
                // CheckModelType is read again in Create_PluginTiles and in the mouse handlers, so
                // all of them must agree on the model for colours and sizes to match.
                if (CheckEnvironment.Instance.CheckModelType() == ACCPlugin.ModelType.TABLET)
                {
                    AllTileSize.Add(ACCPlugin.PluginType.MySystem, ACCPlugin.TileSize.W232H232);
                    AllTileSize.Add(ACCPlugin.PluginType.CHECKUP, ACCPlugin.TileSize.W232H232);
                    AllTileSize.Add(ACCPlugin.PluginType.TUNEUP, ACCPlugin.TileSize.W232H232);
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Grid.SetRowSpan(TopGrid, 1);
                    }), null);
                }
                else
                {
                    AllTileSize.Add(ACCPlugin.PluginType.MySystem, ACCPlugin.TileSize.W232H352);
                    AllTileSize.Add(ACCPlugin.PluginType.CHECKUP, ACCPlugin.TileSize.W232H232);
                    AllTileSize.Add(ACCPlugin.PluginType.TUNEUP, ACCPlugin.TileSize.W232H232);
                    // PSA Modification
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Grid.SetRowSpan(TopGrid, 3);
                        Grid.SetColumn(gdRSCS, 3);
                     }), null);
                    // The tall layout takes two free slots. In the example above, CommonTile drops
                    // from 2 to 0, so every side tile ends up small; it can also go below zero,
                    // which also makes every side tile small.
                    CommonTile = CommonTile - 2;
                }
                
            }
            else
            {
                // This is the same layout as the non-tablet branch above, used whenever fewer than
                // six non-OEM plugins are present, whatever the model.
                AllTileSize.Add(ACCPlugin.PluginType.MySystem, ACCPlugin.TileSize.W232H352);
                AllTileSize.Add(ACCPlugin.PluginType.CHECKUP, ACCPlugin.TileSize.W232H232);
                AllTileSize.Add(ACCPlugin.PluginType.TUNEUP, ACCPlugin.TileSize.W232H232);

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Grid.SetRowSpan(TopGrid, 3);
                    Grid.SetColumn(gdRSCS, 3);
                }), null);
                CommonTile = CommonTile - 2;
            }

            // Hands out side-tile sizes in list order, taking only the first plugin of each type.
            // While free slots remain, a tile gets the wide W232H112 size and uses up one slot;
            // after that it gets W112H112. Both branches apply this same rule.
            foreach (ACCPlugin.PluginType pt in PluginTypeFixedTileSize6)
            {
                foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
                {
                    if (plugin.GetPluginType() == pt)
                    {
                        if (6 <= PluginTileNumber)
                        {
                            // Tablet example with the four types above and CommonTile 2: UPDATE
                            // and AOMAgent get W232H112, while SOFTWAREASSEMBLER and SUPPORT get
                            // W112H112.
                            if (CommonTile >= 1)
                            {
                                AllTileSize.Add(plugin.GetPluginType(), ACCPlugin.TileSize.W232H112);
                                CommonTile--; 
                            }
                            else
                            {
                                AllTileSize.Add(plugin.GetPluginType(), ACCPlugin.TileSize.W112H112);
                            }

                        }
                        else
                        {
                            if (CommonTile >= 1)
                            {
                                AllTileSize.Add(plugin.GetPluginType(), ACCPlugin.TileSize.W232H112);
                                CommonTile--; 
                            }
                            else
                            {
                                AllTileSize.Add(plugin.GetPluginType(), ACCPlugin.TileSize.W112H112);
                            }
                        }
                        break;
                    }
                }
            }

            // Maps each present side type to its grid, so the visibility pass below only touches
            // grids that have a plugin.
            Dictionary<ACCPlugin.PluginType, Grid> SpecialGrid = new Dictionary<ACCPlugin.PluginType, Grid>();


            // Sizes the fixed grid of every plugin type that has one. Types without a grid here,
            // such as OEMTILE and Monitoring, keep their XAML size.
            foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
            {
                ACCPlugin.PluginType PT = plugin.GetPluginType();
                Grid Temp = null;

                if (PT == ACCPlugin.PluginType.MySystem)
                {
                    Temp = gd_MySystem;
                }
                else if (PT == ACCPlugin.PluginType.CHECKUP)
                {
                    Temp = gd_CheckUp;
                }
                else if (PT == ACCPlugin.PluginType.TUNEUP)
                {
                    Temp = gd_TuneUp;
                }
                else if (PT == ACCPlugin.PluginType.UPDATE)
                {
                    Temp = gd_Update;
                }
                else if (PT == ACCPlugin.PluginType.AOMAgent)
                {
                    Temp = gd_AOMAgent;
                }
                else if (PT == ACCPlugin.PluginType.SOFTWAREASSEMBLER)
                {
                    Temp = gd_SoftwareAssembler;
                }
                else if (PT == ACCPlugin.PluginType.CONTROLPANEL)
                {
                    Temp = gd_ControlPanel;
                }
                else if (PT == ACCPlugin.PluginType.SUPPORT)
                {
                    Temp = gd_Support;
                }
                else if (PT == ACCPlugin.PluginType.eRECOVERY)
                {
                    Temp = gd_eRecovery;
                }
                // Each of the nine grid-backed types has a key in AllTileSize: the three main
                // types always get one, and a side type gets one whenever a plugin of that type
                // exists. This means the lookups in the queued action find their key.
                if (Temp != default(Grid))
                {
                    // PT and Temp are declared inside the loop body, so each queued action keeps
                    // its own plugin type and grid.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The TileSize value is turned into a fixed width and height in
                        // device-independent units. Example: W232H352 gives 232 wide by 352 high.
                        if (AllTileSize[PT] == ACCPlugin.TileSize.W232H352)
                        {
                            Temp.Width = 232;
                            Temp.Height = 352;
                        }
                        else if (AllTileSize[PT] == ACCPlugin.TileSize.W232H232)
                        {
                            Temp.Width = 232;
                            Temp.Height = 232;
                        }
                        else if (AllTileSize[PT] == ACCPlugin.TileSize.W352H112)
                        {
                            Temp.Width = 352;
                            Temp.Height = 112;
                        }
                        else if (AllTileSize[PT] == ACCPlugin.TileSize.W232H112)
                        {
                            Temp.Width = 232;
                            Temp.Height = 112;
                        }
                        else
                        {
                            if (AllTileSize[PT] == ACCPlugin.TileSize.W112H112)
                            {
                                Temp.Width = 112;
                                Temp.Height = 112;
                            }
                        }
                    }), null);
                    // Only side grids are collected. Dictionary.Add throws on a repeated key, so
                    // this pass expects each side type at most once in the plugin list.
                    if ((PT != ACCPlugin.PluginType.MySystem) && (PT != ACCPlugin.PluginType.CHECKUP) && (PT != ACCPlugin.PluginType.TUNEUP))
                    {
                        SpecialGrid.Add(PT, Temp);
                    }
                }
            }

            // Shows the present side grids in list order. The first one has no left margin, and
            // each later one is offset 8 units from its neighbour.
            bool IsFirst = true;
            foreach (ACCPlugin.PluginType pt in PluginTypeFixedTileSize6)
            {
                if (SpecialGrid.ContainsKey(pt))
                {
                    if (IsFirst == true)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SpecialGrid[pt].Visibility = Visibility.Visible;
                            SpecialGrid[pt].Margin = new Thickness(0, 0, 0, 0);
                        }), null);
                        IsFirst = false;
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SpecialGrid[pt].Visibility = Visibility.Visible;
                            SpecialGrid[pt].Margin = new Thickness(8, 0, 0, 0);
                            IsFirst = false;
                        }), null);
                    }
                }
            }

            // This sets the order in which tiles are built: MySystem first, then the side types,
            // then TUNEUP, CHECKUP and the OEM tile last. Monitoring is not listed, so its tile is
            // not built here.
            List<ACCPlugin.PluginType> PluginTypeOrder = new List<ACCPlugin.PluginType>() 
            { ACCPlugin.PluginType.MySystem, 
                ACCPlugin.PluginType.UPDATE, 
                ACCPlugin.PluginType.AOMAgent, 
                ACCPlugin.PluginType.SOFTWAREASSEMBLER, 
                ACCPlugin.PluginType.CONTROLPANEL, 
                ACCPlugin.PluginType.eRECOVERY, 
                ACCPlugin.PluginType.SUPPORT, 
                ACCPlugin.PluginType.TUNEUP, 
                ACCPlugin.PluginType.CHECKUP, 
                ACCPlugin.PluginType.OEMTILE};
                foreach (ACCPlugin.PluginType pt in PluginTypeOrder)
                {
                    foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
                    {
                        if (plugin.GetPluginType() == pt)
                        {
                            // Only CHECKUP gets the reload hook, which lets it ask for its own
                            // tile to be rebuilt later.
                            if (plugin.GetPluginType() == ACCPlugin.PluginType.CHECKUP)
                            {
                                plugin._reloadEvent += new ACCPlugin.SpecialReloadUI(plugin_reloadEvent);
                            }
                            // Types without a computed size, such as OEMTILE, are built with
                            // TileSize.User.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (AllTileSize.ContainsKey(plugin.GetPluginType()))
                                {
                                    Create_PluginTiles(plugin, AllTileSize[plugin.GetPluginType()]);
                                }
                                else
                                {
                                    Create_PluginTiles(plugin, ACCPlugin.TileSize.User);
                                }
                           }), null);                            

                            // Blocks the calling thread for 350 ms after each tile is queued.
                            // Because the builds run on the dispatcher's thread, this only spaces
                            // them out when this method runs on another thread.
                            Thread.Sleep(350);
                            break;
                        }
                    }
                }
           
        }

        /// <summary>
        /// Rebuilds the tile of the first plugin with the given type at TileSize.User rather than
        /// at the size computed in LoadPluginTile. The work is marshalled to the dispatcher, so the
        /// event may be raised from any thread.
        /// </summary>
        void plugin_reloadEvent(ACCPlugin.PluginType pt)
        {
            foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
            {
                if (plugin.GetPluginType() == pt)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Create_PluginTiles(plugin, ACCPlugin.TileSize.User);                      
                    }), null);
                    return;
                }
            }
        }

        /// <summary>
        /// Rebuilds the tile of the plugin whose reference equals the sender, at TileSize.User.
        /// This runs directly on the calling thread, so it must be raised on the UI thread.
        /// </summary>
        private void PluginTileEvent(object sender, PluginEventArgs e)
        {
            if (Log.Level <= Log.LogLevel.INFO)
            {
                Log.i("[MainBoard.PluginTileEvent] Update Plugin Tile. " + sender);
            }
            foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
            {
                if (plugin == sender)
                {
                    if (Log.Level <= Log.LogLevel.INFO)
                    {
                        Log.i("[MainBoard.PluginTileEvent] Update Plugin Tile name: " + plugin.GetName());
                    }
                    this.Create_PluginTiles(plugin, ACCPlugin.TileSize.User);
                }
            }
        }


        
        /// <summary>
        /// Only toggles visibility; Collapsed also removes the grid's space from layout, unlike
        /// Hidden.
        /// </summary>
        public void UpdateHWMonitoring(bool state)
        {
            if (state == true)
            {
                gd_HWMonitoring.Visibility = Visibility.Visible;
            }
            else
            {
            gd_HWMonitoring.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sends a plugin to its grid with a brush and a button style. On tablets, every listed
        /// type gets the same brush and the ControlCenterButton style. Otherwise only six types are
        /// handled, each with its own colour and style. Any type without a case changes nothing.
        /// FindResource throws if the named style cannot be found.
        /// </summary>
        private void Create_PluginTiles(ACCPlugin plugin, ACCPlugin.TileSize tileSize)
        {
            BrushConverter pluginBrushConverter = new BrushConverter();
            SolidColorBrush _pluginBackgroundBrush = default(SolidColorBrush);
            string _pluginBackgroundColor;
            // These brush strings must match the ones the PreviewMouseUp handler uses to restore a
            // tile after a press.
            if (CheckEnvironment.Instance.CheckModelType() == ACCPlugin.ModelType.TABLET)
            {
                _pluginBackgroundColor = "#FF383838";
                pluginBrushConverter = new BrushConverter();
                _pluginBackgroundBrush = (SolidColorBrush)pluginBrushConverter.ConvertFromString(_pluginBackgroundColor);
                switch (plugin.GetPluginType())
                {
                    case ACCPlugin.PluginType.CHECKUP:
                        Create_PluginTilePage(plugin, gd_CheckUp,
                           _pluginBackgroundBrush,
                           (Style)FindResource("ControlCenterButton"), tileSize);
                        break;
                    case ACCPlugin.PluginType.MySystem:
                        Create_PluginTilePage(plugin, gd_MySystem,
                          _pluginBackgroundBrush,
                          (Style)FindResource("ControlCenterButton"), tileSize);
                        break;
                    case ACCPlugin.PluginType.SUPPORT:
                        Create_PluginTilePage(plugin, gd_Support,
                           _pluginBackgroundBrush,
                           (Style)FindResource("ControlCenterButton"), tileSize);
                        break;
                    case ACCPlugin.PluginType.UPDATE:
                        Create_PluginTilePage(plugin, gd_Update,
                            _pluginBackgroundBrush,
                            (Style)FindResource("ControlCenterButton"), tileSize);
                        break;
                    case ACCPlugin.PluginType.TUNEUP:
                        Create_PluginTilePage(plugin, gd_TuneUp,
                            _pluginBackgroundBrush,
                            (Style)FindResource("ControlCenterButton"), tileSize);
                        break;
                    case ACCPlugin.PluginType.eRECOVERY:
                        Create_PluginTilePage(plugin, gd_eRecovery,
                            _pluginBackgroundBrush,
                            (Style)FindResource("ControlCenterButton"), tileSize);
                        break;
                    case ACCPlugin.PluginType.SOFTWAREASSEMBLER:
                        Create_PluginTilePage(plugin, gd_SoftwareAssembler,
                                  _pluginBackgroundBrush,
                                  (Style)FindResource("ControlCenterButton"), tileSize);
                        break;
                    case ACCPlugin.PluginType.AOMAgent:
                        Create_PluginTilePage(plugin, gd_AOMAgent,
                                 _pluginBackgroundBrush,
                                 (Style)FindResource("ControlCenterButton"), tileSize);
                        break;
                    case ACCPlugin.PluginType.Monitoring:
                        Create_PluginTilePage(plugin, gd_HWMonitoring,
                                 _pluginBackgroundBrush,
                                 (Style)FindResource("ControlCenterButton"), tileSize);
                        break;
                    case ACCPlugin.PluginType.CONTROLPANEL:
                        Create_PluginTilePage(plugin, gd_ControlPanel,
                                 _pluginBackgroundBrush,
                                 (Style)FindResource("ControlCenterButton"), tileSize);
                        break;
                }
            }

            else
            {
                // The non-tablet brushes here must stay in step with the release colours in
                // btntile_PreviewMouseUp.
                pluginBrushConverter = new BrushConverter();
                switch (plugin.GetPluginType())
                {
                    case ACCPlugin.PluginType.TUNEUP:
                        Create_PluginTilePage(plugin, gd_TuneUp,
                               (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FFFF5F5F"),
                               (Style)FindResource("TuneupTileButton"), tileSize);
                        break;

                    case ACCPlugin.PluginType.eRECOVERY:
                        Create_PluginTilePage(plugin, gd_eRecovery,
                                   (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FF15BCAA"),
                                   (Style)FindResource("eRecoveryTileButton"), tileSize);

                        break;
                    case ACCPlugin.PluginType.CHECKUP:
                        Create_PluginTilePage(plugin, gd_CheckUp,
                                    (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FFFFC641"),
                                    (Style)FindResource("CheckupTileButton"), tileSize);

                        break;
                    case ACCPlugin.PluginType.MySystem:
                        Create_PluginTilePage(plugin, gd_MySystem,
                                (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FFA8D324"),
                                (Style)FindResource("MySystemTileButton"), tileSize);
                        break;
                    case ACCPlugin.PluginType.SUPPORT:
                        Create_PluginTilePage(plugin, gd_Support,
                                    (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FFE697E5"),
                                    (Style)FindResource("SupportTileButton"), tileSize);
                        break;
                    case ACCPlugin.PluginType.UPDATE:
                        Create_PluginTilePage(plugin, gd_Update,
                                    (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FF50C0E9"),
                                    (Style)FindResource("UpdateTileButton"), tileSize);

                        break;       
                }
            }

        }

        /// <summary>
        /// Replaces the content of one grid with the plugin's tile views, a hit-test button and a
        /// fade-in. Because the grid is cleared first, calling this again on the same grid rebuilds
        /// the tile instead of stacking another one.
        /// </summary>
        private void Create_PluginTilePage(ACCPlugin plugin, Grid gd_Target, Brush TargetBackground, Style TargetButtonStyle, ACCPlugin.TileSize tileSize)
        {
            // Starts fully transparent so the storyboard below can fade the new content in.
            gd_Target.Opacity = 0;
            // The plugin returns its views for the requested size; their count picks the path
            // below: none, one, or several.
            List<object> TileTemp = plugin.GetUITiles(tileSize);

            if (Log.Level <= Log.LogLevel.INFO)
            {
                Log.i("[MainBoard.Create_PluginTile] Create Plugin Tile : " + plugin.GetPluginType() + "(" + TileTemp.Count + ") Start");
            }

            FrameworkElement GrCtrl;

            // With no views, an empty FrameworkElement keeps GrCtrl non-null, and a loading tile
            // is added next to it further down.
            if (TileTemp.Count == 0)
            {
                GrCtrl = new FrameworkElement();
            }
            else
            {
                GrCtrl = TileTemp[0] as FrameworkElement;
            }
            // Clears old children, which include any earlier button, so handlers from the previous
            // build are not left on the board.
            gd_Target.Children.Clear();
            gd_Target.Background = TargetBackground;

            // Several views are rotated by a ShiftTile that owns the grid. It is given a
            // one-second span and the per-type span from GetTileShiftTime, and it starts at once.
            if (TileTemp.Count > 1)
            {
                ShiftTile Tile = new ShiftTile();
                Tile.Initialize(gd_Target, new TimeSpan(0, 0, 0, 1), GetTileShiftTime(plugin));
                foreach (FrameworkElement f in TileTemp)
                {
                    Tile.Add(f);
                }

                Tile.StartTileShift();
            }
            else
            {
                // A single static view is top-aligned and made non-hit-testable so clicks reach
                // the button laid over it.
                GrCtrl.VerticalAlignment = VerticalAlignment.Top;
                GrCtrl.IsHitTestVisible = false;

                // The loading tile is added before the placeholder element, so it sits underneath
                // it in the grid.
                if (TileTemp.Count == 0)
                {
                    gd_Target.Children.Add(CreateLoadingTile(gd_Target.Width, gd_Target.Height));
                }
                gd_Target.Children.Add(GrCtrl);
            }
            // Resets the page index that GetPluginTilePageIndex reads, so a fresh tile opens page
            // 0 until something stores a number in the Tag.
            gd_Target.Tag = string.Empty;


            // The button is added last, so it is drawn above the tile content and takes the
            // pointer input for the whole grid.
            Button btntile = new Button();
            // The name is the plugin type's enum text. The click and press handlers match on it to
            // find the plugin again, so it must stay equal to GetPluginType().ToString().
            btntile.Name = plugin.GetPluginType().ToString();
            btntile.Style = TargetButtonStyle;
            btntile.Click += new RoutedEventHandler(Tile_Button_Click);
            btntile.PreviewMouseDown += new MouseButtonEventHandler(btntile_PreviewMouseDown);
            btntile.PreviewMouseUp += new MouseButtonEventHandler(btntile_PreviewMouseUp);
            // Sized from the grid's explicit Width and Height, which LoadPluginTile set beforehand
            // for grid-backed types.
            btntile.Width = gd_Target.Width;
            btntile.Height = gd_Target.Height;
            btntile.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, plugin.GetPluginType().ToString());
            gd_Target.Children.Add(btntile);

            // Fades opacity from 0 to 1 over 0.35 s. The default HoldEnd fill keeps the value at 1
            // after the animation ends.
            System.Windows.Media.Animation.DoubleAnimation myDoubleAnimation = new System.Windows.Media.Animation.DoubleAnimation();
            myDoubleAnimation.From = 0.0;
            myDoubleAnimation.To = 1.0;
            myDoubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.35));

            System.Windows.Media.Animation.Storyboard.SetTarget(myDoubleAnimation, gd_Target);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(myDoubleAnimation, new PropertyPath(UIElement.OpacityProperty));

            // Create a storyboard to contain the animation.
            System.Windows.Media.Animation.Storyboard SB = new System.Windows.Media.Animation.Storyboard();
            SB.Children.Add(myDoubleAnimation);

            // The Completed handler does nothing, so no step waits for the fade to finish.
            SB.Completed += new EventHandler(SB_Completed);

            SB.Begin();

            if (Log.Level <= Log.LogLevel.INFO)
            {
                Log.i("[MainBoard.Create_PluginTile] Create Plugin Tile : " + plugin.GetPluginType() + "(" + TileTemp.Count + ") End");
            }
            
        }

        private void SB_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns the interval each rotating tile shows a view for. Every case, default included,
        /// returns five seconds, so a per-type interval has to be changed here.
        /// </summary>
        private TimeSpan GetTileShiftTime(ACCPlugin plugin)
        {
            switch (plugin.GetPluginType())
            {

                case ACCPlugin.PluginType.TUNEUP:
                    return new TimeSpan(0, 0, 5);

                case ACCPlugin.PluginType.CHECKUP:
                    return new TimeSpan(0, 0, 5);

                case ACCPlugin.PluginType.MySystem:
                    return new TimeSpan(0, 0, 5);

                case ACCPlugin.PluginType.SUPPORT:
                    return new TimeSpan(0, 0, 5);

                case ACCPlugin.PluginType.UPDATE:
                    return new TimeSpan(0, 0, 5);

                case ACCPlugin.PluginType.SOFTWAREASSEMBLER:
                    return new TimeSpan(0, 0, 5);

                case ACCPlugin.PluginType.AOMAgent:
                    return new TimeSpan(0, 0, 5);

                case ACCPlugin.PluginType.CONTROLPANEL:
                    return new TimeSpan(0, 0, 5);

                default:
                    return new TimeSpan(0, 0, 5);

            }

        }

        /// <summary>
        /// Builds a centred stack with a waiting animation above a text line; the Width and Height
        /// arguments do not affect its size.
        /// </summary>
        private FrameworkElement CreateLoadingTile(double Width, double Height)
        {
            StackPanel tile_panel = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
            };

            Alririo.CareCenter.ACCUIElements.WaitingAnimation waAn = new Alririo.CareCenter.ACCUIElements.WaitingAnimation();
            waAn.Type = Alririo.CareCenter.ACCUIElements.WaitingAnimation.WattingStyle.WaitingTiles;
            waAn.HorizontalAlignment = HorizontalAlignment.Center;
            waAn.VerticalAlignment = VerticalAlignment.Center;
            tile_panel.Children.Add(waAn);

            TextBlock txt_Waiting = new TextBlock();
            txt_Waiting.Margin = new Thickness(0, 10, 0, 0);
            // The text is looked up in the application resources; Application.FindResource throws
            // if the key is absent.
            txt_Waiting.Text = (string)Application.Current.FindResource("SystemCheckup_Getting");
            txt_Waiting.Foreground = Brushes.White;
            tile_panel.Children.Add(txt_Waiting);

            return tile_panel;
        }

        /// <summary>
        /// Restores a tile's normal background when the pointer is released over its button. The
        /// plugin is found by comparing its type name with the button name. Every matching plugin
        /// is handled, with no early exit.
        /// </summary>
        private void btntile_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // On tablets, every type gets back the shared brush that Create_PluginTiles set.
            if (CheckEnvironment.Instance.CheckModelType() == ACCPlugin.ModelType.TABLET)
            {
                Button btn = sender as Button;
                foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
                {
                    if ((plugin.GetPluginType()).ToString().Equals(btn.Name))
                    {
                        string _pluginBackgroundColor = "#FF383838";

                        BrushConverter _pluginBrushConverter = new BrushConverter();
                        SolidColorBrush _PluginBackgroundBrush = (SolidColorBrush)_pluginBrushConverter.ConvertFromString(_pluginBackgroundColor);

                        switch (plugin.GetPluginType())
                        {

                            case ACCPlugin.PluginType.TUNEUP:
                                gd_TuneUp.Background = _PluginBackgroundBrush;
                                break;

                            case ACCPlugin.PluginType.CHECKUP:
                                gd_CheckUp.Background = _PluginBackgroundBrush;
                                break;

                            case ACCPlugin.PluginType.MySystem:
                                gd_MySystem.Background = _PluginBackgroundBrush;
                                break;

                            case ACCPlugin.PluginType.SUPPORT:
                                gd_Support.Background = _PluginBackgroundBrush;
                                break;

                            case ACCPlugin.PluginType.UPDATE:
                                gd_Update.Background = _PluginBackgroundBrush;
                                break;

                            case ACCPlugin.PluginType.SOFTWAREASSEMBLER:
                                gd_SoftwareAssembler.Background = _PluginBackgroundBrush;
                                break;

                            case ACCPlugin.PluginType.eRECOVERY:
                                gd_eRecovery.Background = _PluginBackgroundBrush;
                                break;

                            case ACCPlugin.PluginType.AOMAgent:
                                gd_AOMAgent.Background = _PluginBackgroundBrush;
                                break;

                            case ACCPlugin.PluginType.Monitoring:
                                gd_HWMonitoring.Background = _PluginBackgroundBrush;
                                break;

                            case ACCPlugin.PluginType.CONTROLPANEL:
                                gd_ControlPanel.Background = _PluginBackgroundBrush;
                                break;
                        }
                    }
                }
            }
            else
            {
                // Off tablets, only the six coloured types have cases, and each one's colour
                // matches its brush in Create_PluginTiles; other types keep whatever background
                // they have.
                Button btn = sender as Button;
                foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
                {
                    if ((plugin.GetPluginType()).ToString().Equals(btn.Name))
                    {
                        BrushConverter pluginBrushConverter = new BrushConverter();
                        switch (plugin.GetPluginType())
                        {

                            case ACCPlugin.PluginType.TUNEUP:
                                gd_TuneUp.Background = (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FFFF5F5F");
                                break;

                            case ACCPlugin.PluginType.eRECOVERY:
                                gd_eRecovery.Background = (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FF15BCAA");
                                break;

                            case ACCPlugin.PluginType.CHECKUP:
                                gd_CheckUp.Background = (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FFFFC641");
                                break;

                            case ACCPlugin.PluginType.MySystem:
                                gd_MySystem.Background = (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FFA8D324");
                                break;

                            case ACCPlugin.PluginType.SUPPORT:
                                gd_Support.Background = (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FFE697E5");
                                break;

                            case ACCPlugin.PluginType.UPDATE:
                                gd_Update.Background = (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FF50C0E9");
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives a tile its pressed background when a pointer goes down on its button, before Click
        /// fires; PreviewMouseUp puts the normal brush back.
        /// </summary>
        private void btntile_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CheckEnvironment.Instance.CheckModelType() == ACCPlugin.ModelType.TABLET)
            {
                Button btn = sender as Button;
                foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
                {
                    if ((plugin.GetPluginType()).ToString().Equals(btn.Name))
                    {
                        // The pressed brush is the same for every tablet tile.
                        string _pluginBackgroundColor = "#FF666666";
                        
                        BrushConverter _pluginBrushConverter = new BrushConverter();
                        SolidColorBrush _PluginBackgroundBrush = (SolidColorBrush)_pluginBrushConverter.ConvertFromString(_pluginBackgroundColor);
                        switch (plugin.GetPluginType())
                        {
                            
                        case ACCPlugin.PluginType.TUNEUP:
                             gd_TuneUp.Background = _PluginBackgroundBrush;
                            break;

                        case ACCPlugin.PluginType.CHECKUP:
                            gd_CheckUp.Background = _PluginBackgroundBrush;
                            break;

                        case ACCPlugin.PluginType.MySystem:
                            gd_MySystem.Background = _PluginBackgroundBrush;
                            break;

                        case ACCPlugin.PluginType.SUPPORT:
                            gd_Support.Background = _PluginBackgroundBrush;
                            break;

                        case ACCPlugin.PluginType.UPDATE:
                            gd_Update.Background = _PluginBackgroundBrush;
                            break;

                        case ACCPlugin.PluginType.SOFTWAREASSEMBLER:
                            gd_SoftwareAssembler.Background = _PluginBackgroundBrush;
                            break;

                        case ACCPlugin.PluginType.eRECOVERY:
                            gd_eRecovery.Background = _PluginBackgroundBrush;
                            break;

                        case ACCPlugin.PluginType.AOMAgent:
                            gd_AOMAgent.Background = _PluginBackgroundBrush;
                            break;

                        case ACCPlugin.PluginType.Monitoring:
                            gd_HWMonitoring.Background = _PluginBackgroundBrush;
                            break;

                        case ACCPlugin.PluginType.CONTROLPANEL:
                            gd_ControlPanel.Background = _PluginBackgroundBrush;
                            break;
                    }
                    }
                }
            }
            else
            {
                // Off tablets, each of the six coloured types has its own pressed colour, and
                // PreviewMouseUp restores it to the Create_PluginTiles colour.
                Button btn = sender as Button;
                foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
                {
                    if ((plugin.GetPluginType()).ToString().Equals(btn.Name))
                    {
                        BrushConverter pluginBrushConverter = new BrushConverter();
                        switch (plugin.GetPluginType())
                        {

                            case ACCPlugin.PluginType.TUNEUP:
                                 gd_TuneUp.Background = (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FFE05353");
                                break;

                            case ACCPlugin.PluginType.eRECOVERY:
                                gd_eRecovery.Background = (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FF119789");
                                break;

                            case ACCPlugin.PluginType.CHECKUP:
                                gd_CheckUp.Background = (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FFEAB22F");
                                break;

                            case ACCPlugin.PluginType.MySystem:
                                gd_MySystem.Background = (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FF8FB51F");
                                break;

                            case ACCPlugin.PluginType.SUPPORT:
                                gd_Support.Background = (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FFB083C6");
                                break;
                            case ACCPlugin.PluginType.UPDATE:
                                 gd_Update.Background = (SolidColorBrush)pluginBrushConverter.ConvertFromString("#FF45A6CA");
                                break;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Opens the page of the clicked tile's plugin. The plugin is found by button name, its UI
        /// is built, it is moved to the page index stored in the tile's Tag, the click is reported
        /// through SendGAClickPlugin, and the UI is passed to MainWindow with an upward move.
        /// </summary>
        private void Tile_Button_Click(object sender, RoutedEventArgs e)
        {
            Button Btn = sender as Button;

            if (Log.Level <= Log.LogLevel.INFO)
            {
                Log.i("[MainBoard.Tile_Button_Click] Click: " + Btn.Content);
            }

            foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
            {
                if (plugin.GetPluginType().ToString().Equals(Btn.Name))
                {
                    // A plugin with no page ends the whole handler, so no later plugin in the list
                    // is checked.
                    if (plugin.bHasPage == false)
                    {
                        return;
                    }
                    DateTime BeforeTime = DateTime.Now;

                    // The wait cursor shows only while GetUIComponent runs on this thread, and
                    // setting Cursor to null afterwards hands control back to the inherited
                    // cursor.
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    FrameworkElement pui = plugin.GetUIComponent(string.Empty) as FrameworkElement;
                    this.Cursor = null;

                    // A null UI, or an object that is not a FrameworkElement, means nothing is
                    // opened and nothing is logged or reported.
                    if (pui != default(FrameworkElement))
                    {
                        TimeSpan ts = DateTime.Now - BeforeTime;
                        if (Log.Level <= Log.LogLevel.INFO)
                        {
                            Log.i("[MainBoard.Tile_Button_Click] Create " + plugin.GetPluginType().ToString() + " UIComponent Time: " + ts.TotalMilliseconds + " Milliseconds");
                        }
                        // The page index is read from the grid's Tag before the page is shown; it
                        // is 0 right after a tile rebuild.
                        plugin.ChagePluginPage(GetPluginTilePageIndex(plugin.GetPluginType()));
                        MainWindow.SendGAClickPlugin(plugin.GetPluginType().ToString());
                        _pMainWindow.ClickPlugin(pui, plugin.GetName(),MainWindow.MoveDirection.Up);
                       
                    }
                }
            }
        }

        /// <summary>
        /// Turns the Tag of a type's grid into a page index. An empty string gives 0, and a numeric
        /// string such as "2" gives 2. A null Tag or a non-numeric string raises an exception,
        /// which is caught below and also gives 0.
        /// </summary>
        private int GetPluginTilePageIndex(ACCPlugin.PluginType PluginType)
        {
            try
            {
                switch (PluginType)
                {

                    case ACCPlugin.PluginType.TUNEUP:
                        // Tag must be set before this runs, as Create_PluginTilePage does;
                        // otherwise ToString() on a null Tag throws.
                        if (gd_TuneUp.Tag.ToString() == string.Empty)
                        {
                            return 0;
                        }
                        else
                        {
                            return Convert.ToInt32(gd_TuneUp.Tag.ToString());
                        }

                    case ACCPlugin.PluginType.CHECKUP:
                        if (gd_CheckUp.Tag.ToString() == string.Empty)
                        {
                            return 0;
                        }
                        else
                        {
                            return Convert.ToInt32(gd_CheckUp.Tag.ToString());
                        }

                    case ACCPlugin.PluginType.MySystem:
                        if (gd_MySystem.Tag.ToString() == string.Empty)
                        {
                            return 0;
                        }
                        else
                        {
                            return Convert.ToInt32(gd_MySystem.Tag.ToString());
                        }

                    case ACCPlugin.PluginType.SUPPORT:
                        if (gd_Support.Tag.ToString() == string.Empty)
                        {
                            return 0;
                        }
                        else
                        {
                            return Convert.ToInt32(gd_Support.Tag.ToString());
                        }

                    case ACCPlugin.PluginType.UPDATE:
                        if (gd_Update.Tag.ToString() == string.Empty)
                        {
                            return 0;
                        }
                        else
                        {
                            return Convert.ToInt32(gd_Update.Tag.ToString());
                        }

                    case ACCPlugin.PluginType.SOFTWAREASSEMBLER:
                        if (gd_SoftwareAssembler.Tag.ToString() == string.Empty)
                        {
                            return 0;
                        }
                        else
                        {
                            return Convert.ToInt32(gd_SoftwareAssembler.Tag.ToString());
                        }

                    case ACCPlugin.PluginType.eRECOVERY:
                        if (gd_eRecovery.Tag.ToString() == string.Empty)
                        {
                            return 0;
                        }
                        else
                        {
                            return Convert.ToInt32(gd_eRecovery.Tag.ToString());
                        }

                    case ACCPlugin.PluginType.AOMAgent:
                        if (gd_AOMAgent.Tag.ToString() == string.Empty)
                        {
                            return 0;
                        }
                        else
                        {
                            return Convert.ToInt32(gd_AOMAgent.Tag.ToString());
                        }
                    case ACCPlugin.PluginType.Monitoring:
                        if (gd_HWMonitoring.Tag.ToString() == string.Empty)
                        {
                            return 0;
                        }
                        else
                        {
                            return Convert.ToInt32(gd_HWMonitoring.Tag.ToString());
                        }

                    case ACCPlugin.PluginType.CONTROLPANEL:
                        if (gd_ControlPanel.Tag.ToString() == string.Empty)
                        {
                            return 0;
                        }
                        else
                        {
                            return Convert.ToInt32(gd_ControlPanel.Tag.ToString());
                        }

                    // Types with no grid here, such as OEMTILE, always start at page 0.
                    default:
                        return 0;

                }
            }
            catch (Exception e)
            {
                // Logs the failure and falls back to page 0 so the click can still open the
                // plugin.
                Log.e("[MainBoard.GetPluginTilePageIndex] Get tag value fail: ", e);
                return 0;
            }
            


        }

    }
   
}
