/*
 * Hosts the private Notes adapter as a per-session WCF service on top of
 * VDSingleProcessEngineAdapterBase. Activation starts the AuthentificationManager's e-mail cache
 * and then the Notes thread pool, both fed from a NotesPrivConfiguration that is deserialized once
 * from the base Configuration. Search requests get a fresh worker bound to this adapter.
 * Deactivation stops the cache timer, and dispose shuts the thread pool down. Which thread-pool
 * implementation is used depends on GetUseNewImplementation.
 */
using System;
using System.Collections.Generic;

using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Adapter.Notes.Authentification;
using CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool;
using CALBEREL.Atlas.VDir.ExternalProcess.Process;
using CALBEREL.Atlas.VDir.Extensions;
using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.Log;
using System.ServiceModel;
using CALBEREL.Atlas.VDir.NotesPriv.Process;


namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// With PerSession and ConcurrencyMode.Multiple, WCF keeps one instance per client session and
	/// may run that session's calls on it in parallel.
	/// </summary>
	[ServiceBehavior(ConcurrencyMode= ConcurrencyMode.Multiple, InstanceContextMode = InstanceContextMode.PerSession)]
	[CALBEREL.Atlas.Connection.ATWcfServiceThrottling()]
	/// <summary>
	///  The VDAdapterNotesProcess implementiert den Notes VD Adapter.
	/// </summary>
	internal class VDAdapterNotesPrivProcess : VDSingleProcessEngineAdapterBase
	{
		#region Constructor
		
		private readonly NotesThreadpoolController m_threadpoolController;

		/// <summary>
		/// Returns the literal true, so every branch selected through this method takes the
		/// NotesThreadpoolController path.
		/// </summary>
		private static bool GetUseNewImplementation() { return true; }
	/// <summary>
		/// Konstruktor
		/// </summary>
		public VDAdapterNotesPrivProcess( bool bUseNewImplementation) : base(CALBEREL.Atlas.VDir.NotesPriv.Process.Log.NotesPriv)
		{
			// The object created here has to match what GetUseNewImplementation returns, because
			// StartThreadPool, CleanUpNotes and GetSearchWorker pick their branch from that method
			// rather than from this argument.
			if (bUseNewImplementation)
			{
				this.m_threadpoolController = new NotesThreadpoolController( CALBEREL.Atlas.VDir.NotesPriv.Process.Log.NotesPriv);
			}
			else
			{
				this.ThreadPoolManager = new NotesThreadPoolManager(CALBEREL.Atlas.VDir.NotesPriv.Process.Log.NotesPriv);
			}		
			// The manager is only constructed here. Its cache is not filled until OnActivate calls
			// Start.
			this.AuthentificationManager = new AuthentificationManager();
		}
		/// <summary>
		/// Konstruktor
		/// </summary>
		public VDAdapterNotesPrivProcess()
			: this(GetUseNewImplementation())
		{
		}

	#endregion

		#region Overridden VDSingleProcessEngineAdapterBase
		/// <summary>
		/// Aktiviert den Server, beziehungsweise ruft alle Funktionen auf, die für die Aktivierung benötigt werden.
		/// </summary>
		protected override void OnActivate()
		{
			// Exceptions are logged and not rethrown, so activation completes even when the cache
			// or the thread pool failed to start.
			try
			{
				Log.TRACE(NameForLog + ", Start...");

				// This runs first, and its access to NotesConfiguration triggers the one-time
				// deserialization that StartThreadPool then reuses.
				this.AuthentificationManager.Start(this.NotesConfiguration);

				this.StartThreadPool();

				Log.TRACE(NameForLog + ", Finished.");
			}
			catch (Exception e)
			{
				Log.ERROR(String.Format("{0}, {1}", NameForLog,e));
			}
		}
		/// <summary>
		/// Deaktiviert den Server, beziehungsweise ruft alle Funktionen auf, die für die Deaktivierung benötigt werden.
		/// </summary>
		protected override void OnDeactivate()
		{
			try
			{
				// Only the cache timer is stopped here. The thread pool keeps running until
				// OnDispose.
				this.AuthentificationManager.Stop();
			}
			catch (Exception e)
			{
				Log.ERROR(e);
			}
		}

		/// <summary>
		/// Creates a new worker on every call and hands it this adapter, so workers reach
		/// configuration, cache and pool through it.
		/// </summary>
		private IVDSearchWorkerProcess getSearchWorker(object a_workerInfo, bool bUseNewImplementation)
		{
			if (bUseNewImplementation)
			{
				return new VDAdapterNotesPrivSearchWorkerEx(this);
			}
			else
			{
				return new VDAdapterNotesPrivSearchWorkerProcess(this);
			}
		}

		/// <summary>
		/// Gibt den Worker zurück, der für die Suche verantwortlich ist.
		/// </summary>
		/// <param name="a_workerInfo"></param>
		/// <returns></returns>
		public override IVDSearchWorkerProcess GetSearchWorker(object a_workerInfo)
		{
			// Each search gets its own worker instance, and the choice of type comes from
			// GetUseNewImplementation.
			return getSearchWorker(this, GetUseNewImplementation());
		}

		/// <summary>
		/// Ruft Zusatzfunktionen beim Dispose auf.
		/// </summary>
		protected override void OnDispose()
		{
            // Unlike activation, failures while shutting down the pool are not caught here.
            this.CleanUpNotes();
		}
		#endregion

        #region Properties
        internal NotesPrivConfiguration NotesConfiguration
        {
            get
            {
                // Deserialized on first access and cached, so later changes to Configuration do
                // not reach this object.
                if (this.m_notesConfiguration == null)
                {
                    this.m_notesConfiguration = VDAdapterConfiguration<NotesPrivConfiguration>.Deserialize(Configuration);
                }

                return this.m_notesConfiguration;
            }
        }
        #endregion

		#region Overridden VDAdapterBase
		internal AuthentificationManager AuthentificationManager { get; private set; }

		internal NotesThreadPoolManager ThreadPoolManager { get; private set; }

		internal NotesThreadpoolController SearchController
		{
			get { return this.m_threadpoolController; }
		}

		/// <summary>
		/// Gibt eine Liste mit allen angebotenen Notes-Adapterkonfigurationen zurück.
		///
		/// Es wird immer genau eine Konfiguration zurückgegeben.
		/// </summary>
		/// <returns>Notes-Adapter-Konfigurationen.</returns>
		protected override Dictionary<string, VDMapping> GetMapping()
		{
			// Holds a single entry keyed by the mapping's own name.
			return new Dictionary<string, VDMapping>
			{
			    { this.NotesConfiguration.Mapping.Name, this.NotesConfiguration.Mapping}
			};
		}

		public VDMapping GetActivatedMapping()
		{
			return this.NotesConfiguration.Mapping;
		}
		#endregion

		#region Overridden VDAdapterBase
	/// <summary>
		/// Gibt den Default-Logger zurück.
		/// </summary>
		/// <returns>Logger</returns>
		protected override IATLoggingEx GetDefaultLogger()
		{
			// Returns the same process-wide logger as the static Log property.
			return CALBEREL.Atlas.VDir.NotesPriv.Process.Log.NotesPriv;
		}
		#endregion

		/// <summary>
		/// Logger
		/// </summary>
		protected static IATLog Log
		{
			get { return CALBEREL.Atlas.VDir.NotesPriv.Process.Log.NotesPriv; }
		}

		private NotesPrivConfiguration m_notesConfiguration;

		#region PrivateHelper

        /// <summary>
        /// Start-up errors are logged with the configured log name and swallowed, so the caller
        /// cannot tell whether the pool started.
        /// </summary>
        private void startThreadpool( bool bUseNewImplementation)
        {
            try
            {
				if (bUseNewImplementation)
				{
					this.m_threadpoolController.Startup(this.NotesConfiguration.NotesConfig, this.NotesConfiguration.GetNameForLog());
				}
				else
				{
					this.ThreadPoolManager.Init(this.NotesConfiguration.NotesConfig, this.NotesConfiguration.GetNameForLog());
				}
            }
            catch (Exception e)
            {
                Log.ERROR(String.Format("{0}, {1}", NameForLog, e));
            }
        }

        /// <summary>
        /// Has no try/catch, so a failing Shutdown or DeInit propagates to the caller.
        /// </summary>
        private void cleanupNotes( bool bUseNewImplementation)
        {
			if (bUseNewImplementation)
			{
				m_threadpoolController.Shutdown();
			}
			else
			{
				this.ThreadPoolManager.DeInit();
			}

        }

		private void StartThreadPool()
        {
            this.startThreadpool(GetUseNewImplementation());
        }

        private void CleanUpNotes()
        {
			this.cleanupNotes(GetUseNewImplementation());
        }
		#endregion
	}
}
