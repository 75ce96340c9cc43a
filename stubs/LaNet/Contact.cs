// Stands in for the maker's LaNet library (namespace LaNet.Contact), which no registry serves:
// written from its callers in this tree.
using System;

namespace LaNet.Contact
{
    /// <summary>A phone book entry as the server sends it.</summary>
    [Serializable]
    public class SimplifiedContact
    {
        public string ContactPhone { get; set; }
        public string ContactName { get; set; }
        public int SerialNumber { get; set; }

        /// <summary>"phone&lt;name&gt;", searched by the dialer.</summary>
        public string PhoneNameString
        {
            get { return ContactPhone + "<" + ContactName + ">"; }
        }
    }

    /// <summary>A speed-dial entry: the number dialled is Prefix + ContactPhone + Postfix.</summary>
    [Serializable]
    public class SpeedDialContact : SimplifiedContact
    {
        public long id { get; set; }
        public string Prefix { get; set; }
        public string Postfix { get; set; }
        public bool IsMobile { get; set; }
        public bool IsPublic { get; set; }
        public string ContactCenterID { get; set; }
        public long[] Users { get; set; }
        public string LastDialedTime { get; set; }
        public bool IsFromList { get; set; }

        /// <summary>"number&lt;name&gt;": the number to dial comes before '&lt;'.</summary>
        public string DisplayString
        {
            get { return Prefix + ContactPhone + Postfix + "<" + ContactName + ">"; }
        }

        /// <summary>"name&lt;number&gt;".</summary>
        public string ReverseDisplayString
        {
            get { return ContactName + "<" + Prefix + ContactPhone + Postfix + ">"; }
        }

        /// <summary>Equal when prefix, phone, postfix and name are the same.</summary>
        public override bool Equals(object obj)
        {
            SpeedDialContact other = obj as SpeedDialContact;
            return other != null && other.Prefix == Prefix && other.ContactPhone == ContactPhone
                && other.Postfix == Postfix && other.ContactName == ContactName;
        }

        public override int GetHashCode()
        {
            return DisplayString.GetHashCode();
        }
    }
}
