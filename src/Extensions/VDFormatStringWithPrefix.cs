namespace CALBEREL.Atlas.VDir.Extensions
{
	public static class VDFormatStringWithPrefix
	{
		/// <summary>
		/// "prefix, message", or the message alone without a prefix.
		/// </summary>
		public static string GetStringWithPrefix(string a_prefix, string a_message)
		{
			return string.IsNullOrEmpty(a_prefix) ? a_message : a_prefix + ", " + a_message;
		}
	}
}
