/*
 * Keeps secrets as a name-to-value map in memory, loaded once from a JSON file when the provider
 * is built. Create, update and delete each change the map first and then write the whole map back
 * to the file through SaveSecretsToFileAsync. Reads use only the in-memory map, so later edits to
 * the file by other writers go unseen, and the next save overwrites them. If a save throws, the
 * in-memory change made just before it stays in place.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Vellalor.SecureCitationExport.Core;
using System.Text.Json;

namespace Vellalor.SecureCitationExport.AzureKeyVault
{
    /// <summary>
    /// This class provides access to secrets stored in a file.
    /// </summary>
    public class FileSecretProvider : INamedSecretProvider
    {
        /// <summary>
        /// The file is read once in the constructor and rewritten in full on every save.
        /// </summary>
        private readonly string _filePath;
        private readonly ILogger<FileSecretProvider> _logger;
        /// <summary>
        /// Holds the only copy that reads use; its default comparer makes names case-sensitive, so
        /// "ApiKey" and "apikey" are two secrets.
        /// </summary>
        private readonly Dictionary<string, string> _secrets;

        /// <summary>
        /// A missing file never throws; the provider starts empty. A file that exists but cannot be
        /// read or parsed throws, so that no save overwrites the secrets it holds.
        /// </summary>
        public FileSecretProvider(string filePath, ILoggerFactory? loggerFactory = null)
        {
            // An empty path is rejected too, and both cases throw ArgumentNullException.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath), "File path cannot be null or empty.");
            }

            _filePath = filePath;
            // Without a factory, log calls go to the null logger, so _logger is never null.
            _logger = loggerFactory?.CreateLogger<FileSecretProvider>() ?? NullLogger<FileSecretProvider>.Instance;

            // Load existing secrets if the file exists, otherwise start with an empty secret store
            if (File.Exists(_filePath))
            {
                try
                {
                    var json = File.ReadAllText(_filePath);
                    // The JSON literal null deserializes to null, hence the fallback; JSON that is
                    // not an object of strings throws JsonException, which is handled below.
                    _secrets = JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to load secrets from file.");
                    throw;
                }
            }
            else
            {
                _secrets = new Dictionary<string, string>();
            }
        }

        public async Task<string> GetSecretValueAsync(string secretName)
        {
            if (string.IsNullOrEmpty(secretName))
            {
                throw new ArgumentException("Secret name cannot be null or empty.");
            }

            // Only the name is logged, never the value.
            _logger.LogInformation("Retrieving secret \"{secretName}\" from file.", secretName);

            if (_secrets.TryGetValue(secretName, out var secretValue))
            {
                return secretValue;
            }

            _logger.LogWarning("Secret \"{secretName}\" not found.", secretName);
            // A missing name throws rather than returning null or an empty string.
            throw new KeyNotFoundException($"Secret \"{secretName}\" not found.");
        }

        public async Task UpdateSecretValueAsync(string secretName, string newValue)
        {
            if (string.IsNullOrEmpty(secretName))
            {
                throw new ArgumentException("Secret name cannot be null or empty.");
            }
            if (newValue == null)
            {
                throw new ArgumentNullException(nameof(newValue), "Secret value cannot be null.");
            }

            _logger.LogInformation("Updating secret \"{secretName}\" in file.", secretName);
            // The indexer adds or replaces, so updating a name that does not exist creates it.
            _secrets[secretName] = newValue;
            await SaveSecretsToFileAsync();
        }

        public async Task<string> CreateSecretAsync(string secretName, string value, string? contentType = null)
        {
            if (string.IsNullOrEmpty(secretName))
            {
                throw new ArgumentException("Secret name cannot be null or empty.");
            }
            // Duplicates are checked before anything is written, so an existing value is left
            // untouched.
            if (_secrets.ContainsKey(secretName))
            {
                throw new InvalidOperationException($"Secret \"{secretName}\" already exists.");
            }

            _logger.LogInformation("Creating secret \"{secretName}\" in file.", secretName);
            _secrets[secretName] = value;
            await SaveSecretsToFileAsync();
            // The name is returned unchanged, whereas the Key Vault provider returns the name with
            // a GUID suffix.
            return secretName;
        }

        public async Task DeleteSecretAsync(string secretName)
        {
            if (string.IsNullOrEmpty(secretName))
            {
                throw new ArgumentException("Secret name cannot be null or empty.");
            }

            _logger.LogInformation("Deleting secret \"{secretName}\" from file.", secretName);
            // Remove returns false for an absent name, and in that case nothing is saved.
            if (_secrets.Remove(secretName))
            {
                await SaveSecretsToFileAsync();
            }
            else
            {
                _logger.LogWarning("Secret \"{secretName}\" not found.", secretName);
                throw new KeyNotFoundException($"Secret \"{secretName}\" not found.");
            }
        }

        private async Task SaveSecretsToFileAsync()
        {
            try
            {
                var json = JsonSerializer.Serialize(_secrets, new JsonSerializerOptions { WriteIndented = true });
                // This replaces the file's whole content and creates the file if it is missing, so
                // the first save of a provider that started empty creates it.
                await File.WriteAllTextAsync(_filePath, json);
                _logger.LogInformation("Secrets successfully saved to file.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to save secrets to file.");
                throw;
            }
        }
    }
}
