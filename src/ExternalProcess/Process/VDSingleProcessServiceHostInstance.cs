using System;
using System.ServiceModel;
using System.Threading;

namespace CALBEREL.Atlas.VDir.ExternalProcess.Process
{
	/// <summary>
	/// The service hosts of the process. The process runs until the last core session has closed.
	/// </summary>
	public sealed class VDSingleProcessServiceHostInstance : IDisposable
	{
		private readonly ManualResetEvent m_connected = new ManualResetEvent(false);
		private readonly ManualResetEvent m_exit = new ManualResetEvent(false);
		private int m_sessions;

		public static VDSingleProcessServiceHostInstance Instance { get; } = new VDSingleProcessServiceHostInstance();

		public ServiceHost[] Host { get; set; }

		/// <summary>
		/// "&lt;ServiceAddress&gt;/AdminConfig" on the next port: under Mono two service hosts cannot share a port.
		/// </summary>
		public static string GetAdminConfigAddress(string a_serviceAddress)
		{
			var address = new UriBuilder(a_serviceAddress);
			address.Port++;
			address.Path += "/AdminConfig";
			return address.Uri.ToString();
		}

		public void Open(TimeSpan a_timeout)
		{
			foreach (var host in Host)
			{
				host.Open(a_timeout);
				VDSingleProcessLogger.Instance.Log.INFO("Listening at " + host.Description.Endpoints[0].Address);
			}
		}

		/// <summary>
		/// Ends the process when no core session has opened within the given seconds; 0 waits without limit.
		/// </summary>
		public void StartWaitForConnect(int a_seconds)
		{
			if (a_seconds > 0)
			{
				ThreadPool.RegisterWaitForSingleObject(m_connected, (a_state, a_timedOut) =>
				{
					if (a_timedOut)
					{
						VDSingleProcessLogger.Instance.Log.WARNING("No core session within " + a_seconds + " s.");
						m_exit.Set();
					}
				}, null, a_seconds * 1000, true);
			}
		}

		public void WaitForExit()
		{
			m_exit.WaitOne();
		}

		internal void SessionOpened()
		{
			VDSingleProcessLogger.Instance.Log.INFO("Core session opened, sessions: " + Interlocked.Increment(ref m_sessions));
			m_connected.Set();
		}

		internal void SessionClosed()
		{
			int sessions = Interlocked.Decrement(ref m_sessions);
			VDSingleProcessLogger.Instance.Log.INFO("Core session closed, sessions: " + sessions);
			if (sessions == 0)
			{
				m_exit.Set();
			}
		}

		public void Dispose()
		{
			foreach (var host in Host)
			{
				try
				{
					host.Close(TimeSpan.FromSeconds(5));
				}
				catch
				{
					host.Abort();
				}
			}
		}
	}
}
