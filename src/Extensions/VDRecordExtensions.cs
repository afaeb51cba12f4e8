namespace CALBEREL.Atlas.VDir.Extensions
{
	public static class VDRecordExtensions
	{
		/// <summary>
		/// The first value of the column, or null when the record has none.
		/// </summary>
		public static string GetFirstValueAsString(this IVDRecord a_record, string a_column)
		{
			return a_column != null && a_record.TryGetValue(a_column, out var values) && values.Length > 0 ? values[0] : null;
		}
	}
}
