using System.Windows.Controls;

namespace Alririo.CareCenter.ACCRecoveryPlg
{
    /// <summary>The recovery plug-in's own tile; the board shows the BaseTile of GetUITile.</summary>
    public class RecoveryTile : UserControl
    {
    }
}
