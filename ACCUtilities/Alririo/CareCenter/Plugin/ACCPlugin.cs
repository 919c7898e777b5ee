using System;
using System.Collections.Generic;

namespace Alririo.CareCenter.Plugin
{
    public delegate void PluginEventTypeHandler(object sender, PluginEventArgs e);

    public class PluginEventArgs : EventArgs
    {
    }

    /// <summary>
    /// What a plug-in calls on the main window, e.g. to go back to the main screen.
    /// </summary>
    public interface IACCPluginUser
    {
        void RestoreUI();
    }

    /// <summary>
    /// Base of the main window's plug-ins: each gives a name, a type, its tiles for the board and
    /// the page the main window shows when its tile or title button is clicked.
    /// </summary>
    public abstract class ACCPlugin
    {
        /// <summary>
        /// The boards and the title row each name the plug-ins in their own words; the names of
        /// one plug-in share one value. The value order sets the title row's slide direction.
        /// </summary>
        public enum PluginType
        {
            MySystem = 0, eSystem = MySystem,
            CHECKUP = 1, PC_Checkup = CHECKUP, Checkup = CHECKUP, eQMI = CHECKUP,
            TuneUp = 2, TUNEUP = TuneUp, Tuneup = TuneUp, eHelp = TuneUp,
            Update = 3, UPDATE = Update, eUpdate = Update,
            Support = 4, SUPPORT = Support, eSupport = Support,
            OEMTILE = 5,
            eSusi = 6,
            eQA = 7,
            esbmanager = 8,
            ControlPanel = 10, CONTROLPANEL = ControlPanel,
            SoftwareAssembler = 11, SOFTWAREASSEMBLER = SoftwareAssembler,
            AOMAgent = 12,
            RecoveryManagement = 13, eRECOVERY = RecoveryManagement, eRecovery = RecoveryManagement,
            HWMonitoring = 14, Monitoring = HWMonitoring
        }

        public enum TileSize
        {
            eMiddle,
            eBig,
            W232H352,
            W232H232,
            W352H112,
            W232H112,
            W112H112,
            User
        }

        /// <summary>
        /// A consumer machine runs Care Center (ACC) and a commercial one Control Center (ACtC).
        /// </summary>
        public enum ModelType
        {
            Consumer = 0, ConsumerModel = Consumer, ACC = Consumer,
            Commercial = 1, CommercialModel = Commercial, ACtC = Commercial,
            TABLET,
            Normal,
            BW,
            NB,
            DT
        }

        public delegate void SpecialReloadUI(PluginType type);

        /// <summary>Raised by a plug-in whose tile must be rebuilt.</summary>
        public event PluginEventTypeHandler PluginEvent;

        public event SpecialReloadUI _reloadEvent;

        /// <summary>False for a plug-in whose tile opens no page.</summary>
        public bool bHasPage = true;

        public abstract string GetName();

        public abstract PluginType GetPluginType();

        public virtual bool SupportEnvironment()
        {
            return true;
        }

        public virtual object GetUITile(TileSize tileSize)
        {
            return null;
        }

        /// <summary>The tiles the board shows for this plug-in; more than one rotate.</summary>
        public virtual List<object> GetUITiles(TileSize tileSize)
        {
            object tile = GetUITile(tileSize);
            return tile == null ? new List<object>() : new List<object> { tile };
        }

        public virtual object GetUIComponent(string parameter = "")
        {
            return null;
        }

        /// <summary>Shows the page of the tile that was clicked, for a plug-in with several tiles.</summary>
        public virtual void ChagePluginPage(int index)
        {
        }

        /// <summary>The main window hands itself to the plug-in before it shows the plug-in's page.</summary>
        public virtual void SetPluginUser(IACCPluginUser pluginUser)
        {
        }

        public virtual void Release()
        {
        }
    }
}
