using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CALBEREL.Atlas.VDir.LDAP.Rfc2251
{
	/// <summary>
	/// An entry that a search returns: its DN and the values of its attributes.
	/// </summary>
	[DataContract]
	public class RfcSearchResultEntry
	{
		public RfcSearchResultEntry(string a_dn)
		{
			DN = a_dn;
		}

		[DataMember]
		public string DN { get; set; }

		[DataMember]
		public Dictionary<string, string[]> Attributes { get; set; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The entry in LDIF form: "dn: ..." and a line for each value.
		/// </summary>
		public override string ToString()
		{
			return "dn: " + DN + string.Concat(Attributes.SelectMany(a_attribute => a_attribute.Value.Select(a_value => Environment.NewLine + a_attribute.Key + ": " + a_value)));
		}
	}
}
