using System.Linq;
using System.Runtime.Serialization;

using CALBEREL.Atlas.VDir.Security;
using Novell.Directory.Ldap.Asn1;

namespace CALBEREL.Atlas.VDir.LDAP.Rfc2251
{
	/// <summary>
	/// LDAP search request of an authenticated user, as the core hands it to an adapter.
	/// </summary>
	[DataContract]
	public class RfcSearchRequest
	{
		private RfcFilter m_filter;

		/// <param name="a_filter">The filter in its string form; a malformed one throws.</param>
		public RfcSearchRequest(int a_messageId, string a_baseDN, string a_filter, VDPrincipal a_principal, params string[] a_attributes)
		{
			MessageId = a_messageId;
			BaseDN = a_baseDN;
			Filter = a_filter;
			Principal = a_principal;
			Attributes = a_attributes;
			m_filter = new RfcFilter(a_filter);
		}

		[DataMember]
		public int MessageId { get; set; }

		[DataMember]
		public string BaseDN { get; set; }

		[DataMember]
		public string Filter { get; set; }

		/// <summary>The requested attributes; none or "*" asks for all.</summary>
		[DataMember]
		public string[] Attributes { get; set; }

		/// <summary>Whether all attributes are asked for.</summary>
		public bool AllAttributes
		{
			get { return Attributes == null || Attributes.Length == 0 || Attributes.Contains("*"); }
		}

		[DataMember]
		public VDPrincipal Principal { get; set; }

		public RfcFilter filter
		{
			get { return m_filter ?? (m_filter = Filter == null ? null : new RfcFilter(Filter)); }
		}

		public Asn1OctetString getRequestDN()
		{
			return new Asn1OctetString(BaseDN);
		}

		public override string ToString()
		{
			return $"SearchRequest({MessageId}, {BaseDN}, {Filter}, [{string.Join(" ", Attributes ?? new string[0])}])";
		}
	}
}
