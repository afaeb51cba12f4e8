using System;

namespace CALBEREL.Atlas.Log
{
	/// <summary>
	/// Logger of the Atlas components. TRACE lines are written only while debugging is enabled.
	/// </summary>
	public interface IATLog
	{
		void TRACE(string a_message);
		/// <summary>The message is only built when it is written.</summary>
		void TRACE(Func<string> a_message);
		void INFO(string a_message);
		void WARNING(string a_message);
		void WARNING(Exception a_exception);
		void WARNING(Func<string> a_message);
		void ERROR(string a_message);
		void ERROR(Exception a_exception);
	}
}
