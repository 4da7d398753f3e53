// Stand-in for ExitGames.Client.Photon (Photon's client library: its Hashtable; the real one can't be had here).
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Photon's property table: a Dictionary of object keys whose indexer answers null for a missing
    /// key instead of throwing.
    /// </summary>
    public partial class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }
            set
            {
                base[key] = value;
            }
        }

        public override string ToString()
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<object, object> pair in this)
            {
                parts.Add(pair.Key + "=" + pair.Value);
            }
            return "{" + string.Join(", ", parts) + "}";
        }
    }
}
