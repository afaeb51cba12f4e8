/*
 * Helpers that list what a configured database offers: the columns found on its view's documents,
 * and the names of a database's views.
 */
using System;
using System.Linq;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	public static class VDNotesAdminConfigHelper
	{
		/// <summary>
		/// The item names of the view's documents, each once, and the columns UniversalID, NoteID and NotesURL.
		/// </summary>
		public static VDColumn[] GetSourceColumns(NotesDBConfig a_config)
		{
			// Both the session and the enumerator are disposed on return, so ToArray must run
			// inside the using blocks. A lazy query would run after Dispose and find no documents.
			using (var session = VDNotesSession.Create(a_config.Password, ""))
			using (IVDNotesDocEnumerable documents = VDNotesEnumeratorFactory.CreateDocumentEnumerator(session, a_config))
			{
				// Distinct ignores case, so items "Mail" and "mail" give one column, the first one
				// seen.
				return documents.SelectMany(a_document => a_document.Items)
					.Concat(new[] { VDNotesRecordEnumerable.ColumnUniversalID, VDNotesRecordEnumerable.ColumnNoteID, VDNotesRecordEnumerable.ColumnNotesURL })
					.Distinct(StringComparer.OrdinalIgnoreCase)
					.Select(a_column => new VDColumn(a_column)).ToArray();
			}
		}

		public static string[] GetViewNames(VDNotesSession a_session, string a_servername, string a_dbFilename)
		{
			return a_session.Session.GetDatabase(a_servername, a_dbFilename).Views.Select(a_view => a_view.Name).ToArray();
		}
	}
}
