/*
 * Declares provider operations: listing contact folders, finding a contact by number in given
 * folders, showing or creating contact records, and storing call information.
 */
using System.Collections.Generic;

namespace SOLLAVEX.CRM
{
    public interface IOutlookServiceProvider
    {
        List<ContactFolder> GetContactFolderList();
        Contact GetContactInformation(string contactNumber, bool exactMatch, List<ContactFolder> contactFolderList);
        void ShowContactRecord(Contact contact, List<ContactFolder> contactFolderList);
        void CreateContactRecord(Contact contact);
        void StoreCallInformation(CallInformation callInformation, List<ContactFolder> contactFolderList);
    }
}
