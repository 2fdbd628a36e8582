/*
 * Wraps a single SecretClient, built once in the constructor and shared by every method. It offers
 * a connectivity probe, reads, versioned updates, creation of secrets with a unique suffix, and
 * deletion. CreateSecretAsync returns the generated full name, which callers must keep to read,
 * update or delete that secret later.
 */
using Azure;
using Azure.Core;
using Azure.Security.KeyVault.Secrets;
using System;
using System.Threading.Tasks;

namespace Vellalor.AzureKeyVault
{
    public class SecretProvider
    {
        /// <summary>
        /// This leaves room for the hyphen and the 36-character GUID that CreateSecretAsync
        /// appends: 90 + 1 + 36 = 127.
        /// </summary>
        private const int MAX_SECRET_PREFIX_LENGTH = 90;
        private const int MAX_SECRET_NAME_LENGTH = 127;

        private const string CONNECTION_TEST_SECRET_NAME = "ServiceHealth";
        private readonly SecretClient _SecretClient;

        public SecretProvider(string keyVaultUrl, TokenCredential credential)
        {
            _SecretClient = new SecretClient(
                new Uri(keyVaultUrl),
                credential);
        }

        /// <summary>
        /// Returns true if the probe secret can be read. It also returns true if the read fails
        /// with "SecretNotFound" and the secret can then be created with a random GUID value. Any
        /// other request failure, or a failed create, gives false. Exceptions other than
        /// RequestFailedException from the first read are not caught.
        /// </summary>
        public async Task<bool> KeyVaultConnectionIsValid()
        {
            bool result = false;
            try
            {
                KeyVaultSecret secret = await this._SecretClient.GetSecretAsync(CONNECTION_TEST_SECRET_NAME);
                if (secret != null)
                {
                    result = true;
                }
            }
            catch (RequestFailedException ex)
            {
                if (ex.ErrorCode != null && ex.ErrorCode.Equals( "SecretNotFound") )
                {
                    try
                    {
                        await this._SecretClient.SetSecretAsync(CONNECTION_TEST_SECRET_NAME, Guid.NewGuid().ToString());
                        result = true;
                    }
                    catch (Exception)
                    { }
                }
            }

            return result;
        }

        public async Task<string> GetSecretValueAsync(string secretName)
        {
            KeyVaultSecret secret = await this._SecretClient.GetSecretAsync(secretName);
            return secret.Value;
        }

        /// <summary>
        /// Reads the current version first; if that read throws, nothing is written. The new value
        /// is stored as a new version that keeps the old content type. The version that was current
        /// before is then disabled.
        /// </summary>
        public async Task UpdateSecretValueAsync(string secretName, string newValue)
        {
            Response<KeyVaultSecret> oldResponse = await this._SecretClient.GetSecretAsync(secretName);
            KeyVaultSecret oldSecret = oldResponse.Value;
            KeyVaultSecret newSecret = new KeyVaultSecret(secretName, newValue);
            newSecret.Properties.ContentType = oldSecret.Properties.ContentType;
            await this._SecretClient.SetSecretAsync(newSecret);
            oldSecret.Properties.Enabled = false;
            await this._SecretClient.UpdateSecretPropertiesAsync(oldSecret.Properties);
        }

        public async Task<string> CreateSecretAsync(string secretName, string value, string contentType = null)
        {
            if (string.IsNullOrEmpty(secretName))
            {
                throw new ArgumentException("Secret name cannot be null or empty.");
            }
            if (secretName.Length > MAX_SECRET_PREFIX_LENGTH)
            {
                throw new ArgumentException($"Secret name {secretName} is too long. Max length is {MAX_SECRET_PREFIX_LENGTH}.");
            }

            string fullSecretName = $"{secretName}-{Guid.NewGuid()}";
            if (fullSecretName.Length > MAX_SECRET_NAME_LENGTH)
            {
                throw new ArgumentException($"Secret name {fullSecretName} is too long. Max length is {MAX_SECRET_NAME_LENGTH}.");
            }

            KeyVaultSecret secret = new KeyVaultSecret(fullSecretName, value);
            if (contentType != null)
                secret.Properties.ContentType = contentType;
            await this._SecretClient.SetSecretAsync(secret);
            return secret.Name;
        }

        public async Task DeleteSecretAsync(string secretName)
        {
            // This only starts the deletion and does not wait for the delete operation to
            // complete.
            await this._SecretClient.StartDeleteSecretAsync(secretName);
        }
    }
}
