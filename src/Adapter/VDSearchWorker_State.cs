namespace CALBEREL.Atlas.VDir.Adapter
{
	/// <summary>
	/// State of a search worker. Finished and Canceled end the older workers' searches, Complete and
	/// Cancelled those of the extended workers.
	/// </summary>
	public enum VDSearchWorker_State
	{
		Initialized,
		Working,
		Finished,
		Canceled,
		Cancelled,
		Complete
	}
}
