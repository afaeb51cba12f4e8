namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// The settings of a Notes adapter in the process's configuration file.
	/// </summary>
	public interface INotesAtlasConfig
	{
		/// <summary>Trace each value that a search transfers.</summary>
		bool DebugTransfer { get; }
	}
}
