/*
 * Keeps an in-memory table that maps normalized e-mail addresses to the server and database file
 * of each user, read from a Notes directory view. Start stores the configuration, builds the table
 * once on a background task and arms a one-shot timer. Each time the timer fires it rebuilds the
 * table and re-arms itself while the manager is running. A rebuild creates a new table and swaps
 * it in under m_hashtableLock, so lookups in TryGetDbUserFileData only take the reference under
 * the lock. Until the first non-empty build has finished, a lookup that misses falls back to a
 * direct directory scan.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Timers;
using System.Threading.Tasks;
using System.Text;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.Adapter.Notes.Authentification;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Extensions;
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.NotesPriv.Process
{
	/// <summary>
	/// Klasse AuthentificationManager holt die Daten für die Authentifizierung an Notes aus dem Verzeichnis 
	/// und speichert sie in einer Hashtable.
	/// Mit Start bzw. Stop lässt sich der Timer, der die Daten der Hashtable regelmäßig aktualisiert, 
	/// starten bzw. anhalten.
	/// </summary>
	internal class AuthentificationManager
	{
		/// <summary>
		/// 900000 ms is 15 minutes between the end of one rebuild and the start of the next.
		/// </summary>
		private const int TimerInterval = 900000;		//15min

		#region Member
		private bool m_isRunning;
		private bool m_firstInitFinished = false;
		private readonly object m_hashtableLock = new object();				// lock for hashtable
		/// <summary>
		/// Replaced as a whole on each successful rebuild and never modified afterwards, so a
		/// reference read under the lock stays consistent.
		/// </summary>
		private Hashtable m_hashtable = new Hashtable();
		private NotesPrivConfig m_notesConfig;
		private string m_nameForLog;
		private Timer m_timer;
		#endregion

		#region Constructor
		/// <summary>
		/// Konstruktor: initialisiert den Timer.
		/// </summary>
		internal AuthentificationManager()
		{
			this.m_nameForLog = string.Empty;
			InitTimer();
		}

		#endregion

		#region Private Helper: Start and Stop Timer and Elapsed-Method.

		/// <summary>
		/// Builds the key used for both storing and lookup: null becomes empty, then the value is
		/// trimmed and lower-cased, e.g. " MixedCase " becomes "mixedcase".
		/// </summary>
		private static string NormalizeKey(string a_hashKey)
		{
            if (a_hashKey == null)
            {
                return String.Empty;
            }

            return a_hashKey.Trim().ToLower();
		}

		/// <summary>
		/// Requires Start to have run, because the fallback scan uses m_notesConfig. A key whose
		/// value is not UserDBData counts as a miss with no fallback.
		/// </summary>
		internal bool TryGetDbUserFileData(string a_mailaddress, out UserDBData a_dbFileData)
		{
			var result = false;
			a_dbFileData = null;

			string mail = NormalizeKey(a_mailaddress);
            Hashtable hash;
            lock (this.m_hashtableLock)
			{
                hash = this.m_hashtable;
			}

			if (hash.ContainsKey(mail))
			{
				a_dbFileData = hash[mail] as UserDBData;
				if( a_dbFileData != null)
				{
					result = true;
				}
			}
			else if( m_firstInitFinished == false)
			{
				using (VDNotesSession session = VDNotesSession.Create(this.m_notesConfig.Password, ""))
				{
					a_dbFileData = FindEmailInNotes(session, this.m_notesConfig, a_mailaddress);
					result = a_dbFileData != null;
				}
			}

			return result;
		}

		/// <summary>
		/// Fügt einen Eintrag eigenen Hashtable hinzu
		/// </summary>
		/// <param name="a_table">Hashtable in die der Eintrag hinzugefügt weden soll.</param>
		/// <param name="a_record">Eintrag, der hinzugefügt werden soll.</param>
		/// <param name="a_config">Konfiguration</param>
		/// <param name="a_nameForLog">Der String wird für das Logging angezeigt.</param>
		/// <returns>true, wenn der Eintrag hinzugefügt werden konnte, false wenn er aus irgendeinem Grund nicht hinzugefügt werden konnte.</returns>
		protected static bool AddRecordToHashtable(Hashtable a_table,
			                                       IVDRecord a_record, 
							                       NotesPrivConfig a_config,
							                       string a_nameForLog = "")
		{
			bool result = false;

			try
			{
				string mail = a_record.GetFirstValueAsString(a_config.LookupColumnEmail);
				mail = NormalizeKey(mail);
				string dbFilePathname = a_record.GetFirstValueAsString(a_config.LookupColumnDBFile);
				string servername = a_record.GetFirstValueAsString(a_config.LookupColumnServername);

				if (!String.IsNullOrEmpty(mail) && !String.IsNullOrEmpty(dbFilePathname))
				{
					Log.NotesPriv.TRACE($"Neuer Eintrag: Mailaddress: {mail} DbFilename: {dbFilePathname} Servername: {servername}");
					a_table[mail] = new UserDBData(servername, dbFilePathname);
					result = true;
				}
				else
				{
					Log.NotesPriv.INFO($"Der folgende Eintrag kann nicht hinzugefügt werden, da nicht alle Daten vollständig sind: " +
						                $"Mailaddress: {mail}" +
										$" DatebaseFilename: {dbFilePathname}" +
										$" Servername {servername}");
				}
				return result;
			}
			catch (Exception ex)
			{
				Log.NotesPriv.ERROR(ex);
			}

			return false;
		}

		/// <summary>
		/// Scans every record of the configured view into a new table. Whether that table is used
		/// is decided by RebuildHashtable.
		/// </summary>
		private Hashtable CreateHashtable()
		{
			Hashtable hash = new Hashtable();
			var sw = Stopwatch.StartNew();

			Logger.TRACE(WithLogName("Start..."));

			using (VDNotesSession session = VDNotesSession.Create(this.m_notesConfig.Password, ""))
			{
				Log.NotesPriv.LOG_DEBUGHIGH("AuthentificationManger.CreateHashtable", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "Session created."));

				using (IVDNotesDocEnumerable docEnum = VDNotesEnumeratorFactory.CreateDocumentEnumerator(session, this.m_notesConfig))
				{
					Log.NotesPriv.LOG_DEBUGHIGH("AuthentificationManger.CreateHashtable", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "DocumentEnumerator created."));
					foreach (IVDRecord record in new VDNotesPrivRecordEnumerable(docEnum))
					{
						AddRecordToHashtable(hash, record, this.m_notesConfig, this.m_nameForLog);
						// Checked after every record, so Stop aborts a running build. The
						// exception reaches RebuildHashtable, which logs it and keeps the previous
						// table.
						if (!this.m_isRunning)
						{
							throw new VDirAdapterNotesException();
						}		// if End
					}		// foreach End
				}		// using VDNotesDocEnumerable End
			}		// using VDNotesSession End

			sw.Stop();
			Logger.TRACE(WithLogName($"Finished in {sw.ElapsedMilliseconds} ms, Entries: {hash.Count}."));

			// The full table, with every address, is logged only when debug logging is enabled.
			if (Log.NotesPriv.IsDebugEnabled)
			{
				Logger.TRACE(WithLogName("Konfiguration: " + this.m_notesConfig?.ToString() + "Hashtable: " + GetAuthHashtableAsString(hash)));
			}

			return hash;
		}

		private static string GetAuthHashtableAsString(Hashtable a_table)
		{
			if (a_table == null) return "";
			var table = new StringBuilder();

			foreach( DictionaryEntry entry in a_table)
			{
				table.AppendFormat("E-Mail: {0} UserDBData: {1}", entry.Key, entry.Value);
				table.AppendLine();
			}
			return table.ToString();
		}

		/// <summary>
		/// Erstellt ein Hashtable mit den ersten maxNumbers Eintrage aus der Konfiguration.
		/// </summary>
		/// <param name="a_session">Aktuelle Session.</param>
		/// <param name="a_config">Aktuelle Konfiguration.</param>
		/// <param name="a_maxNumbers">Maximale Anzahl an Eintragen im Hashtable.</param>
		/// <returns>Hashtable</returns>
		public static Hashtable CreateHashtable(VDNotesSession a_session,
		    									NotesPrivConfig a_config,
											    int a_maxNumbers)
		{
			Hashtable hash = new Hashtable();

			try
			{
				using (IVDNotesDocEnumerable docEnum = VDNotesEnumeratorFactory.CreateDocumentEnumerator(a_session, a_config))
				{
					var docEnumerator = new VDNotesPrivRecordEnumerable(docEnum).GetEnumerator();
					int count = 0;

					while (docEnumerator.MoveNext() && count < a_maxNumbers)
					{
						IVDRecord record = docEnumerator.Current;
						if (AddRecordToHashtable(hash, record, a_config))
						{
							count++;
						}
					}

					return hash;
				}		// using IVDNotesDocEnumerable end
			}
			catch (Exception ex)
			{
				Log.NotesPriv.ERROR(ex);
			}

			return new Hashtable();
		}

		/// <summary>
		/// Walks the records in order and returns the first one whose normalized e-mail matches, or
		/// null. Unlike AddRecordToHashtable, it does not require the server or file values to be
		/// non-empty.
		/// </summary>
		internal static UserDBData FindEmailInNotes(VDNotesSession a_session,
													NotesPrivConfig a_config,
													string a_mail)
		{
			using (IVDNotesDocEnumerable docEnum = VDNotesEnumeratorFactory.CreateDocumentEnumerator(a_session, a_config))
			{
				using (var docEnumerator = new VDNotesPrivRecordEnumerable(docEnum))
				{
					var recordEnumerator = docEnumerator.GetEnumerator();
					var mail = NormalizeKey(a_mail);
					while (recordEnumerator.MoveNext())
					{
						IVDRecord record = recordEnumerator.Current;
						if (NormalizeKey(record.GetFirstValueAsString(a_config.LookupColumnEmail)) == mail)
						{
							var servername = record.GetFirstValueAsString(a_config.LookupColumnServername);
							var dbFilePathname = record.GetFirstValueAsString(a_config.LookupColumnDBFile);
							var userDbData = new UserDBData(servername, dbFilePathname);
							Log.NotesPriv.LOG_DEBUGHIGH("AuthentificationManager.FindEmailInNotes", "Found for user: {0} UserDbData: {1}." , mail, userDbData);
							return userDbData;
						}		// if End
					}		// while End
				}		// using VDNotesPrivRecordEnumerable End
			}

			return null;
		}

		/// <summary>
		/// (asynchroner Aufruf von RebuildHashtable, RebuildHashtable beinhaltet das try-catch Statement)
		/// </summary>
		private void RebuildHashtableAsync()
		{
			// Runs on the thread pool so that Start returns without waiting for the first full
			// scan.
			Task.Run(() =>
			{
				try
				{
					this.RebuildHashtable();
				}
				catch (Exception ex)
				{
					Log.NotesPriv.ERROR(ex);
				}
			});
		}

		private void RebuildHashtable()
		{
			try
			{
				var notesUserCollection = CreateHashtable();
				// An empty result keeps the previous table and leaves m_firstInitFinished
				// unchanged, so misses keep falling back to the direct scan.
				if( notesUserCollection != null && notesUserCollection.Count > 0)
				{
					lock( this.m_hashtableLock)
					{
						this.m_hashtable = notesUserCollection;
					}
					m_firstInitFinished = true;
				}
				else
				{
					Logger.WARNING("No data found.");
				}
			}
			catch( Exception e)
			{
				Logger.ERROR(WithLogName(e));
			}
		}

		private void InitTimer()
		{
			this.m_timer = new Timer();
			this.m_timer.Elapsed += new ElapsedEventHandler(this.m_timer_Elapsed);

			// AutoReset is false, so the timer fires once per Start call and cannot overlap a
			// rebuild that is still running.
			this.m_timer.AutoReset = false;
			this.m_timer.Interval = TimerInterval;
		}

		/// <summary>
		/// Stößt den Aufbau des Caches an und startet danach den Timer erneut, solange der Manager läuft.
		/// </summary>
		/// <param name="a_sender"></param>
		/// <param name="a_e"></param>
		private void m_timer_Elapsed(object a_sender, ElapsedEventArgs a_e)
		{
			try
			{
				Logger.TRACE(WithLogName("Cache wird neu aufgebaut..."));
				RebuildHashtable();
			}
			catch( Exception ex)
			{
				Logger.ERROR(WithLogName(ex));
			}
			finally
			{
				// The timer is re-armed only while running, after the rebuild has finished, so a
				// Stop during a rebuild ends the cycle.
				if( this.m_isRunning)
				{
					this.m_timer.Start();
				}
			}
		}
		#endregion

		#region General Methods
		internal void Start(NotesPrivConfiguration a_notesConfig)
		{
            try
            {
                this.m_notesConfig = a_notesConfig.NotesConfig;
                this.m_nameForLog = a_notesConfig.GetNameForLog();
                // Sets UseFilter to false on the NotesConfig object taken from the configuration
                // before any enumeration uses it.
                this.m_notesConfig.UseFilter = false;

                // Must be set before the background build starts, because CreateHashtable aborts
                // as soon as it sees false.
                this.m_isRunning = true;
                this.RebuildHashtableAsync();
                this.m_timer.Start();
            }
            catch( Exception e)
            {
                Logger.ERROR(e);
                throw;
            }
		}

		internal void Stop()
        {
            try
            {
                // The current table is kept for lookups. A build already in progress aborts after
                // its current record.
                this.m_isRunning = false;
                this.m_timer.Stop();
            }
            catch (Exception e)
            {
                Logger.WARNING(WithLogName(e));
            }
        }
		#endregion

		#region Logging
		// Logger
		protected IATLog Logger
		{
			get { return Log.NotesPriv; }
		}
		// WithLogName
		protected string WithLogName(string msg)
		{
			return this.m_nameForLog + ", " + msg;
		}

		protected string WithLogName(Exception ex)
		{
			// A null exception yields an empty string, not the log name.
			if (ex == null)
			{
				return "";
			}

			return $"{this.m_nameForLog}, {ex}";
		}


		protected string WithLogName(string msg, Exception ex)
		{
			if (ex == null)
			{
				return WithLogName(msg);
			}

			return $"{this.m_nameForLog}, {msg} {ex}";
		}
		#endregion
	}		// class End
}		// namespace End
