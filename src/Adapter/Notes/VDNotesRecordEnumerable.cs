using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using CALBEREL.Atlas.Log;
using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// The records of Notes documents: every item, and the columns UniversalID, NoteID and NotesURL, each
	/// value through the filter that CreateRecordFilter returns.
	/// </summary>
	public abstract class VDNotesRecordEnumerable : IEnumerable<IVDRecord>, IDisposable
	{
		public const string ColumnUniversalID = "UniversalID";
		public const string ColumnNoteID = "NoteID";
		public const string ColumnNotesURL = "NotesURL";

		private readonly IVDNotesDocEnumerable m_notesEnumerable;
		private readonly IATLog m_log;
		protected readonly string m_nameForLog;

		protected VDNotesRecordEnumerable(IVDNotesDocEnumerable a_notesEnumerable, IATLog a_log)
		{
			m_notesEnumerable = a_notesEnumerable;
			m_log = a_log;
			m_nameForLog = a_notesEnumerable.NameForLog;
		}

		protected abstract VDNotesRecordFilter CreateRecordFilter();

		public IEnumerator<IVDRecord> GetEnumerator()
		{
			VDNotesRecordFilter filter = CreateRecordFilter();
			int count = 0;
			foreach (NotesDocument document in m_notesEnumerable)
			{
				count++;
				yield return CreateRecord(document, filter, null);
			}
			m_log.TRACE(() => $"{m_nameForLog}, {count} records read.");
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Dispose()
		{
			m_notesEnumerable.Dispose();
		}

		/// <summary>
		/// The values of a document's column as the filter passes them on; none for an unknown column.
		/// </summary>
		internal static string[] GetValues(NotesDocument a_document, string a_column, VDNotesRecordFilter a_filter)
		{
			switch (a_column)
			{
				case null:
					return null;
				case ColumnUniversalID:
					return new[] { a_filter.FilterUniversalID(a_document.UniversalID) };
				case ColumnNoteID:
					return new[] { a_filter.FilterNotesID(a_document.NoteID) };
				case ColumnNotesURL:
					return new[] { a_filter.FilterNotesURL(a_document.NotesURL) };
			}
			return a_document.GetItemValue(a_column)?.Select(a_filter.FilterString).ToArray();
		}

		/// <summary>
		/// The record of a document with the given columns, or all of them for null.
		/// </summary>
		internal static IVDRecord CreateRecord(NotesDocument a_document, VDNotesRecordFilter a_filter, IEnumerable<string> a_columns)
		{
			var record = new VDRecord();
			foreach (string column in a_columns ?? a_document.Items.Concat(new[] { ColumnUniversalID, ColumnNoteID, ColumnNotesURL }))
			{
				string[] values = GetValues(a_document, column, a_filter);
				if (values != null && values.Length > 0)
				{
					record[column] = values;
				}
			}
			return record;
		}
	}
}
