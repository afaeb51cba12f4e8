using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CALBEREL.Atlas.VDir.Security
{
	/// <summary>
	/// The authenticated user of a request, with the identities the core found for it.
	/// </summary>
	[DataContract, KnownType(typeof(NotesPrivateIdentity))]
	public class VDPrincipal
	{
		public VDPrincipal(params VDIdentity[] a_identities)
		{
			Identities = a_identities.ToList();
		}

		[DataMember]
		public List<VDIdentity> Identities { get; set; }

		public bool ContainsIdentity(string a_name)
		{
			return GetIdentity(a_name) != null;
		}

		/// <summary>The first identity of that name, or null.</summary>
		public VDIdentity GetIdentity(string a_name)
		{
			return Identities.FirstOrDefault(a_identity => a_identity.Name == a_name);
		}
	}
}
