using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALBEREL.Atlas.VDir.Mapping
{
	/// <summary>
	/// Maps the LDAP attributes of an adapter's entries to the columns of its source.
	/// </summary>
	[DataContract]
	public class VDMapping
	{
		[DataMember, XmlAttribute]
		public string Name { get; set; }

		/// <summary>LDAP attribute whose value names an entry below the adapter DN.</summary>
		[DataMember, XmlAttribute]
		public string RdnAttribute { get; set; }

		[DataMember, XmlElement("Attribute")]
		public List<VDMappingAttribute> Attributes { get; set; } = new List<VDMappingAttribute>();

		/// <summary>
		/// The source column of an LDAP attribute, or null when it is not mapped.
		/// </summary>
		public string GetColumn(string a_attribute)
		{
			return Attributes.FirstOrDefault(a_mapped => String.Equals(a_mapped.Name, a_attribute, StringComparison.OrdinalIgnoreCase))?.Column;
		}
	}
}
