/*
 * Resolves status text from outside sources to ProcessStatus records drawn from a supplied list,
 * in one of two modes fixed at construction. In the default mode, a record matches when the
 * incoming text contains its PartnerStatus or SourceStatus, ignoring case, within the requested
 * category; when nothing matches, records whose SceStatusType is Unknown are used instead. In
 * backwards-compatibility mode, the text is mapped through fixed BCA tables to a BcaStatusType,
 * and the first record carrying that type is returned. GetIsValid checks that the list can serve
 * these lookups and gathers every problem into one message.
 */
using System.Text;
using Vellalor.SecureCitationExport.Data.Database.SceCustomer;

namespace Vellalor.SecureCitationExport.Data.Database
{
    public class ProcessStatusCollection
    {
        private readonly IList<ProcessStatus> _processStatuses;
        /// <summary>
        /// Set once per instance; it selects the lookup path in LookupByPartnerStatus and
        /// LookupBySourceStatus and decides which checks GetIsValid runs.
        /// </summary>
        private readonly bool _useBackwardsCompatibility;
        public ProcessStatusCollection(IList<ProcessStatus> processStatuses, bool useBackwardsCompatibility = false)
        {
            _processStatuses = processStatuses;
            _useBackwardsCompatibility = useBackwardsCompatibility;

            // Keys compare ignoring case but must otherwise equal the whole text, so "accepted by
            // mncis" matches and "Accepted by MNCIS today" does not; unmatched text falls back to
            // BcaStatusType.Unknown, as "Archived" does explicitly.
            BcaStatusTypeDictionary_V1_0 = new Dictionary<string, BcaStatusType>(StringComparer.OrdinalIgnoreCase)
            {
                { "Assigned to Prosecuting Authority", BcaStatusType.Pending },
                { "Assigned to Law Enforcement", BcaStatusType.Pending },
                { "Signed by Prosecuting Authority", BcaStatusType.Pending },
                { "Signed by Law Enforcement", BcaStatusType.Pending },
                { "Signed by Judge", BcaStatusType.Pending },
                { "Assigned to Court", BcaStatusType.Pending },
                { "Assigned to Judge", BcaStatusType.Pending },
                { "Filed with Courts", BcaStatusType.Pending },
                { "Submitted to MNCIS", BcaStatusType.Pending },
                { "Submitted to BCA", BcaStatusType.Pending },
                { "Rejected by BCA", BcaStatusType.RejectedByBca },
                { "Rejected by Law Enforcement", BcaStatusType.RejectedByBca },
                { "Rejected by Judge", BcaStatusType.RejectedByBca },
                { "Rejected by MNCIS", BcaStatusType.RejectedByMncis },
                { "Accepted by MNCIS", BcaStatusType.AcceptedByMncis },
                { "Archived", BcaStatusType.Unknown },
                { "Deleted", BcaStatusType.Deleted }
            };
            // Entries here are matched by substring rather than by key, using ordinal
            // case-sensitive Contains, so the dictionary's ignore-case comparer has no effect on
            // those matches.
            BcaErrorMessageStatusDictionary_V1_0 = new Dictionary<string, BcaStatusType>(StringComparer.OrdinalIgnoreCase)
            {
                { "Citation ID does not exist in eCharging", BcaStatusType.Deleted }
            };
        }

        private Dictionary<string, BcaStatusType> BcaStatusTypeDictionary_V1_0 { get; }
        private Dictionary<string, BcaStatusType> BcaErrorMessageStatusDictionary_V1_0 { get; }


        /// <summary>
        /// Throws InvalidOperationException when no record has the id; if ids repeat, the first in
        /// list order wins.
        /// </summary>
        public ProcessStatus this[int processStatusId] => _processStatuses.First(ps => ps.ProcessStatusId == processStatusId);


        public IEnumerable<ProcessStatus> AsEnumerable() => _processStatuses.AsEnumerable();


