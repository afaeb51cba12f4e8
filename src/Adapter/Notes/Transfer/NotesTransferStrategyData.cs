using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Transfer
{
	/// <summary>
	/// What a search hands to the transfer of its entries.
	/// </summary>
	public class NotesTransferStrategyData
	{
		public NotesDBConfig NotesConfig { get; set; }

		/// <summary>The kind of Notes adapter, e.g. "NOTESPRIVATE".</summary>
		public string AdapterType { get; set; }

		/// <summary>The mail address of the user whose database is searched.</summary>
		public string Mail { get; set; }

		public IATLog Logger { get; set; }
	}
}
