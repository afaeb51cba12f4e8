using System;
using System.Linq;

using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.NotesPriv.Process;
using Xunit;

namespace NotesPriv.Tests
{
	public class RulesTests
	{
		[Fact]
		public void RecordFilterTrimsAndCutsToItsLimits()
		{
			var filter = new VDNotesPrivRecordFilter("test");

			Assert.Null(filter.FilterString(null));
			Assert.Equal("", filter.FilterNotesURL(""));
			Assert.Equal("a b", filter.FilterString("  a b \t"));
			Assert.Equal(449, filter.FilterString(" " + new string('x', 449) + " ").Length);
			Assert.Equal(new string('x', 449), filter.FilterString(new string('x', 500)));
			Assert.Equal(449, filter.FilterNotesID(new string('1', 450)).Length);
			Assert.Equal(449, filter.FilterNotesURL(new string('u', 450)).Length);
			Assert.Equal(4000, filter.FilterUniversalID(new string('F', 4000)).Length);
			Assert.Equal(4000, filter.FilterUniversalID(new string('F', 4001)).Length);
		}

		[Theory]
		[InlineData("(&(|(sn=Smith)(!(mail=*@example.org)))(cn>=B)(cn<=Z)(givenName~=jon))")]
		[InlineData("(cn=a*b*c)")]
		[InlineData("(cn=*)")]
		[InlineData("(cn=\\2a\\28x\\29\\5c)")]
		public void FilterStringRoundTrips(string a_filter)
		{
			Assert.Equal(a_filter, new RfcFilter(a_filter).filterToString());
		}

		[Theory]
		[InlineData("cn=x")]
		[InlineData("(cn=x")]
		[InlineData("(cn=x))")]
		[InlineData("(=x)")]
		[InlineData("(&)")]
		[InlineData("(!(a=1)(b=2))")]
		[InlineData("(cn=\\4)")]
		[InlineData("(cn=a(b)")]
		public void MalformedFilterThrows(string a_filter)
		{
			Assert.Throws<FormatException>(() => new RfcFilter(a_filter));
		}

		[Theory]
		[InlineData("(sn=SMITH)", true)]
		[InlineData("(sn=Smit)", false)]
		[InlineData("(mail=j*@*.com)", true)]
		[InlineData("(mail=*smith@example)", false)]
		[InlineData("(cn=*)", true)]
		[InlineData("(uid=*)", false)]
		[InlineData("(&(sn>=S)(sn<=Sm))", false)]
		[InlineData("(&(sn>=s)(sn<=T))", true)]
		[InlineData("(|(uid=1)(!(givenName=Jane)))", true)]
		[InlineData("(cn=\\4a*)", true)]
		[InlineData("(cn=*\U0001F600)", true)]
		public void FilterMatchesValuesIgnoringCase(string a_filter, bool a_matches)
		{
			var values = new[] { ("sn", "Smith"), ("mail", "john@smith.com"), ("cn", "John Smith\U0001F600"), ("givenName", "John") };
			Assert.Equal(a_matches, new RfcFilter(a_filter).Matches(a_name => values.Where(a_value => a_value.Item1 == a_name).Select(a_value => a_value.Item2)));
		}

		[Fact]
		public void CommandLineParserMatchesNamedArgumentsOnly()
		{
			var parser = new NotesCommandLineParser(Program.ConfigFilename);
			parser.Match(new[] { "ServiceAddress=net.tcp://127.0.0.1:1/x", "configfilename=conf/a=b.xml", "ConfigFilename" });

			Assert.Equal("conf/a=b.xml", parser[Program.ConfigFilename].Value);
			Assert.Null(parser["ServiceAddress"]);
		}

		[Fact]
		public void SampleConfigurationDeserializesWithItsMapping()
		{
			NotesPrivConfig config = TestEnvironment.CreateConfig();

			Assert.Equal(("names.nsf", "People", "InternetAddress", "MailFile", "MailServer", "Contacts", false),
				(config.DatabaseFilename, config.ViewName, config.LookupColumnEmail, config.LookupColumnDBFile, config.LookupColumnServername, config.UserViewName, config.UseFilter));
			Assert.Equal("cn", config.Mapping.RdnAttribute);
			Assert.Equal("cn givenName sn mail telephoneNumber uid", string.Join(" ", config.Mapping.Attributes.Select(a_attribute => a_attribute.Name)));
			Assert.Equal("MailAddress", config.Mapping.GetColumn("MAIL"));
			Assert.Null(config.Mapping.GetColumn("o"));
		}
	}
}
