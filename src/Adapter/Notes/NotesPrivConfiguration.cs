using System.Xml.Serialization;

using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// Configuration of the private Notes adapter, as the core hands it in.
	/// </summary>
	public class NotesPrivConfiguration
	{
		public NotesPrivConfig NotesConfig { get; set; }

		[XmlIgnore]
		public VDMapping Mapping
		{
			get { return NotesConfig.Mapping; }
		}

		public string GetNameForLog()
		{
			return $"NotesPriv({NotesConfig.Servername}!!{NotesConfig.DatabaseFilename})";
		}
	}
}
