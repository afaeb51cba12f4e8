/*
 * Writes an external process's log lines to one file. CreateProcessLog reads the level once and
 * builds the path. Every public method funnels into write, which appends one timestamped line
 * under a lock. Trace and debug methods go through debug and are dropped unless debug was enabled.
 * INFO, WARNING and ERROR always write.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.ExternalProcess.Process
{
	/// <summary>
	/// Log of an external process: appends timestamped lines to "&lt;exe folder&gt;/&lt;product&gt;.&lt;name&gt;.log".
	/// TRACE and DEBUG lines are written only when &lt;log level="debug"/&gt; stands in the loader's configuration file.
	/// </summary>
	public sealed class ATExternalProcessLogEx : IATLoggingEx
	{
		private readonly object m_lock = new object();
		private readonly string m_fileName;

		private ATExternalProcessLogEx(string a_fileName, bool a_isDebugEnabled)
		{
			m_fileName = a_fileName;
			IsDebugEnabled = a_isDebugEnabled;
		}

		/// <summary>
		/// Creates the log of the process; the level is read once from the loader's configuration file.
		/// </summary>
		public static IATLoggingEx CreateProcessLog(string a_product, string a_name)
		{
			string level = null;
			string configPath = ATLoaderServices.ConfigFilePath;
			if (File.Exists(configPath))
			{
				// Takes the level attribute of the first log element anywhere in the file. A
				// missing element or attribute leaves null, which counts as not debug.
				level = (string)XDocument.Load(configPath).Descendants("log").Select(a_log => a_log.Attribute("level")).FirstOrDefault();
			}
			string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, a_product + "." + a_name + ".log");
			// The comparison ignores case, so level="Debug" enables debug lines, while any other
			// value, e.g. "info", disables them.
			return new ATExternalProcessLogEx(fileName, String.Equals(level, "debug", StringComparison.OrdinalIgnoreCase));
		}

		public bool IsDebugEnabled { get; }

		private void write(string a_level, string a_message)
		{
			// The lock serializes appends from threads that share this instance. Each line opens
			// and closes the file, and an I/O error reaches the caller.
			lock (m_lock)
			{
				File.AppendAllText(m_fileName, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {a_level} {a_message}{Environment.NewLine}");
			}
		}

		private void debug(string a_message)
		{
			if (IsDebugEnabled)
			{
				write("DEBUG", a_message);
			}
		}

		public void TRACE(string a_message) { debug(a_message); }
		/// <summary>
		/// The delegate is invoked only when debug is enabled, so its message is not built
		/// otherwise.
		/// </summary>
		public void TRACE(Func<string> a_message) { if (IsDebugEnabled) debug(a_message()); }
		public void INFO(string a_message) { write("INFO", a_message); }
		public void WARNING(string a_message) { write("WARNING", a_message); }
		public void WARNING(Exception a_exception) { write("WARNING", a_exception.ToString()); }
		public void WARNING(Func<string> a_message) { write("WARNING", a_message()); }
		public void ERROR(string a_message) { write("ERROR", a_message); }
		public void ERROR(Exception a_exception) { write("ERROR", a_exception.ToString()); }

		public void LOG_DEBUG(string a_source, string a_message) { debug(a_source + ": " + a_message); }

		public void LOG_DEBUGHIGH(string a_source, string a_format, params object[] a_args)
		{
			if (IsDebugEnabled)
			{
				// Without arguments the format is written as is, so braces in it cannot make
				// String.Format throw.
				debug(a_source + ": " + (a_args.Length == 0 ? a_format : String.Format(a_format, a_args)));
			}
		}

		public void LOG_WARNING(ATLogEventType a_type, string a_source, string a_message) { write(a_type.ToString(), a_source + ": " + a_message); }
		public void LOG_WARNING(string a_source, Exception a_exception) { write("WARNING", a_source + ": " + a_exception); }
		public void LOG_ERROR(ATLogEventType a_type, string a_source, string a_message) { write(a_type.ToString(), a_source + ": " + a_message); }
		public void LOG_ERROR(string a_source, Exception a_exception) { write("ERROR", a_source + ": " + a_exception); }
	}
}
