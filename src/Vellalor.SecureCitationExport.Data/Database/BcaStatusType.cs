/*
 * Status codes with explicit values 0 to 10. ProcessStatus parses stored names into these, and
 * starts at None.
 */
namespace Vellalor.SecureCitationExport.Data.Database
{
    public enum BcaStatusType
    {
        Pending = 0,
        RejectedByBca = 1,
        RejectedByJudge = 2,
        RejectedByMncis = 3,
        AcceptedByMncis = 4,
        Unknown = 5,
        Deleted = 6,
        SceSubmissionError = 7,
        NotUsed = 8,
        CancelSubmission = 9,
        None = 10
    }
}
