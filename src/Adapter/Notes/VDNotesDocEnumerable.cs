using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	internal sealed class VDNotesDocEnumerable : IVDNotesDocEnumerable
	{
		private IEnumerable<NotesDocument> m_documents;

		public VDNotesDocEnumerable(IEnumerable<NotesDocument> a_documents, string a_nameForLog)
		{
			m_documents = a_documents;
			NameForLog = a_nameForLog;
		}

		public string NameForLog { get; }

		/// <summary>After Dispose the documents are released and none is enumerated.</summary>
		public IEnumerator<NotesDocument> GetEnumerator()
		{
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
