/*
 * Encrypts and decrypts byte arrays with one RSA key held in Azure Key Vault, using RSA-OAEP-256
 * and the key version given at construction. Each call builds fresh clients from the caller's
 * credential, and nothing is cached between calls. TryGetNewerKeyVersion only reports the vault's
 * current version and never changes KeyVersion.
 */
using Azure.Core;
using Azure.Identity;
using Azure.Security.KeyVault.Keys;
using Azure.Security.KeyVault.Keys.Cryptography;

namespace Vellalor.SecureCitationExport.AzureKeyVault
{
    public class KeyEncryptionProvider
    {
        #region Variables
        private readonly string _KeyVaultUrl;
        private readonly string _KeyName;
        #endregion

        #region Constructors
        public KeyEncryptionProvider(string keyVaultUrl, string keyName, string keyVersion)
        {
            _KeyVaultUrl = keyVaultUrl;
            _KeyName = keyName;
            KeyVersion = keyVersion;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Encrypt and Decrypt both use this version, so ciphertext decrypts only under the version
        /// that produced it.
        /// </summary>
        protected string KeyVersion { get; private set; }
        #endregion

        #region Methods
        public bool TryGetNewerKeyVersion(ChainedTokenCredential credential, out string newerKeyVersion)
        {
            // Stays null on every path that returns false.
            newerKeyVersion = null;
            var result = false;

            try
            {
                var keyClient = new KeyClient(new Uri(_KeyVaultUrl), credential);

                var response = keyClient.GetKey(_KeyName);

                // Check whether the latest key version differs from the current one
                if (response.Value.Properties.Version != KeyVersion)
                {
                    result = true;
                    newerKeyVersion = response.Value.Properties.Version;
                }
            }
            catch (Exception)
            {
                // Any failure, such as a bad URL, a denied credential or a missing key, looks the
                // same as having no newer version.
                result = false;
            }


            return result;
        }

        public byte[] Encrypt(ChainedTokenCredential credentials, byte[] value)
        {
            var keyClient = new KeyClient(new Uri(_KeyVaultUrl), credentials);
            var cryptoClient = keyClient.GetCryptographyClient(_KeyName, KeyVersion);

            // With OAEP-SHA256, a 2048-bit key takes at most 256 − 2×32 − 2 = 190 plaintext bytes.
            // Unlike in TryGetNewerKeyVersion, failures here propagate to the caller.
            return cryptoClient.Encrypt(EncryptionAlgorithm.RsaOaep256, value).Ciphertext;
        }

        public byte[] Decrypt(ChainedTokenCredential credentials, byte[] value)
        {
            var keyClient = new KeyClient(new Uri(_KeyVaultUrl), credentials);
            var cryptoClient = keyClient.GetCryptographyClient(_KeyName, KeyVersion);

            return cryptoClient.Decrypt(EncryptionAlgorithm.RsaOaep256, value).Plaintext;
        }
        #endregion
    }
}
