/*
 * Handler signatures of the search worker events: a new entry, a serialized entry and a state
 * change; the extended state change also says whether the adapter passes it on to the core.
 */
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;

namespace CALBEREL.Atlas.VDir.ExternalProcess.Process
{
	public delegate void VDSearchWorkerProc_NewResultDelegate(object a_sender, RfcSearchResultEntry a_entry);

	public delegate void VDSearchWorkerProc_NewSerializedResultDelegate(object a_sender, byte[] a_serializedEntry);

	public delegate void VDSearchWorkerProc_StateDelegate(object a_sender, VDSearchWorker_State a_state);

	public delegate void VDSearchWorkerProcessEx_StateChangeDelegate(object a_sender, VDSearchWorker_State a_state, bool a_notifyServer);
}
