/*
 * Runs one LDAP search against a user's private Notes database and reports results and state
 * changes through events. Execute checks that the worker is still Initialized, moves it to Working
 * and queues Search on the .NET thread pool. Search hands DoSearch to the adapter's Notes thread
 * pool and blocks until that task completes. DoSearch finds the user's database from the index
 * user info or the request principal, then enumerates matching documents and raises OnNewResult
 * for each entry. CancelOperation, Search and DoSearch share m_state, m_cancelPending and
 * m_lastError, and a pending cancel stops enumeration and makes Canceled the final state instead
 * of Finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Adapter.Notes.Authentification;
using CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool;
using CALBEREL.Atlas.VDir.Adapter.Notes.Transfer;
using CALBEREL.Atlas.VDir.ExternalProcess.Process;
using CALBEREL.Atlas.VDir.Extensions;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Security;

namespace CALBEREL.Atlas.VDir.NotesPriv.Process
{
    /// <summary>
    /// One instance serves one search: Execute acts only while the state is Initialized, and after
    /// a search the state is Finished or Canceled.
    /// </summary>
    internal class VDAdapterNotesPrivSearchWorkerProcess : IVDSearchWorkerProcess
    {
        #region Private Fields

        /// <summary>
        /// Reset and started at the start of each Search and stopped in its finally block, so
        /// DurationDB covers validation, the Notes thread pool wait and the whole enumeration.
        /// </summary>
        private readonly Stopwatch m_durationDb;
        private readonly VDAdapterNotesPrivProcess m_adapter;

        /// <summary>
        /// Set by CancelOperation once a search is under way; DoSearch checks it after each fetched
        /// entry and Search checks it to choose Canceled over Finished. It is never cleared.
        /// </summary>
        private bool m_cancelPending;
        private VDSearchWorker_State m_state;
        private VDIndexUserInfoCSPA m_indexUserInfo;
        private readonly object m_sync = new object();
        private readonly string m_nameForLog;
        /// <summary>
        /// Holds the message of the last exception caught in Search or DoSearch; when it is not
        /// empty, Search logs it as a warning before finishing.
        /// </summary>
        private string m_lastError = string.Empty;

        #endregion Private Fields
        #region Public Properties

        public string SearchWorkerId { get; set; }

        /// <summary>
        /// The cast with as turns any other type into null, and GetNotesDbConfig then falls back to
        /// the principal's identity.
        /// </summary>
        public object UserInfo
        {
            set { m_indexUserInfo = value as VDIndexUserInfoCSPA; }
        }

        public double DurationIndex
        {
            get
            {
                return 0;
            }
        }

        public double DurationDB
        {
            get
            {
                // Whole milliseconds, read while the stopwatch may still be running, so a call
                // during a search gives the time so far.
                return (m_durationDb == null) ? 0 : m_durationDb.ElapsedMilliseconds;
            }
        }

        public VDSearchWorker_State State
        {
            get
            {
                lock (m_sync)
                {
                    return m_state;
                }
            }
            // The check and the assignment happen under m_sync, but the event is raised after the
            // lock is released so that handlers never run while holding it. Setting the current
            // value again raises nothing.
            private set
            {
                VDSearchWorker_State state;
                lock (m_sync)
                {
                    if (value == m_state)
                        return;
                    m_state = value;
                    state = m_state;
                }
                RaiseOnStateChange(state);
            }
        }
        #endregion Public Properties
        #region ctor

        internal VDAdapterNotesPrivSearchWorkerProcess(VDAdapterNotesPrivProcess a_adapter)
        {
            m_adapter = a_adapter;
            m_nameForLog = m_adapter.NotesConfiguration.GetNameForLog();
            m_durationDb = new Stopwatch();
            // No handler can be attached while the constructor runs, so this assignment only sets
            // the field.
            State = VDSearchWorker_State.Initialized;
        }
        #endregion ctor
        #region Private/Protected Methods


        /// <summary>
        /// Builds a log text that cannot throw: a failure in filterToString or in reading the DN,
        /// including a null DN, is replaced by a fixed marker. The long form adds at most the first
        /// 30 characters of request.ToString(); a 12-character text is kept whole.
        /// </summary>
        private static string debugToString(RfcSearchRequest request, bool bShort)
        {
            if (request == null)
            {
                return "null";
            }

            var rfcFilter = request.filter;
            var dn = request.getRequestDN();
            if (rfcFilter == null)
            {
                return @"RfcSearchRequest.filter==null";
            }

            string sfilter;
            try
            {
                sfilter = rfcFilter.filterToString();
            }
            catch
            {
                sfilter = @"filterRoString exception";
            }

            string ssdn;
            try
            {
                ssdn = dn.stringValue();
            }
            catch
            {
                ssdn = @"DN.stringValue exception";
            }

            var nReqId = request.MessageId;

            string result;
            if (bShort)
            {
                result = $"{nReqId} ReqDN({ssdn}) ReqFilter({sfilter})";
            }
            else
            {
                var sreq = request.ToString();
                string ssreq;
                if (string.IsNullOrEmpty(sreq))
                {
                    ssreq = @"null";
                }
                else
                {
                    ssreq = sreq.Substring(0, sreq.Length < 30 ? sreq.Length : 30);
                }

                result = $"{nReqId} ReqDN({ssdn}) ReqFilter({sfilter}) Req({ssreq})";
            }

            return result;
        }


        private static string debugToString(RfcSearchRequest request)
        {
            return debugToString(request, false);
        }

        #endregion Private/Protected Methods

        #region Public Methods

        /// <summary>
        /// Execute the search.
        /// </summary>
        /// <param name="a_request"></param>
        public void Execute(RfcSearchRequest a_request)
        {
            string reqFilter = "";
            string msg = "";
            // Captured on the calling thread, so the log lines below show the caller's thread, not
            // the pool thread that later runs Search.
            int nCurrThreadId = Thread.CurrentThread.ManagedThreadId;
            bool bDebug = Log.NotesPriv.IsDebugEnabled;
            // Building the debug text is guarded so that a logging failure is only a warning and
            // does not stop the request from being queued.
            try
            {
                if (bDebug)
                {
                    reqFilter = debugToString(a_request);
                    msg = @"enqueueing request with filter(" + reqFilter + @")";
                    Log.NotesPriv.LOG_DEBUGHIGH("VDAdapterNotesPrivSearchWorkerProcess.Execute()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "Request: " + msg));
                }
            }
            catch (Exception ex)
            {
                Log.NotesPriv.LOG_WARNING("VDirAdapterNotesPrivProcess.Execute()", ex);
            }
            // Unlocked early exit with a warning; the locked check below still decides, because a
            // cancel can change the state in between.
            if (State != VDSearchWorker_State.Initialized)
            {
                Log.NotesPriv.LOG_WARNING(ATLogEventType.WARNING, "VDirAdapterNotesPrivProcess.Execute()",
                    VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "VDSearchWorker_State.Initialized==false"));
                return;
            }
            if (bDebug)
            {
                msg = $"Tid({nCurrThreadId}) Req({debugToString(a_request, true)}) Try set state to working...";
                Log.NotesPriv.LOG_DEBUGHIGH("VDAdapterNotesPrivSearchWorkerProcess.Execute()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, msg));
            }
            // Set before queueing, so CancelOperation from this point only flags m_cancelPending
            // and the final state is decided by Search. A cancel that came after the check above
            // keeps its state, and nothing is queued.
            lock (m_sync)
            {
                if (m_state != VDSearchWorker_State.Initialized)
                    return;
                m_state = VDSearchWorker_State.Working;
            }
            RaiseOnStateChange(VDSearchWorker_State.Working);
            if (bDebug)
            {
                msg = $"Tid({nCurrThreadId}) Req({debugToString(a_request, true)}) state set to working.";
                Log.NotesPriv.LOG_DEBUGHIGH("VDAdapterNotesPrivSearchWorkerProcess.Execute()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, msg));
            }
            try
            {
                // Search runs on a .NET thread-pool thread and blocks there until the Notes task
                // finishes, so Execute returns as soon as the request is queued.
                ThreadPool.QueueUserWorkItem(Search, a_request);
            }
            catch (Exception ex)
            {
                Log.NotesPriv.LOG_ERROR(ATLogEventType.ERROR, "VDirAdapterNotesPrivProcess.Execute()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
            }
        }


        /// <summary>
        /// Cancel a search operation. Doesnt pass success if other operations are pending.
        /// </summary>
        public void CancelOperation()
        {
            // Before Execute has run, the worker moves straight to Canceled, and a later Execute
            // then returns without queueing. In every other state it only sets m_cancelPending, so
            // Search picks the final state. The State getter takes m_sync again, which the
            // reentrant lock allows.
            lock (m_sync)
            {
                if (State != VDSearchWorker_State.Initialized)
                {
                    m_cancelPending = true;
                    return;
                }
                m_state = VDSearchWorker_State.Canceled;
            }
            RaiseOnStateChange(VDSearchWorker_State.Canceled);
        }


        /// <summary>
        /// Empty until Search or DoSearch catches an exception.
        /// </summary>
        public string GetErrorMsg()
        {
            return m_lastError;
        }


        #region Events

        /// <summary>
        /// A new result has been found.
        /// </summary>
        public event VDSearchWorkerProc_NewResultDelegate OnNewResult;

        public event VDSearchWorkerProc_NewSerializedResultDelegate OnNewSerializedResult;

        public event VDSearchWorkerProc_StateDelegate OnStateChange;
        #endregion Events

        #endregion Public Methods
        #region Private/Protected Methods

        /// <summary>
        /// Prefers the user ID from the index user info and uses the principal's
        /// NotesPrivateIdentity id only when that is missing or empty. It throws an authentication
        /// exception if neither yields an address or if the authentication manager finds no
        /// database file for it; DoSearch catches that exception as a warning.
        /// </summary>
        private UserDBData GetNotesDbConfig(VDPrincipal a_principal)
        {
            string mailAddress = string.Empty;
            if (m_indexUserInfo != null && !String.IsNullOrEmpty(m_indexUserInfo.UserId))
                mailAddress = m_indexUserInfo.UserId;
            if (String.IsNullOrEmpty(mailAddress) && a_principal.ContainsIdentity("NotesPrivateIdentity"))
                mailAddress = a_principal.GetIdentity("NotesPrivateIdentity").Id; // try to extract useridentifier from principal


            if (String.IsNullOrEmpty(mailAddress))
                throw new VDirAdapterNotesPrivAuthenticationException(ResXNotesCltExport.Ids_AuthExc_NoMailAddressObj);
            UserDBData result;
            if (!m_adapter.AuthentificationManager.TryGetDbUserFileData(mailAddress, out result))
                throw new VDirAdapterNotesPrivAuthenticationException(ResXNotesCltExport.Ids_AuthExc_NoDBFileFoundObj(mailAddress));
            return result;
        }


        #region Search
        /// <summary>
        /// Runs on a .NET thread-pool thread; the actual Notes work happens inside DoSearch on a
        /// Notes thread-pool thread.
        /// </summary>
        private void Search(object a_request)
        {
            // Clears any authentication context left on this pool thread before the search starts.
            AuthenticationCallContext.DeleteContext();
            string msg = "";
            string filter = "";
            bool bDebug = Log.NotesPriv.IsDebugEnabled;
            try
            {
                m_durationDb.Reset();
                m_durationDb.Start();
                var request = a_request as RfcSearchRequest;
                // A request that fails validation against the adapter's DN is only logged, and the
                // state still goes to Finished below.
                if (VDNotesFilterHelper.IsValid(request, m_adapter.DN))
                {
                    // DoSearch receives the Notes session from the Notes thread pool together with
                    // the original request object.
                    var task = new NotesThreadPoolTask(new NotesTPTaskWorkDel(DoSearch), a_request);
                    if (bDebug)
                    {
                        if (request.filter != null)
                        {
                            filter = request.filter.filterToString() ?? "(null=filterToString)";
                        }
                        else
                        {
                            filter = "(null)";
                        }
                        msg = @"starting search with filter(" + filter + @"...";
                        Log.NotesPriv.LOG_DEBUGHIGH("VDAdapterNotesPrivSearchWorkerProcess.Search", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, msg));
                    }
                    m_adapter.ThreadPoolManager.AddTask(task);
                    // Blocks this thread until DoSearch has returned, so the final state below is
                    // set only after every result has been raised.
                    task.CompletedEvent.WaitOne(); // wait until the task has been completed
                    if (bDebug)
                    {
                        msg = @"search with filter(" + filter + @" finished.";
                        Log.NotesPriv.LOG_DEBUGHIGH("VDAdapterNotesPrivSearchWorkerProcess.Search", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, msg));
                    }
                }
                else
                {
                    Log.NotesPriv.LOG_DEBUGHIGH("VDAdapterNotesPrivSearchWorkerProcess", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "Invalid search"));
                }
            }
            catch (Exception ex)
            {
                m_lastError = ex.Message;
                Log.NotesPriv.LOG_ERROR(ATLogEventType.ERROR, "VDAdapterNotesPrivSearchWorker.Search", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
            }
            finally
            {
                m_durationDb.Stop();
            }
            // The final state is set outside the first try, so it is reached after an exception
            // too; errors have already been stored in m_lastError.
            try
            {
                // A cancel wins even if an error was stored. Otherwise the state becomes Finished,
                // whether or not m_lastError is set.
                if (m_cancelPending)
                {
                    State = VDSearchWorker_State.Canceled;
                }
                else
                {
                    if (!String.IsNullOrEmpty(m_lastError))
                    {
                        Log.NotesPriv.LOG_WARNING(ATLogEventType.WARNING, 
                            "VDAdapterNotesPrivSearchWorkerProcess.Search()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, m_lastError));
                        State = VDSearchWorker_State.Finished;
                    }
                    else
                    {
                        State = VDSearchWorker_State.Finished;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.NotesPriv.LOG_DEBUG("VDAdapterNotesPrivSearchWorker.Search", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
            }
        }

        /// <summary>
        /// Replaces a null server or file name with the text null so the log line always keeps the
        /// same shape.
        /// </summary>
        private static string debugToString(UserDBData dbData)
        {
            if (dbData == null)
            {
                return "UserDBData null";
            }

            string servername = dbData.Servername;
            if (servername == null)
            {
                servername = @"null";
            }
            string dbFilename = dbData.DbFilename;
            if (dbFilename == null)
            {
                dbFilename = @"null";
            }
            string result = $@"UserDBData Servername({servername}) DbFilename({dbFilename})";
            return result;
        }

        /// <summary>
        /// Logs at most the first 50 characters of the entry's text, to keep result lines short.
        /// </summary>
        private static string debugToString(RfcSearchResultEntry entry)
        {
            if (entry == null)
            {
                return "null";
            }

            string result;
            var s = entry.ToString();
            if (string.IsNullOrEmpty(s))
            {
                result = @"null";
            }
            else
            {
                result = s.Substring(0, s.Length < 50 ? s.Length : 50);
            }

            return result;
        }

        /// <summary>
        /// A new GUID ties together all log lines of this one search, including those of the
        /// exceptions caught below.
        /// </summary>
        private void DoSearch(VDNotesSession a_notesSession, object a_request)
        {
            Guid searchdebugid = Guid.NewGuid();
            int nCurrThreadId = Thread.CurrentThread.ManagedThreadId;
            string result;
            string msg = Environment.NewLine;
            try
            {
                var request = a_request as RfcSearchRequest;
                if (request == null)
                    throw new Exception(@"RfcSearchRequest is null");

                // Resolves the user's database before anything is opened; an authentication
                // failure here ends the search with no results.
                UserDBData dbData = GetNotesDbConfig(request.Principal);
                NotesDBConfig dbConfig = NotesDBConfigCreator.Create(m_adapter.NotesConfiguration.NotesConfig, dbData);
                var resultTransferer = new VDNotesSearchResultTransferer(new NotesTransferStrategyFactory(), m_adapter, m_nameForLog);
                var transferStrategyData = new NotesTransferStrategyData
                {
                    NotesConfig = dbConfig,
                    AdapterType = NotesTransferStrategyFactory.NotesPrivate
                };
                msg = $@"Tid({nCurrThreadId}) guid({searchdebugid}) User({debugToString(dbData)})";
                Log.NotesPriv.LOG_DEBUGHIGH("VDAdapterNotesPrivSearchWorkerProcess.DoSearch()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, msg));

                // The using block disposes the document collection when enumeration ends, on
                // cancel or on exception.
                using (IVDNotesDocEnumerable enumerable = VDNotesEnumeratorFactory.CreateDocumentCollection(m_adapter.DN, a_notesSession, dbConfig, request, m_nameForLog))
                {
                    IEnumerator<RfcSearchResultEntry> enumerator = VDNotesPrivEnumeratorFactory.CreateEnumerator(m_adapter.GetActivatedMapping(),
                            enumerable, request, resultTransferer,
                            transferStrategyData,
                            NotesAtlasConfig<NotesPrivAtlasConfig>.Instance,
                            m_nameForLog).GetEnumerator();
                    try
                    {
                        Log.NotesPriv.LOG_DEBUGHIGH("VDAdapterNotesPrivSearchWorkerProcess.DoSearch ",
                            VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, $"Enumerator: {enumerator} SearchDebugId: {searchdebugid}"));
                    }
                    catch
                    {
                    }
                    // MoveNext is called before the cancel flag is read, so after a cancel one
                    // more entry may be fetched but is not raised.
                    while (enumerator.MoveNext() && !m_cancelPending)
                    {
                        RfcSearchResultEntry entry = enumerator.Current;
                        // Result logging is wrapped so that a failure to format an entry cannot
                        // stop the enumeration.
                        try
                        {
                            result = debugToString(entry);
                            msg = $"Tid({nCurrThreadId}) guid({searchdebugid}){Environment.NewLine}Result({result})";
                            Log.NotesPriv.LOG_DEBUGHIGH("VDAdapterNotesPrivSearchWorkerProcess.DoSearch()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, msg));
                        }
                        catch
                        {
                        }
                        // Null entries produced by the enumerator are skipped without raising an
                        // event.
                        if (entry != null)
                            RaiseOnNewResult(entry);
                    }
                }
            }
            catch (VDirAdapterNotesPrivAuthenticationException ex)
            {
                // Authentication problems are logged as warnings and other failures as errors;
                // both store the message so that Search logs it again when it finishes.
                m_lastError = ex.Message;
                Log.NotesPriv.LOG_WARNING(ATLogEventType.WARNING, 
                    "VDAdapterNotesPrivSearchWorkerProcess.DoSearch " +
                    $" SearchDebugId: {searchdebugid}",
                    VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
            }
            catch (Exception ex)
            {
                m_lastError = ex.Message;
                Log.NotesPriv.LOG_ERROR(ATLogEventType.ERROR, 
                    "VDAdapterNotesPrivSearchWorkerProcess.DoSearch " +
                    $" SearchDebugId: {searchdebugid}",
                    VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
            }
        }
        #endregion Search

        /// <summary>
        /// A throwing subscriber is logged and swallowed, so a state change never fails because of
        /// a handler.
        /// </summary>
        private void RaiseOnStateChange(VDSearchWorker_State a_actualState)
        {
            try
            {
                if (OnStateChange != null)
                    OnStateChange(this, a_actualState);
            }
            catch (Exception ex)
            {
                Log.NotesPriv.LOG_WARNING(ATLogEventType.WARNING, "VDAdapterNotesPrivSearchWorkerProcess.OnStateChange()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
            }
        }

        private void RaiseOnNewResult(RfcSearchResultEntry a_resultEntry)
        {
            try
            {
                // The handler is copied to a local first, so a subscriber that unsubscribes
                // between the check and the call cannot cause a null call.
                var handler = OnNewResult;
                if (handler != null)
                    handler(this, a_resultEntry);
            }
            catch (Exception ex)
            {
                Log.NotesPriv.LOG_WARNING(ATLogEventType.WARNING,  
                    "VDAdapterNotesPrivSearchWorkerProcess.RaiseOnNewResult()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
            }
        }

        /// <summary>
        /// Prefixes messages with the log name and a comma. The exception overloads return an empty
        /// string for a null exception when no message is given, and fall back to the message alone
        /// otherwise.
        /// </summary>
        protected string WithLogName(string msg)
        {
            return m_nameForLog + ", " + msg;
        }
        protected string WithLogName(Exception ex)
        {
            return ex == null ? "" : $"{m_nameForLog}, {ex}";
        }
        protected string WithLogName(string msg, Exception ex)
        {
            return ex == null ? WithLogName(msg) : $"{m_nameForLog}, {msg} {ex}";
        }


        #endregion Private/Protected Methods
    }
}
