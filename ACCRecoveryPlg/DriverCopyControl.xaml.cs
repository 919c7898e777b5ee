/*
 * Shows copy progress. The constructor loads the heading from the MUI_Copy application resource,
 * and UpdateProgress replaces the progress text with the caller's string each time it is called.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alririo.CareCenter.ACCRecoveryPlg
{
    /// <summary>
    /// Interaction logic for DriverCopyControl.xaml
    /// </summary>
    public partial class DriverCopyControl : UserControl
    {
        public bool b_IsSelectWin7=true;

        public DriverCopyControl()
        {
            InitializeComponent();
            CopyingTb.Text = (string)Application.Current.FindResource("MUI_Copy");
        }

        #region UpdateProgress_EventHandler
        public void UpdateProgress(string inputProgress)
        {
            ProgressTb.Text = inputProgress;
        }
        #endregion
    }
}
