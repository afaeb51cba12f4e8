// Stand-in for the directory core, the adapter process's host: connects to the adapter process as the core
// does, activates one adapter with a configuration and the DN ou=private,o=example, runs one command and
// prints what comes back.
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;

using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.ExternalProcess.Process;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Security;

namespace Core
{
	[CallbackBehavior(UseSynchronizationContext = false)]
	class Program : IVDSingleProcessEngineAdapterCallback
	{
		private const string AdapterDN = "ou=private,o=example";
		private readonly ManualResetEvent m_searchEnded = new ManualResetEvent(false);

		static int Main(string[] a_args)
		{
			if (a_args.Length < 3 || (a_args[2] == "search" && a_args.Length < 5))
			{
				Console.Error.WriteLine("usage: Core.exe <serviceAddress> <configuration.xml> mappings | columns | views | search <mail> <ldap filter> [attribute...]");
				return 2;
			}
			string configuration = File.ReadAllText(a_args[1]);
			var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = Int32.MaxValue };
			if (a_args[2] == "columns" || a_args[2] == "views")
			{
				var admin = new ChannelFactory<IVDAdapterNotesPrivAdminConfigProcess>(binding, VDSingleProcessServiceHostInstance.GetAdminConfigAddress(a_args[0])).CreateChannel();
				try
				{
					var lines = a_args[2] == "columns" ? admin.GetSourceColumns(configuration).Select(a_column => a_column.ID) : admin.GetUserViews(configuration);
					Console.WriteLine(string.Join(Environment.NewLine, lines));
				}
				finally
				{
					((IClientChannel)admin).Abort();
				}
				return 0;
			}

			var core = new Program();
			var adapter = new DuplexChannelFactory<IVDSingleProcessEngineAdapter>(new InstanceContext(core), binding, a_args[0] + "/Adapter").CreateChannel();
			try
			{
				adapter.Activate(AdapterDN, configuration);
				if (a_args[2] == "mappings")
				{
					foreach (var mapping in adapter.GetMappings())
					{
						Console.WriteLine($"mapping {mapping.Name}, RDN attribute {mapping.RdnAttribute}");
						mapping.Attributes.ForEach(a_attribute => Console.WriteLine($"  {a_attribute.Name} <- {a_attribute.Column}"));
					}
				}
				else if (a_args[2] == "search")
				{
					var request = new RfcSearchRequest(1, AdapterDN, a_args[4], new VDPrincipal(new NotesPrivateIdentity(a_args[3])), a_args.Skip(5).ToArray());
					adapter.StartSearch(request, null);
					if (!core.m_searchEnded.WaitOne(TimeSpan.FromMinutes(1)))
					{
						Console.WriteLine("no final state within a minute");
						return 1;
					}
				}
				adapter.Deactivate();
			}
			catch (Exception ex) when (ex is FaultException || ex is FormatException)
			{
				Console.WriteLine("error: " + ex.Message);
				return 1;
			}
			finally
			{
				((IClientChannel)adapter).Abort();
			}
			return 0;
		}

		public void OnNewResult(string a_searchWorkerId, RfcSearchResultEntry a_entry)
		{
			Console.WriteLine(a_entry + Environment.NewLine);
		}

		public void OnStateChange(string a_searchWorkerId, VDSearchWorker_State a_state, string a_errorMsg)
		{
			Console.WriteLine($"state: {a_state}" + (string.IsNullOrEmpty(a_errorMsg) ? "" : ", error: " + a_errorMsg));
			if (a_state != VDSearchWorker_State.Initialized && a_state != VDSearchWorker_State.Working)
			{
				m_searchEnded.Set();
			}
		}
	}
}
