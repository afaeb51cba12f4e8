// Stand-in for the Notes client API's session. Every server's databases are read from XML files in the
// folder that the environment variable NOTES_DATA names: "<NOTES_DATA>/<database file name>.xml".
using System;
using System.IO;
using System.Xml.Linq;

namespace Domino
{
	public class NotesSession
	{
		private string m_dataFolder;

		/// <summary>Opens the session; the stand-in takes any password.</summary>
		public void Initialize(string a_password)
		{
			m_dataFolder = Environment.GetEnvironmentVariable("NOTES_DATA");
			if (string.IsNullOrEmpty(m_dataFolder))
			{
				throw new InvalidOperationException("NOTES_DATA does not name the folder of the Notes databases.");
			}
		}

		public NotesDatabase GetDatabase(string a_server, string a_fileName)
		{
			string path = Path.Combine(m_dataFolder, a_fileName.Replace('\\', '/') + ".xml");
			return new NotesDatabase(a_server, a_fileName, XDocument.Load(path).Root);
		}
	}
}
