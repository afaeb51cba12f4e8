namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
	/// <summary>
	/// What a search job is for: a user's own search, or one that fills the core's index.
	/// </summary>
	public enum NotesJobType
	{
		userSearch,
		dbIndexSearch
	}
}
