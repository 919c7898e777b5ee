/*
 * Shows small modal or modeless message dialogs from one WPF window class whose layout holds
 * several group boxes, and each Show method reveals one of them. Every Show method creates a new
 * window, stores it in the static _messageBox, sizes it and fills its texts from application
 * resources or literals. It then wires static click handlers that write MessageBoxResult and close
 * the window. The modal dialogs return MessageBoxResult once ShowDialog returns. The two dialogs
 * that take an owner turn off hit-testing on a non-null owner while they are open and turn it back
 * on in a Closed handler.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Alririo.CareCenter.CareCenter
{
    public partial class AppWarningWindow : System.Windows.Window
    {
        private bool _animationRan = false;
        /// <summary>
        /// Shared by every Show method and by the static handlers of the modal dialogs; the
        /// modeless check-for-update dialog's handlers act on their own window.
        /// </summary>
        private static AppWarningWindow _messageBox;
        /// <summary>
        /// Stays None until a button handler sets it, and the modal Show methods read it after
        /// ShowDialog returns, so closing through btn_Close_Click yields Cancel.
        /// </summary>
        public MessageBoxResult MessageBoxResult { get; set; }

        public AppWarningWindow()
        {
            InitializeComponent();
            // Arabic UI cultures flip the whole dialog right-to-left: for ar-SA the parent culture
            // is ar, which upper-cases to AR and matches.
            if (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToUpper().Equals("AR"))
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
        }

        /// <summary>
        /// Used by the admin warning dialog; it records OK on the current _messageBox and closes
        /// it, which ends that dialog's ShowDialog call.
        /// </summary>
        public static void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            _messageBox.MessageBoxResult = MessageBoxResult.OK;
            _messageBox.Close();
        }

        /// <summary>
        /// ShowDailog() 啟動會造成UI thread暫停只有執行動畫, 因此只有設定小視窗使用(包含Admin警告)
        /// </summary>
        public static MessageBoxResult AdminWarningShow(string message, bool bShowMinimizeButton = false)
        {
            _messageBox = new AppWarningWindow();
            _messageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            _messageBox.Width = 436;
            _messageBox.Height = 244;
            _messageBox.gb_AdminWarning.Visibility = System.Windows.Visibility.Visible;
            _messageBox.tb_WarringTitle.Text = (string)Application.Current.FindResource("Warning");
            _messageBox.tb_Message.Text = message;
            // With the flag set, the window gets a taskbar entry so it can be restored after
            // minimizing, a visible minimize button, and dragging by its top bar; without the flag
            // none of these is added here.
            if (bShowMinimizeButton)
            {
                _messageBox.ShowInTaskbar = true;
                _messageBox.btn_Minimize.Visibility = System.Windows.Visibility.Visible;
                _messageBox.gb_TopBar.MouseLeftButtonDown += gb_TopBar_MouseLeftButtonDown;
            }

            _messageBox.btn_OK.Content = (string)Application.Current.FindResource("MUI_OK");
            _messageBox.btn_OK.Click += btn_OK_Click;

            // Blocks until a handler closes the window, then returns the result that handler
            // stored.
            _messageBox.ShowDialog();

            return _messageBox.MessageBoxResult;
        }

        /// <summary>
        /// Each version line is the resource text, a space, then the given version string; Update
        /// yields OK, while Later or the close button yields Cancel.
        /// </summary>
        public static MessageBoxResult UpdateShow(string strNewVersion, string strCurrentVersion, bool bShowMinimizeButton = false)
        {
            _messageBox = new AppWarningWindow();
            _messageBox.gb_Update.Visibility = System.Windows.Visibility.Visible;
            _messageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            _messageBox.Width = 356;
            _messageBox.Height = 172;
            _messageBox.tb_NewVersion.Text = (string)Application.Current.FindResource("New_Version") + " " + strNewVersion;
            _messageBox.tb_CurrentVersion.Text = (string)Application.Current.FindResource("Current_Version") + " " + strCurrentVersion;
            _messageBox.btn_Update.Content = (string)Application.Current.FindResource("UpdateButton");
            _messageBox.btn_Later.Content = (string)Application.Current.FindResource("LaterButton");

            // The handlers attach to the fresh window only, so repeated calls never stack handlers
            // on one instance.
            _messageBox.btn_Update.Click += btn_Update_Click;
            _messageBox.btn_Later.Click += btn_Later_Click;
            if (bShowMinimizeButton)
            {
                _messageBox.ShowInTaskbar = true;
                _messageBox.btn_Minimize.Visibility = System.Windows.Visibility.Visible;
                _messageBox.gb_TopBar.MouseLeftButtonDown += gb_TopBar_MouseLeftButtonDown;
            }

            _messageBox.ShowDialog();

            return _messageBox.MessageBoxResult;
        }

        private static void btn_Later_Click(object sender, RoutedEventArgs e)
        {
            _messageBox.MessageBoxResult = MessageBoxResult.Cancel;
            _messageBox.Close();
        }

        private static void btn_Update_Click(object sender, RoutedEventArgs e)
        {
            _messageBox.MessageBoxResult = MessageBoxResult.OK;
            _messageBox.Close();
        }

        public static MessageBoxResult CheckUCShow(string message, Window owner, bool bShowMinimizeButton = false)
        {
            // Centered on the owner and shown with Show rather than ShowDialog, so it does not
            // block; the Closed handler takes the closing window from sender to restore the
            // owner's hit-testing.
            _messageBox = new AppWarningWindow();
            _messageBox.Owner = owner;
            _messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _messageBox.Width = 356;
            _messageBox.Height = 172;
            _messageBox.gb_CheckForUpdate.Visibility = System.Windows.Visibility.Visible;
            _messageBox.tb_CheckMassage.Text = message;
            if (bShowMinimizeButton)
            {
                _messageBox.ShowInTaskbar = true;
                _messageBox.btn_Minimize.Visibility = System.Windows.Visibility.Visible;
                _messageBox.gb_TopBar.MouseLeftButtonDown += gb_TopBar_MouseLeftButtonDown;
            }
            _messageBox.Closed += _messageBox_Closed;
            _messageBox.btn_ChackOK.Content = (string)Application.Current.FindResource("MUI_OK");
            _messageBox.btn_ChackOK.Click += btn_ChackOK_Click;

            // While the dialog is open, a non-null owner ignores mouse hit-testing, so clicks on
            // it have no effect.
            if (owner != null)
                _messageBox.Owner.IsHitTestVisible = false;

            _messageBox.Show();

            return _messageBox.MessageBoxResult;
        }

        private static void _messageBox_Closed(object sender, EventArgs e)
        {
            // The dialog that closed, which a later dialog may have replaced in _messageBox.
            AppWarningWindow closedBox = (AppWarningWindow)sender;
            if (closedBox.Owner != null)
            {
                closedBox.Owner.IsHitTestVisible = true;
            }
        }

        private static void btn_ChackOK_Click(object sender, RoutedEventArgs e)
        {
            // Resolves the window that contains the clicked button instead of using _messageBox,
            // which a later dialog may already have replaced.
            AppWarningWindow checkBox = (AppWarningWindow)Window.GetWindow((DependencyObject)sender);
            checkBox.MessageBoxResult = MessageBoxResult.OK;
            checkBox.Close();
        }

        /// <summary>
        /// ShowDailog() 啟動會造成UI thread暫停只有執行動畫, 因此只有設定小視窗使用(包含Admin警告)
        /// </summary>
        public static MessageBoxResult CheckFirstShow(string message, Window owner, bool bShowMinimizeButton = false)
        {
            // Agree yields Yes, Do not agree yields No, and the close button yields Cancel; the
            // legal text and both button labels are literals rather than resource lookups.
            _messageBox = new AppWarningWindow();
            _messageBox.Owner = owner;
            _messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _messageBox.Width = 356;
            _messageBox.Height = 300;
            _messageBox.gb_Legal.Visibility = System.Windows.Visibility.Visible;
            _messageBox.tb_CheckMassage.Text = message;
            _messageBox.tb_LegalMessage.Text = "For the purpose of continuously improving the Alririo Control Center, we may automatically collect certain information related to your usage and the operation of the Alririo Control Center. The information collected by Alririo will not be used to identify or contact you. Please visit https://privacy.example/privacy to view our privacy policy.";
            if (bShowMinimizeButton)
            {
                _messageBox.ShowInTaskbar = true;
                _messageBox.btn_Minimize.Visibility = System.Windows.Visibility.Visible;
                _messageBox.gb_TopBar.MouseLeftButtonDown += gb_TopBar_MouseLeftButtonDown;
            }
            // Closed runs however the window closes, so the owner's hit-testing comes back for
            // Agree, Do not agree or the close button alike.
            _messageBox.Closed += Legal_Closed;
            _messageBox.btn_Yes.Content = "Agree";
            _messageBox.btn_No.Content = "Do not agree";
            _messageBox.btn_Yes.Click += btn_Yes_Click;
            _messageBox.btn_No.Click += btn_No_Click;

            if (owner !=null)
                _messageBox.Owner.IsHitTestVisible = false;

            _messageBox.ShowDialog();

            return _messageBox.MessageBoxResult;
        }

        private static void Legal_Closed(object sender, EventArgs e)
        {
            if (_messageBox.Owner != null)
            {
                _messageBox.Owner.IsHitTestVisible = true;
            }
        }

        private static void btn_Yes_Click(object sender, RoutedEventArgs e)
        {
            _messageBox.MessageBoxResult = MessageBoxResult.Yes;
            _messageBox.Close();
        }

        private static void btn_No_Click(object sender, RoutedEventArgs e)
        {
            _messageBox.MessageBoxResult = MessageBoxResult.No;
            _messageBox.Close();
        }

        private void btn_Minimize_Click(object sender, RoutedEventArgs e)
        {
            _messageBox.WindowState = WindowState.Minimized;
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            _messageBox.MessageBoxResult = MessageBoxResult.Cancel;
            _messageBox.Close();
        }

        /// <summary>
        /// DragMove needs the left mouse button held down, which this MouseLeftButtonDown handler
        /// ensures; WPF throws otherwise.
        /// </summary>
        private static void gb_TopBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _messageBox.DragMove();
        }
    }
}
