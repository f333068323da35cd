// Stand-in for ExitGames.Client.Photon.Hashtable (Photon's property table): a Dictionary<object, object>
// whose indexer reads null for a missing key instead of throwing.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable()
		{
		}

		public new object this[object key]
		{
			get
			{
				object value;
				return TryGetValue(key, out value) ? value : null;
			}
			set { base[key] = value; }
		}

		public override string ToString()
		{
			var parts = new List<string>();
			foreach (var pair in this)
			{
				parts.Add(pair.Key + "=" + pair.Value);
			}
			return "{" + string.Join(", ", parts) + "}";
		}
	}
}
