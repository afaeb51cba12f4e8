using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

using CALBEREL.Atlas.Connection;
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
			return new[]
			{
				createHost(typeof(TAdapter), typeof(IVDSingleProcessEngineAdapter), binding, address + "/Adapter"),
				createHost(typeof(TAdminImpl), typeof(TAdminIf), binding, VDSingleProcessServiceHostInstance.GetAdminConfigAddress(address))
			};
		}

		/// <summary>
		/// A host of the service; its [ATWcfServiceThrottling] is added where WCF does not take it from the class (Mono).
		/// </summary>
		private static ServiceHost createHost(Type a_serviceType, Type a_contract, Binding a_binding, string a_address)
		{
			var host = new ServiceHost(a_serviceType);
			foreach (ATWcfServiceThrottlingAttribute throttling in a_serviceType.GetCustomAttributes(typeof(ATWcfServiceThrottlingAttribute), true))
			{
				if (!host.Description.Behaviors.Contains(typeof(ATWcfServiceThrottlingAttribute)))
				{
					host.Description.Behaviors.Add(throttling);
				}
			}
			host.AddServiceEndpoint(a_contract, a_binding, a_address);
			return host;
		}
	}
}
