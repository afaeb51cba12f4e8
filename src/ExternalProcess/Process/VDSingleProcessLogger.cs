using System;

using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.VDir.ExternalProcess.Process
{
	/// <summary>
	/// The framework's own log: the process log that the program hands in.
	/// </summary>
	public sealed class VDSingleProcessLogger
	{
		private Func<IATLoggingEx> m_createProcessLogger;

		public static VDSingleProcessLogger Instance { get; } = new VDSingleProcessLogger();

		public void SetCreateProcessLogger(Func<IATLoggingEx> a_createProcessLogger)
		{
			m_createProcessLogger = a_createProcessLogger;
		}

		public IATLoggingEx Log
		{
			get { return m_createProcessLogger(); }
		}
	}
}
