using System;
using System.Collections.Generic;

using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// Documents of a Notes view, read while they are enumerated.
	/// </summary>
	public interface IVDNotesDocEnumerable : IEnumerable<NotesDocument>, IDisposable
	{
		string NameForLog { get; }

		/// <summary>
		/// Whether a document matches the search that the documents were opened for, with its values as
		/// the filter passes them on; every document matches when they were not opened for a search.
		/// </summary>
		bool Matches(NotesDocument a_document, VDNotesRecordFilter a_filter);
	}
}
