using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace sollavex.sip   
{
    /// <summary>
    /// The two maps are kept in step, each under its own lock.
    /// </summary>
    public static class SerializationGlobals
    {
        private static SortedList<string, int> m_writertypes = new SortedList<string, int>();
        private static SortedList<int, string> m_readertypes = new SortedList<int, string>();
        private static object m_wlockobj = new object();
        private static object m_rlockobj = new object();
        
        /// <summary>
        /// Unregistered types give -1.
        /// </summary>
        public static int UIDFromType(Type tp)
        {
            int uid;
            lock (m_wlockobj)
                return m_writertypes.TryGetValue(tp.AssemblyQualifiedName, out uid)? uid : -1;
        }
        /// <summary>
        /// Unknown uids give null; unresolvable names throw.
        /// </summary>
        public static Type TypeFromUID(int uid)
        {
            string typename;
            lock (m_rlockobj)
                return (m_readertypes.TryGetValue(uid, out typename)) ? Type.GetType(typename, throwOnError:true) : null;
        }

        /// <summary>
        /// Duplicate names or uids throw; a duplicate uid throws before the writer map is touched,
        /// so no name is written under a uid that reads as another type.
        /// </summary>
        public static void AddType(Type tp, int uid)
        {
            lock (m_rlockobj)
                m_readertypes.Add(uid, tp.AssemblyQualifiedName);
            lock (m_wlockobj)
                m_writertypes.Add(tp.AssemblyQualifiedName,uid);

        }
        /// <summary>
        /// Register build-in types of an assembly non-ambigously
        /// </summary>
        /// <param name="typefromassembly">Type from the assembly</param>
        /// <param name="ibaseindex">Base index from which to count the types</param>
        /// <param name="simplementsinterface">If this isn't null, only types that implement this interface will be registered</param>
        public static void RegisterSerializableTypes(Type typefromassembly, int ibaseindex, string simplementsinterface)
        {
            // Sorting by assembly-qualified name makes the numbering independent of reflection
            // order, so both ends get the same uids from the same base, e.g. base 100 with three
            // types gives 100, 101, 102.
            var types = new SortedList<string, Type>();                                 // Auto-sorted by name
            var a = Assembly.GetAssembly(typefromassembly);                             // Get the assembly holding the type
            var modules = a.GetModules();                                               // Get all module for this assembly
            foreach (var m in modules)
            {
                foreach(Type ti in m.GetTypes())
                {
                    if (string.IsNullOrEmpty(simplementsinterface) || ti.GetInterface(simplementsinterface) != null)
                        types.Add(ti.AssemblyQualifiedName, ti);
                }
            }
            
            foreach (var t in types.Values)
            {
                AddType(t, ibaseindex++);
            }
        }
    }

    /// <summary>
    /// Lets BinaryFormatter build only the library's own types and plain values, with arrays and
    /// generic collections of them, so what a peer sends cannot make any other object.
    /// </summary>
    public sealed class ProtocolTypesBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type tp = Type.GetType(typeName + ", " + assemblyName, true);
            if (!IsAllowed(tp)) throw new System.Runtime.Serialization.SerializationException("Type not allowed: " + tp.FullName);
            return tp;
        }

        private static bool IsAllowed(Type tp)
        {
            if (tp.IsArray) return IsAllowed(tp.GetElementType());
            if (tp.IsGenericType && tp.Namespace == "System.Collections.Generic") return tp.GetGenericArguments().All(IsAllowed);
            return tp.IsPrimitive || tp.IsEnum || tp == typeof(string) || tp == typeof(decimal) || tp == typeof(DateTime) ||
                tp == typeof(TimeSpan) || tp == typeof(Guid) || tp.Assembly == typeof(ProtocolTypesBinder).Assembly;
        }
    }
}
