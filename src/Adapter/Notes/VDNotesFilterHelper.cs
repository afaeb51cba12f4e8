using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	public static class VDNotesFilterHelper
	{
		/// <summary>
		/// Whether the request has a filter and a base DN equal to or below the adapter DN.
		/// </summary>
		public static bool IsValid(RfcSearchRequest a_request, string a_dn)
		{
			if (a_request?.filter == null || a_dn == null)
			{
				return false;
			}
			string baseDN = normalize(a_request.BaseDN);
			string dn = normalize(a_dn);
			return baseDN == dn || baseDN.EndsWith("," + dn);
		}

		private static string normalize(string a_dn)
		{
			return Regex.Replace(a_dn ?? "", @"\s*([,=])\s*", "$1").Trim().ToLowerInvariant();
		}

		/// <summary>
		/// The source columns of the requested attributes, of all mapped ones for none or "*", and the
		/// column of the RDN attribute.
		/// </summary>
		public static HashSet<string> GetRequestedAttributes(RfcSearchRequest a_request, VDMapping a_mapping)
		{
			IEnumerable<string> columns = a_request.AllAttributes
				? a_mapping.Attributes.Select(a_attribute => a_attribute.Column)
				: a_request.Attributes.Select(a_mapping.GetColumn);
			var result = new HashSet<string>(columns.Where(a_column => a_column != null), StringComparer.OrdinalIgnoreCase);
			result.Add(a_mapping.GetColumn(a_mapping.RdnAttribute));
			return result;
		}
	}
}
