using System;
using System.IO;

using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.ExternalProcess.Process;

namespace CALBEREL.Atlas.VDir.NotesPriv.Process
{
	// ReSharper disable NotAccessedField.Local

	class Program
	{
		public const string ConfigFilename = "ConfigFilename";

		static void initProcess(string[] a_args)
		{
			try
			{
				// Default file name when no ConfigFilename argument is given; relative names
				// resolve against the application base directory.
				string configPath = "atlas.xml";

				if (a_args != null)
				{
					var argParser = new NotesCommandLineParser(ConfigFilename);
					argParser.Match(a_args);

					var arg = argParser[ConfigFilename];
					if (arg != null)
					{
						string configFileName = arg.Value;
						if (!String.IsNullOrEmpty(configFileName))
						{
							configPath = configFileName;
						}
					}		// if End
				}		// if End

				// ApplicationBase liefert zuverlässig den Pfad zu den Config-Dateien, dathre wird an dieser Stelle der backslash 
				// für das Lesen aus dem Verzeichnis benötigt.
				configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configPath);

				ATLoaderServices.ConfigFilePath = configPath;
				// Touches the instance so the configuration loads right after the path is set; a
				// failure is logged and ends the process before the service host starts.
				var lazy = NotesPrivAtlasConfig.Instance;
			}
			catch (Exception ex)
			{
				Log.NotesPriv.LOG_ERROR("Program.initProcess", ex);
				throw;
			}
		}

		static void Main(string[] a_args)
		{
			initProcess(a_args);

			VDSingleProcessLogger.Instance.SetCreateProcessLogger(() => Log.NotesPriv);

			try
			{
				VDSingleProcessServiceHostInstance hostInstance = VDSingleProcessServiceHostInstance.Instance;
				hostInstance.Host = VDSingleProcessServiceHostFactory<VDAdapterNotesPrivProcess, IVDAdapterNotesPrivAdminConfigProcess, VDAdapterConfigNotesPrivProcess>.Create(Log.NotesPriv, a_args);
				// Waits up to 5 minutes for the host to open.
				hostInstance.Open(new TimeSpan(0, 5, 0));
				hostInstance.StartWaitForConnect(0);
				hostInstance.WaitForExit();
				// Not reached if an earlier call throws; the exception is only logged.
				hostInstance.Dispose();

			}
			catch (Exception ex)
			{
				Log.NotesPriv.LOG_ERROR("Program.Main", ex);
			}
		}
    }
}
