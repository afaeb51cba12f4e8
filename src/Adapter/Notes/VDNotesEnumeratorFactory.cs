using System.Collections.Generic;
using System.Linq;

using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// Opens the documents of a configured Notes view.
	/// </summary>
	public static class VDNotesEnumeratorFactory
	{
		/// <summary>
		/// The documents of the view; while UseFilter is set only those that match the config's Filter.
		/// </summary>
		public static IVDNotesDocEnumerable CreateDocumentEnumerator(VDNotesSession a_session, NotesDBConfig a_config)
		{
			NotesView view = a_session.Session.GetDatabase(a_config.Servername, a_config.DatabaseFilename).GetView(a_config.ViewName);
			if (view == null)
			{
				throw new VDirAdapterNotesException($"No view {a_config.ViewName} in {a_config.Servername}!!{a_config.DatabaseFilename}.");
			}
			IEnumerable<NotesDocument> documents = getDocuments(view);
			if (a_config.UseFilter && !string.IsNullOrEmpty(a_config.Filter))
			{
				var filter = new RfcFilter(a_config.Filter);
				documents = documents.Where(a_document => filter.Matches(a_document.GetItemValue));
			}
			return new VDNotesDocEnumerable(documents, $"{a_config.Servername}!!{a_config.DatabaseFilename}/{a_config.ViewName}");
		}

		/// <summary>
		/// The documents of the view for the request; they match its filter as IVDNotesDocEnumerable.Matches
		/// says, its attributes read from the columns that the config's mapping gives them.
		/// </summary>
		public static IVDNotesDocEnumerable CreateDocumentCollection(string a_dn, VDNotesSession a_session, NotesDBConfig a_config, RfcSearchRequest a_request, string a_nameForLog, IATLog a_logger = null)
		{
			RfcFilter filter = a_request.filter;
			a_logger?.TRACE($"{a_nameForLog}, searching {a_config.DatabaseFilename}/{a_config.ViewName} below {a_dn} for {filter.filterToString()}");
			return new VDNotesDocEnumerable(CreateDocumentEnumerator(a_session, a_config), a_nameForLog, (a_document, a_recordFilter) =>
				filter.Matches(a_attribute => VDNotesRecordEnumerable.GetValues(a_document, a_config.Mapping.GetColumn(a_attribute), a_recordFilter)));
		}

		private static IEnumerable<NotesDocument> getDocuments(NotesView a_view)
		{
			for (NotesDocument document = a_view.GetFirstDocument(); document != null; document = a_view.GetNextDocument(document))
			{
				yield return document;
			}
		}
	}
}
