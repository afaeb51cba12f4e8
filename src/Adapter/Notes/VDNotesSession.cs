using System;

using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// A Notes session; a session serves one thread at a time.
	/// </summary>
	public sealed class VDNotesSession : IDisposable
	{
		private VDNotesSession(NotesSession a_session)
		{
			Session = a_session;
		}

		public NotesSession Session { get; private set; }

		/// <param name="a_password">Password of the Notes ID.</param>
		/// <param name="a_userName">Reserved for the name of a Notes user; the ID of the client is used.</param>
		public static VDNotesSession Create(string a_password, string a_userName)
		{
			var session = new NotesSession();
			session.Initialize(a_password);
			return new VDNotesSession(session);
		}

		public void Dispose()
		{
			Session = null;
		}
	}
}
