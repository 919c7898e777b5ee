/*
 * Builds a dashboard of clickable tiles, one per plugin type, inside fixed grids declared in the
 * XAML, using the plugin list held by the owning MainWindow. LoadPluginTile walks that list, picks
 * a tile size and a colour, style and target grid for each plugin type, and fills the grid with
 * either a loading placeholder, a single static tile, or a rotating ShiftTile set. Each plugin's
 * PluginEvent is hooked so the same grid is rebuilt whenever that plugin signals. An overlay
 * button named after the plugin type darkens the grid on press, restores it on release, and on
 * click opens the plugin's page through the main window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LogDebug;
using Alririo.CareCenter.Plugin;
using Alririo.CareCenter.ACCUIElements;

namespace Alririo.CareCenter.CareCenter
{
    /// <summary>
    /// Interaction logic for MainBoard.xaml
    /// </summary>
    public partial class MainBoard : UserControl
    {
        /// <summary>
        /// Owner window; its m_lPlugins list drives every tile and handler here, and its
        /// ClickPlugin performs the page navigation.
        /// </summary>
        private MainWindow _pMainWindow = null;

        public MainBoard(MainWindow mainWindow)
        {
            // Stored before InitializeComponent so the window is available to any handler;
            // LoadPluginTile must still be called afterwards, once the XAML grids exist.
            _pMainWindow = mainWindow;

            Log.i("[MainBoard] InitializeComponent");
            InitializeComponent();
        }

        public void LoadPluginTile()
        {
            // With no plugin list nothing is drawn and no events are hooked, so the board stays
            // empty.
            if (null == _pMainWindow.m_lPlugins)
                return;

            Log.i("[MainBoard.LoadPluginTile] Load Plugin Tile number: " + _pMainWindow.m_lPlugins.Count);

            MainGrid.Margin = new Thickness(0, 15, 0, 0);

            foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
            {
                Log.i("[MainBoard.LoadPluginTile] Load Plugin Tile name: " + plugin.GetName());

                // Subscribing here is what lets a plugin later trigger PluginTileEvent to redraw
                // its own tile.
                plugin.PluginEvent += new PluginEventTypeHandler(PluginTileEvent);

                Create_PluginTiles(plugin, GetTileSize(plugin));
            }
        }

        /// <summary>
        /// Recovery, support and update plugins get eBig; every other type falls through to
        /// eMiddle. The same result is requested on first load and on each rebuild.
        /// </summary>
        private ACCPlugin.TileSize GetTileSize(ACCPlugin plugin)
        {
            ACCPlugin.TileSize tileSize = ACCPlugin.TileSize.eMiddle;
            if (plugin.GetPluginType() == ACCPlugin.PluginType.eRecovery)
            {
                tileSize = ACCPlugin.TileSize.eBig;
            }
            else if (plugin.GetPluginType() == ACCPlugin.PluginType.eSupport)
            {
                tileSize = ACCPlugin.TileSize.eBig;
            }
            else if (plugin.GetPluginType() == ACCPlugin.PluginType.eUpdate)
            {
                tileSize = ACCPlugin.TileSize.eBig;
            }
            return tileSize;
        }

        /// <summary>
        /// Rebuilds only the tile of the plugin that raised the event, found by reference equality
        /// against the list; a sender not in the list causes no change.
        /// </summary>
        private void PluginTileEvent(object sender, PluginEventArgs e)
        {
            Log.i("[MainBoard.PluginTileEvent] Update Plugin Tile. " + sender);

            foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
            {
                if (plugin == sender)
                {
                    Log.i("[MainBoard.PluginTileEvent] Update Plugin Tile name: " + plugin.GetName());
                    // A rebuild asks for the same size as LoadPluginTile.
                    Create_PluginTiles(plugin, GetTileSize(plugin));
                }
            }
        }

        /// <summary>
        /// Maps each plugin type to its grid, resting background colour and button style. Types
        /// without a case here (for example eSusi, eQA or esbmanager) get no tile at all, because
        /// the switch has no default.
        /// </summary>
        private void Create_PluginTiles(ACCPlugin plugin, ACCPlugin.TileSize tileSize)
        {
            BrushConverter brushConverter = new BrushConverter();
            switch (plugin.GetPluginType())
            {
                case ACCPlugin.PluginType.eHelp:
                    Create_PluginTilePage(plugin, gd_TuneUp, (Brush)brushConverter.ConvertFromString("#FFFF5F5F"), (Style)FindResource("TuneupTileButton"), tileSize);
                    break;
                case ACCPlugin.PluginType.eRecovery:
                    Create_PluginTilePage(plugin, gd_eRecovery, (Brush)brushConverter.ConvertFromString("#FFFFFF80"), (Style)FindResource("eRecoveryTileButton"), tileSize);
                    break;
                case ACCPlugin.PluginType.eQMI:
                    Create_PluginTilePage(plugin, gd_CheckUp, (Brush)brushConverter.ConvertFromString("#FFFFC641"), (Style)FindResource("CheckupTileButton"), tileSize);
                    break;
                case ACCPlugin.PluginType.eSystem:
                    Create_PluginTilePage(plugin, gd_MySystem, (Brush)brushConverter.ConvertFromString("#FFA8D324"), (Style)FindResource("MySystemTileButton"), tileSize);
                    break;
                case ACCPlugin.PluginType.eSupport:
                    Create_PluginTilePage(plugin, gd_Support, (Brush)brushConverter.ConvertFromString("#FFE697E5"), (Style)FindResource("SupportTileButton"), tileSize);
                    break;
                case ACCPlugin.PluginType.eUpdate:
                    Create_PluginTilePage(plugin, gd_Update, (Brush)brushConverter.ConvertFromString("#FF50C0E9"), (Style)FindResource("UpdateTileButton"), tileSize);
                    break;
            }
        }
        /// <summary>
        /// Replaces the whole content of gd_Target. The branch depends on how many tiles the plugin
        /// returns for the requested size: 0 gives a loading placeholder, 1 gives one static tile,
        /// more than 1 gives a rotating set. The overlay button is always added last.
        /// </summary>
        private void Create_PluginTilePage(ACCPlugin plugin, Grid gd_Target, Brush TargetBackground, Style TargetButtonStyle, ACCPlugin.TileSize tileSize)
        {
            List<object> listUITile = plugin.GetUITiles(tileSize);
            Log.i("[MainBoard.Create_PluginTile] Create Plugin Tile : " + plugin.GetPluginType() + "(" + listUITile.Count + ")");

            FrameworkElement pFrameworkElement = null;
            // An empty list still needs an element to add below, so an empty FrameworkElement
            // stands in for the missing tile.
            if (0 == listUITile.Count)
            {
                pFrameworkElement = new FrameworkElement();
            }
            else
            {
                pFrameworkElement = listUITile[0] as FrameworkElement;
            }

            // Clearing first makes a rebuild replace the old tile, button and any loading
            // placeholder instead of stacking on top of them.
            gd_Target.Children.Clear();
            gd_Target.Background = TargetBackground;
            if (1 >= listUITile.Count)
            {
                // IsHitTestVisible is false so the tile content never takes the mouse; input goes
                // to the overlay button added further down.
                pFrameworkElement.VerticalAlignment = VerticalAlignment.Top;
                pFrameworkElement.IsHitTestVisible = false;
                if (0 == listUITile.Count)
                {
                    // Loading tile goes in before the placeholder element, so the placeholder sits
                    // above it in the grid's drawing order.
                    gd_Target.Children.Add(CreateLoadingTile(gd_Target.Width, gd_Target.Height));
                }
                gd_Target.Children.Add(pFrameworkElement);
            }
            else if (1 < listUITile.Count)
            {
                ShiftTile tileShift = new ShiftTile();
                // ShiftTile is handed the grid, a one-second TimeSpan and the per-type interval
                // from GetTileShiftTime (5.5 s for eHelp, 5 s otherwise). Each tile is added
                // before StartTileShift is called.
                tileShift.Initialize(gd_Target, new TimeSpan(0, 0, 0, 1), GetTileShiftTime(plugin));
                foreach (FrameworkElement eachUITile in listUITile)
                {
                    tileShift.Add(eachUITile);
                }
                tileShift.StartTileShift();
            }

            // GetPluginTilePageIndex reads this Tag on click; an empty string there maps to page
            // index 0.
            gd_Target.Tag = string.Empty;

            Button btntile = new Button();
            // The enum name becomes the button name, and the click and mouse handlers compare it
            // with GetPluginType().ToString() to find the owning plugin again.
            btntile.Name = plugin.GetPluginType().ToString();
            btntile.Style =  TargetButtonStyle;
            btntile.Click += new RoutedEventHandler(Tile_Button_Click);
            btntile.PreviewMouseDown += btntile_PreviewMouseDown;
            btntile.PreviewMouseUp += btntile_PreviewMouseUp;
            btntile.Width = gd_Target.Width;
            btntile.Height = gd_Target.Height;
            // Added after the tile content so it lies on top in the same grid cell and receives
            // the clicks.
            gd_Target.Children.Add(btntile);
        }

        /// <summary>
        /// Only eHelp differs, at 5.5 seconds; every other listed type and the default case return
        /// 5 seconds, so an unlisted type still gets a valid interval.
        /// </summary>
        private TimeSpan GetTileShiftTime(ACCPlugin plugin)
        {
            TimeSpan TileShiftTime = new TimeSpan();

            switch (plugin.GetPluginType())
            {
                case ACCPlugin.PluginType.eHelp:
                    TileShiftTime = TimeSpan.FromSeconds(5.5);
                    break;
                case ACCPlugin.PluginType.eRecovery:
                    TileShiftTime = new TimeSpan(0, 0, 5);
                    break;
                case ACCPlugin.PluginType.eQMI:
                    TileShiftTime = new TimeSpan(0, 0, 5);
                    break;
                case ACCPlugin.PluginType.eSystem:
                    TileShiftTime = new TimeSpan(0, 0, 5);
                    break;
                case ACCPlugin.PluginType.eSupport:
                    TileShiftTime = new TimeSpan(0, 0, 5);
                    break;
                case ACCPlugin.PluginType.eUpdate:
                    TileShiftTime = new TimeSpan(0, 0, 5);
                    break;
                case ACCPlugin.PluginType.eSusi:
                    TileShiftTime = new TimeSpan(0, 0, 5);
                    break;
                case ACCPlugin.PluginType.eQA:
                    TileShiftTime = new TimeSpan(0, 0, 5);
                    break;
                case ACCPlugin.PluginType.esbmanager:
                    TileShiftTime = new TimeSpan(0, 0, 5);
                    break;
                default:
                    TileShiftTime = new TimeSpan(0, 0, 5);
                    break;
            }

            return TileShiftTime;
        }

        /// <summary>
        /// Add Default Loading Tile
        /// [ Improve LAUNCH ]
        /// </summary>
        private FrameworkElement CreateLoadingTile(double Width, double Height)
        {
            // Centred vertical stack holding a small gears animation above a caption, shown while
            // a plugin has no tiles yet.
            StackPanel pLoadingTile = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            WaitingAnimation GetGearsAnimation = new WaitingAnimation();
            GetGearsAnimation.Type = WaitingAnimation.WattingStyle.Gears_small;
            GetGearsAnimation.HorizontalAlignment = HorizontalAlignment.Center;
            GetGearsAnimation.VerticalAlignment = VerticalAlignment.Center;
            pLoadingTile.Children.Add(GetGearsAnimation);

            TextBlock GetGearsText = new TextBlock();
            GetGearsText.Margin = new Thickness(0, 10, 0, 0);
            // Caption comes from the application resources; WPF's FindResource throws if the key
            // "SystemCheckup_Getting" is missing.
            GetGearsText.Text = (string)Application.Current.FindResource("SystemCheckup_Getting");
            GetGearsText.Foreground = Brushes.White;
            pLoadingTile.Children.Add(GetGearsText);

            return pLoadingTile;
        }

        /// <summary>
        /// Restores the resting background of the pressed tile's grid. Each colour equals the one
        /// set in Create_PluginTiles, so press and release return the tile to its drawn state.
        /// </summary>
        private void btntile_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Button btntile = sender as Button;

            foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
            {
                ACCPlugin.PluginType type = plugin.GetPluginType();
                if (type.ToString().Equals(btntile.Name))
                {
                    BrushConverter brushConverter = new BrushConverter();
                    // The type is read again here but is unchanged from the value already compared
                    // above.
                    type = plugin.GetPluginType();
                    switch (type)
                    {
                        case ACCPlugin.PluginType.eHelp:
                            gd_TuneUp.Background = (Brush)brushConverter.ConvertFromString("#FFFF5F5F");
                            break;
                        case ACCPlugin.PluginType.eRecovery:
                            gd_eRecovery.Background = (Brush)brushConverter.ConvertFromString("#FFFFFF80");
                            break;
                        case ACCPlugin.PluginType.eQMI:
                            gd_CheckUp.Background = (Brush)brushConverter.ConvertFromString("#FFFFC641");
                            break;
                        case ACCPlugin.PluginType.eSystem:
                            gd_MySystem.Background = (Brush)brushConverter.ConvertFromString("#FFA8D324");
                            break;
                        case ACCPlugin.PluginType.eSupport:
                            gd_Support.Background = (Brush)brushConverter.ConvertFromString("#FFE697E5");
                            break;
                        case ACCPlugin.PluginType.eUpdate:
                            gd_Update.Background = (Brush)brushConverter.ConvertFromString("#FF50C0E9");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Darkens the tile's grid while the button is pressed. Each shade here has lower colour
        /// channels than its resting value, for example eHelp goes from #FFFF5F5F to #FFE05353.
        /// </summary>
        private void btntile_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Button btntile = sender as Button;

            foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
            {
                ACCPlugin.PluginType type = plugin.GetPluginType();
                if (type.ToString().Equals(btntile.Name))
                {
                    BrushConverter brushConverter = new BrushConverter();
                    type = plugin.GetPluginType();
                    switch (type)
                    {
                        case ACCPlugin.PluginType.eHelp:
                            gd_TuneUp.Background = (Brush)brushConverter.ConvertFromString("#FFE05353");
                            break;
                        case ACCPlugin.PluginType.eRecovery:
                            gd_eRecovery.Background = (Brush)brushConverter.ConvertFromString("#FFEEEE80");
                            break;
                        case ACCPlugin.PluginType.eQMI:
                            gd_CheckUp.Background = (Brush)brushConverter.ConvertFromString("#FFEAB22F");
                            break;
                        case ACCPlugin.PluginType.eSystem:
                            gd_MySystem.Background = (Brush)brushConverter.ConvertFromString("#FF8FB51F");
                            break;
                        case ACCPlugin.PluginType.eSupport:
                            gd_Support.Background = (Brush)brushConverter.ConvertFromString("#FFB083C6");
                            break;
                        case ACCPlugin.PluginType.eUpdate:
                            gd_Update.Background = (Brush)brushConverter.ConvertFromString("#FF45A6CA");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the plugin by button name, asks it for its page with an empty argument, and
        /// navigates there only when that page is a FrameworkElement.
        /// </summary>
        private void Tile_Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            Log.i("[MainBoard.Tile_Button_Click] Click: " + btn.Content);

            foreach (ACCPlugin plugin in _pMainWindow.m_lPlugins)
            {
                if (plugin.GetPluginType().ToString().Equals(btn.Name))
                {
                    FrameworkElement pFrameworkElementPage = plugin.GetUIComponent("") as FrameworkElement;
                    if (null != pFrameworkElementPage)
                    {
                        // The page index is set on the plugin before navigation, so the page opens
                        // on the index stored in the grid's Tag.
                        plugin.ChagePluginPage(GetPluginTilePageIndex(plugin.GetPluginType()));
                        MainWindow.SendGAClickPlugin(plugin.GetPluginType().ToString());
                        // Navigation is delegated to the main window with the page, the plugin
                        // name as caption, an upward move and the value 1.
                        _pMainWindow.ClickPlugin(pFrameworkElementPage, plugin.GetName(), MainWindow.MoveDirection.Up, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Converts the Tag of the plugin's grid to a page index. An empty Tag, which is what
        /// Create_PluginTilePage leaves, gives 0, and a Tag of "2" gives 2. Types without a grid
        /// also return 0.
        /// </summary>
        private int GetPluginTilePageIndex(ACCPlugin.PluginType PluginType)
        {
            try
            {
                switch (PluginType)
                {
                    case ACCPlugin.PluginType.eHelp:
                        return (string.Empty == gd_TuneUp.Tag.ToString()) ? 0 : Convert.ToInt32(gd_TuneUp.Tag.ToString());
                    case ACCPlugin.PluginType.eRecovery:
                        return (string.Empty == gd_eRecovery.Tag.ToString()) ? 0 : Convert.ToInt32(gd_eRecovery.Tag.ToString());
                    case ACCPlugin.PluginType.eQMI:
                        return (string.Empty == gd_CheckUp.Tag.ToString()) ? 0 : Convert.ToInt32(gd_CheckUp.Tag.ToString());
                    case ACCPlugin.PluginType.eSystem:
                        return (string.Empty == gd_MySystem.Tag.ToString()) ? 0 : Convert.ToInt32(gd_MySystem.Tag.ToString());
                    case ACCPlugin.PluginType.eSupport:
                        return (string.Empty == gd_Support.Tag.ToString()) ? 0 : Convert.ToInt32(gd_Support.Tag.ToString());
                    case ACCPlugin.PluginType.eUpdate:
                        return (string.Empty == gd_Update.Tag.ToString()) ? 0 : Convert.ToInt32(gd_Update.Tag.ToString());
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and the method falls through to 0 instead of failing the
                // click, for example a null Tag or text that Convert.ToInt32 cannot parse.
                Log.e("[MainBoard.GetPluginTilePageIndex] Get tag value fail: ", e);
            }

            return 0;
        }
    }
}
