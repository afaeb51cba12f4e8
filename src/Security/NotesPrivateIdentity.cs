using System.Runtime.Serialization;

namespace CALBEREL.Atlas.VDir.Security
{
	/// <summary>
	/// The Notes identity of a user: its id is the user's mail address.
	/// </summary>
	[DataContract]
	public class NotesPrivateIdentity : VDIdentity
	{
		public NotesPrivateIdentity(string a_mail)
		{
			Id = a_mail;
		}

		public override string Name
		{
			get { return "NotesPrivateIdentity"; }
		}

		/// <summary>The search fills the core's index rather than answering the user.</summary>
		[DataMember]
		public bool IsIndexSearch { get; set; }
	}
}
