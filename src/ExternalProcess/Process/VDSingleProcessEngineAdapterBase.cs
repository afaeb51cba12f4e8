/*
 * Serves one core session. Each instance counts a session opened when it is built and a session
 * closed when it is disposed. Activate stores the DN and configuration before the subclass reacts
 * to them. StartSearch registers a worker under a new GUID, wires its events to the session's
 * callback and runs it. CancelSearch and CompleteSearch find a worker by that id, and a worker is
 * dropped once it reaches a final state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Security;

namespace CALBEREL.Atlas.VDir.ExternalProcess.Process
{
	/// <summary>
	/// Base of an adapter that serves the core from its own process. WCF creates one instance per core
	/// session and disposes it when the session ends; the running searches are kept by their id.
	/// </summary>
	public abstract class VDSingleProcessEngineAdapterBase : IVDSingleProcessEngineAdapter, IDisposable
	{
		private readonly IATLoggingEx m_log;
		/// <summary>
		/// Holds only the searches that are not in a final state; for an unknown or finished id,
		/// CancelSearch and CompleteSearch do nothing.
		/// </summary>
		private readonly ConcurrentDictionary<string, IVDSearchWorkerProcess> m_workers = new ConcurrentDictionary<string, IVDSearchWorkerProcess>();

		protected VDSingleProcessEngineAdapterBase(IATLoggingEx a_log)
		{
			m_log = a_log;
			// Dispose balances this count; when the count falls to zero, WaitForExit returns and
			// the process can end.
			VDSingleProcessServiceHostInstance.Instance.SessionOpened();
		}

		#region Properties
		public string DN { get; private set; }

		public string Configuration { get; private set; }

		public string NameForLog
		{
			get { return GetType().Name + "(" + DN + ")"; }
		}
		#endregion

		#region Abstract
		protected abstract void OnActivate();
		protected abstract void OnDeactivate();
		public abstract IVDSearchWorkerProcess GetSearchWorker(object a_workerInfo);
		protected abstract void OnDispose();
		protected abstract Dictionary<string, VDMapping> GetMapping();

		protected virtual IATLoggingEx GetDefaultLogger()
		{
			return m_log;
		}
		#endregion

		#region IVDSingleProcessEngineAdapter
		public void Activate(string a_dn, string a_configuration)
		{
			DN = a_dn;
			Configuration = a_configuration;
			// The properties are set first so that OnActivate can read them.
			OnActivate();
		}

		public void Deactivate()
		{
			OnDeactivate();
		}

		public VDMapping[] GetMappings()
		{
			return GetMapping().Values.ToArray();
		}

		public string StartSearch(RfcSearchRequest a_request, VDIndexUserInfoCSPA a_userInfo)
		{
			// The channel is taken while this call's OperationContext is current, because the
			// handlers below may fire after StartSearch has returned.
			var callback = OperationContext.Current.GetCallbackChannel<IVDSingleProcessEngineAdapterCallback>();
			var worker = GetSearchWorker(a_userInfo);
			var id = Guid.NewGuid().ToString();
			worker.SearchWorkerId = id;
			worker.UserInfo = a_userInfo;
			// Registered before Execute, so that a final state reached during Execute can remove
			// it again.
			m_workers[id] = worker;

			worker.OnNewResult += (a_sender, a_entry) =>
			{
				if (!a_request.AllAttributes)
				{
					// For example, with "cn" and "MAIL" requested and an entry holding cn, mail
					// and sn, only sn is removed, since case is ignored. ToList copies the keys
					// because the dictionary is changed inside the loop.
					foreach (string attribute in a_entry.Attributes.Keys.Except(a_request.Attributes, StringComparer.OrdinalIgnoreCase).ToList())
					{
						a_entry.Attributes.Remove(attribute);
					}
				}
				callback.OnNewResult(id, a_entry);
			};
			// State changes of a plain worker always go to the core.
			worker.OnStateChange += (a_sender, a_state) => onStateChange(callback, worker, a_state, true);
			if (worker is IVDSearchWorkerProcessEx workerEx)
			{
				workerEx.OnStateChangeEx += (a_sender, a_state, a_notifyServer) => onStateChange(callback, worker, a_state, a_notifyServer);
			}
			worker.Execute(a_request);
			return id;
		}

		public void CancelSearch(string a_searchWorkerId)
		{
			if (m_workers.TryGetValue(a_searchWorkerId, out var worker))
			{
				worker.CancelOperation();
			}
		}

		public void CompleteSearch(string a_searchWorkerId)
		{
			if (m_workers.TryGetValue(a_searchWorkerId, out var worker))
			{
				(worker as IVDSearchWorkerProcessEx)?.CompleteOperation();
			}
		}
		#endregion

		/// <summary>
		/// A worker is kept until it reaches a final state; only the changes meant for the core are sent to it.
		/// </summary>
		private void onStateChange(IVDSingleProcessEngineAdapterCallback a_callback, IVDSearchWorkerProcess a_worker, VDSearchWorker_State a_state, bool a_notifyServer)
		{
			// For example, Initialized and Working keep the worker registered; any other state
			// removes it.
			if (a_state != VDSearchWorker_State.Initialized && a_state != VDSearchWorker_State.Working)
			{
				m_workers.TryRemove(a_worker.SearchWorkerId, out _);
			}
			if (a_notifyServer)
			{
				// The id is still read from the worker after its removal, and the error message
				// goes out with every state.
				a_callback.OnStateChange(a_worker.SearchWorkerId, a_state, a_worker.GetErrorMsg());
			}
		}

		public void Dispose()
		{
			try
			{
				// The exception is caught so that SessionClosed below still runs and the session
				// count stays right.
				OnDispose();
			}
			catch (Exception ex)
			{
				GetDefaultLogger().LOG_ERROR(NameForLog + ".Dispose", ex);
			}
			VDSingleProcessServiceHostInstance.Instance.SessionClosed();
		}
	}
}
