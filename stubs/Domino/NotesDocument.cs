// Stand-in for a Notes document: its ids and its items.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Domino
{
	public class NotesDocument
	{
		private readonly XElement m_document;

		public NotesDocument(NotesDatabase a_database, XElement a_document, int a_index)
		{
			m_document = a_document;
			UniversalID = (string)a_document.Attribute("unid");
			NoteID = (0x8F6 + 4 * a_index).ToString("X");
			NotesURL = $"notes://{a_database.Server}/{a_database.FilePath.Replace('\\', '/')}/0/{UniversalID}?OpenDocument";
		}

		public string UniversalID { get; }

		public string NoteID { get; }

		public string NotesURL { get; }

		/// <summary>The item names, each once.</summary>
		public string[] Items
		{
			get { return m_document.Elements("item").Select(a_item => (string)a_item.Attribute("name")).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(); }
		}

		/// <summary>The values of the item; none when the document lacks it.</summary>
		public string[] GetItemValue(string a_name)
		{
			return m_document.Elements("item").Where(a_item => string.Equals((string)a_item.Attribute("name"), a_name, StringComparison.OrdinalIgnoreCase)).Select(a_item => a_item.Value).ToArray();
		}
	}
}
