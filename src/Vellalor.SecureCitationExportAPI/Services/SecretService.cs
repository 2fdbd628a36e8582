/*
 * Creates a secret in Azure Key Vault through the supplied SecretProvider. If creation fails, it
 * tries to delete each secret named by the caller and then throws. A failed deletion is only
 * logged as a warning, so every name in the list is still attempted. The service keeps no state
 * besides its logger.
 */
using Azure;
using Microsoft.Extensions.Logging;
using Vellalor.AzureKeyVault;
using Vellalor.SecureCitationExportAPI.Services.Interfaces;

namespace Vellalor.SecureCitationExportAPI.Services;

public class SecretService : ISecretService
{
    private readonly ILogger<SecretService> _logger;

    public SecretService(ILogger<SecretService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Returns the name that CreateSecretAsync reports, not secretName. An empty rollback list
    /// means a failure just logs and throws.
    /// </summary>
    public async Task<string> CreateSecretWithRollbackAsync(
        SecretProvider secretProvider,
        string secretName,
        string value,
        string contentType,
        params string[] rollbackSecretNames)
    {
        string createdSecretName;

        try
        {
            createdSecretName = await secretProvider.CreateSecretAsync(secretName, value, contentType);
            // Newlines are removed from logged names so that one name cannot split a log entry
            // into several.
            _logger.LogInformation("Successfully created secret {SecretName} in Azure KeyVault.", createdSecretName.Replace(Environment.NewLine, ""));
        }
        catch (Exception ex)
        {
            _logger.LogError(
                "The following exception occurred while creating a secret for {SecretName} in Azure KeyVault: {ExceptionMessage}",
                secretName.Replace(Environment.NewLine, ""),
                ex.Message);

            foreach (string rollbackSecretName in rollbackSecretNames)
            {
                try
                {
                    _logger.LogInformation("Attempting to delete secret {SecretName} from Azure KeyVault to save space.", rollbackSecretName.Replace(Environment.NewLine, ""));
                    await secretProvider.DeleteSecretAsync(rollbackSecretName);
                }
                catch (Exception)
                {
                    _logger.LogWarning(
                        "Could not delete secret {SecretName} from Azure KeyVault. It may need to be deleted manually.",
                        rollbackSecretName.Replace(Environment.NewLine, ""));
                }
            }

            // The caught exception is not attached here, so only its message reaches the log.
            throw new("Could not create secret in Azure KeyVault");
        }

        return createdSecretName;
    }
}
