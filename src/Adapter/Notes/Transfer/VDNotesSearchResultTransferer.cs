using System;

using CALBEREL.Atlas.VDir.ExternalProcess.Process;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Transfer
{
	/// <summary>
	/// Turns the records of a Notes search into entries below the adapter DN, with the values that the
	/// strategy of the NotesTransferStrategyData's adapter type passes on.
	/// </summary>
	public class VDNotesSearchResultTransferer : VDAdapterSearchResultTransferer
	{
		private readonly NotesTransferStrategyFactory m_strategyFactory;
		private readonly string m_nameForLog;

		public VDNotesSearchResultTransferer(NotesTransferStrategyFactory a_strategyFactory, VDSingleProcessEngineAdapterBase a_adapter, string a_nameForLog)
			: base(a_adapter.DN)
		{
			m_strategyFactory = a_strategyFactory;
			m_nameForLog = a_nameForLog;
		}

		public override RfcSearchResultEntry Transfer(VDMapping a_mapping, IVDRecord a_record, object a_paramObject)
		{
			RfcSearchResultEntry entry = base.Transfer(a_mapping, a_record, a_paramObject);
			if (entry == null)
			{
				((NotesTransferStrategyData)a_paramObject).Logger?.TRACE($"{m_nameForLog}, a document without {a_mapping.RdnAttribute} is skipped.");
			}
			return entry;
		}

		protected override Func<IVDRecord, string, string[]> GetValueReader(object a_paramObject)
		{
			return m_strategyFactory.Create((NotesTransferStrategyData)a_paramObject);
		}
	}
}
