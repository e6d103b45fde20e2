/*
 * Passes this type, the number 100 and a marker name to the shared serialization registration.
 */
namespace sollavex.assistant
{
    public static class OPGlobals
    {
        public static void RegisterSerializableTypes()
        {
            sollavex.sip.SerializationGlobals.RegisterSerializableTypes(typeof(OPGlobals), 100, "ITCXSerializable");
        }
    }
}
