using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;

using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.ExternalProcess.Process;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.NotesPriv.Process;
using CALBEREL.Atlas.VDir.Security;
using Xunit;

namespace NotesPriv.Tests
{
	/// <summary>The sample data of stubs/ and the process's own log, as the program joins them.</summary>
	static class TestEnvironment
	{
		public static readonly string RepoDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
		public static readonly string Configuration = File.ReadAllText(Path.Combine(RepoDir, "stubs/Core/npriv.xml"));

		static TestEnvironment()
		{
			Environment.SetEnvironmentVariable("NOTES_DATA", Path.Combine(RepoDir, "stubs/notesdata"));
			VDSingleProcessLogger.Instance.SetCreateProcessLogger(() => Log.NotesPriv);
		}

		/// <summary>Sets NOTES_DATA and the framework's log, once.</summary>
		public static void Prepare()
		{
		}

		public static NotesPrivConfig CreateConfig()
		{
			return VDAdapterConfiguration<NotesPrivConfiguration>.Deserialize(Configuration).NotesConfig;
		}
	}

	/// <summary>
	/// The adapter process's hosts, created and opened as Program.Main does, and one core session for the
	/// searches: under Mono a connection that closely follows an aborted session can be lost.
	/// </summary>
	public sealed class HostFixture : IDisposable
	{
		public const string ServiceAddress = "net.tcp://127.0.0.1:8761/NotesPrivTest";

		public HostFixture()
		{
			TestEnvironment.Prepare();
			var hostInstance = VDSingleProcessServiceHostInstance.Instance;
			hostInstance.Host = VDSingleProcessServiceHostFactory<VDAdapterNotesPrivProcess, IVDAdapterNotesPrivAdminConfigProcess, VDAdapterConfigNotesPrivProcess>
				.Create(Log.NotesPriv, new[] { "ServiceAddress=" + ServiceAddress });
			hostInstance.Open(TimeSpan.FromMinutes(1));
			Core = new CoreClient();
		}

		public CoreClient Core { get; }

		public void Dispose()
		{
			Core.Dispose();
			VDSingleProcessServiceHostInstance.Instance.Dispose();
		}
	}

	[CollectionDefinition("Host")]
	public class HostCollection : ICollectionFixture<HostFixture>
	{
	}

	/// <summary>Connects to the adapter as the core does and collects what each search sends back, in order.</summary>
	[CallbackBehavior(UseSynchronizationContext = false)]
	public sealed class CoreClient : IVDSingleProcessEngineAdapterCallback, IDisposable
	{
		public const string AdapterDN = "ou=private,o=example";

		private readonly ConcurrentDictionary<string, SearchResult> m_searches = new ConcurrentDictionary<string, SearchResult>();

		public CoreClient(string a_configuration = null)
		{
			Adapter = new DuplexChannelFactory<IVDSingleProcessEngineAdapter>(new InstanceContext(this),
				new NetTcpBinding(SecurityMode.None), HostFixture.ServiceAddress + "/Adapter").CreateChannel();
			Adapter.Activate(AdapterDN, a_configuration ?? TestEnvironment.Configuration);
		}

		public IVDSingleProcessEngineAdapter Adapter { get; }

		public SearchResult Search(string a_baseDN, string a_filter, VDPrincipal a_principal, VDIndexUserInfoCSPA a_userInfo, params string[] a_attributes)
		{
			string id = Adapter.StartSearch(new RfcSearchRequest(1, a_baseDN, a_filter, a_principal, a_attributes), a_userInfo);
			SearchResult result = m_searches.GetOrAdd(id, a_id => new SearchResult());
			Assert.True(result.Ended.WaitOne(TimeSpan.FromSeconds(30)), "no final state");
			return result;
		}

		public void OnNewResult(string a_searchWorkerId, RfcSearchResultEntry a_entry)
		{
			m_searches.GetOrAdd(a_searchWorkerId, a_id => new SearchResult()).Entries.Add(a_entry);
		}

		public void OnStateChange(string a_searchWorkerId, VDSearchWorker_State a_state, string a_errorMsg)
		{
			SearchResult result = m_searches.GetOrAdd(a_searchWorkerId, a_id => new SearchResult());
			result.State = a_state;
			result.Error = a_errorMsg;
			result.Ended.Set();
		}

		public void Dispose()
		{
			((IClientChannel)Adapter).Abort();
		}

		public class SearchResult
		{
			public readonly ManualResetEvent Ended = new ManualResetEvent(false);
			public List<RfcSearchResultEntry> Entries { get; } = new List<RfcSearchResultEntry>();
			public VDSearchWorker_State State { get; set; }
			public string Error { get; set; }
		}
	}
}
