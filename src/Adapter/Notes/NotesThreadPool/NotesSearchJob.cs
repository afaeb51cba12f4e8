using System;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
	/// <summary>
	/// A search that waits for a thread of the Notes thread pool.
	/// </summary>
	public class NotesSearchJob
	{
		private readonly Func<VDNotesSession, object, bool> m_search;
		private readonly object m_request;

		public NotesSearchJob(NotesJobType a_jobType, INotesSearchWorkerProcess a_worker, Func<VDNotesSession, object, bool> a_search, object a_request)
		{
			JobType = a_jobType;
			Worker = a_worker;
			m_search = a_search;
			m_request = a_request;
		}

		public NotesJobType JobType { get; }

		/// <summary>The worker of the search; none for a task of the older pool.</summary>
		public INotesSearchWorkerProcess Worker { get; }

		/// <summary>Runs the search with the session of the calling thread.</summary>
		public bool Run(VDNotesSession a_session)
		{
			return m_search(a_session, m_request);
		}
	}
}
