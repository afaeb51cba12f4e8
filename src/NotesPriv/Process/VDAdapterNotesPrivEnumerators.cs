/*
 * Cuts Notes string values, Notes IDs, Notes URLs and universal IDs for the private Notes adapter
 * to fixed maximum lengths, and wires that filter into the record and transfer enumerables. Each
 * Filter method trims first and then truncates, so the limit applies to the trimmed text and a log
 * line records any cut. Both enumerables override CreateRecordFilter to return this filter, tagged
 * with their log name. VDNotesPrivEnumeratorFactory works out the requested attributes from the
 * search request and mapping, then builds the transfer enumerable that the search worker iterates.
 */
using System;
using System.Collections.Generic;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.NotesPriv.Process
{
    public class VDNotesPrivRecordFilter : VDNotesRecordFilter
    {
        #region constants
#pragma warning disable RCS1232  // Order constant declarations by accessibility.
        /// <summary>
        /// Limits count characters of the trimmed value, and a longer value is cut to exactly this
        /// many; one value of 449 is shared by the three limits below.
        /// </summary>
        public const int MaxStringLen = 449;
        public const int MaxNotesURLLen = 449;
        public const int MaxNotesIDLen = 449;
#pragma warning restore RCS1232 // Order constant declarations by accessibility.
        /// <summary>
        /// Universal IDs get a much larger limit than the other values; the same trim-then-cut rule
        /// applies.
        /// </summary>
        public const int MaxUniversalIDLen = 4000;
        #endregion constants
        #region ctor
        public VDNotesPrivRecordFilter(string a_nameForLog) :
            base(Log.NotesPriv, a_nameForLog)
        {
        }

        #endregion ctor
        #region public methods

        /// <summary>
        /// Null or empty input is returned as is, without trimming. Otherwise the value is trimmed
        /// before the length check, so a 452-character value with three trailing spaces trims to
        /// 449 and comes back whole, while a trimmed 500-character value comes back as its first
        /// 449 characters.
        /// </summary>
        public override string FilterString(string a_notesValue)
        {
            if (String.IsNullOrEmpty(a_notesValue))
                return a_notesValue;
            var s = a_notesValue.Trim();
            if (s.Length>MaxStringLen)
            {
                // The message is built lazily inside the delegate. Because s is longer than 449
                // here, taking 10 characters cannot fail, but the catch still gives the logger a
                // fixed text rather than an exception.
                Logger.TRACE(() =>
                {
                    try
                    {
                        var substr = s.Substring(0, 10); // do not show too long logs, search string cann be long
                        return $"StringValue truncated: {substr}...";
                    }
                    catch
                    {
                    }
                    return "error retrieving string value";
                });
                return s.Substring(0, MaxStringLen); // skip because too long and notes will raise an exception
            }
            return s;
        }
        /// <summary>
        /// Same trim-then-cut rule as FilterString, but a cut is logged as a warning showing the
        /// first 80 characters instead of a trace line with 10.
        /// </summary>
        public override string FilterNotesID(string a_notesID)
        {
            if (string.IsNullOrEmpty(a_notesID))
                return a_notesID;
            var s = a_notesID.Trim();
            if (s.Length > MaxNotesIDLen)
            {
                Logger.WARNING(() =>
                {
                    try
                    {
                        var substr = s.Substring(0, 80); // do not show too long logs, search string cann be long
                        return $"NotesID truncated: {substr}...";
                    }
                    catch
                    {
                    }
                    return "error retrieving NotesID";
                });
                return s.Substring(0, MaxNotesIDLen); // skip because too long and notes will raise an exception
            }
            return s;
        }
        /// <summary>
        /// Same rule and 80-character warning preview as FilterNotesID, applied to Notes URLs with
        /// MaxNotesURLLen.
        /// </summary>
        public override string FilterNotesURL(string a_notesURL)
        {
            if (String.IsNullOrEmpty(a_notesURL))
                return a_notesURL;
            var s = a_notesURL.Trim();
            if (s.Length>MaxNotesURLLen)
            {
                Logger.WARNING(() =>
                {
                    try
                    {
                        var substr = s.Substring(0, 80); // do not show too long logs, search string cann be long
                        return $"NotesURL truncated: {substr}...";
                    }
                    catch
                    {
                    }
                    return "error retrieving NotesURL";
                });
                return s.Substring(0, MaxNotesURLLen); // skip because too long and notes will raise an exception
            }
            return s;
        }
        /// <summary>
        /// Same rule with the 4000-character MaxUniversalIDLen. Example: a trimmed 4100-character
        /// ID returns its first 4000 characters and logs an 80-character preview.
        /// </summary>
        public override string FilterUniversalID(string a_universalID)
        {
            if (String.IsNullOrEmpty(a_universalID))
                return a_universalID;
            var s = a_universalID.Trim();
            if (s.Length > MaxUniversalIDLen)
            {
                Logger.WARNING(() =>
                {
                    try
                    {
                        var substr = s.Substring(0, 80); // do not show too long logs, search string cann be long
                        return $"UniversalID truncated: {substr}...";
                    }
                    catch
                    {
                    }
                    return "error retrieving universalID";
                });
                return s.Substring(0, MaxUniversalIDLen); // skip because too long and notes will raise an exception
            }
            return s;
        }
        #endregion public methods
    }
    /// <summary>
    /// enumerable for records (special Atlas transfers for - /richtext/globid/party/comm/cate/key)
    /// </summary>
    internal class VDNotesPrivRecordEnumerable : VDNotesRecordEnumerable
    {
        #region ctor

        /// <summary>
        /// Passes the NotesPriv log to the base, so base logging for these records goes to the
        /// private adapter's log.
        /// </summary>
        public VDNotesPrivRecordEnumerable(IVDNotesDocEnumerable a_notesEnumerable)
            : base(a_notesEnumerable, Log.NotesPriv)
        {
        }
        #endregion ctor

        #region Protected/Private Methods
        /// <summary>
        /// Makes records from this enumerable pass through the private adapter's length limits,
        /// under the enumerable's own log name.
        /// </summary>
        protected override VDNotesRecordFilter CreateRecordFilter()
        {
            return new VDNotesPrivRecordFilter(m_nameForLog);
        }
        #endregion Protected/Private Methods
    }

    /// <summary>
    /// enumerable for values transfers (convert Notes Itemvalue to Atlas)
    /// </summary>
    internal class VDNotesPrivTransferEnumerable : VDNotesTransferEnumerable
    {
        #region ctor
        public VDNotesPrivTransferEnumerable(VDMapping a_mapping,
            IVDNotesDocEnumerable a_notesEnumerable,
            VDAdapterSearchResultTransferer a_transferer, object a_transfererParamObject,
            HashSet<string> a_requestedColumns,
            INotesAtlasConfig a_debugConfig,
            string a_nameForLog)
            : base(a_mapping, a_notesEnumerable, a_transferer, a_transfererParamObject, a_requestedColumns, a_debugConfig, Log.NotesPriv, a_nameForLog)
        {
        }
        #endregion ctor
        #region Protected/Private Methods
        /// <summary>
        /// Same override as on the record enumerable, so values converted to Atlas during transfer
        /// are cut by the same limits.
        /// </summary>
        protected override VDNotesRecordFilter CreateRecordFilter()
        {
            return new VDNotesPrivRecordFilter(m_nameForLog);
        }
        #endregion Protected/Private Methods
    }


    internal class VDNotesPrivEnumeratorFactory
    {
        /// <summary>
        /// Returns an enumerable, not an enumerator; DoSearch calls GetEnumerator on it. Only the
        /// attributes named by GetRequestedAttributes for this request and mapping are passed on as
        /// requested columns.
        /// </summary>
        public static IEnumerable<RfcSearchResultEntry> CreateEnumerator(VDMapping a_mapping,
            IVDNotesDocEnumerable a_enumerable,
            RfcSearchRequest a_request,
            VDAdapterSearchResultTransferer a_transferer, object a_transfererParamObject,
            INotesAtlasConfig a_debugConfig,
            string a_nameForLog)
        {
            HashSet<string> notesRequestedAttributes = VDNotesFilterHelper.GetRequestedAttributes(a_request, a_mapping);
            return new VDNotesPrivTransferEnumerable(
                a_mapping,
                a_enumerable,
                a_transferer,
                a_transfererParamObject,
                notesRequestedAttributes,
                a_debugConfig,
                a_nameForLog);
        }
    }
}
