using System.Xml.Serialization;

using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// A view of a Notes database that an adapter reads, and the mapping of its documents.
	/// </summary>
	public class NotesDBConfig
	{
		/// <summary>Empty for the local server.</summary>
		[XmlAttribute]
		public string Servername { get; set; }

		[XmlAttribute]
		public string DatabaseFilename { get; set; }

		[XmlAttribute]
		public string ViewName { get; set; }

		[XmlAttribute]
		public string Password { get; set; }

		/// <summary>LDAP filter over the documents' item names; applied while UseFilter is set.</summary>
		[XmlAttribute]
		public string Filter { get; set; }

		[XmlAttribute]
		public bool UseFilter { get; set; }

		public VDMapping Mapping { get; set; }
	}
}
