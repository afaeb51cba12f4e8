/*
 * Wraps a document sequence with a log name and an optional match function. Matches accepts every
 * document when no function was given. Dispose drops the sequence, so any later enumeration yields
 * nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	internal sealed class VDNotesDocEnumerable : IVDNotesDocEnumerable
	{
		private IEnumerable<NotesDocument> m_documents;
		private readonly Func<NotesDocument, VDNotesRecordFilter, bool> m_matches;

		public VDNotesDocEnumerable(IEnumerable<NotesDocument> a_documents, string a_nameForLog, Func<NotesDocument, VDNotesRecordFilter, bool> a_matches = null)
		{
			m_documents = a_documents;
			NameForLog = a_nameForLog;
			m_matches = a_matches;
		}

		public string NameForLog { get; }

		public bool Matches(NotesDocument a_document, VDNotesRecordFilter a_filter)
		{
			return m_matches == null || m_matches(a_document, a_filter);
		}

		/// <summary>After Dispose the documents are released and none is enumerated.</summary>
		public IEnumerator<NotesDocument> GetEnumerator()
		{
			// Each call enumerates the stored sequence anew. After Dispose an empty sequence
			// stands in, so callers get no null and no exception.
			return (m_documents ?? Enumerable.Empty<NotesDocument>()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Dispose()
		{
			m_documents = null;
		}
	}
}
