using System;
using System.Diagnostics;
using System.Threading;

using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool;
using CALBEREL.Atlas.VDir.Extensions;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Security;
using CALBEREL.Atlas.VDir.ExternalProcess.Process;

using VDA = CALBEREL.Atlas.VDir.Adapter;

namespace CALBEREL.Atlas.VDir.NotesPriv.Process
{
    /// <summary>Worker (notes version).</summary> 
    class VDAdapterNotesPrivSearchWorkerEx : INotesSearchWorkerProcess, IVDSearchWorkerProcessEx, IVDSearchWorkerProcess
    {
        /// <summary>Creates internal enumerator and returns search results to the core.</summary>
        /// <param name="adapter">Private Notes adapter.</param>
        internal VDAdapterNotesPrivSearchWorkerEx(VDAdapterNotesPrivProcess adapter)
        {
            m_adapter = adapter;
            m_nameForLog = m_adapter.NotesConfiguration.GetNameForLog();
            if (m_nameForLog == null) m_nameForLog = "";
            m_durationDb = new Stopwatch();
            setInternalState(VDA.VDSearchWorker_State.Initialized);
        }

        #region Interfaces INotesSearchWorkerProcess, IVDSearchWorkerProcessEx

        /// <summary>INotesSearchWorkerProcess.SearchWorkerId.</summary>
        public string SearchWorkerId
        {
            get;
            set;
        }

        /// <summary>INotesSearchWorkerProcess.UserInfo.</summary>
        public object UserInfo
        {
            set
            {
                // Any value that isn't a VDIndexUserInfoCSPA is stored as null, and
                // getNotesDbConfig then falls back to the principal's identity.
                m_indexUserInfo = value as VDIndexUserInfoCSPA;
            }
        }

        /// <summary>IVDSearchWorkerProcessEx.DurationIndex.</summary>
        /// <returns>This is always 0, because at the moment we do not
        /// have an internal notes index.</returns>
        public double DurationIndex
        {
            get
            {
                return 0;
            }
        }

        /// <summary>IVDSearchWorkerProcessEx.DurationDB.</summary>
        public double DurationDB
        {
            get
            {
                // This is the elapsed time of the most recent ExecuteSearch, since the stopwatch
                // is reset before each run.
                return m_durationDb == null ? 0 : m_durationDb.ElapsedMilliseconds;
            } 
        }

        /// <summary>IVDSearchWorkerProcessEx.State.</summary>
        public VDA.VDSearchWorker_State State
        {
             get
             {
                lock(m_lock)
                     return m_state;
            } 
        }

