/*
 * Builds the localized notification and title strings that the tune-up features use, and declares
 * the few Shell32 COM interfaces needed to walk shell folder items. StringTable reads its texts
 * from the WPF application's resource dictionary and fills in the brand and product names.
 * Instance must therefore not be read before Application.Current and its resources exist. The
 * Shell32 interfaces are embedded type identifiers whose GUIDs and DispIds bind calls to the
 * shell's own automation objects. FolderItems is enumerated through a marshaler that turns the
 * shell's enumerator into an IEnumerator for foreach.
 */
using Alririo.CareCenter.ACCUtilities;
using Shell32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Resources;

namespace VellaTo
{
    public class StringTable
    {
        private static StringTable _instance;

        /// <summary>
        /// The instance is created lazily on first read, with no lock. Later reads return the same
        /// object, whose strings stay fixed from then on.
        /// </summary>
        public static StringTable Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new StringTable();
                }
                return _instance;
            }
        }
        /// <summary>
        /// These public fields are filled once in the constructor. A resource key that is missing
        /// or not a string leaves its field null, because "as String" yields null.
        /// </summary>
        public string _NotifyTitle = string.Empty;
        public string _AutoPerformanceWarning = string.Empty;
        public string _SmartTuneTitleWithProductName = string.Empty;
        public string _SmartTuneTitleWithoutProductName = string.Empty;
        public string _ProductName = string.Empty;
		public string _Notify_DJFLackSpace = string.Empty;
        public string _SmartTune_DJFStart = string.Empty;
        public string _SmartTune_DJFDone = string.Empty;
        public string _SmartTune_DJFRecyclebin = string.Empty;
        public string _SmartTune_DJFBrowserCache = string.Empty;
        public string _SmartTune_DJFTemporaryFile = string.Empty;
        public string _Notify_DD_fragment = string.Empty;
        public string _SmartTune_DD_Start = string.Empty;
        public string _SmartTune_DD_Done = string.Empty;
        public string _SmartTune_DD_Cancel = string.Empty;
        public string _NotifySApp = string.Empty;
        public string _NotifyCDLackSpace = string.Empty;

        private StringTable()
        {
            _ProductName = "Care Center";
            // Commercial models use a different product name; the model string is lower-cased
            // first, so its casing does not matter.
            if (CheckEnvironment.Instance.CheckModelTypeStr().ToLowerInvariant().Equals("commercial")) _ProductName = "ControlCenter";
            // Here _NotifyTitle holds only the brand plus the product name. The substitutions
            // below rely on that form, and the warning is appended only at the end.
            _NotifyTitle = EnvironmentHelper._Instance.GetCurrentBrandName() + " " + _ProductName;
            _AutoPerformanceWarning = Application.Current.Resources["MUI_Auto_Performance_Warning"] as String;
            _SmartTuneTitleWithProductName = Application.Current.Resources["MUI_SmartTune_Title"] as String;
            // The placeholder is removed with its trailing space first, then bare, so "%Product
            // name% Title" becomes "Title" rather than " Title".
            _SmartTuneTitleWithoutProductName = _SmartTuneTitleWithProductName.Replace("%Product name% ", "");
            _SmartTuneTitleWithoutProductName = _SmartTuneTitleWithoutProductName.Replace("%Product name%", "");
            // This must run after the two removals above, because it overwrites the placeholder
            // they look for. For example, "%Product name% Title" becomes the brand, the product
            // name, then "Title".
            _SmartTuneTitleWithProductName = _SmartTuneTitleWithProductName.Replace("%Product name%", _NotifyTitle);
            _Notify_DJFLackSpace = Application.Current.Resources["MUI_Notify_DJFLackSpace"] as String;
            _SmartTune_DJFStart = Application.Current.Resources["MUI_SmartTune_DJFStart"] as String;
            _SmartTune_DJFStart = _SmartTune_DJFStart.Replace("%Application%", _NotifyTitle);
            _SmartTune_DJFDone = Application.Current.Resources["MUI_SmartTune_DJFDone"] as String;
            _SmartTune_DJFRecyclebin = Application.Current.Resources["MUI_TrashBin"] as String;
            _SmartTune_DJFBrowserCache = Application.Current.Resources["MUI_BrowserCache"] as String;
            _SmartTune_DJFTemporaryFile = Application.Current.Resources["MUI_TemporarilyFiles"] as String;
            _Notify_DD_fragment = Application.Current.Resources["MUI_Notify_DD_fragment"] as String;
            _SmartTune_DD_Start = Application.Current.Resources["MUI_SmartTune_DD_Start"] as String;
            _SmartTune_DD_Done = Application.Current.Resources["MUI_SmartTune_DD_Done"] as String;
            _NotifySApp = Application.Current.Resources["MUI_NotifySApp"] as String;
            _NotifyCDLackSpace = Application.Current.Resources["MUI_NotifyCDLackSpace"] as String;
            // This runs last, so the titles and the start message above get only the brand and
            // product name, while the notification title also carries the performance warning.
            _NotifyTitle = _NotifyTitle + " " + _AutoPerformanceWarning;
        }
    }
}


namespace Shell32
{
    /// <summary>
    /// Embedded COM type for the shell's Folder. The GUID and DispIds must match the shell's
    /// dispatch interface. Only the members used here are declared, so these are dispatch
    /// interfaces: each call goes by its DispId, not by a vtable slot.
    /// </summary>
    [ComImport]
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [DefaultMember("Title")]
    public interface Folder
    {
        /// <summary>
        /// DispId 0 is the default member, matching DefaultMember("Title").
        /// </summary>
        [DispId(0)]
        string Title
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Returns the folder's contents as FolderItems, which can then be enumerated with foreach.
        /// </summary>
        [DispId(1610743812)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItems Items();
    }
    /// <summary>
    /// A single item of a folder; only its Name is declared, readable and writable.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [DefaultMember("Name")]
    [Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItem
    {
        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

    }
    /// <summary>
    /// Extends FolderItem with Path and IsFolder. Name is declared again with the same DispId so it
    /// can be reached through this interface.
    /// </summary>
    [TypeIdentifier]
    [DefaultMember("Name")]
    [ComImport]
    [Guid("EDC817AA-92B8-11D1-B075-00C04FC33AA5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItem2 : FolderItem
    {
        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1610743812)]
        string Path
        {
            [DispId(1610743812)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Lets callers tell folders apart from other items while walking a folder's items.
        /// </summary>
        [DispId(1610743816)]
        bool IsFolder
        {
            [DispId(1610743816)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

    }
    [ComImport]
    [TypeIdentifier]
    [Guid("744129E0-CBE5-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItems : System.Collections.IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard COM enumerator member; the custom marshaler wraps the returned
        /// IEnumVARIANT as an IEnumerator.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
}
