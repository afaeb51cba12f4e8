// Stand-in for the Novell LDAP library's ASN.1 octet string: only the members that the adapter calls.
namespace Novell.Directory.Ldap.Asn1
{
	public class Asn1OctetString
	{
		private readonly string m_value;

		public Asn1OctetString(string a_value)
		{
			m_value = a_value;
		}

		public string stringValue()
		{
			return m_value;
		}
	}
}
