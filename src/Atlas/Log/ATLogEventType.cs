namespace CALBEREL.Atlas.Log
{
	/// <summary>
	/// Kind of a logged event.
	/// </summary>
	public enum ATLogEventType
	{
		ERROR,
		WARNING
	}
}
