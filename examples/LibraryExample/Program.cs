// A short tour of the library (parts 001-003): entities, their settings and secrets, the sync
// queue, a synchronization with the Development source and partner, the customer database, and
// the Key Vault providers. Arguments: the management database's connection string, the customer
// databases' connection-string template, the customer database for the Development entity, and the
// Key Vault URI (the credential comes from IDENTITY_ENDPOINT/IDENTITY_HEADER). See README.
using Azure.Identity;
using Azure.Security.KeyVault.Keys;
using LibraryExample;
using Microsoft.Extensions.Logging.Abstractions;
using Vellalor.SecureCitationExport.AzureKeyVault;
using Vellalor.SecureCitationExport.Core;
using Vellalor.SecureCitationExport.Data.Database;
using Vellalor.SecureCitationExport.Data.Database.SceCustomer;
using Vellalor.SecureCitationExport.Data.Json;
using Vellalor.Utilities;

var (management, customerTemplate, customerDatabase, vaultUri) = (args[0], args[1], args[2], args[3]);
ApplicationLogging.SetLoggerFactory(NullLoggerFactory.Instance);
// Each run writes its secrets to a new temporary file, because the file name contains a new Guid.
var secrets = new FileSecretProvider(Path.Combine(Path.GetTempPath(), $"sce-example-{Guid.NewGuid()}.json"));
var source = new DevelopmentSourceProvider();
var partner = new DevelopmentPartnerProvider();
// Registers the example's providers under the Development types before any entity that names those
// types is created or used below.
SceProviderCache.RegisterSourceProvider(SyncSourceType.Development, source);
SceProviderCache.RegisterPartnerProvider(SyncPartnerType.Development, partner);

Console.WriteLine("J10 sync settings");
var syncSettings = new SyncSettingsManager(management);
// The value keys match the property names of DevelopmentSourceSettings and
// DevelopmentPartnerSettings.
syncSettings.SetSyncSourceSettings(SyncSourceType.Development, new SyncSettings { Values = new() { ["MaxGetTicketCount"] = 10, ["MaxUpdateTicketCount"] = 50 } });
syncSettings.SetSyncPartnerSettings(SyncPartnerType.Development, new SyncSettings { Values = new() { ["MaxSyncIncidentCount"] = 50 } });
// This call passes text where a count is expected. Try prints the exception and lets the run
// continue.
Try(() => syncSettings.SetSyncSourceSettings(SyncSourceType.Development, new SyncSettings { Values = new() { ["MaxGetTicketCount"] = "many" } }));
Console.WriteLine($"  source: {syncSettings.GetSyncSourceSettings(SyncSourceType.Development).Values}  partner: {syncSettings.GetSyncPartnerSettings(SyncPartnerType.Development).Values}");

Console.WriteLine("J7 entities");
var entities = new EntityManager(secrets, new EntityManagerSettings(management, customerTemplate, 0));
Console.WriteLine($"  V1_0: {await entities.TryCreateNewEntityAsyncV1_0("Legacy-Agency", "Customer1", "Legacy Police", "MN0000001", "SCE-SYSTEM-1", "bca-password-1", "officer1", "http://127.0.0.1:14333", "sce-exporter", "sce-service", "digiticket-password-1")}");
// Builds version "1.0" entity settings with one named secret. The key passed in matches a property
// of the matching secrets record, for example ApiKey for DevelopmentSourceSecrets.
EntitySettings Settings(Dictionary<string, object> values, string secretKey) => new() { Version = "1.0", Values = values, NamedSecrets = new() { [secretKey] = "key-1" } };
// "CitationFile" and "Court" match the properties of DevelopmentSourceValues and
// DevelopmentPartnerValues.
Console.WriteLine($"  V1_1: {await entities.TryCreateNewEntityAsyncV1_1("Dev-Agency", customerDatabase, "Development", "Development",
    Settings(new() { ["CitationFile"] = Path.Combine(AppContext.BaseDirectory, "citations.xml") }, "ApiKey"), Settings(new() { ["Court"] = "District 1" }, "CourtKey"))}");
