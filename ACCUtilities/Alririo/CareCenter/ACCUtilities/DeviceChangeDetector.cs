/*
 * Watches for devices of one interface class being plugged in or removed, and raises
 * DevicesChangeEvent for each such change. The constructor registers a window-handle notification
 * against the WPF main window and adds ParserWinProcMessageWPF as a hook on that window, so
 * WM_DEVICECHANGE messages reach it. The hook passes on only device-interface arrivals and
 * removals and fires the event, by default on a new thread. The notification handle and the
 * HwndSource are the state shared between registration and Release, and Release must be called to
 * undo both.
 */
using DiagnosticPlugin;
using LogDebug;
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace Alririo.CareCenter.ACCUtilities
{
    public class DeviceChangeDetector
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        //Class Constructor
        public DeviceChangeDetector(Guid Target_DeviceGuid)
        {
            // Registration runs here and reads Application.Current.MainWindow, so construct this
            // on the UI thread once the main window has a handle. A failed registration is only
            // logged.
            _bFlag_AppUIThreadRegister = true; //Default set true
            RegisterForDeviceChange(Target_DeviceGuid);
        }
        /// <summary>
        /// Call this before dropping the instance. It cancels the OS notification and removes the
        /// window hook added at registration.
        /// </summary>
        public void Release()
        {
            UnRegisterDeviceChange();
        }

        #region  WPF - Register for device notification
        //WPF - Register for device notification
        private bool RegisterForDeviceChange(Guid _DevClassGuid)
        {
            Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): To register device notification => DeviceGuid = "
            + _DevClassGuid.ToString());

            bool bRet = true;
            IntPtr pDevBroadcast = IntPtr.Zero;

            try
            {
                // This is the filter for RegisterDeviceNotification. dbcc_size must equal the
                // marshalled size, and the type field selects device-interface events for the
                // class in dbcc_classguid.
                Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE _devBroadcast = new Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE() { };
                int iDevBroadcastSize = Marshal.SizeOf(_devBroadcast);
                _devBroadcast.dbcc_size = iDevBroadcastSize;
                _devBroadcast.dbcc_devicetype = (int)Win32Wrapper.DBT_WPF.DBT_DEVTYP_DEVICEINTERFACE;
                _devBroadcast.dbcc_classguid = _DevClassGuid;

                // If an exception comes before this line, pDevBroadcast is still IntPtr.Zero,
                // which FreeHGlobal in the finally block accepts without effect.
                pDevBroadcast = Marshal.AllocHGlobal(iDevBroadcastSize);
                // The buffer is only read during the registration call, so freeing it afterwards
                // is fine.
                Marshal.StructureToPtr(_devBroadcast, pDevBroadcast, true);

                //WPF HWND handle
                _HwndSource = PresentationSource.FromVisual(Application.Current.MainWindow) as HwndSource;
                // FromVisual yields null while the main window has no presentation source. AddHook
                // then throws, and the catch logs it and returns false.
                _HwndSource.AddHook(ParserWinProcMessageWPF);

                //Register Target Device Event.
                if (_DevClassGuid != Guid.Empty)
                {
                    deviceEventHandle = Win32Wrapper.RegisterDeviceNotification(_HwndSource.Handle, pDevBroadcast,
                                                                                Win32Wrapper.WPF_DEVICE_NOTIFY.DEVICE_NOTIFY_WINDOW_HANDLE);
                }
                else
                {
                    // Guid.Empty asks for every device-interface class: with
                    // DEVICE_NOTIFY_ALL_INTERFACE_CLASSES, Windows ignores dbcc_classguid.
                    deviceEventHandle = Win32Wrapper.RegisterDeviceNotification(_HwndSource.Handle, pDevBroadcast,
                                                                                Win32Wrapper.WPF_DEVICE_NOTIFY.DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
                }

                // A non-zero handle means success, and it is kept for UnregisterDeviceNotification
                // in Release.
                bRet = deviceEventHandle != IntPtr.Zero;

                if (!bRet)
                {
                    long ret = 0;
                    ret = Marshal.GetLastWin32Error();
                    Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): Failed to register device notification => ErrorCode = 0x"
                    + ret.ToString("X"));
                }
            }
            catch (Exception e)
            {
                Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): Exception => " + e.ToString());
                bRet = false;
            }
            finally
            {
                //Free pDevBroadcast
                Marshal.FreeHGlobal(pDevBroadcast);
            }

            return bRet;
        }
        #endregion

        #region UnRegister Device Event.
        //UnRegister Device Event.
        private void UnRegisterDeviceChange()
        {
            try
            {
                if (deviceEventHandle != IntPtr.Zero)
                {
                    bool IsDeviceNotify = Win32Wrapper.UnregisterDeviceNotification(deviceEventHandle);

                    if (!IsDeviceNotify)
                    {
                        long ret = 0;
                        ret = Marshal.GetLastWin32Error();
                        Log.e("[DeviceChangeDetector] UnRegisterDeviceChange(): Failed to UnRegister => ErrorCode = 0x" + ret.ToString("X"));
                    }
                }

                // Cleared even if unregistering failed, so a second Release never passes the same
                // handle again.
                deviceEventHandle = IntPtr.Zero;

                // The hook comes off the window it was added to.
                if (_HwndSource != null)
                {
                    // RemoveHook matches delegates by equality, and a new delegate for the same
                    // method on the same instance is equal, so this removes the one added at
                    // registration.
                    _HwndSource.RemoveHook(ParserWinProcMessageWPF);
                    _HwndSource = null;
                }
            }
            catch (Exception e)
            {
                Log.e("[DeviceChangeDetector] UnRegisterDeviceChange(): Exception => " + e.ToString());
            }
        }
        #endregion

        #region  WPF - Hooks Win32 Message (WM_DEVICECHANGE)
        //handled : true , the message is processed
        //handled : false, the message is not processed and pass to next class or function
        public IntPtr ParserWinProcMessageWPF(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Left false on every path, so WPF and other hooks still see each message.
            handled = false;

            if (msg == WM_DEVICECHANGE)
            {
                Log.i("[ACCUtilities] {ParserWinProcMessageWPF WM_DEVICECHANGE} entering");
                switch (wParam.ToInt32())
                {
                    // Event for PlugIn new USB device
                    case DBT_DEVICEARRIVAL:
                        // lParam points to a DEV_BROADCAST_HDR. Offset 4 skips the 32-bit
                        // dbch_size and reads dbch_devicetype, and only device-interface events go
                        // on.
                        int iDeviceType1 = Marshal.ReadInt32(lParam, 4);

                        if (iDeviceType1 == (int)Win32Wrapper.DBT_WPF.DBT_DEVTYP_DEVICEINTERFACE)
                        {
                            // Device arrival detected.
                            if (_bFlag_AppUIThreadRegister)
                            {
                                // A new thread per notification keeps subscribers out of the
                                // window procedure. They therefore do not run on the UI thread and
                                // need the dispatcher for UI work.
                                Thread thread_TriggerEvt = new Thread(new ThreadStart(Thread_TriggerDeviceChangeEvent));
                                thread_TriggerEvt.Start();
                            }
                            else
                            {
                                Thread_TriggerDeviceChangeEvent();
                            }
                        }
                        break;
                    // Event for Plug out USB device
                    case DBT_DEVICEREMOVECOMPLETE:
                        // Removal raises the same event with EventArgs.Empty as arrival, so
                        // subscribers cannot tell the two apart and must re-check devices
                        // themselves.
                        int iDeviceType2 = Marshal.ReadInt32(lParam, 4);

                        if (iDeviceType2 == (int)Win32Wrapper.DBT_WPF.DBT_DEVTYP_DEVICEINTERFACE)
                        {
                            // Device remove detected.
                            if (_bFlag_AppUIThreadRegister)
                            {
                                Thread thread_TriggerEvt = new Thread(new ThreadStart(Thread_TriggerDeviceChangeEvent));
                                thread_TriggerEvt.Start();
                            }
                            else
                            {
                                Thread_TriggerDeviceChangeEvent();
                            }
                        }
                        break;
                }
            }
            return IntPtr.Zero;
        }
        #endregion

        private void Thread_TriggerDeviceChangeEvent()
        {
            // Read once, so a subscriber leaving on another thread can't make it null in between.
            DeviceChangeEventHandler devicesChangeEvent = this.DevicesChangeEvent;
            if (devicesChangeEvent != null)
            {
                Log.i("[ACCUtilities] {Thread_TriggerDeviceChangeEvent} is triggered");
                devicesChangeEvent(this, EventArgs.Empty);
            }
        }

        public event DeviceChangeEventHandler DevicesChangeEvent;

        private IntPtr deviceEventHandle = IntPtr.Zero;
        private HwndSource _HwndSource;
        /// <summary>
        /// True raises the event on a new thread per notification; false raises it synchronously on
        /// the window thread.
        /// </summary>
        private bool _bFlag_AppUIThreadRegister;
    }
}
