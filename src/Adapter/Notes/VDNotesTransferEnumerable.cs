/*
 * Yields LDAP entries for Notes documents lazily. Each enumeration creates one record filter and
 * keeps only the documents that the document enumerable's Matches accepts with it. For each of
 * those it builds a record of the requested columns, traces the values when DebugTransfer is set,
 * and hands the record to the transferer. Subclasses supply only the record filter. This class
 * never disposes the document enumerable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;
using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// The LDAP entries of Notes documents: the requested columns of each document, filtered by
	/// CreateRecordFilter, through the transferer. Documents that do not match the search with these
	/// values, or give no entry, are skipped.
	/// </summary>
	public abstract class VDNotesTransferEnumerable : IEnumerable<RfcSearchResultEntry>
	{
		private readonly VDMapping m_mapping;
		private readonly IVDNotesDocEnumerable m_notesEnumerable;
		private readonly VDAdapterSearchResultTransferer m_transferer;
		private readonly object m_transfererParamObject;
		private readonly HashSet<string> m_requestedColumns;
		private readonly INotesAtlasConfig m_debugConfig;
		private readonly IATLog m_log;
		protected readonly string m_nameForLog;

		protected VDNotesTransferEnumerable(VDMapping a_mapping,
			IVDNotesDocEnumerable a_notesEnumerable,
			VDAdapterSearchResultTransferer a_transferer, object a_transfererParamObject,
			HashSet<string> a_requestedColumns,
			INotesAtlasConfig a_debugConfig,
			IATLog a_log,
			string a_nameForLog)
		{
			m_mapping = a_mapping;
			m_notesEnumerable = a_notesEnumerable;
			m_transferer = a_transferer;
			m_transfererParamObject = a_transfererParamObject;
			m_requestedColumns = a_requestedColumns;
			m_debugConfig = a_debugConfig;
			m_log = a_log;
			m_nameForLog = a_nameForLog;
		}

		protected abstract VDNotesRecordFilter CreateRecordFilter();

		public IEnumerator<RfcSearchResultEntry> GetEnumerator()
		{
			// One filter serves both the match test and the record, so a document is matched on
			// the same prepared values that go into its entry.
			VDNotesRecordFilter filter = CreateRecordFilter();
			foreach (NotesDocument document in m_notesEnumerable.Where(a_document => m_notesEnumerable.Matches(a_document, filter)))
			{
				// Only the requested columns are read. Passing null instead would read every item
				// plus the three built-in columns.
				IVDRecord record = VDNotesRecordEnumerable.CreateRecord(document, filter, m_requestedColumns);
				// The flag is checked for each document; when set, every column is traced with its
				// values joined by " | ".
				if (m_debugConfig.DebugTransfer)
				{
					foreach (var column in record)
					{
						m_log.TRACE($"{m_nameForLog}, {document.UniversalID} {column.Key}: {string.Join(" | ", column.Value)}");
					}
				}
				RfcSearchResultEntry entry = m_transferer.Transfer(m_mapping, record, m_transfererParamObject);
				// The transferer may return no entry for a record; such documents are skipped
				// rather than yielded.
				if (entry != null)
				{
					yield return entry;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
