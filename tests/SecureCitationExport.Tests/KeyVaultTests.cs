/*
 * Runs two sets of Key Vault wrappers, one from the library namespace and one from the API
 * namespace, against the vault at the StandIns VaultUri, signing in through
 * DefaultAzureCredential. Secrets go through a create, read, update and delete cycle. Connection
 * checks must succeed on the vault and fail on a port where nothing listens. Data encrypted by
 * either key encryption provider must decrypt with the other, and both must detect a newer key
 * version once one is created.
 */
using Azure.Identity;
using Azure.Security.KeyVault.Keys;
using LibrarySecretProvider = Vellalor.SecureCitationExport.AzureKeyVault.SecretProvider;
using LibraryKeyEncryptionProvider = Vellalor.SecureCitationExport.AzureKeyVault.KeyEncryptionProvider;
using ApiSecretProvider = Vellalor.AzureKeyVault.SecretProvider;
using ApiKeyEncryptionProvider = Vellalor.AzureKeyVault.KeyEncryptionProvider;

namespace SecureCitationExport.Tests;

/// <summary>The secret and key providers of 001 and 004 against the Key Vault stand-in.</summary>
[Collection(nameof(StandIns))]
public class KeyVaultTests(StandIns standIns)
{
    /// <summary>
    /// A new credential is built for each call. The false argument is DefaultAzureCredential's
    /// includeInteractiveCredentials flag, so no interactive login is attempted.
    /// </summary>
    private static ChainedTokenCredential Credential() => new(new DefaultAzureCredential(false));

    [Fact]
    public async Task J13_LibrarySecretProvider_CreatesGetsUpdatesAndDeletesSecrets()
    {
        var vault = new LibrarySecretProvider(standIns.VaultUri, Credential());

        // The returned name is the given prefix plus a suffix. Every later call must use that
        // returned name, not "Agency-Token".
        var name = await vault.CreateSecretAsync("Agency-Token", "first", "token");
        Assert.StartsWith("Agency-Token-", name);
        Assert.Equal("first", await vault.GetSecretValueAsync(name));
        await vault.UpdateSecretValueAsync(name, "second");
        Assert.Equal("second", await vault.GetSecretValueAsync(name));
        await vault.DeleteSecretAsync(name);
        // Once the secret is deleted, reading it fails with the Azure SDK's
        // RequestFailedException.
        await Assert.ThrowsAsync<Azure.RequestFailedException>(() => vault.GetSecretValueAsync(name));
    }

    [Fact]
    public async Task J13_KeyVaultConnectionIsValid_OnTheVaultAndNotWhereNothingListens()
    {
        // Same host as the vault, but port 1, where nothing accepts connections.
        var nowhere = $"https://{new Uri(standIns.VaultUri).Host}:1/";

        Assert.True(await new LibrarySecretProvider(standIns.VaultUri, Credential()).KeyVaultConnectionIsValid());
        Assert.True(await new ApiSecretProvider(standIns.VaultUri, Credential()).KeyVaultConnectionIsValid());
        Assert.False(await new LibrarySecretProvider(nowhere, Credential()).KeyVaultConnectionIsValid());
    }

    [Fact]
    public void J14_KeyEncryptionProviders_RoundTripAndNoticeANewerKeyVersion()
    {
        var keys = new KeyClient(new Uri(standIns.VaultUri), Credential());
        // Both providers are pinned to the key version that is current now.
        var version = keys.GetKey(StandIns.VAULT_KEY).Value.Properties.Version;
        var library = new LibraryKeyEncryptionProvider(standIns.VaultUri, StandIns.VAULT_KEY, version);
        var api = new ApiKeyEncryptionProvider(standIns.VaultUri, StandIns.VAULT_KEY, version);
        byte[] plain = [1, 2, 3, 4, 5];

        Assert.Equal(plain, library.Decrypt(Credential(), api.Encrypt(Credential(), plain)));
        Assert.Equal(plain, api.Decrypt(Credential(), library.Encrypt(Credential(), plain)));
        // Before a new version exists, neither provider reports a newer one.
        Assert.False(library.TryGetNewerKeyVersion(Credential(), out _));
        Assert.False(api.TryGetNewerKeyVersion(Credential(), out _));

        // Creating an RSA key under the same name adds a version, which both providers must now
        // report.
        var newer = keys.CreateRsaKey(new CreateRsaKeyOptions(StandIns.VAULT_KEY)).Value.Properties.Version;

        Assert.True(library.TryGetNewerKeyVersion(Credential(), out var libraryNewer));
        Assert.True(api.TryGetNewerKeyVersion(Credential(), out var apiNewer));
        Assert.Equal((newer, newer), (libraryNewer, apiNewer));
    }
}
