using System.Runtime.Serialization;

namespace CALBEREL.Atlas.VDir.Security
{
	/// <summary>
	/// An identity of a principal in one system.
	/// </summary>
	[DataContract]
	public abstract class VDIdentity
	{
		public abstract string Name { get; }

		/// <summary>The user's id in that system.</summary>
		[DataMember]
		public string Id { get; set; }
	}
}
