using System;
using System.Collections.Generic;

namespace sollavex.assistant
{
    /// <summary>
    /// OPGroup represents a named group of OPDN members with optional string properties.
    /// </summary>
    public class OPGroup : sollavex.sip.ITCXSerializable, IComparable<OPGroup>
    {
        /// <summary>
        /// Members and Properties stay null until the first AddMember or SetProperty call.
        /// </summary>
        public List<OPDN> Members = null;
        public SortedList<string, string> Properties = null;
        public string Name = string.Empty;

        public OPGroup()
        {
        }

        /// <summary>
        /// Create a new OPGroup object with specific name.
        /// </summary>
        /// <param name="sname">name of the new OPGroup.</param>
        public OPGroup(string sname)
        {
            this.Name = sname;
        }

        /// <summary>
        /// Retrieve the indicated property, or return null if no such property has been set.
        /// </summary>
        /// <param name="sname">name of the property to get</param>
        /// <returns>The current value of the property.</returns>
        public string GetProperty(string sname)
        {
            if (this.Properties == null) return null;
            string val;
            // A missing name and a stored null value both come back as null.
            if (!this.Properties.TryGetValue(sname, out val)) return null;
            return val;
        }

        /// <summary>
        /// Set the group property specified.
        /// </summary>
        /// <param name="sname">name of the property</param> 
        /// <param name="str">value of the property</param>
        public void SetProperty(string sname, string str)
        {
            if (this.Properties == null) this.Properties = new SortedList<string, string>();
            // The indexer replaces an existing value for the same name instead of throwing as Add
            // would.
            this.Properties[sname] = str;
        }

        /// <summary>
        /// Add an OPDN to the members of this OPGroup object.
        /// </summary>
        /// <param name="opdn">OPDN to add</param>
        public void AddMember(OPDN opdn)
        {
            if (this.Members == null) this.Members = new List<OPDN>();
            Members.Add(opdn);
        }

        /// <summary>
        /// Read serialized data from SerializationReader.
        /// </summary>
        /// <param name="sr">reader with stream</param>
        public void Deserialize(sollavex.sip.SerializationReader sr)
        {
            this.Name = sr.ReadString();
            this.Members = sr.ReadList<sollavex.assistant.OPDN>();
            this.Properties = sr.ReadSortedList<string, string>();
        }

        /// <summary>
        /// Fields are written as Name, Members, Properties, and Deserialize reads them back in that
        /// same order, so the two methods must change together.
        /// </summary>
        public void Serialize(sollavex.sip.SerializationWriter sw)
        {
            sw.Write(this.Name);
            sw.Write<sollavex.assistant.OPDN>(this.Members);
            sw.Write<string, string>(this.Properties);
        }

        public int CompareTo(OPGroup other)
        {
            if (other == null) return -1;
            // Ignores letter case, so "Sales" and "sales" compare as equal.
            return string.Compare(this.Name, other.Name, true);
        }

    }
}
