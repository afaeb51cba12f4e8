/*
 * Runs tasks of the older Notes pool on a NotesThreadpoolController: Init opens its sessions and
 * starts the threads, AddTask queues each task as a user search, and DeInit waits for the queue to
 * drain.
 */
using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
	/// <summary>
	/// The older Notes thread pool: runs its tasks on a NotesThreadpoolController.
	/// </summary>
	public class NotesThreadPoolManager
	{
		private readonly NotesThreadpoolController m_controller;

		public NotesThreadPoolManager(IATLoggingEx a_log)
		{
			m_controller = new NotesThreadpoolController(a_log);
		}

		public void Init(NotesPrivConfig a_config, string a_nameForLog)
		{
			m_controller.Startup(a_config, a_nameForLog);
		}

		public void DeInit()
		{
			m_controller.Shutdown();
		}

		public void AddTask(NotesThreadPoolTask a_task)
		{
			// This throws before Init has started the threads. No worker is passed, so an error in
			// the task is logged without a worker id.
			m_controller.AddJob(new NotesSearchJob(NotesJobType.userSearch, null, a_task.Run, a_task.Request));
		}
	}
}
