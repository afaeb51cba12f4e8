/*
 * Message texts of the Notes adapters: one fixed text, and one that names the mail address it is
 * given.
 */
namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// Messages of the Notes adapters.
	/// </summary>
	public static class ResXNotesCltExport
	{
		public const string Ids_AuthExc_NoMailAddressObj = "The request names no mail address of a Notes user.";

		public static string Ids_AuthExc_NoDBFileFoundObj(string a_mail)
		{
			return $"No database file found for the mail address {a_mail}.";
		}
	}
}
