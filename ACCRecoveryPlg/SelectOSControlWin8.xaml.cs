/*
 * Keeps a two-way choice between the Win8 and Win10 radio buttons, recorded in b_IsSelectWin8 and
 * read back through GetIsWin8. Win8 is checked at construction. Both the buttons' checked handlers
 * and clicks on their labels update the flag and uncheck the other button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Alririo.CareCenter.ACCRecoveryPlg
{
    /// <summary>
    /// Interaction logic for SelectOSControlWin8.xaml
    /// </summary>
    public partial class SelectOSControlWin8 : UserControl
    {
        /// <summary>
        /// True stands for Win8. The initial value agrees with the constructor checking Win8Rbtn.
        /// </summary>
        public bool b_IsSelectWin8=true;


        public SelectOSControlWin8()
        {
            InitializeComponent();
            OSTip.Text = (string)Application.Current.FindResource("MUI_RecoverySelectOS");
            Win8Rbtn.IsChecked=true;
        }

        private void Win10Checked(object sender, RoutedEventArgs e)
        {
            Win8Rbtn.IsChecked = false;
            b_IsSelectWin8 = false;
        }

        private void Win8Checked(object sender, RoutedEventArgs e)
        {
            Win10Rbtn.IsChecked = false;
            b_IsSelectWin8 = true;
        }

        private void Win8Tb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Win8Rbtn.IsChecked = true;
            b_IsSelectWin8 = true;
            Win10Rbtn.IsChecked = false;
        }

        /// <summary>
        /// A click on the Win10 label text flips both buttons and the flag without needing a click
        /// on the button itself.
        /// </summary>
        private void Win10Tb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Win8Rbtn.IsChecked = false;
            b_IsSelectWin8 = false;
            Win10Rbtn.IsChecked = true;
        }
        #region GetProcessStatus_Interface
        /// <summary>
        /// Returns false only after Win10 was picked last.
        /// </summary>
        public bool GetIsWin8()
        {
            return b_IsSelectWin8;
        }
        #endregion
    }
}
