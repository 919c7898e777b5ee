/*
 * Holds a two-way choice between the Win7 and Win10 radio buttons in b_IsSelectWin7, which
 * GetIsWin7 returns. Win7 starts selected. Each checked handler unchecks the other button itself,
 * which keeps the two options exclusive.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Alririo.CareCenter.ACCRecoveryPlg
{
    /// <summary>
    /// Interaction logic for SelectOSControl.xaml
    /// </summary>
    public partial class SelectOSControl : UserControl
    {
        /// <summary>
        /// True means Win7 is chosen. It starts true to match the button the constructor checks.
        /// </summary>
        public bool b_IsSelectWin7=true;


        public SelectOSControl()
        {
            InitializeComponent();
            OSTip.Text = (string)Application.Current.FindResource("MUI_RecoverySelectOS");
            Win7Rbtn.IsChecked=true;
        }

        private void Win10Checked(object sender, RoutedEventArgs e)
        {
            Win7Rbtn.IsChecked = false;
            b_IsSelectWin7 = false;
        }

        private void Win7Checked(object sender, RoutedEventArgs e)
        {
            Win10Rbtn.IsChecked = false;
            b_IsSelectWin7 = true;
        }

        /// <summary>
        /// A click on a label's text sets both buttons and the flag directly, so it acts like a
        /// click on the matching button.
        /// </summary>
        private void Win7Tb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Win7Rbtn.IsChecked = true;
            b_IsSelectWin7 = true;
            Win10Rbtn.IsChecked = false;
        }

        private void Win10Tb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Win7Rbtn.IsChecked = false;
            b_IsSelectWin7 = false;
            Win10Rbtn.IsChecked = true;
        }
        #region GetProcessStatus_Interface
        /// <summary>
        /// True unless Win10 was the last option chosen.
        /// </summary>
        public bool GetIsWin7()
        {
            return b_IsSelectWin7;
        }
        #endregion
    }
}
