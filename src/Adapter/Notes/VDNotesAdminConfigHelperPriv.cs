/*
 * Builds the lists the Notes admin configuration offers, by sampling the directory instead of
 * reading every user database. Each method opens its own Notes session, takes at most three usable
 * e-mail-to-database entries through AuthentificationManager.CreateHashtable, derives a
 * NotesDBConfig for each one, and merges the source columns or view names found in those databases
 * into one result.
 */
using CALBEREL.Atlas.VDir;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Adapter.Notes.Authentification;
using CALBEREL.Atlas.VDir.NotesPriv.Process;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// Klasse Helferklasse für die Konfiguration des Notesadapters
	/// </summary>
	internal static class VDNotesAdminConfigHelperPriv
	{
		#region Methods

		/// <summary>
		/// Erstellt eine Source-Spalten-Liste
		/// </summary>
		/// <param name="a_privConfig">Notes-Konfiguration</param>
		/// <returns>Eine Liste set Source-Spalten</returns>
		internal static VDColumn[] CreateSourceColumns(NotesPrivConfig a_privConfig)
		{
			// Keyed by the column ID's string form, so when two databases return the same ID the
			// first one seen is kept.
			var columns = new Dictionary<string, VDColumn>();
			using (var session = VDNotesSession.Create(a_privConfig.Password, ""))
			{
				// Only the first three entries that pass AddRecordToHashtable are read, so columns
				// in databases of other users are not found. If the lookup throws, the table is
				// empty and the result is an empty array.
				Hashtable hash = AuthentificationManager.CreateHashtable(session,
																	   a_privConfig,
																	   3);
				foreach (DictionaryEntry entry in hash)
				{
					// Entries whose value is not UserDBData are skipped.
					if( entry.Value is UserDBData)
					{
						UserDBData dbData = entry.Value as UserDBData;
						NotesDBConfig notesDBConfig = NotesDBConfigCreator.Create( a_privConfig, dbData);
						VDColumn[] tmpColumns = VDNotesAdminConfigHelper.GetSourceColumns(notesDBConfig);
						foreach (var col in tmpColumns)
						{
							if (!columns.ContainsKey(col.ID.ToString()))
							{
								columns.Add(col.ID.ToString(), col);
							}
						}
					}
				}
			}

			return columns.Values.ToArray();
		}

		/// <summary>
		/// Erstellte eine Liste von allen Sichten, die dieser Notesadapter verwendet.
		/// </summary>
		/// <param name="a_privConfig"></param>
		/// <returns></returns>
		internal static string[] CreateUserViewList(NotesPrivConfig a_privConfig)
		{
			// The set drops repeated view names with the default, case-sensitive string
			// comparison.
			HashSet<string> viewList = new HashSet<string>();

			using (var session = VDNotesSession.Create(a_privConfig.Password, ""))
			{
				Hashtable hash = AuthentificationManager.CreateHashtable(session,
																	   a_privConfig,
																	   3);
				foreach (DictionaryEntry entry in hash)
				{
					if (entry.Value is UserDBData)
					{
						UserDBData dbData = entry.Value as UserDBData;
						NotesDBConfig notesDBConfig = NotesDBConfigCreator.Create(a_privConfig, dbData);
						foreach (string sSicht in VDNotesAdminConfigHelper.GetViewNames(session, notesDBConfig.Servername, notesDBConfig.DatabaseFilename))
						{
							viewList.Add(sSicht);
						}
					}
				}
			}

			// The array follows the set's enumeration order, which is not sorted.
			return viewList.ToArray();
		}
		#endregion
	}
}
