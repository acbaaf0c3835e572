/*
 * Binds Windows kernel calls that open, suspend, resume and close a thread by ID, plus a shell
 * call that announces a change to file associations.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace BradaVan.Windows;

[SupportedOSPlatform("Windows")]
internal static class Win32 {
    /// <summary>
    /// Each value is a single bit, so several can be OR-ed into OpenThread's access mask;
    /// suspending and resuming need SUSPEND_RESUME.
    /// </summary>
    internal enum ThreadAccess {
        TERMINATE = (0x0001),
        SUSPEND_RESUME = (0x0002),
        GET_CONTEXT = (0x0008),
        SET_CONTEXT = (0x0010),
        SET_INFORMATION = (0x0020),
        QUERY_INFORMATION = (0x0040),
        SET_THREAD_TOKEN = (0x0080),
        IMPERSONATE = (0x0100),
        DIRECT_IMPERSONATION = (0x0200)
    }

    [DllImport("Kernel32.dll", SetLastError = true)]
    internal static extern IntPtr OpenThread(ThreadAccess dwDesiredAccess, bool bInheritHandle, uint dwThreadId);

    /// <summary>
    /// Suspend and resume return the previous suspend count; a thread runs again only when its
    /// count falls back to zero.
    /// </summary>
    [DllImport("Kernel32.dll", SetLastError = true)]
    internal static extern uint SuspendThread(IntPtr hThread);

    [DllImport("Kernel32.dll", SetLastError = true)]
    internal static extern int ResumeThread(IntPtr hThread);

    [DllImport("Kernel32.dll", SetLastError = true)]
    internal static extern bool CloseHandle(IntPtr hObject);

    [DllImport("Shell32.dll")]
    internal static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);

    internal const int
        SHCNE_ASSOCCHANGED = 0x08000000,
        SHCNF_IDLIST = 0;
}
