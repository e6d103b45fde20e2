/*
 * Serializable record of one call, handed to StoreCallInformation.
 */
using System;

namespace SOLLAVEX.CRM
{
    [Serializable]
    public class CallInformation
    {
        public string PhoneNumber;
        public bool Incoming;
        public DateTime Start;
        public TimeSpan Duration;
    }
}
