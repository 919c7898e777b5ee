using Alririo.CareCenter.ACCUIElements;

namespace Alririo.CareCenter.ACCRecoveryPlg
{
    /// <summary>
    /// The "Reinstall drivers and apps" page of the recovery wizard (RecoveryCg), shown in the
    /// category's area like its Backup and Restore siblings.
    /// </summary>
    public partial class RecoveryReinstallDriverPg : PageControl
    {
        public RecoveryReinstallDriverPg(RecoveryManager recoveryManager)
        {
            InitializeComponent();
        }
    }
}
