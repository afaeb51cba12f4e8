namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// A search worker whose search runs on a thread of the Notes thread pool, with that thread's session.
	/// </summary>
	public interface INotesSearchWorkerProcess
	{
		string SearchWorkerId { get; set; }
		object UserInfo { set; }
		bool ExecuteSearch(VDNotesSession a_notesSession, object objRequest);
		string GetErrorMsg();
	}
}
