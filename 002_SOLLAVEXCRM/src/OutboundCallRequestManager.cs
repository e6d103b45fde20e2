namespace SOLLAVEX.CRM
{
    /// <summary>
    /// Fans outbound dial requests out to static subscribers; handlers run on a thread-pool thread,
    /// not the caller's.
    /// </summary>
    public class OutboundCallRequestManager
    {
        public delegate void OutboundCallRequestHandler(string destination, bool lookupContact);
        public static event OutboundCallRequestHandler OnOutboundCallRequest;
        public static void NotifyOutboundCallRequest(object state)
        {
            var request = state as CallRequestInfo;

            // With no subscribers the request is dropped silently. The event is read once, so a
            // handler that leaves meanwhile cannot make it null.
            var handler = OnOutboundCallRequest;
            if (handler != null)
            {
                handler(request.Destination, request.LookupContact);
            }
        }
    }

}
