/*
 * Handles CefSharp context menu requests by returning false for each one.
 */
using CefSharp;

namespace QUALANIX.WebInterface.WebViewport
{
    internal class CustomMenuHandler : IMenuHandler
    {
        public bool OnBeforeContextMenu(IWebBrowser browser, IContextMenuParams parameters)
        {

            return false;
        }

    }
}
