using System.Linq;
using System.ServiceModel;

using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.ExternalProcess.Process;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.NotesPriv.Process;
using CALBEREL.Atlas.VDir.Security;
using Xunit;

namespace NotesPriv.Tests
{
	/// <summary>The adapter process's services over WCF, driven as the core drives them.</summary>
	[Collection("Host")]
	public class AdapterTests
	{
		private readonly CoreClient m_core;

		public AdapterTests(HostFixture a_host)
		{
			m_core = a_host.Core;
		}

		private static VDPrincipal user(string a_mail)
		{
			return new VDPrincipal(new NotesPrivateIdentity(a_mail));
		}

		[Fact]
		public void ActivatedAdapterReturnsTheMappingOfItsConfiguration()
		{
			var mapping = m_core.Adapter.GetMappings().Single();

			Assert.Equal(("NotesPrivateContacts", "cn", 6), (mapping.Name, mapping.RdnAttribute, mapping.Attributes.Count));
			Assert.Equal("OfficePhoneNumber", mapping.GetColumn("telephoneNumber"));
		}

		[Fact]
		public void ConfigurationThatDoesNotDeserializeLeavesTheProcessServing()
		{
			var broken = new CoreClient("<NotesPrivConfiguration><NotesConfig");
			Assert.Throws<FaultException>(() => broken.Adapter.GetMappings());
			// The next session opens before the broken one is aborted: under Mono a connection that
			// follows an aborted one closely can be lost.
			using (var core = new CoreClient())
			{
				broken.Dispose();
				Assert.Single(core.Adapter.GetMappings());
			}
		}

		[Fact]
		public void SearchReturnsTheMatchingContactsOfTheUsersOwnDatabase()
		{
			var result = m_core.Search(CoreClient.AdapterDN, "(|(sn=Smith)(mail=*example*)(sn=Kay))", user("anna.smith@example.com"), null, "mail");

			Assert.Equal(VDSearchWorker_State.Complete, result.State);
			Assert.Equal("", result.Error);
			Assert.Equal(new[] { "cn=John Smith,ou=private,o=example", @"cn=Kay\, Alan,ou=private,o=example", "cn=Petra Miller,ou=private,o=example" },
				result.Entries.Select(a_entry => a_entry.DN).OrderBy(a_dn => a_dn));
			Assert.All(result.Entries, a_entry => Assert.Equal("mail", a_entry.Attributes.Keys.Single()));
		}

		[Fact]
		public void SearchForAllAttributesHasEveryValue()
		{
			var result = m_core.Search("OU=Private, O=Example", "(givenName=john)", user("anna.smith@example.com"), null);

			var entry = result.Entries.Single();
			Assert.Equal(new[] { "+49 30 1111", "+49 30 2222" }, entry.Attributes["telephoneNumber"]);
			Assert.Equal("1B7E55A0C3D24F11C1257F0000410001", entry.Attributes["uid"].Single());
			Assert.Equal(6, entry.Attributes.Count);
		}

		[Fact]
		public void IndexUserInfoWinsOverTheIdentity()
		{
			var result = m_core.Search(CoreClient.AdapterDN, "(sn=Smith)", user("anna.smith@example.com"), new VDIndexUserInfoCSPA { UserId = "bob.jones@example.com" }, "cn");

			Assert.Equal("cn=Lisa Smith,ou=private,o=example", result.Entries.Single().DN);
		}

		[Theory]
		[InlineData("nobody@example.com", "No database file found for the mail address nobody@example.com.")]
		[InlineData(null, ResXNotesCltExport.Ids_AuthExc_NoMailAddressObj)]
		public void SearchOfUnknownUserCompletesWithTheError(string a_mail, string a_error)
		{
			var result = m_core.Search(CoreClient.AdapterDN, "(sn=Smith)", a_mail == null ? new VDPrincipal() : user(a_mail), null);

			Assert.Equal((VDSearchWorker_State.Complete, a_error), (result.State, result.Error));
			Assert.Empty(result.Entries);
		}

		[Fact]
		public void SearchBelowAnotherBaseCompletesWithoutEntries()
		{
			var result = m_core.Search("ou=public,o=example", "(sn=Smith)", user("anna.smith@example.com"), null);

			Assert.Equal(VDSearchWorker_State.Complete, result.State);
			Assert.Empty(result.Entries);
		}

		[Fact]
		public void CancelBeforeExecuteEndsCancelled()
		{
			using (var adapter = new VDAdapterNotesPrivProcess())
			{
				adapter.Activate(CoreClient.AdapterDN, TestEnvironment.Configuration);
				var worker = (IVDSearchWorkerProcessEx)adapter.GetSearchWorker(null);
				bool notified = false;
				worker.OnStateChangeEx += (a_sender, a_state, a_notifyServer) => notified |= a_notifyServer;

				worker.CancelOperation();
				worker.Execute(new RfcSearchRequest(1, CoreClient.AdapterDN, "(sn=Smith)", user("anna.smith@example.com")));

				Assert.Equal(VDSearchWorker_State.Cancelled, worker.State);
				Assert.False(notified);
				adapter.Deactivate();
			}
		}

		[Fact]
		public void AdminServiceListsTheColumnsAndViewsOfTheUsersDatabases()
		{
			var admin = new ChannelFactory<IVDAdapterNotesPrivAdminConfigProcess>(new NetTcpBinding(SecurityMode.None),
				VDSingleProcessServiceHostInstance.GetAdminConfigAddress(HostFixture.ServiceAddress)).CreateChannel();
			try
			{
				Assert.Equal("Comment FirstName Form FullName LastName MailAddress NoteID NotesURL OfficePhoneNumber UniversalID",
					string.Join(" ", admin.GetSourceColumns(TestEnvironment.Configuration).Select(a_column => a_column.ID).OrderBy(a_id => a_id)));
				Assert.Equal(new[] { "Calendar", "Contacts", "Inbox" }, admin.GetUserViews(TestEnvironment.Configuration).OrderBy(a_view => a_view));
			}
			finally
			{
				((IClientChannel)admin).Abort();
			}
		}
	}
}