// A second Development entity with a different name and no settings. TryAsync prints any refusal
// instead of ending the run.
await TryAsync(() => entities.TryCreateNewEntityAsyncV1_1("Dev Agency", customerDatabase, "Development", "Development", null, null));
var entity = entities.GetEntity("Dev-Agency");
Console.WriteLine($"  {entity.Name} (id {entity.EntityId}): {entities.GetEntityDatabaseConnectionString(entity)}");

Console.WriteLine("J8 entity settings and named secrets");
// Court changes from "District 1" to "District 2", and the next line prints the result.
entities.SetEntityPartnerSettings("Dev-Agency", new() { ["Court"] = "District 2" });
Console.WriteLine($"  partner values: {string.Join(", ", entities.GetEntityPartnerSettings("Dev-Agency")!)}; source values: {string.Join(", ", entities.GetEntitySourceSettings("Dev-Agency")!)}");
Console.WriteLine($"  secret names: {string.Join(", ", entities.GetEntitySourceSecretNames("Dev-Agency"))} / {string.Join(", ", entities.GetEntityPartnerSecretNames("Dev-Agency"))}");
// Updates the existing ApiKey and adds "Extra" in one call.
Console.WriteLine($"  update: {string.Join(", ", await entities.SetEntitySourceSecrets("Dev-Agency", new NamedSecretsUpdate { Update = new() { ["ApiKey"] = "key-2", ["Extra"] = "x" } }))}");
Console.WriteLine($"  delete: {string.Join(", ", await entities.SetEntityPartnerSecrets("Dev-Agency", new NamedSecretsUpdate { Delete = ["CourtKey"] }))}");
// The same name appears in both Update and Delete, and any refusal is printed.
await TryAsync(() => entities.SetEntitySourceSecrets("Dev-Agency", new NamedSecretsUpdate { Update = new() { ["Extra"] = "y" }, Delete = ["Extra"] }));

Console.WriteLine("J11 synchronization");
// Reloads the entity so the later calls see the changes made above. The Synchronizer local
// function captures this variable, not a copy of it.
entity = entities.GetEntity("Dev-Agency");
var customer = new SceCustomerDatabase(entities.GetEntityDatabaseConnectionString(entity));
// Each call builds a new Synchronizer with a fresh source and partner from the current entity.
// Both providers keep their state in the registered provider objects, so that state carries over
// between calls.
Synchronizer Synchronizer() => new(entities.CreateSyncSourceFromEntity(entity, customer), entities.CreateSyncPartnerFromEntity(entity, customer), customer);
await Synchronizer().SubmitCitations();
var citations = customer.GetActiveCitations();
Console.WriteLine($"  submitted: {string.Join(", ", citations.Select(c => $"{c.TicketId}->{c.BcaChargingId} {c.ProcessStatus.PartnerStatus}"))}");
// Moves the first citation's remote status on. The partner's next SyncCitations then finds a
// different status for that citation and marks it unsynced.
partner.SetStatus(citations.First().BcaChargingId, "Accepted by MNCIS");
await Synchronizer().SyncCitations();
// Prints what the source was sent, keyed by ticket id.
Console.WriteLine($"  source statuses: {string.Join(", ", source.TicketStatuses)}");

