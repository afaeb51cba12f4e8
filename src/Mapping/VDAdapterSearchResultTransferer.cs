using System;
using System.Text.RegularExpressions;

using CALBEREL.Atlas.VDir.Extensions;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;

namespace CALBEREL.Atlas.VDir.Mapping
{
	/// <summary>
	/// Turns a record of an adapter's source into an LDAP entry through a mapping. The entry is named
	/// "&lt;RdnAttribute&gt;=&lt;value&gt;,&lt;adapter DN&gt;", the value escaped as RFC 4514 says.
	/// </summary>
	public class VDAdapterSearchResultTransferer
	{
		private readonly string m_adapterDN;

		public VDAdapterSearchResultTransferer(string a_adapterDN)
		{
			m_adapterDN = a_adapterDN;
		}

		/// <summary>
		/// The entry of the record, or null when the record has no value for the RDN.
		/// </summary>
		public virtual RfcSearchResultEntry Transfer(VDMapping a_mapping, IVDRecord a_record, object a_paramObject)
		{
			string rdnValue = a_record.GetFirstValueAsString(a_mapping.GetColumn(a_mapping.RdnAttribute));
			if (string.IsNullOrEmpty(rdnValue))
			{
				return null;
			}

			var entry = new RfcSearchResultEntry(a_mapping.RdnAttribute + "=" + escapeRdnValue(rdnValue) + "," + m_adapterDN);
			Func<IVDRecord, string, string[]> getValues = GetValueReader(a_paramObject);
			foreach (var attribute in a_mapping.Attributes)
			{
				string[] values = getValues(a_record, attribute.Column);
				if (values != null && values.Length > 0)
				{
					entry.Attributes[attribute.Name] = values;
				}
			}
			return entry;
		}

		/// <summary>
		/// A backslash before each of , + " \ &lt; &gt; ; and before a leading # or space and a trailing space.
		/// </summary>
		private static string escapeRdnValue(string a_value)
		{
			return Regex.Replace(a_value, @"[,+""\\<>;]|^[# ]| $", @"\$0");
		}

		/// <summary>
		/// Reads the values of a record's column that go into the entry; asked for once per record.
		/// </summary>
		protected virtual Func<IVDRecord, string, string[]> GetValueReader(object a_paramObject)
		{
			return (a_record, a_column) => a_column != null && a_record.TryGetValue(a_column, out var values) ? values : null;
		}
	}
}
