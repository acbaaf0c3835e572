/*
 * Walks a process's threads, opening each with suspend/resume access through Win32, suspending or
 * resuming it, then closing the handle; a zero handle ends the walk and leaves the remaining
 * threads as they were.
 */
namespace BradaVan.Windows.Extensions;

using Windows;

using System;
using System.Diagnostics;
using System.Runtime.Versioning;

/// <summary>
/// Process extensions
/// </summary>
[SupportedOSPlatform("windows")]
public static class ProcessExtensions
{
    /// <summary>
    /// Suspend a process
    /// </summary>
    public static void Suspend(this Process process)
    {
        foreach (ProcessThread pThread in process.Threads)
        {
            var pOpenThread = Win32.OpenThread(Win32.ThreadAccess.SUSPEND_RESUME, false, (uint)pThread.Id);

            // A zero handle stops the whole loop, so threads after this one are not suspended.
            if (pOpenThread == IntPtr.Zero)
                break;

            Win32.SuspendThread(pOpenThread);
            // Closing here releases the handle opened on this pass.
            Win32.CloseHandle(pOpenThread);
        }
    }

    /// <summary>
    /// Resume a process
    /// </summary>
    public static void Resume(this Process process)
    {
        foreach (ProcessThread pThread in process.Threads)
        {
            var pOpenThread = Win32.OpenThread(Win32.ThreadAccess.SUSPEND_RESUME, false, (uint)pThread.Id);

            // As in Suspend, a zero handle ends the loop, so later threads stay suspended.
            if (pOpenThread == IntPtr.Zero)
                break;

            Win32.ResumeThread(pOpenThread);
            Win32.CloseHandle(pOpenThread);
        }
    }
}
