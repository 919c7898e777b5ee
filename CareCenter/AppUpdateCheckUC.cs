/*
 * Displays the message text passed to the constructor in tb_massage; the control has no other
 * behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Alririo.CareCenter.CareCenter
{
    /// <summary>
    /// AppUpdateCheckUC.xaml 的互動邏輯
    /// </summary>
    public partial class AppUpdateCheckUC : UserControl
    { 
        public AppUpdateCheckUC(string Information)
        {
            InitializeComponent();
            tb_massage.Text = Information;
        }
    }
}
