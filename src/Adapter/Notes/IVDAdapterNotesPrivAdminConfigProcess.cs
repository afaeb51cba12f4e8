using System.ServiceModel;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// Admin service of the private Notes adapter: what a configuration can use.
	/// </summary>
	[ServiceContract]
	public interface IVDAdapterNotesPrivAdminConfigProcess
	{
		/// <summary>The source columns of the users' mail databases.</summary>
		[OperationContract]
		VDColumn[] GetSourceColumns(string a_configuration);

		/// <summary>The views of the users' mail databases.</summary>
		[OperationContract]
		string[] GetUserViews(string a_configuration);
	}
}
