using System;
using System.Linq;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Transfer
{
	/// <summary>
	/// The transfer strategy of each kind of Notes adapter: which values of a record's column go into an entry.
	/// </summary>
	public class NotesTransferStrategyFactory
	{
		public const string NotesPrivate = "NOTESPRIVATE";

		/// <summary>
		/// Private contacts pass on their non-empty values. An unknown adapter type throws.
		/// </summary>
		public Func<IVDRecord, string, string[]> Create(NotesTransferStrategyData a_data)
		{
			if (a_data.AdapterType != NotesPrivate)
			{
				throw new NotSupportedException("No transfer strategy for the adapter type " + a_data.AdapterType);
			}
			return (a_record, a_column) => a_column != null && a_record.TryGetValue(a_column, out var values)
				? values.Where(a_value => !string.IsNullOrEmpty(a_value)).ToArray()
				: null;
		}
	}
}
