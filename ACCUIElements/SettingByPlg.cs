using System.Windows.Controls;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>A plug-in's setting, which the settings overlay lists among its own.</summary>
    public class SettingByPlg : UserControl
    {
    }
}
