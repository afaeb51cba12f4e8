using System;

namespace CALBEREL.Atlas.Log
{
	/// <summary>
	/// Logger with a source for each line. The debug lines are written only while debugging is enabled.
	/// </summary>
	public interface IATLoggingEx : IATLog
	{
		bool IsDebugEnabled { get; }
		void LOG_DEBUG(string a_source, string a_message);
		/// <summary>The message is formatted with the arguments when there are any.</summary>
		void LOG_DEBUGHIGH(string a_source, string a_format, params object[] a_args);
		void LOG_WARNING(ATLogEventType a_type, string a_source, string a_message);
		void LOG_WARNING(string a_source, Exception a_exception);
		void LOG_ERROR(ATLogEventType a_type, string a_source, string a_message);
		void LOG_ERROR(string a_source, Exception a_exception);
	}
}
