// Stand-in for Outlook (Microsoft.Office.Interop.Outlook), not the real host: one in-memory store
// with a contact folder, an open main window, inspectors and contacts; only the types and
// members the Outlook add-in and its example host call.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem, olContactItem }

    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void InspectorEvents_10_CloseEventHandler();

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_CloseEventHandler Close;
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public class Application
    {
        public Explorers Explorers { get; } = new Explorers();
        public Inspectors Inspectors { get; } = new Inspectors();
        public NameSpace Session { get; } = new NameSpace();

        /// <summary>
        /// ItemType is ignored and a ContactItem is always returned, even for olMailItem, where
        /// Outlook returns a MailItem.
        /// </summary>
        public object CreateItem(OlItemType ItemType)
        {
            return new ContactItem { Application = this };
        }
    }

    public class Explorers : IEnumerable
    {
        // Outlook starts with its main window open.
        private List<Explorer> explorers = new List<Explorer> { new Explorer() };
        /// <summary>
        /// Never raised in this stub, whereas Outlook raises it when a new explorer window opens.
        /// </summary>
        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        public IEnumerator GetEnumerator() { return explorers.GetEnumerator(); }
    }

    public class Explorer : ExplorerEvents_10_Event
    {
        /// <summary>
        /// Never raised here, unlike Outlook, which raises Close when the explorer window closes.
        /// </summary>
        public event ExplorerEvents_10_CloseEventHandler Close;
    }

    public class Inspectors
    {
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public Inspector Add(object Item)
        {
            Inspector inspector = new Inspector { CurrentItem = Item };
            if (NewInspector != null)
                NewInspector(inspector);
            return inspector;
        }
    }

    public class Inspector : InspectorEvents_10_Event
    {
        public object CurrentItem { get; internal set; }
        public CommandBars CommandBars { get; } = new CommandBars();
        /// <summary>
        /// Never raised here, unlike Outlook, which raises Close when the inspector window closes.
        /// </summary>
        public event InspectorEvents_10_CloseEventHandler Close;
    }

    public class NameSpace
    {
        public Folders Folders { get; } = new Folders();
        internal MAPIFolder contacts;

        internal NameSpace()
        {
            string storeId = Guid.NewGuid().ToString("N");
            MAPIFolder store = new MAPIFolder("\\\\Personal Folders", storeId, OlItemType.olMailItem);
            contacts = new MAPIFolder(store.FolderPath + "\\Contacts", storeId, OlItemType.olContactItem);
            store.Folders.folders.Add(contacts);
            Folders.folders.Add(store);
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore)
        {
            return Find(Folders, EntryIDFolder, (string)EntryIDStore) ?? throw new ArgumentException("No folder " + EntryIDFolder);
        }

        private static MAPIFolder Find(Folders folders, string entryId, string storeId)
        {
            foreach (MAPIFolder folder in folders)
            {
                MAPIFolder found = folder.EntryID == entryId && folder.StoreID == storeId ? folder : Find(folder.Folders, entryId, storeId);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class Folders : IEnumerable
    {
        internal List<MAPIFolder> folders = new List<MAPIFolder>();

        public IEnumerator GetEnumerator() { return folders.GetEnumerator(); }
    }

    public class MAPIFolder
    {
        public string FolderPath { get; }
        /// <summary>
        /// A new random id on every run, unlike Outlook, where a folder keeps its EntryID across
        /// sessions.
        /// </summary>
        public string EntryID { get; } = Guid.NewGuid().ToString("N");
        public string StoreID { get; }
        public OlItemType DefaultItemType { get; }
        public Folders Folders { get; } = new Folders();
        public Items Items { get; } = new Items();

        internal MAPIFolder(string folderPath, string storeId, OlItemType defaultItemType)
        {
            FolderPath = folderPath;
            StoreID = storeId;
            DefaultItemType = defaultItemType;
        }
    }

    public class Items : IEnumerable
    {
        internal List<object> items = new List<object>();

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class ContactItem
    {
        private bool saved;
        public Application Application { get; internal set; }
        public string FullName { get; set; }
        public string Body { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string HomeFaxNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string ISDNNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string OtherFaxNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string PagerNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string TelexNumber { get; set; }

        /// <summary>A new contact goes into the default contact folder.</summary>
        public void Save()
        {
            if (!saved)
                Application.Session.contacts.Items.items.Add(this);
            saved = true;
        }

        /// <summary>Opens the contact in an inspector window.</summary>
        public void Display(object Modal)
        {
            // Modal is ignored and no window appears. The stub only raises NewInspector, whereas
            // Outlook shows the contact's window.
            Application.Inspectors.Add(this);
        }
    }
}
