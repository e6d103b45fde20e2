/*
 * Wraps one Explorer until its window closes. The constructor subscribes to Close, and the handler
 * then unsubscribes, releases the COM reference, clears the field and raises OnClose last, so
 * listeners get a wrapper that no longer holds the window.
 */
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace _AlnoDor_Microsoft_Outlook_Addin
{
    /// <summary>
    /// Holds an explorer window until it closes, then releases it and raises OnClose.
    /// </summary>
    public class OutlookExplorer
    {
        public delegate void OnCloseEventHandler(OutlookExplorer outlookExplorer);
        public event OnCloseEventHandler OnClose;
        private Explorer explorer;

        public OutlookExplorer(Explorer explorer)
        {
            this.explorer = explorer;
            ((ExplorerEvents_10_Event)explorer).Close += new ExplorerEvents_10_CloseEventHandler(explorer_Close);
        }

        /// <summary>
        /// The handler is removed through the cast COM object before that object is released,
        /// because it can no longer be used once it has been released.
        /// </summary>
        private void explorer_Close()
        {
            ((ExplorerEvents_10_Event)explorer).Close -= new ExplorerEvents_10_CloseEventHandler(explorer_Close);
            if (Marshal.IsComObject(explorer))
            {
                Marshal.ReleaseComObject(explorer);
            }
            explorer = null;
            if (OnClose != null)
            {
                OnClose(this);
            }
        }
    }
}
