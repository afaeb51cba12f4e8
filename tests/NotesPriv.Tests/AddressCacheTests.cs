using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Linq;

using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Adapter.Notes.Authentification;
using CALBEREL.Atlas.VDir.NotesPriv.Process;
using Xunit;

namespace NotesPriv.Tests
{
	public class AddressCacheTests
	{
		public AddressCacheTests()
		{
			TestEnvironment.Prepare();
		}

		[Fact]
		public void CacheHoldsTheCompletePersonsUpToTheLimit()
		{
			using (var session = VDNotesSession.Create("", ""))
			{
				var all = AuthentificationManager.CreateHashtable(session, TestEnvironment.CreateConfig(), 10);
				var first = AuthentificationManager.CreateHashtable(session, TestEnvironment.CreateConfig(), 1);

				Assert.Equal(new[] { "anna.smith@example.com", "bob.jones@example.com" }, all.Keys.Cast<string>().OrderBy(a_key => a_key));
				Assert.Equal("Servername: CN=Mail1/O=Example DbFilename: mail/asmith.nsf", all["anna.smith@example.com"].ToString());
				Assert.Equal("Servername:  DbFilename: mail/bjones.nsf", all["bob.jones@example.com"].ToString());
				Assert.Equal(new[] { "anna.smith@example.com" }, first.Keys.Cast<string>());
			}
		}

		[Fact]
		public void StartedManagerAnswersFromNotesThenFromItsCache()
		{
			var manager = new AuthentificationManager();
			manager.Start(new NotesPrivConfiguration { NotesConfig = TestEnvironment.CreateConfig() });
			try
			{
				// Until the first build ends a user is looked up in Notes directly, which also finds a
				// person without a mail file; the cache skips that person.
				Assert.True(manager.TryGetDbUserFileData(" Anna.SMITH@example.com", out UserDBData anna));
				Assert.Equal("mail/asmith.nsf", anna.DbFilename);
				var built = Stopwatch.StartNew();
				while (manager.TryGetDbUserFileData("carl.klein@example.com", out _))
				{
					Assert.True(built.Elapsed < TimeSpan.FromSeconds(20), "cache not built");
					Thread.Sleep(50);
				}
				Assert.True(manager.TryGetDbUserFileData("BOB.JONES@example.com ", out UserDBData bob));
				Assert.Equal("mail/bjones.nsf", bob.DbFilename);
				Assert.False(manager.TryGetDbUserFileData("nobody@example.com", out UserDBData nobody));
				Assert.Null(nobody);
			}
			finally
			{
				manager.Stop();
			}
		}

		[Fact]
		public void LongValueArrivesCutThroughRecordEnumerable()
		{
			string file = Path.GetTempFileName() + ".nsf";
			File.WriteAllText(file + ".xml", $"<database><view name='All'/><document unid='AB'><item name='Note'> {new string('n', 500)}</item></document></database>");
			var config = new NotesDBConfig { DatabaseFilename = file, ViewName = "All" };
			using (var session = VDNotesSession.Create("", ""))
			using (var records = new VDNotesPrivRecordEnumerable(VDNotesEnumeratorFactory.CreateDocumentEnumerator(session, config)))
			{
				var record = records.Single();

				Assert.Equal(new string('n', 449), record["Note"].Single());
				Assert.Equal("AB", record["UniversalID"].Single());
				Assert.Equal(new[] { "Note", "UniversalID", "NoteID", "NotesURL" }, record.Keys);
			}
		}
	}
}
