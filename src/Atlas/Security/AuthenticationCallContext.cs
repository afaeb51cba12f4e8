using System.Runtime.Remoting.Messaging;

namespace CALBEREL.Atlas.Security
{
	/// <summary>
	/// Authentication data that travels with the logical call context of a thread.
	/// </summary>
	public static class AuthenticationCallContext
	{
		private const string SlotName = "CALBEREL.Atlas.Security.AuthenticationCallContext";

		/// <summary>
		/// Clears the authentication data of the calling thread's call context.
		/// </summary>
		public static void DeleteContext()
		{
			CallContext.FreeNamedDataSlot(SlotName);
		}
	}
}
