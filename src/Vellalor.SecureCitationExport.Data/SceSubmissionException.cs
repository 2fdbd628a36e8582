/*
 * Wraps a failure during SCE data submission and keeps the cause as InnerException.
 */
namespace Vellalor.SecureCitationExport.Data
{
    public class SceSubmissionException : Exception
    {
        public SceSubmissionException(Exception innerException) : base("The SCE encountered an error while attempting to submit data. See InnerException for details.", innerException)
        {
        }
    }
}
