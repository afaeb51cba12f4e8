using System.Threading;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
	/// <summary>
	/// A task of the older Notes thread pool; CompletedEvent is set once its work has ended.
	/// </summary>
	public class NotesThreadPoolTask
	{
		private readonly NotesTPTaskWorkDel m_work;

		public NotesThreadPoolTask(NotesTPTaskWorkDel a_work, object a_request)
		{
			m_work = a_work;
			Request = a_request;
		}

		public object Request { get; }

		public ManualResetEvent CompletedEvent { get; } = new ManualResetEvent(false);

		public bool Run(VDNotesSession a_session, object a_request)
		{
			try
			{
				m_work(a_session, a_request);
				return true;
			}
			finally
			{
				CompletedEvent.Set();
			}
		}
	}
}
