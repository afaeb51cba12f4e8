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
		public void StartedManagerAnswersFromNotesUntilItsCacheIsBuilt()
		{
			// A build that finds no person with a mail file leaves the cache empty, so each user is
			// looked up in Notes directly.
			var withoutMailFiles = TestEnvironment.CreateConfig();
			withoutMailFiles.LookupColumnDBFile = "NoSuchItem";
			var manager = new AuthentificationManager();
			manager.Start(new NotesPrivConfiguration { NotesConfig = withoutMailFiles });
			Assert.True(manager.TryGetDbUserFileData(" Anna.SMITH@example.com", out UserDBData anna));
			Assert.Equal("CN=Mail1/O=Example", anna.Servername);
			manager.Stop();

			// Once the cache is built it answers alone, and it skips the person without a mail file.
			manager = new AuthentificationManager();
			manager.Start(new NotesPrivConfiguration { NotesConfig = TestEnvironment.CreateConfig() });
			try
			{
				var built = Stopwatch.StartNew();
				while (manager.TryGetDbUserFileData("carl.klein@example.com", out _))
				{
					Assert.True(built.Elapsed < TimeSpan.FromSeconds(20), "cache not built");
					Thread.Sleep(50);
				}
				Assert.True(manager.TryGetDbUserFileData("BOB.JONES@example.com ", out UserDBData bob));
				Assert.Equal("mail/bjones.nsf", bob.DbFilename);
				Assert.False(manager.TryGetDbUserFileData("nobody@example.com", out _));
			}
			finally
			{
				manager.Stop();
			}
		}

		[Fact]
		public void LongValueArrivesCutThroughRecordEnumerable()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".nsf");
			File.WriteAllText(file + ".xml", $"<database><view name='All'/><document unid='AB'><item name='Note'> {new string('n', 500)}</item></document></database>");
			var config = new NotesDBConfig { DatabaseFilename = file, ViewName = "All" };
			try
			{
				using (var session = VDNotesSession.Create("", ""))
				using (var records = new VDNotesPrivRecordEnumerable(VDNotesEnumeratorFactory.CreateDocumentEnumerator(session, config)))
				{
					var record = records.Single();

					Assert.Equal(new string('n', 449), record["Note"].Single());
					Assert.Equal("AB", record["UniversalID"].Single());
					Assert.Equal(new[] { "Note", "UniversalID", "NoteID", "NotesURL" }, record.Keys);
				}
			}
			finally
			{
				File.Delete(file + ".xml");
			}
		}
	}
}
