/*
 * Wraps one Inspector together with the command bar and the COM items that belong to it. The
 * caller passes in the list, and both the constructor and the close handler work on that same
 * list. On Close, the bar and the inspector join the list so a single loop releases everything,
 * and the caller's list ends up empty.
 */
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace _AlnoDor_Microsoft_Outlook_Addin
{
    /// <summary>
    /// Holds a contact inspector with its ClickToDial bar and items until the window closes, then
    /// releases them and raises OnClose. A contact without numbers gets the "no phones" button.
    /// </summary>
    public class OutlookInspector
    {
        public delegate void OnCloseEventHandler(OutlookInspector outlookInspector);
        public event OnCloseEventHandler OnClose;
        private Inspector inspector;
        private CommandBar commandBar;
        private ArrayList activeItemList;

        public OutlookInspector(Inspector inspector, CommandBar commandBar, ArrayList activeItemList)
        {
            this.inspector = inspector;
            this.commandBar = commandBar;
            this.activeItemList = activeItemList;
            if (activeItemList.Count == 0)
            {
                // This call receives the same list, so whatever it adds there is released along
                // with the rest when the window closes.
                ThisApplication.AddNoClickToDialToInspector(activeItemList, commandBar);
            }
            ((InspectorEvents_10_Event)inspector).Close += new InspectorEvents_10_CloseEventHandler(inspector_Close);
        }

        private void inspector_Close()
        {
            ((InspectorEvents_10_Event)inspector).Close -= new InspectorEvents_10_CloseEventHandler(inspector_Close);
            // Appending the bar and the inspector lets the loop below release them the same way as
            // every item. The IsComObject check skips entries that are not COM objects.
            activeItemList.Add(commandBar);
            activeItemList.Add(inspector);
            foreach (object item in activeItemList)
            {
                if (Marshal.IsComObject(item))
                {
                    Marshal.ReleaseComObject(item);
                }
            }
            activeItemList.Clear();
            if (OnClose != null)
            {
                OnClose(this);
            }
        }
    }
}
