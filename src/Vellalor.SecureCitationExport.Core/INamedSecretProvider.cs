/*
 * Declares asynchronous operations to get, update, create and delete secret values, each addressed
 * by a secret name.
 */
using Vellalor.SecureCitationExport.Data;


namespace Vellalor.SecureCitationExport.Core
{
    public interface INamedSecretProvider
    {
        Task<string?> GetSecretValueAsync(string secretName);
        Task UpdateSecretValueAsync(string secretName, string newValue);
        Task<string?> CreateSecretAsync(string secretName, string value, string? contentType = null);
        Task DeleteSecretAsync(string secretName);
    }
}
