/*
 * Carries an outbound call's destination and contact-lookup flag together as one thread-pool work
 * item state.
 */
namespace SOLLAVEX.CRM
{
    public class CallRequestInfo
    {
        public string Destination;
        public bool LookupContact;
        public CallRequestInfo(string destination, bool lookupContact)
        {
            Destination = destination;
            LookupContact = lookupContact;
        }
    }
}
