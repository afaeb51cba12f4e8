// Stand-in for a Notes view: the documents whose item "Form" equals the view's form, all without one.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino
{
	public class NotesView
	{
		private readonly List<NotesDocument> m_documents;

		public NotesView(string a_name, string a_form, IEnumerable<NotesDocument> a_documents)
		{
			Name = a_name;
			m_documents = a_documents.Where(a_document => a_form == null || a_document.GetItemValue("Form").Contains(a_form, StringComparer.OrdinalIgnoreCase)).ToList();
		}

		public string Name { get; }

		public NotesDocument GetFirstDocument()
		{
			return m_documents.FirstOrDefault();
		}

		/// <summary>The document after the given one, or null after the last.</summary>
		public NotesDocument GetNextDocument(NotesDocument a_document)
		{
			int next = m_documents.IndexOf(a_document) + 1;
			return next < m_documents.Count ? m_documents[next] : null;
		}
	}
}
