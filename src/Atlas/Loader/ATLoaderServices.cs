namespace CALBEREL.Atlas.Loader
{
	/// <summary>
	/// Services of the loader that every component of the process shares.
	/// </summary>
	public static class ATLoaderServices
	{
		/// <summary>
		/// Full path of the process's configuration file (atlas.xml).
		/// </summary>
		public static string ConfigFilePath { get; set; }
	}
}
