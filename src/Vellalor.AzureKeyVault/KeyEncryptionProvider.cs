/*
 * Wraps one named Azure Key Vault key for RSA-OAEP-256 encryption and decryption, pinned to the
 * key version given at construction. Each call builds a new KeyClient from the stored vault URL
 * and the caller's credential, so no client is kept between calls. TryGetNewerKeyVersion only
 * reports the vault's current version. The pinned version itself is never changed after
 * construction.
 */
using Azure.Identity;
using Azure.Security.KeyVault.Keys;
using Azure.Security.KeyVault.Keys.Cryptography;
using System;

namespace Vellalor.AzureKeyVault
{
    public class KeyEncryptionProvider
    {
        private readonly string _KeyVaultUrl;
        private readonly string _KeyName;
        
        public KeyEncryptionProvider(string keyVaultUrl, string keyName, string keyVersion)
        {
            _KeyVaultUrl = keyVaultUrl;
            _KeyName = keyName;
            this.KeyVersion = keyVersion;
        }

        protected string KeyVersion { get; private set; }
        /// <summary>
        /// Returns true and the vault's current version whenever it differs from the pinned
        /// KeyVersion. Any exception, such as a failed request or a bad URL, is swallowed and gives
        /// false with newerKeyVersion left null.
        /// </summary>
        public bool TryGetNewerKeyVersion(ChainedTokenCredential credential, out string newerKeyVersion)
        {
            newerKeyVersion = null;

            try
            {
                var keyClient = new KeyClient(new Uri(_KeyVaultUrl), credential);
                var latestKey = keyClient.GetKey(_KeyName);
                if (latestKey.Value.Properties.Version != this.KeyVersion)
                {
                    newerKeyVersion = latestKey.Value.Properties.Version;
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public byte[] Encrypt(ChainedTokenCredential credentials, byte[] value)
        {
            var keyClient = new KeyClient(new Uri(_KeyVaultUrl), credentials);
            // Uses the pinned KeyVersion, so ciphertext produced here must be decrypted by a
            // provider pinned to the same key version.
            var cryptoClient = keyClient.GetCryptographyClient(_KeyName, KeyVersion);
            EncryptResult encryptResult = cryptoClient.Encrypt(EncryptionAlgorithm.RsaOaep256, value);
            return encryptResult.Ciphertext;
        }

        public byte[] Decrypt(ChainedTokenCredential credentials, byte[] value)
        {
            var keyClient = new KeyClient(new Uri(_KeyVaultUrl), credentials);
            var cryptoClient = keyClient.GetCryptographyClient(_KeyName, KeyVersion);
            DecryptResult decryptionResult = cryptoClient.Decrypt(EncryptionAlgorithm.RsaOaep256, value);
            return decryptionResult.Plaintext;
        }
    }
}
