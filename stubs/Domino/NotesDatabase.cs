// Stand-in for a Notes database, read from "<database><view name=".." form=".."/><document unid="..">
// <item name="..">value</item>...</document>...</database>"; a repeated item name is a multi-value.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Domino
{
	public class NotesDatabase
	{
		public NotesDatabase(string a_server, string a_fileName, XElement a_database)
		{
			Server = a_server;
			FilePath = a_fileName;
			var documents = a_database.Elements("document").Select((a_document, a_index) => new NotesDocument(this, a_document, a_index)).ToList();
			Views = a_database.Elements("view").Select(a_view => new NotesView((string)a_view.Attribute("name"), (string)a_view.Attribute("form"), documents)).ToArray();
		}

		public string Server { get; }

		public string FilePath { get; }

		public NotesView[] Views { get; }

		/// <summary>The view of that name, or null.</summary>
		public NotesView GetView(string a_name)
		{
			return Views.FirstOrDefault(a_view => string.Equals(a_view.Name, a_name, StringComparison.OrdinalIgnoreCase));
		}
	}
}
