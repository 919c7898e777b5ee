/*
 * Watches for device arrival and removal through Win32 device notifications and raises
 * DevicesChangeEvent, which carries no detail about the device. DeviceChangeDetector registers a
 * window handle with RegisterDeviceNotification. That handle belongs either to a form the caller
 * supplies or to a hidden MonitorForm whose handle is created on the thread of the application's
 * first open form. MonitorForm's WndProc forwards every message to ParserWinProcMessage, which
 * keeps only arrival and remove-complete notices for device interfaces and fires the event. The
 * registration handle is kept in a field and released by the finalizer.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DiagnosticPlugin
{
    public delegate void DeviceChangeEventHandler(object sender, EventArgs e);

    public class DeviceChangeDetector
    {
        /// <summary>
        /// Held here so the hidden form stays reachable, and keeps getting the notifications
        /// registered against its handle, for as long as the detector lives.
        /// </summary>
        private MonitorForm _MonitorWinProc;

        private IntPtr deviceEventHandle;

        /// <summary>
        /// Set only when registration went through AppThreadRegister with the hidden form;
        /// ParserWinProcMessage then raises the event on a new thread instead of inside the UI
        /// thread's message handling.
        /// </summary>
        bool _bFlag_AppUIThreadRegister;




        public event DeviceChangeEventHandler DevicesChangeEvent;





        /// <summary>
        /// With a null form the detector makes its own MonitorForm, which forwards messages back
        /// here. A form passed in must call ParserWinProcMessage from its own WndProc for
        /// DevicesChangeEvent to fire. Guid.Empty asks for every device interface class.
        /// </summary>
        public DeviceChangeDetector(Guid Target_DeviceGuid, System.Windows.Forms.Form _WinForm)
        {
            if (_WinForm == null)
            {
                _MonitorWinProc = new MonitorForm(this);
                AppThreadRegister(_MonitorWinProc, Target_DeviceGuid);
            }
            else
            {
                RegisterForDeviceChange(_WinForm, Target_DeviceGuid);
            }
        }

        /// <summary>
        /// UnRegisterDeviceChange is private, so this finalizer is the only place the notification
        /// handle is released.
        /// </summary>
        ~DeviceChangeDetector()
        {
            UnRegisterDeviceChange();
        }

        //Register again by the UI thread.
        void AppThreadRegister(System.Windows.Forms.Form _WinForm, Guid _DevClassGuid)
        {
            // Reading a form's Handle creates the window on the calling thread, and a window
            // receives messages only through that thread's message loop. The hidden form is
            // therefore registered on the thread that owns the first open form. With no open form
            // nothing is registered and no events arrive.
            if (Application.OpenForms.Count > 0)
            {
                if (Application.OpenForms[0].InvokeRequired)
                {
                    // Invoke blocks until the UI thread has run the recursive call, where
                    // InvokeRequired is false and registration proceeds; the return stops this
                    // thread from registering a second time.
                    Application.OpenForms[0].Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        AppThreadRegister(_WinForm, _DevClassGuid);
                    }));
                    return;
                }
                _bFlag_AppUIThreadRegister = true;
                RegisterForDeviceChange(_WinForm, _DevClassGuid);
            }
            else
            {
                LogDebug.Log.e("[DeviceChangeDetector] AppThreadRegister(): No Main Form can provide UI thread to register device notification!");
            }
        }

        bool RegisterForDeviceChange(Form _WinForm, Guid _DevClassGuid)
        {
            LogDebug.Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): To register device notification => DeviceGuid = " + _DevClassGuid.ToString());
            bool bRet = true;
            try
            {
                Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE();
                IntPtr devBroadcastDeviceInterfaceBuffer = new IntPtr();

                int StructSize = Marshal.SizeOf(devBroadcastDeviceInterface);

                devBroadcastDeviceInterface.dbcc_size = StructSize;
                devBroadcastDeviceInterface.dbcc_devicetype = Win32Wrapper.DBT_DEVTYP_DEVICEINTERFACE;
                devBroadcastDeviceInterface.dbcc_classguid = _DevClassGuid;

                // The filter structure is copied to unmanaged memory only for the registration
                // call and is freed right after it.
                devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(StructSize);
                Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);

                // With Guid.Empty, DEVICE_NOTIFY_ALL_INTERFACE_CLASSES makes the registration
                // cover every interface class; otherwise only the class in dbcc_classguid is
                // reported.
                if (_DevClassGuid != Guid.Empty)
                {
                    deviceEventHandle = Win32Wrapper.RegisterDeviceNotification(_WinForm.Handle, devBroadcastDeviceInterfaceBuffer, Win32Wrapper.DEVICE_NOTIFY_WINDOW_HANDLE);
                }
                else
                {
                    deviceEventHandle = Win32Wrapper.RegisterDeviceNotification(_WinForm.Handle, devBroadcastDeviceInterfaceBuffer, Win32Wrapper.DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
                }

                bRet = deviceEventHandle != IntPtr.Zero;
                if (!bRet)
                {
                    long nErrCode = 0;
                    nErrCode = Marshal.GetLastWin32Error();
                    LogDebug.Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): Failed to register device notification => ErrorCode = 0x" + nErrCode.ToString("X"));
                }

                Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
            }
            catch (Exception E)
            {
                LogDebug.Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): Exception => " + E.ToString());
                bRet = false;
            }

            return bRet;
        }




        private void UnRegisterDeviceChange()
        {
            try
            {
                if (deviceEventHandle != IntPtr.Zero)
                {
                    if (!(Win32Wrapper.UnregisterDeviceNotification(deviceEventHandle)))
                    {
                        long nErrCode = 0;
                        nErrCode = Marshal.GetLastWin32Error();
                        LogDebug.Log.e("[DeviceChangeDetector] UnRegisterDeviceChange(): Failed to UnRegister => ErrorCode = 0x" + nErrCode.ToString("X"));
                    }
                }
                // Cleared even when unregistering fails, so a later call does nothing.
                deviceEventHandle = IntPtr.Zero;
            }
            catch (Exception E)
            {
                LogDebug.Log.e("[DeviceChangeDetector] UnRegisterDeviceChange(): Exception => " + E.ToString());
            }
        }




        /// <summary>
        /// For arrival and remove-complete, LParam points to a broadcast header whose device-type
        /// field sits at byte offset 4, after the size field; only device-interface notices go on.
        /// Other device types and other WParam values are ignored.
        /// </summary>
        public void ParserWinProcMessage(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == Win32Wrapper.WM_DEVICECHANGE)
            {
                IntPtr WParam = m.WParam;
                switch (WParam.ToInt32())
                {
                    //DBT_DEVICEARRIVAL
                    case 0x8000:
                        if (Marshal.ReadInt32(m.LParam, 4) == Win32Wrapper.DBT_DEVTYP_DEVICEINTERFACE)
                        {
                            // For the hidden form, each notice starts a fresh thread, so a handler
                            // that enumerates devices again doesn't stall the window's message
                            // loop. For a caller's form, handlers run synchronously on that form's
                            // thread.
                            if (_bFlag_AppUIThreadRegister)
                            {
                                System.Threading.Thread _TriggerDeviceChangeEvent = new System.Threading.Thread(Thread_TriggerDeviceChangeEvent);
                                _TriggerDeviceChangeEvent.Start();
                            }
                            else
                            {
                                Thread_TriggerDeviceChangeEvent();
                            }
                        }
                        break;

                    //DBT_DEVICEREMOVECOMPLETE
                    case 0x8004:
                        if (Marshal.ReadInt32(m.LParam, 4) == Win32Wrapper.DBT_DEVTYP_DEVICEINTERFACE)
                        {
                            if (_bFlag_AppUIThreadRegister)
                            {
                                System.Threading.Thread _TriggerDeviceChangeEvent = new System.Threading.Thread(Thread_TriggerDeviceChangeEvent);
                                _TriggerDeviceChangeEvent.Start();
                            }
                            else
                            {
                                Thread_TriggerDeviceChangeEvent();
                            }
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        void Thread_TriggerDeviceChangeEvent()
        {
            // With no subscribers the notification is dropped. The event carries no detail about
            // which device changed, so handlers must enumerate devices again. It is read once, so
            // a handler leaving on another thread can't make it null in between.
            DeviceChangeEventHandler devicesChangeEvent = DevicesChangeEvent;
            if (devicesChangeEvent != null)
            {
                devicesChangeEvent(this, EventArgs.Empty);
            }
        }
    }






    /// <summary>
    /// Never shown; only its handle serves as the notification target, and its WndProc feeds the
    /// detector.
    /// </summary>
    public class MonitorForm : System.Windows.Forms.Form
    {
        private DeviceChangeDetector _DeviceChangeObj;



        public MonitorForm(DeviceChangeDetector obj)
        {
            this.InitializeComponent();

            _DeviceChangeObj = obj;
        }

        /// <summary>
        /// Exceptions from parsing are logged and swallowed, so base.WndProc still runs and the
        /// message gets its default handling.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            try
            {
                if (_DeviceChangeObj != null)
                {
                    _DeviceChangeObj.ParserWinProcMessage(ref m);
                }
            }
            catch (Exception E)
            {
                LogDebug.Log.e("[MonitorForm] WndProc(): Exception => " + E.ToString());
            }
            base.WndProc(ref m);
        }



        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "MonitorForm";
        }
    }
}
