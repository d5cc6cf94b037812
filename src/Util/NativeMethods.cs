/*
 * Declares the Windows advapi32 call that reports changes to a registry key, optionally by
 * signalling an event handle.
 */
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

namespace SolmeRio.Util
{
    static class NativeMethods
    {
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegNotifyChangeKeyValue(SafeRegistryHandle hKey, bool bWatchSubtree,
            int dwNotifyFilter, SafeWaitHandle hEvent, bool fAsynchronous);
    }
}
