/*
 * Bundles a SIP request type, a sequence number and an arbitrary payload into one object.
 */
namespace sollavex.assistant.client
{
    public class QueueEvent
    {
        public sollavex.sip.SipRequestTypes NotifyType;
        public int Sequence;
        public object Data;

        public QueueEvent(sollavex.sip.SipRequestTypes srt, int sequence, object obj)
        {
            NotifyType = srt;
            Sequence = sequence;
            Data = obj;
        }
    }
}