        /// <summary>
        /// Returns true exactly when errorMessage stays null; in backwards-compatibility mode only
        /// the presence of some active record is checked.
        /// </summary>
        public bool GetIsValid(out string? errorMessage)
        {
            StringBuilder sb = new StringBuilder();
            errorMessage = null;

            if (_processStatuses.Count == 0 || !_processStatuses.Any(ps => ps.Active))
            {
                sb.Append("No Active ProcessStatuses have been defined. ");
            }

            if (!_useBackwardsCompatibility)
            {
                if (!_processStatuses.Any(ps => ps.SceStatusType == StatusType.Unknown && ps.Active))
                {
                    sb.Append("No Active Unknown ProcessStatus defined. ");
                }

                if (!_processStatuses.Any(ps => ps.SceStatusType == StatusType.SceSubmissionError && ps.Active))
                {
                    sb.Append("No Active SceSubmissionError ProcessStatus defined.");
                }

                if (!_processStatuses.Any(ps => ps.SceStatusType == StatusType.Accepted && ps.Active))
                {
                    sb.Append("No Active Accepted ProcessStatus defined. ");
                }

                if (!_processStatuses.Any(ps => ps.SceStatusType == StatusType.Rejected && ps.Active))
                {
                    sb.Append("No Active Rejected ProcessStatus defined. ");
                }

                // Grouping includes inactive records and null PartnerStatus values, so two records
                // such as ("Filed", Error) and ("filed", Error) are distinct, while two ("Filed",
                // Error) records report "Filed (Error)".
                IEnumerable<(string PartnerStatus, StatusCategory SceStatusCategory)> duplicatePartnerStatuses =
                    _processStatuses
                       .GroupBy(ps => (ps.PartnerStatus, ps.SceStatusCategory))
                       .Where(g => g.Count() > 1)
                       .Select(g => g.Key);

                if (duplicatePartnerStatuses.Any())
                {
                    sb.Append($"Duplicate PartnerStatus found for SceStatusCategory: {string.Join(", ", duplicatePartnerStatuses.Select(d => $"{d.PartnerStatus} ({d.SceStatusCategory})"))}");
                }
            }

            if (sb.Length > 0)
            {
                errorMessage = sb.ToString();
            }

            // An empty builder leaves errorMessage null, which yields true.
            return string.IsNullOrEmpty(errorMessage);
        }


        public ProcessStatus LookupByPartnerStatus(string statusText, StatusCategory category)
        {
            // Null text becomes empty, and empty text contains only an empty PartnerStatus, so
            // usually the Unknown fallback is taken.
            statusText ??= string.Empty;


            ProcessStatus? status;

            if (_useBackwardsCompatibility)
            {
                // The Error category goes to the error-message table and every other category to
                // the status table; both helpers throw instead of returning null.
                status = category == StatusCategory.Error ? LookupProcessStatusByBcaErrorMessage(statusText) : LookupProcessStatusByBcaStatus(statusText);
            }
            else
            {
                //find matching process status
                status = _processStatuses
                            .Where(ps =>
                                  ps.PartnerStatus is not null &&
                                  statusText.Contains(ps.PartnerStatus, StringComparison.OrdinalIgnoreCase) &&
                                  ps.SceStatusCategory == category)
                            .OrderBy(ps => statusText.Length - (ps.PartnerStatus?.Length ?? 0))
                            .FirstOrDefault();


                //if no match found, return unknown process status
                if (status is null)
                {
                    // Reached when no PartnerStatus occurs in the text. The query above prefers
                    // the longest contained PartnerStatus, because it orders by text length minus
                    // pattern length: for "Rejected by Judge", a "Rejected by Judge" record (0)
                    // beats a "Rejected" record (9), and ties keep list order. Inactive records
                    // are not excluded there or here.
                    status = LookupByStatusType(StatusType.Unknown).FirstOrDefault();
                }
            }

            // Null can only arise in the default mode, when neither a match nor an Unknown record
            // exists.
            if (status == null)
            {
                throw new InvalidOperationException($"No matching ProcessStatus found for PartnerStatus '{statusText}' and no Unknown status is defined.");
            }
            else
            {
                return status;
            }

        }

