/*
 * Wraps any failure during SCE data submission in a fixed message and keeps the cause as
 * InnerException.
 */
namespace Vellalor.SecureCitationExportAPI.Models;

public class SceSubmissionException : Exception
{
	public SceSubmissionException(Exception innerException)
		: base(
			"The SCE encountered an error while attempting to submit data. See InnerException for details.",
			innerException)
	{
	}
}
