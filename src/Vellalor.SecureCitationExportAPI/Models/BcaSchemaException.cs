/*
 * Signals a BCA endpoint schema error by prefixing the given message with fixed text.
 */
namespace Vellalor.SecureCitationExportAPI.Models;

public class BcaSchemaException : Exception
{
	public BcaSchemaException(string message) : base(
		$@"The BCA endpoint returned the following schema error: {message}")
	{
	}
}