        /// <summary>
        /// Returns every match rather than the best one, so callers must choose among several
        /// records.
        /// </summary>
        public IEnumerable<ProcessStatus> LookupBySourceStatus(string statusText, StatusCategory category)
        {
            statusText ??= string.Empty;

            IEnumerable<ProcessStatus>? statuses;

            if (_useBackwardsCompatibility)
            {
                // Compares against DigiTicketParameterKey exactly and case-sensitively, keeps only
                // active records, ignores the category, and may return an empty sequence without
                // throwing.
                statuses = _processStatuses
                                .Where(ps => ps.Active && statusText.Equals(ps.DigiTicketParameterKey));
            }
            else
            {
                //find matching process status
                statuses = _processStatuses
                            .Where(ps =>
                                  ps.SourceStatus is not null &&
                                  statusText.Contains(ps.SourceStatus, StringComparison.OrdinalIgnoreCase) &&
                                  ps.SceStatusCategory == category);


                //if no match found, return unknown process status
                if (!statuses.Any())
                {
                    // The sequences are deferred queries, so each Any() and the caller's
                    // enumeration run the filter again against the current list.
                    statuses = LookupByStatusType(StatusType.Unknown);
                }

                if (!statuses.Any())
                {
                    throw new InvalidOperationException($"No matching ProcessStatus found for SourceStatus '{statusText}' and no Unknown status is defined.");
                }
            }

            return statuses;


        }

        /// <summary>
        /// Includes inactive records and is evaluated lazily over the underlying list.
        /// </summary>
        public IEnumerable<ProcessStatus> LookupByStatusType(StatusType statusType)
        {
            return _processStatuses.Where(ps => ps.SceStatusType == statusType);
        }

        public IEnumerable<ProcessStatus> LookupByBcaStatusType(BcaStatusType bcaStatusType)
        {
            return _processStatuses.Where(ps => ps.BcaStatusType == bcaStatusType);
        }

        private ProcessStatus LookupProcessStatusByBcaStatus(string bcaStatus)
        {
            BcaStatusType bcaStatusType = BcaStatusType.Unknown;
            // An exact, case-insensitive key match is required; anything else stays Unknown.
            if (BcaStatusTypeDictionary_V1_0.TryGetValue(bcaStatus, out BcaStatusType returnedBcaStatusType))
            {
                bcaStatusType = returnedBcaStatusType;
            }

            // Takes the first record in list order with that BcaStatusType, active or not, and
            // throws a plain Exception if none exists.
            return _processStatuses.FirstOrDefault(x => x.BcaStatusType == bcaStatusType)
                ?? throw new Exception($"ProcessStatus with BcaStatus of '{bcaStatusType}' not found in cache.");
        }

        private ProcessStatus LookupProcessStatusByBcaErrorMessage(string bcaErrorMessage)
        {
            BcaStatusType bcaStatusType = BcaStatusType.Unknown;

            try
            {
                // Scans for the first key contained in the message, so "Error: Citation ID does
                // not exist in eCharging for 42" yields Deleted; with several hits, dictionary
                // enumeration order decides.
                if (BcaErrorMessageStatusDictionary_V1_0.Any(x => bcaErrorMessage.Contains(x.Key)))
                {
                    var errorMessageStatus = BcaErrorMessageStatusDictionary_V1_0.First(x => bcaErrorMessage.Contains(x.Key));
                    bcaStatusType = errorMessageStatus.Value;
                }
            }
            catch (ArgumentNullException)
            {
                throw;
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException from First is absorbed by falling back to Unknown,
                // while an ArgumentNullException propagates unchanged.
                bcaStatusType = BcaStatusType.Unknown;
            }

            return _processStatuses.FirstOrDefault(x => x.BcaStatusType == bcaStatusType)
                ?? throw new Exception($"ProcessStatus with BcaStatus of '{bcaStatusType}' not found in cache.");
        }
    }
}
