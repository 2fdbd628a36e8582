/*
 * Exception for a schema error reported by the BCA endpoint, which prefixes the given message.
 */
namespace Vellalor.SecureCitationExport.Data
{
    public class BcaSchemaException : Exception
    {
        public BcaSchemaException(string message) : base("The BCA endpoint returned the following schema error: " + message)
        {
        }
    }
}
