using System;
using System.ServiceModel;

using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.Adapter.Notes;

namespace CALBEREL.Atlas.VDir.ExternalProcess.Process
{
	/// <summary>
	/// Creates the service hosts of an adapter process over NetTcp: the adapter at "&lt;ServiceAddress&gt;/Adapter"
	/// and its admin service at the address that VDSingleProcessServiceHostInstance.GetAdminConfigAddress gives.
	/// </summary>
	public static class VDSingleProcessServiceHostFactory<TAdapter, TAdminIf, TAdminImpl>
		where TAdapter : VDSingleProcessEngineAdapterBase
		where TAdminImpl : TAdminIf
	{
		public const string ServiceAddress = "ServiceAddress";
		public const string DefaultServiceAddress = "net.tcp://127.0.0.1:8741/NotesPriv";

		public static ServiceHost[] Create(IATLoggingEx a_log, string[] a_args)
		{
			var argParser = new NotesCommandLineParser(ServiceAddress);
			argParser.Match(a_args ?? new string[0]);
			string address = argParser[ServiceAddress]?.Value;
			if (String.IsNullOrEmpty(address))
			{
				address = DefaultServiceAddress;
			}
			a_log.INFO("Service address: " + address);

			var binding = new NetTcpBinding(SecurityMode.None)
			{
				MaxReceivedMessageSize = Int32.MaxValue,
				ReceiveTimeout = TimeSpan.MaxValue
			};
			var adapterHost = new ServiceHost(typeof(TAdapter));
			adapterHost.AddServiceEndpoint(typeof(IVDSingleProcessEngineAdapter), binding, address + "/Adapter");
			var adminHost = new ServiceHost(typeof(TAdminImpl));
			adminHost.AddServiceEndpoint(typeof(TAdminIf), binding, VDSingleProcessServiceHostInstance.GetAdminConfigAddress(address));
			return new[] { adapterHost, adminHost };
		}
	}
}
