using System.Runtime.Serialization;

namespace CALBEREL.Atlas.VDir
{
	/// <summary>
	/// A column of a source that a mapping can use.
	/// </summary>
	[DataContract]
	public class VDColumn
	{
		public VDColumn(string a_id)
		{
			ID = a_id;
		}

		[DataMember]
		public string ID { get; set; }
	}
}
