/*
 * Describes a contact folder by its path plus an entry ID and store ID; a folder built from a path
 * alone holds empty IDs and so fails IsValid.
 */
using System;

namespace SOLLAVEX.CRM
{
    [Serializable]
    public class ContactFolder : MarshalByRefObject
    {
        private string path;
        private string entryId;
        private string storeId;
        
        public ContactFolder(string path)
        {
            this.path = path;
            this.entryId = string.Empty;
            this.storeId = string.Empty;
        }

        public ContactFolder(string path, string entryId, string storeId)
        {
            this.path = path;
            this.entryId = entryId;
            this.storeId = storeId;
        }

        public bool IsValid()
        {
            // Valid only when both IDs are non-empty; a null or empty value in either one makes
            // this false.
            return !string.IsNullOrEmpty(this.entryId) && !string.IsNullOrEmpty(this.storeId);
        }

        public string Path
        {
            get { return path; }
        }

        public string EntryId
        {
            get { return entryId; }
        }

        public string StoreId
        {
            get { return storeId; }
        }
    }
}
