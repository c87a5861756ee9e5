/*
 * Greys out or re-enables the Close command in the system menu of the window behind
 * global._currentWebView, using the Win32 GetSystemMenu and EnableMenuItem functions. Both public
 * methods do nothing when no web view is set.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace QUALANIX.Business
{
    public static class ChangeCloseBtn
    {
        /// <summary>
        /// SC_CLOSE is the system-menu command identifier for Close, and the MF_ values are
        /// EnableMenuItem state flags. None of them includes MF_BYPOSITION, so the identifier is
        /// read as a command rather than a menu position.
        /// </summary>
        internal const int SC_CLOSE = 0xF060;
        internal const int MF_GRAYED = 0x00000001;
        internal const int MF_ENABLED = 0;
        internal const int MF_DISABLED = 0x00000002;

        /// <summary>
        /// Passing Revert as false returns a handle to the window's existing system menu instead of
        /// restoring the default one.
        /// </summary>
        [DllImport("User32.Dll")]
        static extern IntPtr GetSystemMenu(IntPtr HWNDValue, bool Revert);

        [DllImport("User32.Dll")]
        static extern Int32 EnableMenuItem(IntPtr tMenu, int targetItem, int targetStatus);

        public static void EnableCloseBtn()
        {
            if (global._currentWebView != null)
            {
                // Without user32 (Linux) the window keeps its close button.
                try { EnableMenuItem(GetSystemMenu(global._currentWebView.Handle, false), ChangeCloseBtn.SC_CLOSE, ChangeCloseBtn.MF_ENABLED); }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) { }
            }
        }

        public static void DisableCloseBtn()
        {
            if (global._currentWebView != null)
            {
                // Without user32 (Linux) the window keeps its close button.
                try { EnableMenuItem(GetSystemMenu(global._currentWebView.Handle, false), ChangeCloseBtn.SC_CLOSE, ChangeCloseBtn.MF_GRAYED); }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) { }
            }
        }
    } 
}
