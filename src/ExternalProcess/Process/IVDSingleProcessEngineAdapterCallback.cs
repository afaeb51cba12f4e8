using System.ServiceModel;

using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;

namespace CALBEREL.Atlas.VDir.ExternalProcess.Process
{
	/// <summary>
	/// Callback of the core: receives the entries and state changes of the searches of a session.
	/// </summary>
	public interface IVDSingleProcessEngineAdapterCallback
	{
		[OperationContract(IsOneWay = true)]
		void OnNewResult(string a_searchWorkerId, RfcSearchResultEntry a_entry);

		[OperationContract(IsOneWay = true)]
		void OnStateChange(string a_searchWorkerId, VDSearchWorker_State a_state, string a_errorMsg);
	}
}
