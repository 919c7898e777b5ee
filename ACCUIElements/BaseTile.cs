using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static Alririo.CareCenter.Plugin.ACCPlugin;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>A plug-in's tile on the main board: its icon over its title.</summary>
    public class BaseTile : UserControl
    {
        public BaseTile(TileSize tileSize, ImageSource image, string title)
        {
            // Only the three large sizes get 96-unit icons. Every other TileSize gets 48.
            double iconSize = tileSize == TileSize.eBig || tileSize == TileSize.W232H352 || tileSize == TileSize.W232H232 ? 96 : 48;
            StackPanel panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(new Image { Source = image, Width = iconSize, Height = iconSize });
            // Wrapping lets a long title break over several lines instead of widening the tile.
            panel.Children.Add(new TextBlock { Text = title, HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.Wrap });
            Content = panel;
        }
    }
}
