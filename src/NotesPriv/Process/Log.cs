/*
 * Provides the single process-wide logger for the private Notes adapter.
 */
using CALBEREL.Atlas.ExternalProcess.Process;
using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.VDir.NotesPriv.Process
{
	/// <summary>
	/// Logger.
	/// </summary>
	internal sealed class Log
	{
		private static readonly object s_lock = new object();
		private static IATLoggingEx s_logger;

		public static IATLoggingEx NotesPriv
		{
			get
			{
				// Created on first use. The second null check inside the lock keeps concurrent
				// first callers from creating it twice.
				if (s_logger == null)
				{
					lock (s_lock)
					{
						if (s_logger == null)
						{
							s_logger = ATExternalProcessLogEx.CreateProcessLog("VDir", "NotesPriv");
						}
					}		// lock End
				}
				return s_logger;
			}
		}
	}		// class End
}		// namespace End
