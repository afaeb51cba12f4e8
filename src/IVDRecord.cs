using System.Collections.Generic;

namespace CALBEREL.Atlas.VDir
{
	/// <summary>
	/// A record of a source: the values of each of its columns.
	/// </summary>
	public interface IVDRecord : IReadOnlyDictionary<string, string[]>
	{
	}
}
