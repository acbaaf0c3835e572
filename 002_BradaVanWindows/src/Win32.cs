/*
 * Declares Win32 functions called through P/Invoke for global hotkeys, a service control handler,
 * device-change notifications and suspending or resuming threads, with the numeric codes they use.
 * The constants carry the SERVICE_CONTROL_* and DBT_* values from the Windows headers. The two
 * classes lay out device broadcast structures for marshaling. InstallerAction and Theme are plain
 * enums kept alongside.
 */
using System;
using System.Runtime.InteropServices;

namespace BradaVan.Windows
{
    public static class Win32
    {
        /// <summary>
        /// Returns false on failure, and SetLastError lets Marshal.GetLastWin32Error give the
        /// reason. fsModifiers holds modifier flags and vlc a virtual key code. The id is what
        /// UnregisterHotKey takes later.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(nint hWnd, int id, uint fsModifiers, uint vlc);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(nint hWnd, int id);

        // Windows services

        public const int ServiceControlContinue = 3;
        /// <summary>
        /// Control codes that a handler passed to RegisterServiceCtrlHandlerEx receives as its
        /// control argument.
        /// </summary>
        public const int ServiceControlInterrogate = 4;
        public const int ServiceControlNetBindAdd = 7;
        public const int ServiceControlNetBindDisable = 10;
        public const int ServiceControlNetBindEnable = 9;
        public const int ServiceControlNetBindRemove = 8;
        public const int ServiceControlParamChange = 6;
        public const int ServiceControlPause = 2;
        public const int ServiceControlPreShutdown = 15;
        public const int ServiceControlShutdown = 5;
        public const int ServiceControlStop = 1;

        public const int ServiceControlDeviceEvent = 11;
        public const int ServiceControlHardwareProfileChange = 12;
        public const int ServiceControlPowerEvent = 13;
        public const int ServiceControlSessionChange = 14;
        public const int ServiceControlTimeChange = 16;
        public const int ServiceControlTriggerEvent = 32;
        public const int ServiceControlUserModeReboot = 64;

        /// <summary>
        /// Event types that arrive as the type argument with ServiceControlDeviceEvent, or as the
        /// wParam of a WM_DEVICECHANGE message.
        /// </summary>
        public const int DbtConfigChangeCanceled = 0x0019;
        public const int DbtConfigChanged = 0x0018;
        public const int DbtCustomEvent = 0x8006;
        public const int DbtDeviceArrival = 0x8000;
        public const int DbtDeviceQueryRemove = 0x8001;
        public const int DbtDeviceQueryRemoveFailed = 0x8002;
        public const int DbtDeviceRemoveComplete = 0x8004;
        public const int DbtDeviceRemovePending = 0x8003;
        public const int DbtDeviceTypeSpecific = 0x8005;
        public const int DbtDevnodesChanged = 0x0007;
        public const int DbtQueryChangeConfig = 0x0017;
        public const int DbtUserDefined = 0xFFFF;

        public const int DbtDevtypDeviceInterface = 5;
        public const int DeviceNotifyWindowHandle = 0;
        public const int DeviceNotifyServiceHandle = 1;

        /// <summary>
        /// Native code keeps calling this delegate, so the caller must hold a reference to it for
        /// as long as the handler is registered, or the garbage collector may free it.
        /// </summary>
        public delegate int ServiceControlHandlerEx(
            int control,
            int type,
            nint data,
            nint context);

        /// <summary>
        /// Returns a service status handle, or zero on failure.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern nint RegisterServiceCtrlHandlerEx(
            string serviceName,
            ServiceControlHandlerEx callback,
            nint context);

        /// <summary>
        /// flags is DeviceNotifyWindowHandle or DeviceNotifyServiceHandle, telling whether
        /// hRecipient is a window or a service status handle. notificationFilter points to a
        /// structure such as DevBroadcastDeviceInterface.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern nint RegisterDeviceNotification(
            nint hRecipient,
            nint notificationFilter,
            int flags);

        [DllImport("User32.dll", SetLastError = true)]
        public static extern bool UnregisterDeviceNotification(nint Handle);

        /// <summary>
        /// Sequential layout keeps the fields in declared order when marshaled. dbcc_size holds the
        /// structure's size in bytes, and dbcc_devicetype holds a value such as
        /// DbtDevtypDeviceInterface.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DevBroadcastDeviceInterface
        {
            internal int dbcc_size;
            internal int dbcc_devicetype;
            internal int dbcc_reserved;
            internal Guid dbcc_classguid;
            internal int dbcc_name;
        }

        /// <summary>
        /// Header that starts every device broadcast structure; dbch_devicetype tells which
        /// structure it begins.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DevBroadcastHdr
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
        }

        // Process & thread management

        public enum ThreadAccess
        {
            /// <summary>
            /// Access rights for OpenThread, combinable as flags. SUSPEND_RESUME is the right that
            /// SuspendThread and ResumeThread need.
            /// </summary>
            TERMINATE = 0x0001,
            SUSPEND_RESUME = 0x0002,
            GET_CONTEXT = 0x0008,
            SET_CONTEXT = 0x0010,
            SET_INFORMATION = 0x0020,
            QUERY_INFORMATION = 0x0040,
            SET_THREAD_TOKEN = 0x0080,
            IMPERSONATE = 0x0100,
            DIRECT_IMPERSONATION = 0x0200
        }

        /// <summary>
        /// Returns a thread handle, or zero on failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern nint OpenThread(ThreadAccess dwDesiredAccess, bool bInheritHandle, uint dwThreadId);

        /// <summary>
        /// Returns the thread's previous suspend count, or 0xFFFFFFFF on failure. The thread runs
        /// again only once ResumeThread has brought the count back to zero.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint SuspendThread(nint hThread);

        /// <summary>
        /// Returns the previous suspend count, or -1 on failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int ResumeThread(nint hThread);
    }

    public enum InstallerAction
    {
        Uninstall,
        Update,
        Repair,
        Modify
    }

    public enum Theme
    {
        Light,
        Dark
    }
}
