using CALBEREL.Atlas.VDir.LDAP.Rfc2251;

namespace CALBEREL.Atlas.VDir.ExternalProcess.Process
{
	/// <summary>
	/// Runs one search of an adapter and reports its entries and state changes.
	/// </summary>
	public interface IVDSearchWorkerProcess
	{
		string SearchWorkerId { get; set; }
		object UserInfo { set; }
		void Execute(RfcSearchRequest a_request);
		void CancelOperation();
		string GetErrorMsg();

		event VDSearchWorkerProc_NewResultDelegate OnNewResult;
		event VDSearchWorkerProc_NewSerializedResultDelegate OnNewSerializedResult;
		event VDSearchWorkerProc_StateDelegate OnStateChange;
	}
}
