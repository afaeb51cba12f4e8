namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// The user of a request has no mail database that the private adapter may search.
	/// </summary>
	public class VDirAdapterNotesPrivAuthenticationException : VDirAdapterNotesException
	{
		public VDirAdapterNotesPrivAuthenticationException(string a_message) : base(a_message)
		{
		}
	}
}
