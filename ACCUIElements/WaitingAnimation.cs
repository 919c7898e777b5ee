using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// A ring of dots that turns while something loads. Type picks the look: small gray dots,
    /// a larger ring, tiles of squares, or white dots on a dark background.
    /// </summary>
    public class WaitingAnimation : UserControl
    {
        public enum WattingStyle
        {
            DotsWatting,
            Gears_small,
            WaitingTiles,
            white
        }

        private readonly Canvas _ring = new Canvas();
        private WattingStyle _type = WattingStyle.DotsWatting;

        public WaitingAnimation()
        {
            // The ring is drawn in a fixed 24×24 space. The Viewbox scales it to whatever size the
            // control is given.
            _ring.Width = _ring.Height = 24;
            // Rotation turns about the canvas centre (12,12), which is also the ring centre used
            // in Draw.
            _ring.RenderTransformOrigin = new Point(0.5, 0.5);
            RotateTransform rotate = new RotateTransform();
            _ring.RenderTransform = rotate;
            Content = new Viewbox { Child = _ring };
            Draw();
            rotate.BeginAnimation(RotateTransform.AngleProperty,
                new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1.2))) { RepeatBehavior = RepeatBehavior.Forever });
        }

        public WattingStyle Type
        {
            get { return _type; }
            set
            {
                // Setting Type redraws the dots at once. The rotation keeps running because it
                // lives on the canvas transform, not on the dots.
                _type = value;
                Draw();
            }
        }

        private void Draw()
        {
            _ring.Children.Clear();
            Brush brush = _type == WattingStyle.white ? Brushes.White : Brushes.Gray;
            double size = _type == WattingStyle.Gears_small ? 4 : 3;
            for (int i = 0; i < 8; i++)
            {
                double angle = i * Math.PI / 4;
                Shape dot = _type == WattingStyle.WaitingTiles ? (Shape)new Rectangle() : new Ellipse();
                dot.Width = dot.Height = size;
                dot.Fill = brush;
                // Opacity rises from 1/8 to 8/8 around the ring, which gives the fading tail.
                dot.Opacity = (i + 1) / 8.0;
                // The dot centre sits at radius 9 from (12,12). For example, i=2 with size 3 gives
                // left 10.5 and top 19.5. The outermost edge reaches 23 at size 4, still inside
                // 24.
                Canvas.SetLeft(dot, 12 + 9 * Math.Cos(angle) - size / 2);
                Canvas.SetTop(dot, 12 + 9 * Math.Sin(angle) - size / 2);
                _ring.Children.Add(dot);
            }
        }
    }
}
