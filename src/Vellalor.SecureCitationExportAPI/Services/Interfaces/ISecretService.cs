/*
 * Contract for creating a secret with a content type through a supplied SecretProvider, naming
 * secrets for rollback.
 */
using Vellalor.AzureKeyVault;

namespace Vellalor.SecureCitationExportAPI.Services.Interfaces
{
    public interface ISecretService
    {
        Task<string> CreateSecretWithRollbackAsync(SecretProvider secretProvider, string secretName, string value, string contentType, params string[] rollbackSecretNames);
    }
}
