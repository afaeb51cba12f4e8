using System.IO;
using System.Xml.Serialization;

namespace CALBEREL.Atlas.VDir.Adapter
{
	/// <summary>
	/// Reads the configuration XML of an adapter that the core hands in.
	/// </summary>
	public static class VDAdapterConfiguration<T>
	{
		public static T Deserialize(string a_xml)
		{
			using (var reader = new StringReader(a_xml))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}
	}
}
