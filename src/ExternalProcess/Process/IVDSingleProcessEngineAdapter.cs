using System.ServiceModel;

using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Security;

namespace CALBEREL.Atlas.VDir.ExternalProcess.Process
{
	/// <summary>
	/// Contract of an adapter that runs in its own process; one session per adapter instance of the core.
	/// </summary>
	[ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IVDSingleProcessEngineAdapterCallback))]
	public interface IVDSingleProcessEngineAdapter
	{
		[OperationContract]
		void Activate(string a_dn, string a_configuration);

		[OperationContract]
		void Deactivate();

		[OperationContract]
		VDMapping[] GetMappings();

		/// <summary>Starts a search; its entries, with only the requested attributes, and states arrive through the callback under the returned id.</summary>
		[OperationContract]
		string StartSearch(RfcSearchRequest a_request, VDIndexUserInfoCSPA a_userInfo);

		[OperationContract]
		void CancelSearch(string a_searchWorkerId);

		[OperationContract]
		void CompleteSearch(string a_searchWorkerId);
	}
}
