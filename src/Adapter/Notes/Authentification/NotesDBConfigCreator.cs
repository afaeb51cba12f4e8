namespace CALBEREL.Atlas.VDir.Adapter.Notes.Authentification
{
	public static class NotesDBConfigCreator
	{
		/// <summary>
		/// The user's mail database with the adapter's user view, password and mapping. An empty server
		/// name means the address book's server.
		/// </summary>
		public static NotesDBConfig Create(NotesPrivConfig a_privConfig, UserDBData a_userDBData)
		{
			return new NotesDBConfig
			{
				Servername = string.IsNullOrEmpty(a_userDBData.Servername) ? a_privConfig.Servername : a_userDBData.Servername,
				DatabaseFilename = a_userDBData.DbFilename,
				ViewName = a_privConfig.UserViewName,
				Password = a_privConfig.Password,
				Mapping = a_privConfig.Mapping
			};
		}
	}
}
