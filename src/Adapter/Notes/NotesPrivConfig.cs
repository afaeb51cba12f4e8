using System.Xml.Serialization;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// The address book that leads from a user's mail address to the user's mail database, and the view
	/// of the mail databases that the private adapter searches.
	/// </summary>
	public class NotesPrivConfig : NotesDBConfig
	{
		[XmlAttribute]
		public string LookupColumnEmail { get; set; }

		[XmlAttribute]
		public string LookupColumnDBFile { get; set; }

		[XmlAttribute]
		public string LookupColumnServername { get; set; }

		[XmlAttribute]
		public string UserViewName { get; set; }

		public override string ToString()
		{
			return $"Servername: {Servername} DatabaseFilename: {DatabaseFilename} ViewName: {ViewName} Filter: {Filter} UseFilter: {UseFilter}"
				+ $" LookupColumnEmail: {LookupColumnEmail} LookupColumnDBFile: {LookupColumnDBFile} LookupColumnServername: {LookupColumnServername} UserViewName: {UserViewName}";
		}
	}
}
