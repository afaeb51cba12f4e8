namespace CALBEREL.Atlas.VDir.Adapter.Notes.Authentification
{
	/// <summary>
	/// Where a user's mail database is: its server and file.
	/// </summary>
	public class UserDBData
	{
		public UserDBData(string a_servername, string a_dbFilename)
		{
			Servername = a_servername;
			DbFilename = a_dbFilename;
		}

		public string Servername { get; }

		public string DbFilename { get; }

		public override string ToString()
		{
			return $"Servername: {Servername} DbFilename: {DbFilename}";
		}
	}
}
