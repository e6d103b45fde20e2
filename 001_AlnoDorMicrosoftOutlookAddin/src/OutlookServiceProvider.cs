/*
 * Serves contact lookups against Outlook. A caller either picks contact folders or passes null for
 * all of them. Lookup, display and call logging all go through FindContactItem, which returns the
 * first contact in folder order that has a stored number matching by IsMatch.
 * GetContactInformation returns the stored form of the number, so feeding it back into
 * ShowContactRecord with an exact match finds the same contact again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Interop.Outlook;
using SOLLAVEX.CRM;

namespace _AlnoDor_Microsoft_Outlook_Addin
{
    /// <summary>
    /// The Outlook contacts as the CRM program sees them over remoting. A null folder list means
    /// every contact folder.
    /// </summary>
    public class OutlookServiceProvider : MarshalByRefObject, IOutlookServiceProvider
    {
        /// <summary>
        /// The file path is built from the AppDomain base directory, so the settings file sits next
        /// to the loaded assembly and not in the working directory.
        /// </summary>
        public static ConfigurationManager configurationManager = new ConfigurationManager(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlnoDorMicrosoftOutlookAddin.ini"));

        public List<ContactFolder> GetContactFolderList()
        {
            List<ContactFolder> contactFolderList = new List<ContactFolder>();
            AddContactFolders(contactFolderList, Globals.ThisApplication.Session.Folders);
            return contactFolderList;
        }

        /// <summary>
        /// Depth-first walk over every folder of every store, parents before children. It recurses
        /// regardless of a folder's item type, so contact folders nested under mail folders are
        /// found too.
        /// </summary>
        private static void AddContactFolders(List<ContactFolder> contactFolderList, Folders folders)
        {
            foreach (MAPIFolder folder in folders)
            {
                if (folder.DefaultItemType == OlItemType.olContactItem)
                {
                    contactFolderList.Add(new ContactFolder(folder.FolderPath, folder.EntryID, folder.StoreID));
                }
                AddContactFolders(contactFolderList, folder.Folders);
            }
        }

        public Contact GetContactInformation(string contactNumber, bool exactMatch, List<ContactFolder> contactFolderList)
        {
            ContactItem contactItem = FindContactItem(contactNumber, exactMatch, contactFolderList);
            // The returned PhoneNumber is the stored number that matched, not the query. For
            // example, an inexact query "301234" returns "+49 30 1234". GetPhoneNumbers fixes the
            // order in which the fields are tried.
            return contactItem == null ? null : new Contact { FullName = contactItem.FullName, PhoneNumber = Array.Find(GetPhoneNumbers(contactItem), number => IsMatch(number, contactNumber, exactMatch)) };
        }

        public void ShowContactRecord(Contact contact, List<ContactFolder> contactFolderList)
        {
            // The match is exact here, so the number must be the stored text, such as the
            // PhoneNumber that GetContactInformation returns.
            ContactItem contactItem = FindContactItem(contact.PhoneNumber, true, contactFolderList);
            if (contactItem != null)
            {
                contactItem.Display(false);
            }
        }

        /// <summary>
        /// Opens a new contact form filled with the contact, for the user to complete and save.
        /// </summary>
        public void CreateContactRecord(Contact contact)
        {
            // The new item is only displayed, not saved. It is kept only if the user saves it.
            ContactItem contactItem = Globals.ThisApplication.CreateItem(OlItemType.olContactItem) as ContactItem;
            contactItem.FullName = contact.FullName;
            contactItem.BusinessTelephoneNumber = contact.PhoneNumber;
            contactItem.Display(false);
        }

        /// <summary>
        /// Adds a line for the call to the notes of the contact with that number.
        /// </summary>
        public void StoreCallInformation(CallInformation callInformation, List<ContactFolder> contactFolderList)
        {
            ContactItem contactItem = FindContactItem(callInformation.PhoneNumber, false, contactFolderList);
            if (contactItem != null)
            {
                // Appends a line such as "<start as {0:g}> Incoming call 301234, 00:02:05", with
                // the TimeSpan in its default format. Save writes the body back. Nothing happens
                // when no contact matches.
                contactItem.Body += string.Format("{0:g} {1} call {2}, {3}", callInformation.Start, callInformation.Incoming ? "Incoming" : "Outgoing", callInformation.PhoneNumber, callInformation.Duration) + Environment.NewLine;
                contactItem.Save();
            }
        }

        private ContactItem FindContactItem(string contactNumber, bool exactMatch, List<ContactFolder> contactFolderList)
        {
            // A null list means all folders, gathered again on every lookup. Folders that fail
            // IsValid are skipped.
            foreach (ContactFolder contactFolder in contactFolderList ?? GetContactFolderList())
            {
                if (!contactFolder.IsValid())
                {
                    continue;
                }
                foreach (object item in Globals.ThisApplication.Session.GetFolderFromID(contactFolder.EntryId, contactFolder.StoreId).Items)
                {
                    ContactItem contactItem = item as ContactItem;
                    // The "as" cast skips items that are not contacts. The first match found wins,
                    // even if later folders hold a better one.
                    if (contactItem != null && Array.Exists(GetPhoneNumbers(contactItem), number => IsMatch(number, contactNumber, exactMatch)))
                    {
                        return contactItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Exact: the same text. Otherwise the digits alone, one ending with the other, so a
        /// number matches with or without its country or area prefix.
        /// </summary>
        private static bool IsMatch(string number, string contactNumber, bool exactMatch)
        {
            // An empty stored number never matches. An exact match needs identical text, spaces
            // and signs included.
            if (string.IsNullOrEmpty(number) || exactMatch)
            {
                return !string.IsNullOrEmpty(number) && number == contactNumber;
            }
            string digits = Digits(number);
            string wanted = Digits(contactNumber);
            // Both sides must have digits. Either may be the suffix of the other: "+49 30 1234"
            // gives "49301234", which ends with "301234" from "30-1234", so the two match.
            return digits.Length > 0 && wanted.Length > 0 && (digits.EndsWith(wanted) || wanted.EndsWith(digits));
        }

        private static string Digits(string number)
        {
            // Keeps only the characters that pass char.IsDigit, so "+49 (30) 12-34" becomes
            // "49301234".
            return new string(Array.FindAll(number.ToCharArray(), char.IsDigit));
        }

        internal static string[] GetPhoneNumbers(ContactItem contact)
        {
            // The sixteen fields are tried in this order. Unset fields are rejected by IsMatch.
            return new string[] { contact.BusinessTelephoneNumber, contact.HomeTelephoneNumber, contact.MobileTelephoneNumber, contact.OtherTelephoneNumber,
                contact.AssistantTelephoneNumber, contact.Business2TelephoneNumber, contact.BusinessFaxNumber, contact.CallbackTelephoneNumber,
                contact.CarTelephoneNumber, contact.Home2TelephoneNumber, contact.HomeFaxNumber, contact.ISDNNumber, contact.OtherFaxNumber,
                contact.PagerNumber, contact.PrimaryTelephoneNumber, contact.TelexNumber };
        }
    }
}
