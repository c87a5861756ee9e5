/*
 * Declares Windows API calls for finding the foreground window's process and for attaching to,
 * creating or releasing a console.
 */
using System;
using System.Runtime.InteropServices;

namespace QUALANIX
{
    /// <summary>
    /// Windows API calls used to give automation mode a console.
    /// </summary>
    public static class Win32
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// The id of the process that owns the window is returned through lpdwProcessId.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeConsole();
    }
}
