/*
 * Turns a Grid into a rotating carousel of pages with a row of indicator dots. Initialize builds a
 * double-width horizontal strip and a slide-left storyboard, Add queues pages and dots, and
 * StartTileShift starts the cycle. Each slide moves the strip one host width; its Completed event
 * starts a delay timer, whose tick drops the page that slid away, appends the next page and slides
 * again. _Pageindex, the page sliding in, is shared by the tick, the dot highlighting and the
 * host's Tag. Initialize must run before Add or StartTileShift.
 */
namespace Alririo.CareCenter.CareCenter
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.Windows.Threading;

    internal class ShiftTile
    {
        #region Fields
        /// <summary>
        /// Every added page in order; the strip holds at most the visible page and the one sliding
        /// in, taken from here by _Pageindex.
        /// </summary>
        private List<FrameworkElement> _lFrameworkElementList = new List<FrameworkElement>();
        DispatcherTimer _timer_Start;
        /// <summary>
        /// Delay between the end of one slide and the next; the storyboard's Completed handler
        /// starts it and its own tick stops it, so it fires once per slide.
        /// </summary>
        DispatcherTimer _Timer;
        Grid _gdTarget;
        StackPanel _spTransBox;
        public Storyboard _storyboard;
        int _iPageCount;
        /// <summary>
        /// Index of the page the next slide brings into view; it starts at 1 because Add puts pages
        /// 0 and 1 in the strip, so the first slide shows page 1.
        /// </summary>
        int _Pageindex = 1;
        StackPanel _stackPanel;

        List<Ellipse> _lEllipse = new List<Ellipse>();

        /// <summary>
        /// Occurs when [event completed].
        /// </summary>
        public event EventHandler _eventCompleted;
        #endregion Fields
        #region Methods

        /// <summary>
        /// Initializes the specified gd target.
        /// </summary>
        /// <param name="gdTarget">The gd target.</param>
        /// <param name="tsTransformTime">The ts transform time.</param>
        /// <param name="tsDelaytime">The ts delaytime.</param>
        public void Initialize(Grid gdTarget, TimeSpan tsTransformTime, TimeSpan tsDelaytime)
        {
            _gdTarget = gdTarget;
            _Timer = new DispatcherTimer();
            _Timer.Tick += _Timer_Tick;
            _Timer.Interval = tsDelaytime;

            Grid gdBox = new Grid();
            // Sizes come from the host's explicit Width: for a 300-wide host the strip is 600
            // wide, holding two pages side by side, and each slide ends at X = -300.
            gdBox.Width = _gdTarget.Width * 2;
            gdBox.Name = _gdTarget.Name + "Box";
            gdBox.IsHitTestVisible = false;
            _spTransBox = new StackPanel();
            _spTransBox.Orientation = Orientation.Horizontal;
            _spTransBox.Width = _gdTarget.Width * 2;
            _spTransBox.Name = _gdTarget.Name + "_TransBox";
            // The names are registered on the host so Storyboard.SetTargetName can resolve the
            // strip when the storyboard begins.
            // A rebuild on the same host replaces the names of the earlier strip.
            if (_gdTarget.FindName(gdBox.Name) != null) _gdTarget.UnregisterName(gdBox.Name);
            if (_gdTarget.FindName(_spTransBox.Name) != null) _gdTarget.UnregisterName(_spTransBox.Name);
            _gdTarget.RegisterName(gdBox.Name, gdBox);
            _gdTarget.RegisterName(_spTransBox.Name, _spTransBox);
            TranslateTransform TempTransform = new TranslateTransform();
            TempTransform.X = 0;
            _spTransBox.RenderTransform = TempTransform;
            DoubleAnimation da = new DoubleAnimation();
            _storyboard = new Storyboard();
            // From is fixed at 0, so every restart snaps the strip back; because the tick first
            // removes the page that slid away, the remaining page then sits at 0 and the snap does
            // not move what is shown.
            da.From = 0;
            da.To = -_gdTarget.Width;
            da.Duration = new Duration(tsTransformTime);
            // With a 1 s transform the slide speeds up over the first 0.2 s and slows down over
            // the last 0.8 s.
            da.AccelerationRatio = 0.2;
            da.DecelerationRatio = 0.8;
            Storyboard.SetTargetName(da, _spTransBox.Name);
            Storyboard.SetTargetProperty(da, new PropertyPath("(Grid.RenderTransform).(TranslateTransform.X)"));
            _storyboard.Children.Add(da);
            _storyboard.Completed += Tile_Shift_Completed;
            gdBox.Children.Add(_spTransBox);
            _gdTarget.Children.Add(gdBox);

            // Indicator row, one dot per added page, at the bottom centre of the host, over the
            // strip.
            _stackPanel = new StackPanel();
            _stackPanel.Orientation = Orientation.Horizontal;
            _stackPanel.Height = 24;
            _stackPanel.HorizontalAlignment = HorizontalAlignment.Center;
            _stackPanel.VerticalAlignment = VerticalAlignment.Bottom;
         
            _gdTarget.Children.Add(_stackPanel);

        }
        /// <summary>
        /// Adds the specified page.
        /// </summary>
        /// <param name="page">The page.</param>
        public void Add(FrameworkElement page)
        {
            page.VerticalAlignment = VerticalAlignment.Top;
            page.HorizontalAlignment = HorizontalAlignment.Left;
            _lFrameworkElementList.Add(page);
            // Only the first two pages enter the strip here; later ones are appended by the tick
            // as they rotate in.
            if (_iPageCount < 2)
                _spTransBox.Children.Add(page);
            Ellipse CircleSelectedItem = new Ellipse();
            CircleSelectedItem.StrokeThickness = 1;
            CircleSelectedItem.Width = 8;
            CircleSelectedItem.Height = 8;          
            CircleSelectedItem.Margin = new Thickness(4, 4, 4, 8);

            BrushConverter ConvertBrush = new BrushConverter();
            // The first page's dot starts opaque as the selected one; the rest get the
            // half-transparent fill and dimmer stroke.
            if (_iPageCount == 0)
            {
                CircleSelectedItem.Fill = (SolidColorBrush)ConvertBrush.ConvertFromString("#FFFFFFFF");
                CircleSelectedItem.Stroke = (SolidColorBrush)ConvertBrush.ConvertFromString("#FFFFFFFF");
            }
            else
            {
                CircleSelectedItem.Fill = (SolidColorBrush)ConvertBrush.ConvertFromString("#7FFFFFFF");
                CircleSelectedItem.Stroke = (SolidColorBrush)ConvertBrush.ConvertFromString("#CCFFFFFF");
            }
            _lEllipse.Add(CircleSelectedItem);
            _stackPanel.Children.Add(CircleSelectedItem);

            _iPageCount++;
        }
        /// <summary>
        /// Highlights the dot of _Pageindex and dims the dot before it, wrapping to the last dot at
        /// index 0; with three pages, index 0 dims dot 2. The index is also published in the host's
        /// Tag.
        /// </summary>
        private void ChangeEllipseSelected()
        {
            BrushConverter ConvertBrush = new BrushConverter();
            _lEllipse[_Pageindex].Fill = (SolidColorBrush)ConvertBrush.ConvertFromString("#FFFFFFFF");
            _lEllipse[_Pageindex].Stroke = (SolidColorBrush)ConvertBrush.ConvertFromString("#FFFFFFFF");
            _gdTarget.Tag = _Pageindex;
            if ((_Pageindex - 1) < 0)
            {
                _lEllipse[_lEllipse.Count - 1].Fill = (SolidColorBrush)ConvertBrush.ConvertFromString("#7FFFFFFF");
                _lEllipse[_lEllipse.Count - 1].Stroke = (SolidColorBrush)ConvertBrush.ConvertFromString("#CCFFFFFF");
            }
            else
            {
                _lEllipse[_Pageindex - 1].Fill = (SolidColorBrush)ConvertBrush.ConvertFromString("#7FFFFFFF");
                _lEllipse[_Pageindex - 1].Stroke = (SolidColorBrush)ConvertBrush.ConvertFromString("#CCFFFFFF");
            }            
           
        }
        void Tile_Shift_Completed(object sender, EventArgs e)
        {
            _Timer.Start();
        }
        void _Timer_Tick(object sender, EventArgs e)
        {
            _Timer.Stop();
            // A subscriber takes over the tick: the strip is left unchanged and no further slide
            // starts here.
            if (_eventCompleted != null)
            {
                _eventCompleted(sender, e);
            }
            else
            {
                // Drops the page that just slid out; with two pages this frees page 0 to be
                // appended again, since a WPF element cannot have two parents.
                _spTransBox.Children.RemoveAt(0);
                FrameworkElement LastPage = (FrameworkElement)_spTransBox.Children[0];
                _spTransBox.Children[0] = LastPage;

                // Advances with wrap: for three pages, index 1 goes to 2, then 2 goes back to 0.
                if ((_lFrameworkElementList.Count - 1) > _Pageindex)
                    _Pageindex++;
                else if ((_lFrameworkElementList.Count - 1) == _Pageindex)
                    _Pageindex = 0;

                FrameworkElement NewPage = _lFrameworkElementList[_Pageindex];
                _spTransBox.Children.Add(NewPage);
                ShiftBegin();
            }
        }
        /// <summary>
        /// Shifts the begin.
        /// </summary>
        public void ShiftBegin()
        {
            // The dot switches as the slide starts, not when it ends.
            ChangeEllipseSelected();
            _storyboard.Begin(_spTransBox);            
        }
        public void StartTileShift()
        {
                // The first slide begins one delay interval after this call, reusing _Timer's
                // interval, so Initialize must have run.
                _timer_Start = new DispatcherTimer();
                _timer_Start.Tick += Timer_Start_Tick;
                _timer_Start.Interval = _Timer.Interval;
                _timer_Start.Start();           
        }

        void Timer_Start_Tick(object sender, EventArgs e)
        {
            // Stopped at once so this start fires only once; later slides are driven by the
            // storyboard and _Timer.
            _timer_Start.Stop();
            ShiftBegin();
        }
        #endregion Methods
    }
}
