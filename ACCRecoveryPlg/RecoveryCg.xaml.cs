/*
 * A category container for the recovery plugin's pages. The constructor builds the backup, restore
 * and reinstall-driver pages, each in its own try, so a failure in one page's constructor is
 * logged and the other pages are still built. Only the backup page is added as a child and shown.
 * GetUIComponent supplies the grid into which a page's ShowPage inserts itself, and ShowPrevious
 * hands control back to the manager's main view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Reflection;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCUIElements;
using LogDebug;

namespace Alririo.CareCenter.ACCRecoveryPlg
{
    /// <summary>
    /// Interaction logic for "RecoveryCg.xaml"
    /// </summary>
    public partial class RecoveryCg : CategoryControl
    {
        /// <summary>
        /// Cast to int for ShowNext; the declaration order sets the values, so Backup is 0 and
        /// Recovery is 1.
        /// </summary>
        public enum RecoveryPage
        {
            Backup,
            Recovery,
        }
        private RecoveryManager _pRecoveryManager;
        private RecoveryBackupPg _pRecoveryBackupPg;
        private RecoveryRestorePg _pRecoveryRestorePg;
        private RecoveryReinstallDriverPg _pRecoveryReinstallDriverPg;
        public RecoveryCg(RecoveryManager recoveryManager)
        {
            InitializeComponent();
            _pRecoveryManager = recoveryManager;           
            try
            {
                _pRecoveryBackupPg = new RecoveryBackupPg(_pRecoveryManager);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[eRecovery]Create RecovveryBackupPg Error , Exception:" + ex.ToString());
            }

            try
            {
                _pRecoveryRestorePg = new RecoveryRestorePg(_pRecoveryManager);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[eRecovery]Create RecoveryRestorePg Error , Exception:" + ex.ToString());
            }
            try
            {
                 _pRecoveryReinstallDriverPg = new RecoveryReinstallDriverPg(_pRecoveryManager);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[eRecovery]Create RecoveryReinstallDriverPg Error , Exception:" + ex.ToString());
            }
            // Only the backup page is added; the restore and reinstall-driver pages are created
            // but not attached here.
            AddChild(_pRecoveryBackupPg);
            ShowPage();
        }
        public override bool ShowPage()
        {
            ShowNext((int)RecoveryPage.Backup);
            return true;
        }
        public override bool ShowPrevious()
        {
            _pRecoveryManager.BackToMain();
            return true;
        }
        /// <summary>
        /// Returns the grid that a child page, through its own ShowPage, clears and fills with
        /// itself.
        /// </summary>
        public override object GetUIComponent()
        {
            return ReocveryInnerGrid;
        }

        /// <summary>
        /// Same loading scheme as the backup page: the DPI picks the style file, and the 96-DPI
        /// file is the fallback. The brand string appears only in the log message, and clearing
        /// first leaves one merged dictionary.
        /// </summary>
        private void LoadResource()
        {
            int dpi = 96;
            string brand = "Alririo";
            const string def_version = "AlririoStyle_96.xaml";

            ResourceDictionary stylePath = new ResourceDictionary(); //BrandName_XXX.xaml
            dpi = CheckEnvironment.Instance.CheckDPI();
            brand = CheckEnvironment.Instance.CheckBrand().Replace(" ", string.Empty);
            //Load brand's Style
            try
            {
                stylePath.Source = new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/AlririoStyle_" + dpi + ".xaml");
            }
            catch (Exception ex)
            {
                stylePath.Source = new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resource/Style/" + def_version);
                LogDebug.Log.e("[LoadResource] Exception when Load Style:" + brand + "Style_" + dpi + ".xaml", ex);
            }


            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            if (stylePath != null)
            {
                this.Resources.MergedDictionaries.Add(stylePath);
            }
        }
        public void GetMUI()
        {
        }

        #region "Wizard Buttons"
        /// <summary>
        /// Shows the backup page again, using the same index as ShowPage.
        /// </summary>
        private void BackupBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowNext((int)RecoveryPage.Backup);
        }

        private void RecoveryBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion
    }

}
