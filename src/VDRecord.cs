using System;
using System.Collections.Generic;

namespace CALBEREL.Atlas.VDir
{
	/// <summary>
	/// Record whose column names are case-insensitive.
	/// </summary>
	public class VDRecord : Dictionary<string, string[]>, IVDRecord
	{
		public VDRecord() : base(StringComparer.OrdinalIgnoreCase)
		{
		}
	}
}
