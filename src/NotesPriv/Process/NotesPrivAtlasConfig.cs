/*
 * Supplies this adapter's name to the generic Notes configuration base.
 */
using CALBEREL.Atlas.VDir.Adapter.Notes;

namespace CALBEREL.Atlas.VDir.NotesPriv.Process
{
	class NotesPrivAtlasConfig : NotesAtlasConfig<NotesPrivAtlasConfig>
	{
		protected override string getAdapterName()
		{
			return "npriv";
		}
	}
}
