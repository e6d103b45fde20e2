/*
 * Serializable record that pairs a contact's full name with one phone number.
 */
using System;

namespace SOLLAVEX.CRM
{
    [Serializable]
    public class Contact
    {
        public string FullName;
        public string PhoneNumber;
    }
}