        /// <summary>IVDSearchWorkerProcessEx.Execute.</summary>
        public void Execute(RfcSearchRequest a_request)
		{
            // Debug helper
            string reqFilter = "";
            string debug = "";
            int threadId = Thread.CurrentThread.ManagedThreadId;
            bool isDebug = Log.NotesPriv.IsDebugEnabled;
            try
            {
                if (isDebug)
                {
                    reqFilter = debugToString(a_request);
                    debug = string.Format("enqueueing request with filter({0})", reqFilter);
                    Log.NotesPriv.LOG_DEBUGHIGH(LogExecute, VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "Request: " + debug));
                }
            }
            catch (Exception ex)
            {
                Logger.WARNING(ex);
            }
            // Cant be called twice !!
            if (State != VDA.VDSearchWorker_State.Initialized)
            {
                Logger.WARNING(m_nameForLog + ", VDSearchWorker_State.Initialized==false, will complete search.");
                completeSearch(true, "State != Initialized");
                return;
            }
            // Change state
            if (isDebug)
            {
                debug =  string.Format("Tid({0}) Req({1}) Try set state to working...", 
                        threadId, debugToString(a_request, true));
                Log.NotesPriv.LOG_DEBUGHIGH(LogExecute, VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, debug));
            }
            // The state becomes Working before the job is queued, so a cancel that arrives while
            // the job waits in the queue moves it to Cancelled, and the later completeSearch
            // leaves it that way. A cancel that came after the check above keeps its state, and
            // no job is queued.
            lock (m_lock)
            {
                if (m_state != VDA.VDSearchWorker_State.Initialized)
                    return;
                m_state = VDA.VDSearchWorker_State.Working;
            }
            signalStateChange(VDA.VDSearchWorker_State.Working, false);
            if (isDebug)
            {
                debug = string.Format("Tid({0}) Req({1}) state set to working.",
                        threadId, debugToString(a_request, true));
                Log.NotesPriv.LOG_DEBUG(LogExecute, VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, debug));
            }
            // Process job
            try
			{
                // enqueueSearchJob handles its own failures and completes the search itself; this
                // catch only logs what escapes it.
                enqueueSearchJob(a_request);
            }
			catch (Exception ex)
			{
                Log.NotesPriv.LOG_ERROR(ATLogEventType.ERROR, LogExecute, 
                    VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
			}
		}

        /// <summary>IVDSearchWorkerProcessEx.CancelOperation.</summary>
        public void CancelOperation()
		{
			lock(m_lock)
			{
				// The flag is set before the state checks, so a late cancel still stops the result
				// loop and raiseOnNewResult even when the state already reads Complete.
				m_cancelled = true;
				VDA.VDSearchWorker_State state = m_state;
                if (VDA.VDSearchWorker_State.Complete == state)
                    return;
				if (VDA.VDSearchWorker_State.Cancelled == state)
					return;
				// The state is written under the lock here, so the setInternalState call below
				// only re-stores the same value and raises OnStateChangeEx with notifyServer
				// false.
				m_state = VDA.VDSearchWorker_State.Cancelled;
			}
			setInternalState(VDA.VDSearchWorker_State.Cancelled);
		}

        /// <summary>IVDSearchWorkerProcessEx.CompleteOperation.</summary>
        public void CompleteOperation()
        {
            VDA.VDSearchWorker_State state;
            lock (m_lock)
            {
                // Complete and Cancelled are final: once either is reached, no later call changes
                // the state or raises another state event.
                if (VDA.VDSearchWorker_State.Complete == m_state)
                    return;
                if (VDA.VDSearchWorker_State.Cancelled == m_state)
                    return;
                m_state = VDA.VDSearchWorker_State.Complete;
                state = m_state;
            }
			signalStateChange(state, true);
        }


        /// <summary>INotesSearchWorkerProcess.ExecuteSearch.</summary> 
        public bool ExecuteSearch(VDNotesSession a_notesSession, object objRequest)
		{
			RfcSearchRequest request = objRequest as RfcSearchRequest;
			if (null == request)
			{
                completeSearch(true, "RfcRequest == null");
				return false;
			}

            var success = false;
            try
            {
                // Reset duration for searching in notes directory
                m_durationDb.Reset();
                m_durationDb.Start();
                executeSearchRequest(a_notesSession, request);
                success = true;
            }
            catch (Exception ex)
            {
                Logger.WARNING(WithLogName(ex));
            }
            finally
            {
                m_durationDb.Stop();
            }
            // Complete operation
            completeSearch(true, null);
            return success;
        }

        /// <summary>INotesSearchWorkerProcess.GetErrorMsg.</summary> 
        public string GetErrorMsg()
        {
            // Just a getter with no side effects
            return m_lastError;
        }

        /// <summary>
        /// A new result is ready, send it to the server.
        /// </summary>
        public event VDSearchWorkerProc_NewResultDelegate OnNewResult;

        /// <summary>
        /// A new serialized result is ready, send it to the server.
        /// </summary>
        public event VDSearchWorkerProc_NewSerializedResultDelegate OnNewSerializedResult;

        /// <summary>The state of the worker has changed.</summary>
        public event VDSearchWorkerProc_StateDelegate OnStateChange;

        /// <summary>The state of the worker has changed (extended).</summary>
        public event VDSearchWorkerProcessEx_StateChangeDelegate OnStateChangeEx;

        #endregion



        /// <summary>Get user data for db that user has logged in.</summary>
        VDA.Notes.Authentification.UserDBData getNotesDbConfig(
            VDPrincipal principal, out string a_mail)
        {
            a_mail = null;  // default null (mail should be returned for list)
            var userID = string.Empty;
            if (m_indexUserInfo != null && !string.IsNullOrEmpty(m_indexUserInfo.UserId))
                userID = m_indexUserInfo.UserId;
            // The index user info takes priority; the NotesPrivateIdentity on the principal is
            // used only when that gives no user id.
            if (string.IsNullOrEmpty(userID) && principal.ContainsIdentity("NotesPrivateIdentity"))
                userID = principal.GetIdentity("NotesPrivateIdentity").Id;
            // Without a user id the user's database can't be found, so this throws an
            // authentication error. executeSearchRequest catches it and stores the message in
            // m_lastError.
            if (string.IsNullOrEmpty(userID)) // maildomain on server missing!
                throw new VDirAdapterNotesPrivAuthenticationException(ResXNotesCltExport.Ids_AuthExc_NoMailAddressObj);

            VDA.Notes.Authentification.UserDBData dbFileData;
            if (!m_adapter.AuthentificationManager.TryGetDbUserFileData(userID, out dbFileData))
                throw new VDirAdapterNotesPrivAuthenticationException(
                    ResXNotesCltExport.Ids_AuthExc_NoDBFileFoundObj(userID));
            // userID can't be empty here because of the check above, so a_mail always receives the
            // user id when the method returns.
            if (!string.IsNullOrEmpty(userID))
                a_mail = userID;  // return mail for the list
            return dbFileData;
        }



        /// <summary>Put the job into the schedule queue.</summary>
        /// <param name="a_request">Client request.</param>
        bool enqueueSearchJob(RfcSearchRequest a_request)
        {
            var filter = "";
            var debugMsg = "";
            var jtype = NotesJobType.userSearch;
            var isDebug = Log.NotesPriv.IsDebugEnabled;
            if (null == a_request)
                return false;

            var requestPrincipal = a_request.Principal;
            // A principal whose private identity is marked IsIndexSearch is queued as a
            // dbIndexSearch job; every other request runs as a userSearch.
            if (requestPrincipal != null && requestPrincipal.ContainsIdentity("NotesPrivateIdentity"))
            {
                var priv = requestPrincipal.GetIdentity("NotesPrivateIdentity") as NotesPrivateIdentity;
                if (priv != null && priv.IsIndexSearch)
                    jtype = NotesJobType.dbIndexSearch;
            }

            try
			{
                // A filter rejected for the adapter DN is not queued; the code falls through to
                // completeSearch, so the core still gets a completion.
                if (VDNotesFilterHelper.IsValid(a_request, m_adapter.DN))
                {
                    var job = new NotesSearchJob(jtype, this, ExecuteSearch, a_request);
                    if (isDebug)
                    {
                        if (a_request.filter != null)
                        {
                            filter = a_request.filter.filterToString();
                            if (filter == null)
                                filter = "(null=filterToString)";
                        }
                        else
                            filter = "(null)";
                        debugMsg = "starting search(" + jtype.ToString() + ") with filter(" + filter + "...";
                        Logger.TRACE(WithLogName(debugMsg));
                    }
                    // Once the job is queued, ExecuteSearch runs later on the search controller's
                    // thread and is in charge of completing the search.
                    m_adapter.SearchController.AddJob(job);
                    if (isDebug)
                    {
                        debugMsg = "search" + jtype.ToString() + " with filter(" + filter + " added to job queue.";
                        Logger.TRACE(WithLogName(debugMsg));
                    }
                    return true;
                }
                Logger.INFO(WithLogName("Invalid search"));
            }
            catch (Exception ex)
            {
                // Remember the error that occurred while processing the job
                m_lastError = ex.Message;
                Logger.WARNING(WithLogName(ex));
            }
            // This is reached both for an invalid filter and after an exception, and each path
            // ends the search exactly once.
            completeSearch(true, "failed to enqueue search job.");
            return false;
        }

        /// <summary>Job complete operation.</summary>
        /// <param name="a_notifyServer">Notify server about completed job, otherwise false.</param>
        /// <param name="a_warnMsg">Print warn if a_warnMsg is not null or empty.</param>
		void completeSearch(bool a_notifyServer, string a_warnMsg)
		{
            // Log existing m_lastError from com thread.
            string lastError;
			VDA.VDSearchWorker_State state;
			lock(m_lock)
			{
                lastError = m_lastError;
                // m_lastError is logged on every call, even when the state is already final and
                // the method returns early.
                if (!string.IsNullOrEmpty(lastError))
                {
                    try
                    {
                        Log.NotesPriv.LOG_WARNING(ATLogEventType.WARNING, LogCompleteSearch, VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, lastError));
                    }
                    catch
                    {
                        // no throw
                    }
                }

				// These are the same final-state checks as in CompleteOperation, so a search that
				// was cancelled or has already completed is never reported complete a second time.
				if (VDA.VDSearchWorker_State.Complete == m_state)
					return;
				if (VDA.VDSearchWorker_State.Cancelled == m_state)
					return;
				m_state = VDA.VDSearchWorker_State.Complete;
                state = m_state;
			}
            signalStateChange(state, a_notifyServer);

            if (!string.IsNullOrEmpty(a_warnMsg))
                Logger.WARNING(WithLogName(a_warnMsg));
		}

        /// <summary>Create enumeration over notes search 
        /// result and transfer entries to the core.</summary>
        void executeSearchRequest(VDNotesSession a_notesSession, object a_request)
        {
            var searchGuid = Guid.NewGuid();
            var threadId = Thread.CurrentThread.ManagedThreadId;
            // Temporary variables for avoiding of parameter recalculation by debugger.
            string resultAsString;
            string message;
            // Debug helper
            var nl = Environment.NewLine;
            try
            {
                var request = a_request as RfcSearchRequest;
                if (null == request)
                {
                    Logger.WARNING("RfcSearchRequest is null. Unable to continue...");
                    return;
                }

                // Get database name and user mail.
                string mail = null;
                var dbFileData = getNotesDbConfig(request.Principal, out mail);
                var notesDbConfig = VDA.Notes.Authentification.NotesDBConfigCreator.Create(m_adapter.NotesConfiguration.NotesConfig, dbFileData);

                // Create transferer
                var adapterNotesTransferer = new VDA.Notes.Transfer.VDNotesSearchResultTransferer(
                    new VDA.Notes.Transfer.NotesTransferStrategyFactory(), m_adapter, m_nameForLog);
                var transferStrategyData = new VDA.Notes.Transfer.NotesTransferStrategyData
                {
                    NotesConfig = notesDbConfig,
                    AdapterType = VDA.Notes.Transfer.NotesTransferStrategyFactory.NotesPrivate,
                    Mail = mail,
                    Logger = Logger
                };
                // Debug helper
                message = string.Format("Tid({0}) guid({1}) User({2})", 
                    threadId, searchGuid, debugToString(dbFileData));
                Logger.TRACE(WithLogName(message));

                // Create enumerator. Enumerator automatically uses index or db search, if index is available.
                using (var notesDocCollection = VDNotesEnumeratorFactory.CreateDocumentCollection(m_adapter.DN,
                    a_notesSession, notesDbConfig, request, m_nameForLog, Logger))
                {
                    var enumerator = VDNotesPrivEnumeratorFactory.CreateEnumerator(
                        m_adapter.GetActivatedMapping(), notesDocCollection, request, adapterNotesTransferer,
                        transferStrategyData, NotesAtlasConfig<NotesPrivAtlasConfig>.Instance, m_nameForLog).GetEnumerator();
                    try
                    {
                        Logger.TRACE(WithLogName("Enumerator: " + enumerator + " SearchDebugId: " + searchGuid));
                    }
                    catch
                    {
                        // no throw
                    }
                    //--
                    // Notes search enumerator is created.
                    // Receive entry from notes search enumerator and send it to the client
                    // or wait for cancel from the client.
                    //--
                    while (enumerator.MoveNext() && !m_cancelled)
                    {
                        var resultEntry = enumerator.Current;
                        try
                        {
                            // Logging helper
                            resultAsString = debugToString(resultEntry);
                            // Debug helper.
                            message = string.Format("Tid({0}) guid({1}){2}Result({3})",
                                threadId, searchGuid, nl, resultAsString);
                            Logger.TRACE(WithLogName(message));
                        }
                        catch
                        {
                            // Don't throw if debug code fails.
                        }
                        // If object is null, then timeout or limit was exceeded.
                        if (null != resultEntry)
                            raiseOnNewResult(resultEntry);
                    }
                }
			}
            catch (VDirAdapterNotesPrivAuthenticationException authEx)
            {
                // User should not be authorized for this index.
                m_lastError = authEx.Message;
                message = String.Format("{0} Tid({1}) SearchDebugId({2}) ",
                    LogExecuteSearchRequest, threadId, searchGuid);
                Logger.WARNING(WithLogName(message, authEx));
            }
            catch (Exception ex)
            {
                // Notify the core that an error occurred while processing the job
                m_lastError = ex.Message;
                Logger.WARNING(WithLogName(ex));
            }
		}


        /// <summary>Set the "this.m_state" field, but do not notify the server.</summary>
        /// <param name="a_state">New search state.</param>
		bool setInternalState(VDA.VDSearchWorker_State a_state)
		{
			return setState(a_state, false);
		}

        /// <summary>Set the "this.m_state" field.</summary>
        /// <param name="a_state">New search state.</param>
        /// <param name="a_notifyServer">Notify server, otherwise false.</param>
		bool setState(VDA.VDSearchWorker_State a_state, bool a_notifyServer)
		{
            VDA.VDSearchWorker_State state;
            try
            {
                lock (m_lock)
                {
                    // No transition is checked: any state, even a final one, can be overwritten here.
                    m_state = a_state;
                    state = m_state;
                }
                signalStateChange(state, a_notifyServer);
                return true;
            }
            catch { }
			return true;
		}

        /// <summary>Raise events about state change.</summary>
        /// <param name="a_state">New search state.</param>
        /// <param name="a_notifyServer">Notify server, otherwise false.</param>
        void signalStateChange(VDA.VDSearchWorker_State a_state, bool a_notifyServer)
        {
            try
			{
				// Only OnStateChangeEx is raised; OnStateChange never is. A handler that throws is
				// logged so the caller keeps going.
				if (null != OnStateChangeEx)
					OnStateChangeEx(this, a_state, a_notifyServer);
			}
			catch (Exception ex)
			{
                Logger.WARNING(WithLogName(ex));
			}
        }

        /// <summary>Check state.</summary>
        bool isCancelled()
        {
            // m_cancelled is boxed into flag, so the Exchange only swaps local references and
            // reads the field once; it adds no ordering on the field itself.
            object flag = false;
			//--
			// We are reading a shared resource => synchronize
			//--
            Interlocked.Exchange(ref flag, m_cancelled);
			return (bool)flag;
        }

        /// <summary>On new result raise.</summary>
        /// <param name="a_resultEntry">Entry for transfering to the core.</param>
        void raiseOnNewResult(RfcSearchResultEntry a_resultEntry)
        {
            if (isCancelled())
                return;

            //--
            // Send notification to the core about new object
            //--
            try
            {
                // Handler exceptions are logged and swallowed, so one failing delivery does not
                // end the enumeration.
                if (null != OnNewResult)
                    OnNewResult(this, a_resultEntry); 
            }
            catch (Exception ex)
            {
                Logger.WARNING(string.Format("{0}, {1}", m_nameForLog, ex));
            }
        }

        #region // Debug Helpers


        /// <summary>Convert Notes user data to readable string.</summary>
        static string debugToString(VDA.Notes.Authentification.UserDBData dbData)
        {
            if (null == dbData)
                return "UserDBData null";
            // Get servername
            var servername = dbData.Servername;
            if (null == servername)
                servername = "null";
            var dbFilename = dbData.DbFilename;
            if (null == dbFilename)
                dbFilename = "null";
            return String.Format("UserDBData Servername({0}) DbFilename({1})",
                servername, dbFilename);
        }

        /// <summary>Convert search entry to readable string.</summary>
        static string debugToString(RfcSearchResultEntry entry)
        {
            if (null == entry)
                return "null";
            var resultString = "null";
            var strentry = entry.ToString();
            if (!string.IsNullOrEmpty(strentry))
                resultString = strentry.Substring(0, strentry.Length < 50 ? strentry.Length : 50);
            return resultString;
        }
        /// <summary>Convert ldap search request to readable string.</summary>
        static string debugToString(RfcSearchRequest request, bool bShort)
        {
            if (null == request)
                return "null";
            var filter = request.filter;
            var reqDN = request.getRequestDN();
            if (null == filter)
                return "RfcSearchRequest.filter==null";
            // String helpers.
            string filterString;
            try { filterString = filter.filterToString(); }
            catch { filterString = "filterRoString exception"; }
            string reqDNstr;
            try { reqDNstr = reqDN.stringValue(); }
            catch { reqDNstr = "DN.stringValue exception"; }
            // build result string dependent of input arg
            var reqId = request.MessageId;
            string resultString;
            if (bShort)
            {
                // minimal debug code.
                resultString = String.Format("{0} ReqDN({1}) ReqFilter({2})",
                    reqId, reqDNstr, filterString);
            }
            else
            {
                var typeString = "null";
                var typeAsString = request.ToString();
                if (!string.IsNullOrEmpty(typeAsString))
                    typeString = typeAsString.Substring(0, typeAsString.Length < 30 ? typeAsString.Length : 30);
                resultString = String.Format("{0} ReqDN({1}) ReqFilter({2}) Req({3})", 
                    reqId, reqDNstr, filterString, typeString);
            }
            return resultString;
        }
        /// <summary>Convert ldap search request to readable string.</summary>
        static string debugToString(RfcSearchRequest request)
        {
            return debugToString(request, false);
        }

        #endregion // Debug Helpers


        /// <summary>Worker detailed logging, for logging use this routine.</summary>
        protected string WithLogName(string msg)
        {
            return m_nameForLog + ", " + msg;
        }

        /// <summary>Worker detailed logging, for logging use this routine.</summary>
        protected string WithLogName(Exception ex)
        {
            if (ex == null)
                return "";
            return string.Format("{0}, {1}", m_nameForLog, ex);
        }

        /// <summary>Worker detailed logging, for logging use this routine.</summary>
        protected string WithLogName(string msg, Exception ex)
        {
            if (ex == null)
                return WithLogName(msg);
            return string.Format("{0}, {1} {2}", m_nameForLog, msg, ex);
        }

        /// <summary>Get logger.</summary>
        protected IATLog Logger { get { return Log.NotesPriv; } }


        /// <summary>Access to external resources is synchronized by object.</summary>
        readonly object m_lock = new object();

        /// <summary>External code can cancel a search and this flag indicates this state.</summary>
        bool m_cancelled = false;
        /// <summary>Current state of job.</summary>
        VDA.VDSearchWorker_State m_state = VDA.VDSearchWorker_State.Initialized;
        /// <summary>Private Notes adapter.</summary>
        readonly VDAdapterNotesPrivProcess m_adapter;

        readonly Stopwatch m_durationDb;
        VDIndexUserInfoCSPA m_indexUserInfo;

        /// <summary>Name of the worker used for logging.</summary>
        string m_nameForLog;
        /// <summary>A string describing the last error.</summary>
        string m_lastError = String.Empty;

        // Methods for logging.
        const string LogEnqueueSearchJob = "VDAdapterNotesPrivSearchWorkerEx.enqueueSearchJob";
        const string LogCompleteSearch = "VDAdapterNotesPrivSearchWorkerEx.completeSearch";
        const string LogExecuteSearchRequest = "VDAdapterNotesPrivSearchWorkerEx.executeSearchRequest";
        const string LogExecute = "VDAdapterNotesPrivSearchWorkerEx.Execute";
    }
}
