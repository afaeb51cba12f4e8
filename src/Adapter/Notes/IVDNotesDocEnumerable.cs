using System;
using System.Collections.Generic;

using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// Documents of a Notes view, read while they are enumerated.
	/// </summary>
	public interface IVDNotesDocEnumerable : IEnumerable<NotesDocument>, IDisposable
	{
		string NameForLog { get; }
	}
}
