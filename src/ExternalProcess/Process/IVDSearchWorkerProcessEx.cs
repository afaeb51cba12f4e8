using CALBEREL.Atlas.VDir.Adapter;

namespace CALBEREL.Atlas.VDir.ExternalProcess.Process
{
	/// <summary>
	/// Search worker that the core completes, and whose state changes say whether they are for the core.
	/// </summary>
	public interface IVDSearchWorkerProcessEx : IVDSearchWorkerProcess
	{
		double DurationIndex { get; }
		double DurationDB { get; }
		VDSearchWorker_State State { get; }
		void CompleteOperation();

		event VDSearchWorkerProcessEx_StateChangeDelegate OnStateChangeEx;
	}
}
