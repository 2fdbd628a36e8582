/*
 * Integer-stored statuses; SceSubmissionError follows Unknown, so it equals 99.
 */
namespace Vellalor.SecureCitationExport.Data.Database
{
    public enum StatusType
    {
        None = 0,
        Pending,
        Rejected,
        Accepted,
        Deleted,
        CancelSubmission,
        Unknown = 98,
        SceSubmissionError
    }
}
