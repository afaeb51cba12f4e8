namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
	/// <summary>The work of a task of the older Notes thread pool.</summary>
	public delegate void NotesTPTaskWorkDel(VDNotesSession a_session, object a_request);
}
