/*
 * Recovery management plugin for the care center: it supplies a tile and a tabbed detail page
 * holding backup and restore pages, and reports page views through an analytics client. The
 * constructor loads localized titles before anything reads them. The constructor also creates the
 * analytics client. Instance and GetUIComponent both route through the static _pRecoveryManager.
 * The tab controller is built lazily on the first GetDetailPage call and cached afterwards.
 */
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.Plugin;
using LogDebug;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace Alririo.CareCenter.ACCRecoveryPlg 
{
    public class RecoveryManager : ACCPlugin
    {
        #region Singleton class
        /// <summary>
        /// Static default title; GetMUI overwrites it from resources, and because it is static,
        /// every instance shares the last loaded value.
        /// </summary>
        private static string _strName = "Recovery Management";

        public static RecoveryManager Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once an instance exists,
                // and the inner check stops two racing threads from both constructing one.
                if (_pRecoveryManager == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pRecoveryManager == null)
                        {
                            _pRecoveryManager = new RecoveryManager();
                        }
                    }
                }
                return _pRecoveryManager;
            }
        }

        private static RecoveryManager _pRecoveryManager = null;
        private static object _pInstanceLock = new object();
        #endregion

        /// <summary>
        /// Fallback labels used when GetMUI cannot find the matching resource keys.
        /// </summary>
        private string _strBackUp = "Backup";
        private string _strRestore = "Restore";
        private string _strReinstall = "Reinstall drivers and apps";
        private IACCPluginUser _pPluginUser = null;
        public RecoveryCg _pRecoveryCg = null;
        public RecoveryTile _pRecoveryTile = null;
        private TabController _tabController = null;
        private RecoveryBackupPg _pRecoveryBackupPg = null;
        private RecoveryRestorePg _pRecoveryRestorePg = null;
        public GAFactory gaFactory = new GAFactory();
        public GAFactory.IGA gaSend;

        public RecoveryManager()
        {
            _pRecoveryTile = new RecoveryTile();
            // Must run before GetDetailPage so the tab titles built there use the localized
            // strings.
            GetMUI();
            gaSend = gaFactory.CreateGAClient(GADefine.KeyName.Recovery_Management);
            // The public constructor also replaces the singleton, once it is built. Building a
            // second instance redirects Instance and GetUIComponent to it.
            _pRecoveryManager = this;
        }

        #region ACCPlugin Override
        public override bool SupportEnvironment()
        {
            return true;
        }

        public override void SetPluginUser(IACCPluginUser pluginUser)
        {
            _pPluginUser = pluginUser;
        }

        public void BackToMain()
        {
            // Does nothing until SetPluginUser has supplied a host.
            if (_pPluginUser == null)
                return;
            _pPluginUser.RestoreUI();
        }

        public override object GetUIComponent(string parameter = "")
        {
            // Uses the static instance rather than this, so a call on an older instance returns
            // the newest instance's page.
            return _pRecoveryManager.GetDetailPage();
        }

        public object GetDetailPage()
        {
            // Built only once, so the model-type, folder and ARM checks below are evaluated on the
            // first call alone.
            if (_tabController == null)
            {
                // The backup page receives the static instance and the restore page receives this;
                // they differ only when this is not the latest constructed instance.
                _pRecoveryBackupPg = new RecoveryBackupPg(_pRecoveryManager);
                _pRecoveryRestorePg = new RecoveryRestorePg(this);

                // On consumer models both pages hide their commercial sections.
                if (new CheckEnvironment().CheckModelType() == ModelType.Consumer)
                {
                    _pRecoveryBackupPg.HideCommercial();
                    _pRecoveryRestorePg.HideCommercial();
                }

                // Driver copy is offered only when the DrvSourceFolder directory exists at the
                // moment the pages are built.
                if (!Directory.Exists(RecoveryBackupPg.DrvSourceFolder)) _pRecoveryBackupPg.HideDriverCopy();

                _tabController = new TabController();

                TabPageStructure restorePage = new TabPageStructure(_strRestore, _pRecoveryRestorePg, GADefine.ActionName.Recovery_Management, GADefine.ActionValue.Restore);
                TabPageStructure backupPage = new TabPageStructure(_strBackUp, _pRecoveryBackupPg, GADefine.ActionName.Recovery_Management, GADefine.ActionValue.Back_Up);

                // On ARM the backup tab appears only when DrvSourceFolder exists, and then without
                // backup creation. Without that folder only the restore tab is shown.
                if (Directory.Exists(RecoveryBackupPg.DrvSourceFolder) && EnvironmentHelper._Instance.Get_IS_ARM_Result())
                {
                    _tabController.AddTabPage(ref backupPage);
                    _pRecoveryBackupPg.HideCreateBackup();
                }
                else if (!EnvironmentHelper._Instance.Get_IS_ARM_Result())
                {
                    // On non-ARM machines the backup tab is shown with every feature. Because it
                    // is added before restore, it is always the first tab when present.
                    _tabController.AddTabPage(ref backupPage);
                }
                // The restore tab is added in every case and comes last. CreateTab runs only after
                // all pages are added.
                _tabController.AddTabPage(ref restorePage);
                _tabController.CreateTab();
                _tabController._pageLoadedCallBack += GetGATab;

            }
            return _tabController;
        }

        private void GetGATab(GADefine.ActionName _pluginName, GADefine.ActionValue _tabNameEnum)
        {
            // The tab value is an ActionValue while the comparison uses ActionName, so matching
            // goes by member name. For example, ActionValue.Restore and ActionName.Restore both
            // give "Restore". Any other tab sends nothing.
            if (_tabNameEnum.ToString().Equals(GADefine.ActionName.Restore.ToString()))
            {
                gaSend.SendData(GADefine.ActionName.Restore, GADefine.ActionValue.Page_view);
            }
            else if (_tabNameEnum.ToString().Equals(GADefine.ActionName.Back_Up.ToString()))
            {
                gaSend.SendData(GADefine.ActionName.Back_Up, GADefine.ActionValue.Page_view);
            }
        }

        public override object GetUITile(TileSize tileSize)
        {
            // The 96 is overwritten immediately by CheckDPI's result.
            int iDPI = 96;
            iDPI = CheckEnvironment.Instance.CheckDPI();
            // The image path depends on the DPI value, so a folder must exist for each DPI that
            // CheckDPI can return. Consumer models switch to the "Alririo ACC" image set.
            ImageSource imgSrc = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ACCRecoveryPlg;component/Resource/Images/Alririo/" + iDPI + "/ic_main_recovery.png", UriKind.Relative));
            if (CheckEnvironment.Instance.CheckModelType() == ModelType.Consumer)
            {
                imgSrc = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ACCRecoveryPlg;component/Resource/Images/Alririo ACC/" + iDPI + "/ic_main_recovery.png", UriKind.Relative));
            }
            // The tile title is _strName, which is localized only if GetMUI succeeded.
            return new BaseTile(tileSize, imgSrc, _strName);
        }

        /// <summary>
        /// Nothing is released, so the cached tab controller and pages persist.
        /// </summary>
        public override void Release()
        {
        }

        public override string GetName()
        {
            return _strName;
        }

        public override PluginType GetPluginType()
        {
            return PluginType.RecoveryManagement;
        }

        private void GetMUI()
        {
            // All three lookups share one try, and FindResource throws on a missing key. A failure
            // keeps the strings already set and leaves later ones at their defaults. For example,
            // if MUI_Backup is missing, the title is localized but Backup and Restore keep their
            // defaults.
            try
            {
                _strName = (string)Application.Current.FindResource("MUI_RecoveryTileTitle");
                _strBackUp = (string)Application.Current.FindResource("MUI_Backup");
                _strRestore = (string)Application.Current.FindResource("MUI_Restore");
            }
            catch (Exception e)
            {
                Log.e("[SWinventory] Get MUI error, Exception:" + e.ToString());
            }
        }

        #endregion
    }
}
