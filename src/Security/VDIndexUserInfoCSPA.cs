using System.Runtime.Serialization;

namespace CALBEREL.Atlas.VDir.Security
{
	/// <summary>
	/// The user on whose behalf the core's index searches an adapter.
	/// </summary>
	[DataContract]
	public class VDIndexUserInfoCSPA
	{
		[DataMember]
		public string UserId { get; set; }
	}
}
