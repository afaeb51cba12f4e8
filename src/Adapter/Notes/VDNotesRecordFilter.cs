using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// Prepares each value of a Notes document before it goes into a record.
	/// </summary>
	public abstract class VDNotesRecordFilter
	{
		protected VDNotesRecordFilter(IATLog a_logger, string a_nameForLog)
		{
			Logger = a_logger;
			NameForLog = a_nameForLog;
		}

		public IATLog Logger { get; }

		public string NameForLog { get; }

		/// <summary>A value of an item.</summary>
		public abstract string FilterString(string a_notesValue);

		public abstract string FilterNotesID(string a_notesID);

		public abstract string FilterNotesURL(string a_notesURL);

		public abstract string FilterUniversalID(string a_universalID);
	}
}
