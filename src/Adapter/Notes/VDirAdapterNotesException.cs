using System;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// An error of a Notes adapter.
	/// </summary>
	public class VDirAdapterNotesException : Exception
	{
		public VDirAdapterNotesException()
		{
		}

		public VDirAdapterNotesException(string a_message) : base(a_message)
		{
		}
	}
}
