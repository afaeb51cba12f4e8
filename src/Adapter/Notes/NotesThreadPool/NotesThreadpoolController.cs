using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
	/// <summary>
	/// A few threads, each with its own Notes session, that run the queued search jobs.
	/// </summary>
	public class NotesThreadpoolController
	{
		private const int ThreadCount = 4;

		private readonly IATLoggingEx m_log;
		private readonly BlockingCollection<NotesSearchJob> m_jobs = new BlockingCollection<NotesSearchJob>();
		private readonly List<Thread> m_threads = new List<Thread>();

		public NotesThreadpoolController(IATLoggingEx a_log)
		{
			m_log = a_log;
		}

		/// <summary>
		/// Opens the sessions, then starts their threads; a session that does not open throws.
		/// </summary>
		public void Startup(NotesPrivConfig a_config, string a_nameForLog)
		{
			var sessions = new List<VDNotesSession>();
			for (int i = 0; i < ThreadCount; i++)
			{
				sessions.Add(VDNotesSession.Create(a_config.Password, ""));
			}
			foreach (VDNotesSession session in sessions)
			{
				var thread = new Thread(() => work(session, a_nameForLog)) { IsBackground = true, Name = a_nameForLog };
				m_threads.Add(thread);
				thread.Start();
			}
			m_log.TRACE($"{a_nameForLog}, {ThreadCount} Notes threads started.");
		}

		public void AddJob(NotesSearchJob a_job)
		{
			if (m_threads.Count == 0)
			{
				throw new InvalidOperationException("The Notes thread pool is not started.");
			}
			m_jobs.Add(a_job);
		}

		/// <summary>
		/// Takes no more jobs and waits until the threads have run the queued ones.
		/// </summary>
		public void Shutdown()
		{
			m_jobs.CompleteAdding();
			foreach (Thread thread in m_threads)
			{
				thread.Join();
			}
		}

		private void work(VDNotesSession a_session, string a_nameForLog)
		{
			using (a_session)
			{
				foreach (NotesSearchJob job in m_jobs.GetConsumingEnumerable())
				{
					try
					{
						job.Run(a_session);
					}
					catch (Exception ex)
					{
						m_log.LOG_ERROR($"{a_nameForLog}, NotesThreadpoolController {job.JobType} {job.Worker?.SearchWorkerId}", ex);
					}
				}
			}
		}
	}
}
