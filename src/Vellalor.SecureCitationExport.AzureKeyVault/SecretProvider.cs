using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using Azure;
using Azure.Core;
using Azure.Security.KeyVault.Secrets;

using Vellalor.SecureCitationExport.Core;

namespace Vellalor.SecureCitationExport.AzureKeyVault;

/// <summary>
/// Vault-backed secret store. Created secrets get a GUID suffix, so callers must keep the returned
/// name to read them back later.
/// </summary>
public class SecretProvider : INamedSecretProvider
{
    #region Constants
    /// <summary>
    /// Leaves room for the "-" separator and a 36-character GUID: 90 + 1 + 36 = 127, the maximum
    /// name length.
    /// </summary>
    const int MAX_SECRET_PREFIX_LENGTH = 90;
    const int MAX_SECRET_NAME_LENGTH = 127;
    /// <summary>
    /// The connection test reads this secret and creates it with a random value when missing, so
    /// the check needs permission to set secrets as well as read them.
    /// </summary>
    const string CONNECTION_TEST_SECRET_NAME = "ServiceHealth";

    #endregion

    #region Variables
    private readonly ILogger<SecretProvider> _Logger;
    private readonly SecretClient _SecretClient;

    #endregion

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="keyVaultUrl">Azure Key Vault URL, e.g. https://myvault.vault.azure.net/</param>
    /// <param name="credential">Azure credential</param>
    /// <param name="loggerFactory">Logger factory</param>
    /// <exception cref="ArgumentNullException">Thrown when keyVaultUrl or credential is null/empty</exception>
    public SecretProvider(string keyVaultUrl, TokenCredential credential, ILoggerFactory loggerFactory)
    {
        if (string.IsNullOrEmpty(keyVaultUrl))
            throw new ArgumentNullException(nameof(keyVaultUrl), "keyVaultUrl cannot be null or empty.");

        if (credential == null)
            throw new ArgumentNullException(nameof(credential), "credential cannot be null.");

        // Initialize the SecretClient with the Key Vault URL and the specified credential
        _SecretClient = new SecretClient(new Uri(keyVaultUrl), credential);

        // Initialize the logger with the specified logger factory
        _Logger = loggerFactory.CreateLogger<SecretProvider>();
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="keyVaultUrl">Azure Key Vault URL, e.g. https://myvault.vault.azure.net/</param>
    /// <param name="credential">Azure credential</param>
    /// <exception cref="ArgumentNullException">Thrown when keyVaultUrl or credential is null/empty</exception>
    public SecretProvider(string keyVaultUrl, TokenCredential credential) : this(keyVaultUrl, credential, NullLoggerFactory.Instance)
    {
    }
    #endregion

    #region Methods
    /// <summary>
    /// Test the connection to the Key Vault
    /// </summary>
    /// <returns>True if the connection is valid, otherwise false</returns>
    public async Task<bool> KeyVaultConnectionIsValid()
    {
        // A missing test secret that is then created counts as a valid connection; every other
        // failure yields false instead of throwing.
        var result = false;

        try
        {
            // Log information about the Key Vault connection
            _Logger.LogInformation("Connecting to Azure KeyVault to retrieve test secret \"{secretName}\"", CONNECTION_TEST_SECRET_NAME);

            // Attempt to load a test secret
            if (await _SecretClient.GetSecretAsync(CONNECTION_TEST_SECRET_NAME) != null)
                result = true;

            // Log information about the key vault connection
            _Logger.LogInformation("Successfully retrieved test secret \"{secretName}\"", CONNECTION_TEST_SECRET_NAME);
        }
        catch (RequestFailedException ex)
        {
            // Check if the test secret does not exist
            if (ex.ErrorCode != null && ex.ErrorCode.Equals("SecretNotFound"))
            {
                // Log information about the key vault connection
                _Logger.LogInformation("Test secret \"{secretName}\" does not exist. Creating...", CONNECTION_TEST_SECRET_NAME);

                // The error logged below is the original lookup exception, not the creation
                // exception, and the success message after this block is written even when
                // creation fails.
                try
                {
                    // Attempt to create the test secret
                    await _SecretClient.SetSecretAsync(CONNECTION_TEST_SECRET_NAME, Guid.NewGuid().ToString());
                    result = true;
                }
                catch (Exception)
                {
                    // Log the error, but don't re-throw to keep the behavior consistent
                    _Logger.LogError(ex, "Unable to create test secret \"{secretName}\"", CONNECTION_TEST_SECRET_NAME);
                }

                // Log information about the key vault connection
                _Logger.LogInformation("Successfully created test secret \"{secretName}\"", CONNECTION_TEST_SECRET_NAME);
            }
            // Most other failures, such as timeout, can simply return false
            else
            {
                _Logger.LogWarning(ex, "Error retrieving test secret \"{secretName}\"", CONNECTION_TEST_SECRET_NAME);
            }
        }
        catch (AggregateException ex)
        {
            // The SDK gives up after its retries with the failed attempts gathered here, as when
            // nothing answers at the vault's address.
            _Logger.LogWarning(ex, "Error retrieving test secret \"{secretName}\"", CONNECTION_TEST_SECRET_NAME);
        }

        return result;
    }

    /// <summary>
    /// Get a secret value from the Key Vault
    /// </summary>
    /// <param name="secretName">The name of the secret to retrieve</param>
    /// <returns>String value of the secret</returns>
    /// <exception cref="ArgumentException">Thrown when secretName is null/empty</exception>
    /// <exception cref="RequestFailedException"></exception>
    public async Task<string> GetSecretValueAsync(string secretName)
    {
        // Newlines are stripped from the name before logging so a crafted name cannot add fake log
        // lines.
        if (string.IsNullOrEmpty(secretName))
            throw new ArgumentException("Secret name cannot be null or empty.");

        // Log information about the key vault connection
        _Logger.LogInformation("Connecting to Azure KeyVault to retrieve secret \"{secretName}\"", secretName.Replace(Environment.NewLine, ""));

        KeyVaultSecret secret;

        try
        {
            // Attempt to retrieve the secret
            secret = await _SecretClient.GetSecretAsync(secretName);
        }
        catch (RequestFailedException)
        {
            // The original exception is not attached to this log entry; callers get it through the
            // rethrow.
            _Logger.LogError("Error retrieving secret \"{secretName}\"", secretName.Replace(Environment.NewLine, ""));

            throw;
        }

        // Log information about the key vault connection
        _Logger.LogInformation("Successfully retrieved secret named \"{secretName}\"", secretName.Replace(Environment.NewLine, ""));

        return secret.Value;
    }

    /// <summary>
    /// Updates the secret value in the Key Vault
    /// </summary>
    /// <param name="secretName">The name of the secret to update</param>
    /// <param name="newValue">The new value of the secret</param>
    /// <exception cref="ArgumentException">Thrown when secretName is null/empty</exception>
    /// <exception cref="ArgumentNullException">Thrown when newValue is null</exception>
    /// <exception cref="RequestFailedException"></exception>
    public async Task UpdateSecretValueAsync(string secretName, string newValue)
    {
        if (string.IsNullOrEmpty(secretName))
            throw new ArgumentException("Secret name cannot be null or empty.");

        if (newValue == null)
            throw new ArgumentNullException(nameof(newValue), "Secret value cannot be null.");

        // Log information about the key vault connection
        _Logger.LogInformation("Connecting to Azure KeyVault to retrieve secret \"{secretName}\" value", secretName.Replace(Environment.NewLine, ""));

        // The secret must already exist; a missing name fails in the first lookup, before anything
        // is written.
        try
        {
            // Attempt to get the existing secret to copy any properties to the new secret
            var oldSecret = (await _SecretClient.GetSecretAsync(secretName)).Value;
            // Only the content type is carried over; tags and other properties of the old version
            // are not copied.
            var newSecret = new KeyVaultSecret(secretName, newValue);

            // Add any existing properties to the new secret
            newSecret.Properties.ContentType = oldSecret.Properties.ContentType;

            // Setting a value adds a new version under the same name, which becomes current.
            await _SecretClient.SetSecretAsync(newSecret);

            // Disable the old secret
            oldSecret.Properties.Enabled = false;
            // Disables the version that was current before the update. If this step fails, the new
            // value is already stored and both versions stay enabled, yet the exception still
            // reaches the caller.
            await _SecretClient.UpdateSecretPropertiesAsync(oldSecret.Properties);
        }
        catch (RequestFailedException)
        {
            // Log the error
            _Logger.LogError("Failed to update secret \"{secretName}\" value", secretName.Replace(Environment.NewLine, ""));

            // Re-throw the exception
            throw;
        }

        // Log success
        _Logger.LogInformation("Secret \"{secretName}\" value updated successfully", secretName.Replace(Environment.NewLine, ""));
    }

    /// <summary>
    /// Create a new secret in the Key Vault
    /// </summary>
    /// <param name="secretName">The name of the secret to create</param>
    /// <param name="value">The value of the secret to create</param>
    /// <param name="contentType">The content type of the secret (optional)</param>
    /// <exception cref="ArgumentException">Thrown when secretName is null/empty or too long</exception>
    /// <exception cref="RequestFailedException"></exception>
    public async Task<string> CreateSecretAsync(string secretName, string value, string? contentType = null)
    {
        if (string.IsNullOrEmpty(secretName))
            throw new ArgumentException("Secret name cannot be null or empty.");

        // Ensure the name prefix is not too long to be prefixed with a GUID.
        if (secretName.Length > MAX_SECRET_PREFIX_LENGTH)
            throw new ArgumentException($"Secret name {secretName} is too long. Max length is {MAX_SECRET_PREFIX_LENGTH}.");

        // With a 90-character prefix the result is exactly 127 characters, so this second check
        // does not fire while the constants keep that relation.
        var secretGuidName = $"{secretName}-{Guid.NewGuid()}";

        // Ensure the name is not too long
        if (secretGuidName.Length > MAX_SECRET_NAME_LENGTH)
            throw new ArgumentException($"Secret name {secretGuidName} is too long. Max length is {MAX_SECRET_NAME_LENGTH}.");

        // Create a new secret object
        var secret = new KeyVaultSecret(secretGuidName, value);

        // Set the secret properties
        if (contentType != null)
            secret.Properties.ContentType = contentType;

        // Log the start of the key vault connection
        _Logger.LogInformation("Connecting to Azure KeyVault to create secret \"{secretName}\"", secretName.Replace(Environment.NewLine, ""));

        try
        {
            // Set the secret in the key vault (this will create the secret if it does not already exist)
            await _SecretClient.SetSecretAsync(secret);
        }
        catch (RequestFailedException)
        {
            // Log the error
            _Logger.LogError("Failed to create secret \"{secretName}\"", secretName.Replace(Environment.NewLine, ""));

            // Re-throw the exception
            throw;
        }

        // Log success
        _Logger.LogInformation("Secret \"{secretName}\" created successfully", secretName.Replace(Environment.NewLine, ""));

        // Callers must store this GUID-suffixed name; the name they passed in will not find the
        // secret.
        return secret.Name;
    }

    /// <summary>
    /// Delete a secret from Key Vault
    /// </summary>
    /// <param name="secretName">The name of the secret to delete</param>
    /// <exception cref="ArgumentException">Thrown when secretName is null/empty</exception>
    /// <exception cref="RequestFailedException"></exception>
    public async Task DeleteSecretAsync(string secretName)
    {
        if (string.IsNullOrEmpty(secretName))
            throw new ArgumentException("Secret name cannot be null or empty.");

        // Log the start of the key vault connection
        _Logger.LogInformation("Connecting to Azure KeyVault to delete secret \"{secretName}\"", secretName.Replace(Environment.NewLine, ""));

        // This only starts the deletion; the method returns without waiting for it to finish, and
        // the name may stay unavailable for reuse while the deleted secret is retained.
        try
        {
            // Delete the secret from the key vault
            await _SecretClient.StartDeleteSecretAsync(secretName);
        }
        catch (RequestFailedException)
        {
            // Log the error
            _Logger.LogError("Failed to delete secret \"{secretName}\"", secretName.Replace(Environment.NewLine, ""));

            // Re-throw the exception
            throw;
        }

        // Log success
        _Logger.LogInformation("Secret \"{secretName}\" deleted successfully", secretName.Replace(Environment.NewLine, ""));
    }
    #endregion
}
