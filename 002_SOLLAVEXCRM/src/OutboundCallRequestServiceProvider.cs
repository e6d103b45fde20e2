/*
 * Receives outbound call requests and hands them to a thread-pool thread, so the caller returns
 * before OutboundCallRequestManager's subscribers run.
 */
using System;
using System.Threading;

namespace SOLLAVEX.CRM
{
    public class OutboundCallRequestServiceProvider : MarshalByRefObject
    {
        public void NotifyOutboundCallRequest(string destination, bool lookupContact)
        {
            ThreadPool.QueueUserWorkItem(OutboundCallRequestManager.NotifyOutboundCallRequest, new CallRequestInfo(destination, lookupContact));
        }
    }
}
