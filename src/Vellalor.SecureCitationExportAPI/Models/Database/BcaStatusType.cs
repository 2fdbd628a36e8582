/*
 * Status codes numbered from zero in declared order: Pending is 0 and CancelSubmission is 9.
 */
namespace Vellalor.SecureCitationExportAPI.Models.Database;

public enum BcaStatusType
{
    Pending = 0,
    RejectedByBca,
    RejectedByJudge,
    RejectedByMncis,
    AcceptedByMncis,
    Unknown,
    Deleted,
    SceSubmissionError,
    NotUsed,
    CancelSubmission
}
