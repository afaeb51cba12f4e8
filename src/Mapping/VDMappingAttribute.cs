using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALBEREL.Atlas.VDir.Mapping
{
	/// <summary>
	/// An LDAP attribute and the source column it is read from.
	/// </summary>
	[DataContract]
	public class VDMappingAttribute
	{
		[DataMember, XmlAttribute]
		public string Name { get; set; }

		[DataMember, XmlAttribute]
		public string Column { get; set; }
	}
}
