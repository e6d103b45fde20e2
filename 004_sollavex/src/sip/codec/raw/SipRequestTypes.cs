/*
 * SIP request methods, numbered from 0 in order with UNKNOWN first.
 */
namespace sollavex.sip.codec.raw
{
    public enum SipRequestTypes
    {
        UNKNOWN, INVITE, ACK, BYE, CANCEL, OPTIONS, REGISTER, PRACK, SUBSCRIBE,
        NOTIFY, PUBLISH, INFO, REFER, MESSAGE, UPDATE
    }
}
