/*
 * Each call deserializes the configuration XML it receives into a NotesPrivConfiguration and hands
 * that configuration's NotesConfig to VDNotesAdminConfigHelperPriv. Since WCF creates a new
 * instance per call, no configuration is kept between calls.
 */
using System.ServiceModel;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// Serves the admin service from the configuration that each call hands in.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
	internal class VDAdapterConfigNotesPrivProcess : IVDAdapterNotesPrivAdminConfigProcess
	{
		public VDColumn[] GetSourceColumns(string a_configuration)
		{
			return VDNotesAdminConfigHelperPriv.CreateSourceColumns(VDAdapterConfiguration<NotesPrivConfiguration>.Deserialize(a_configuration).NotesConfig);
		}

		public string[] GetUserViews(string a_configuration)
		{
			return VDNotesAdminConfigHelperPriv.CreateUserViewList(VDAdapterConfiguration<NotesPrivConfiguration>.Deserialize(a_configuration).NotesConfig);
		}
	}
}