Console.WriteLine("J12 customer database");
// Pages 0 to 10 of the citations matching "EX-". The out count gives the total number of matches.
Console.WriteLine($"  citations: {customer.GetPaginatedCitations(0, 10, null, null, "EX-", null, null, null, true, out var count).Count} of {count} active");
Console.WriteLine($"  requests: {customer.GetPaginatedSceRequests(0, 10, 3001, null, null, null, null, out count).Count} of {count} for incident 3001");
Console.WriteLine($"  responses: {customer.GetPaginatedSceResponses(0, 10, null, citations.First().BcaChargingId, null, null, out count).Count} of {count}");
var added = new ProcessStatus { SceStatusType = StatusType.Rejected, SceStatusCategory = StatusCategory.Error, SourceStatus = "COURT_ERROR", PartnerStatus = "Court error", ModifiedDate = DateTime.UtcNow, Active = true };
// The id returned by the insert is stored on the object so that UpdateProcessStatus can find the
// row.
added.ProcessStatusId = customer.InsertProcessStatus(added);
added.PartnerStatus = "Rejected by court";
customer.UpdateProcessStatus(added);
// Checks that the collection is still valid and that a lookup by the renamed partner status
// returns the new row's id.
Console.WriteLine($"  valid: {customer.ProcessStatusCollection.GetIsValid(out var error)} {error}; 'Rejected by court' -> {customer.ProcessStatusCollection.LookupByPartnerStatus("Rejected by court", StatusCategory.Error).ProcessStatusId}");

Console.WriteLine("J9 sync queue");
var managementDatabase = new SceManagementDatabase(management);
// Activates both entities. UpdateEntity receives the stored entity and a changed shallow clone of
// it.
foreach (var name in new[] { "Legacy-Agency", "Dev-Agency" })
{
    var inactive = entities.GetEntity(name);
    var active = inactive.ShallowClone();
    active.Active = true;
    managementDatabase.UpdateEntity(inactive, active);
}
// Takes the next entity and stamps its last-checked date. The following line prints which entity
// comes next after that stamp.
var next = entities.GetNextAvailableEntity();
entities.UpdateLastCheckedDate(next);
Console.WriteLine($"  next: {next.Name}; after UpdateLastCheckedDate: {entities.GetNextAvailableEntity()?.Name ?? "none"}");
// Takes an exclusive lock on the next entity. A second call is made at once so its result can be
// printed beside the first.
var locked = entities.GetNextAvailableEntityExclusiveLock();
Console.WriteLine($"  locked: {locked?.Name}; checks started {locked?.CheckStartDate:u}; next lock: {entities.GetNextAvailableEntityExclusiveLock()?.Name ?? "none"}");

Console.WriteLine("J13, J14 Key Vault");
// The credential is used both for the secret calls and for the key calls.
var credential = new ChainedTokenCredential(new DefaultAzureCredential(false));
var vault = new SecretProvider(vaultUri, credential);
var secretName = await vault.CreateSecretAsync("Dev-Agency-Token", "token-1");
await vault.UpdateSecretValueAsync(secretName, "token-2");
Console.WriteLine($"  connection valid: {await vault.KeyVaultConnectionIsValid()}; {secretName} = {await vault.GetSecretValueAsync(secretName)}");
await vault.DeleteSecretAsync(secretName);
// Gets the current version of the key named "sce-key", so that KeyEncryptionProvider is pinned to
// that version.
var keyVersion = new KeyClient(new Uri(vaultUri), credential).GetKey("sce-key").Value.Properties.Version;
var keys = new KeyEncryptionProvider(vaultUri, "sce-key", keyVersion);
// Encrypts and then decrypts "hello", so the output shows the round trip. It also prints whether a
// newer key version exists.
Console.WriteLine($"  decrypted: {System.Text.Encoding.UTF8.GetString(keys.Decrypt(credential, keys.Encrypt(credential, "hello"u8.ToArray())))}; newer key: {keys.TryGetNewerKeyVersion(credential, out _)}");

// Runs the action and prints the exception type and message instead of rethrowing, so the tour
// continues after a refused call.
static void Try(Action action)
{
    try { action(); } catch (Exception ex) { Console.WriteLine($"  refused: {ex.GetType().Name}: {ex.Message}"); }
}

// The async form of Try, used for calls that return a Task.
static async Task TryAsync(Func<Task> action)
{
    try { await action(); } catch (Exception ex) { Console.WriteLine($"  refused: {ex.GetType().Name}: {ex.Message}"); }
}
