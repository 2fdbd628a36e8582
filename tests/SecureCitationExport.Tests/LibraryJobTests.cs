/*
 * Drives the library's entity, sync-settings and synchronization classes end to end against SQL
 * Server databases from the StandIns fixture. It uses the Development source and partner providers
 * and a file-based secret store. The constructor gives each test a fresh management database,
 * registers both providers in the static SceProviderCache and stores their sync settings, which
 * entity creation and synchronization read later. Helpers create Development entities through
 * TryCreateNewEntityAsyncV1_1 and activate them by editing the management row. The tests cover
 * entity creation, settings and named secrets, entity scheduling with and without locks,
 * sync-settings validation, and Synchronizer's submit and sync passes.
 */
using System.Text.Json;
using LibraryExample;
using Microsoft.Data.SqlClient;
using Vellalor.SecureCitationExport.AzureKeyVault;
using Vellalor.SecureCitationExport.Core;
using Vellalor.SecureCitationExport.Data.Database;
using Vellalor.SecureCitationExport.Data.Database.SceCustomer;
using Vellalor.SecureCitationExport.Data.Database.SceManagement;
using Vellalor.SecureCitationExport.Data.Json;

namespace SecureCitationExport.Tests;

/// <summary>The library's jobs through its own classes, with the example's Development providers, against the SQL Server stand-in.</summary>
[Collection(nameof(StandIns))]
public class LibraryJobTests
{
    /// <summary>
    /// Static, so every test works with the same provider instances. The sync test reads recorded
    /// ticket statuses from Source and sets partner statuses through Partner.
    /// </summary>
    private static readonly DevelopmentSourceProvider Source = new();
    private static readonly DevelopmentPartnerProvider Partner = new();
    private readonly StandIns _standIns;
    private readonly string _management;
    /// <summary>
    /// xUnit creates a new class instance per test, so each test writes its secrets to its own file
    /// in a new temporary directory.
    /// </summary>
    private readonly FileSecretProvider _secrets = new(Path.Combine(Directory.CreateTempSubdirectory().FullName, "secrets.json"));

    public LibraryJobTests(StandIns standIns)
    {
        _standIns = standIns;
        // A GUID-named management database per instance keeps each test's entities apart from the
        // others.
        _management = standIns.CreateDatabase($"Library{Guid.NewGuid():N}", "SceManagement.sql");
        // Registration goes into a static cache, and every constructor registers the same two
        // static instances again.
        SceProviderCache.RegisterSourceProvider(SyncSourceType.Development, Source);
        SceProviderCache.RegisterPartnerProvider(SyncPartnerType.Development, Partner);
        var syncSettings = new SyncSettingsManager(_management);
        // These values are what J10 later reads back as stored JSON for the source settings.
        syncSettings.SetSyncSourceSettings(SyncSourceType.Development, new SyncSettings { Values = new() { ["MaxGetTicketCount"] = 10, ["MaxUpdateTicketCount"] = 50 } });
        syncSettings.SetSyncPartnerSettings(SyncPartnerType.Development, new SyncSettings { Values = new() { ["MaxSyncIncidentCount"] = 50 } });
    }

    private EntityManager Entities(int delayMinutes = 0) =>
        new(_secrets, new EntityManagerSettings(_management, _standIns.ConnectionString("Template"), delayMinutes));

    /// <summary>
    /// Builds version 1.0 settings with one value and one named secret whose plaintext is the key
    /// plus "-value". For example, "ApiKey" is stored as "ApiKey-value".
    /// </summary>
    private static EntitySettings Settings(string key, object value, string secretKey) =>
        new() { Version = "1.0", Values = new() { [key] = value }, NamedSecrets = new() { [secretKey] = $"{secretKey}-value" } };

    private async Task<Entity> CreateDevelopmentEntity(EntityManager entities, string name, string database, string? citationFile = null)
    {
        // The source settings point at a citation file, by default the citations.xml in the test
        // output folder. The partner settings carry a court name, and both provider types are
        // Development.
        Assert.True(await entities.TryCreateNewEntityAsyncV1_1(name, database, "Development", "Development",
            Settings("CitationFile", citationFile ?? Path.Combine(AppContext.BaseDirectory, "citations.xml"), "ApiKey"), Settings("Court", "District 1", "CourtKey")));
        return entities.GetEntity(name);
    }

    private void Activate(string name)
    {
        // Entities are created inactive, so activation edits the management row directly, passing
        // the old and new state to UpdateEntity.
        var database = new SceManagementDatabase(_management);
        var inactive = database.GetEntityByName(name);
        var active = inactive.ShallowClone();
        active.Active = true;
        database.UpdateEntity(inactive, active);
    }

    [Fact]
    public async Task J7_CreatesEntitiesOfBothVersionsWithTheirSecrets()
    {
        var entities = Entities();

        // The V1_0 overload takes credentials as plain arguments. The stored entity keeps only
        // secret names in SubmittingSystemPassword and SubmittingSystemId, and the file store
        // resolves them back to the passed values.
        Assert.True(await entities.TryCreateNewEntityAsyncV1_0("Legacy", "Customer1", "Legacy Police", "MN0000001", "SCE-SYSTEM-1", "bca-password-1",
            "officer1", "http://127.0.0.1:1", "exporter", "sce-service", "digiticket-password-1"));
        var legacy = entities.GetEntity("Legacy");
        Assert.Equal("bca-password-1", await _secrets.GetSecretValueAsync(legacy.SubmittingSystemPassword!));
        Assert.Equal("SCE-SYSTEM-1", await _secrets.GetSecretValueAsync(legacy.SubmittingSystemId!));
        Assert.NotEqual(0, legacy.DigiTicketServiceAccountId);

        var entity = await CreateDevelopmentEntity(entities, "Dev", "DevCustomer");
        // The entity's NamedSecrets is JSON that maps each settings key to the name the secret was
        // stored under.
        var secretName = JsonSerializer.Deserialize<Dictionary<string, string>>(entity.EntitySourceSettings!.NamedSecrets)!["ApiKey"];
        Assert.Equal("ApiKey-value", await _secrets.GetSecretValueAsync(secretName));
        Assert.False(entity.Active);
        Assert.Equal("DevCustomer", new SqlConnectionStringBuilder(entities.GetEntityDatabaseConnectionString(entity)).InitialCatalog);
        // The data source, including the SQL port, comes from the Template connection string; only
        // the text after its first four characters is compared.
        Assert.Equal($"127.0.0.1,{_standIns.SqlPort}", new SqlConnectionStringBuilder(entities.GetEntityDatabaseConnectionString(entity)).DataSource[4..]);

        // Null settings throw ArgumentException. Settings that fail provider validation, here a
        // number where the citation file path belongs, make the method return false instead.
        await Assert.ThrowsAsync<ArgumentException>(() => entities.TryCreateNewEntityAsyncV1_1("Dev Two", "DevCustomer", "Development", "Development", null, null));
        Assert.False(await entities.TryCreateNewEntityAsyncV1_1("Broken", "DevCustomer", "Development", "Development", Settings("CitationFile", 5, "ApiKey"), null));
        // No secret is left for the refused entity. Its secret would have been named
        // "Broken-ApiKey", following the entity-key pattern seen below.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => _secrets.GetSecretValueAsync("Broken-ApiKey"));
    }

    [Fact]
    public async Task J8_EntitySettingsAndNamedSecrets_AreReadWrittenAndUpdated()
    {
        var entities = Entities();
        await CreateDevelopmentEntity(entities, "Dev", "DevCustomer");

        entities.SetEntityPartnerSettings("Dev", new() { ["Court"] = "District 2" });
        // Settings values come back as objects, hence the ToString before comparing.
        Assert.Equal("District 2", entities.GetEntityPartnerSettings("Dev")!["Court"].ToString());
        Assert.EndsWith("citations.xml", entities.GetEntitySourceSettings("Dev")!["CitationFile"].ToString());
        Assert.Equal(["ApiKey"], entities.GetEntitySourceSecretNames("Dev"));
        Assert.Equal(["CourtKey"], entities.GetEntityPartnerSecretNames("Dev"));

        // An update both changes existing secrets and adds new ones, returning a per-name result.
        // The secrets are stored as entity name, dash, key, for example "Dev-ApiKey".
        var result = await entities.SetEntitySourceSecrets("Dev", new NamedSecretsUpdate { Update = new() { ["ApiKey"] = "changed", ["Extra"] = "added" } });
        Assert.Equal(new Dictionary<string, bool> { ["ApiKey"] = true, ["Extra"] = true }, result);
        Assert.Equal("changed", await _secrets.GetSecretValueAsync("Dev-ApiKey"));
        Assert.Equal("added", await _secrets.GetSecretValueAsync("Dev-Extra"));

        // Deleting removes both the stored secret and its name from the entity's source secret
        // names.
        Assert.Equal(new Dictionary<string, bool> { ["Extra"] = true }, await entities.SetEntitySourceSecrets("Dev", new NamedSecretsUpdate { Delete = ["Extra"] }));
        Assert.Equal(["ApiKey"], entities.GetEntitySourceSecretNames("Dev"));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => _secrets.GetSecretValueAsync("Dev-Extra"));
        // Naming the same key in both Update and Delete is refused with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => entities.SetEntitySourceSecrets("Dev", new NamedSecretsUpdate { Update = new() { ["ApiKey"] = "x" }, Delete = ["ApiKey"] }));
    }

    [Fact]
    public async Task J9_NextAvailableEntity_IsTheOldestActiveOneAndHonoursTheDelay()
    {
        // With a five-minute delay, an entity just stamped by UpdateLastCheckedDate is not offered
        // again while this test runs.
        var entities = Entities(delayMinutes: 5);
        await CreateDevelopmentEntity(entities, "First", "DevCustomer");
        await CreateDevelopmentEntity(entities, "Second", "DevCustomer");
        await CreateDevelopmentEntity(entities, "Inactive", "DevCustomer");
        Activate("First");
        Activate("Second");

        var first = entities.GetNextAvailableEntity();
        entities.UpdateLastCheckedDate(first);
        var second = entities.GetNextAvailableEntity();
        entities.UpdateLastCheckedDate(second);
        // Only that each active entity is handed out once is checked, not their order. "Inactive"
        // is never returned.
        Assert.Equal(["First", "Second"], new[] { first.Name, second.Name }.Order());
        Assert.Null(entities.GetNextAvailableEntity());

        // The locking variant still hands out the two entities stamped above. It sets
        // CheckStartDate on the one it claims, and a claimed entity is not handed out again, so
        // the second call gets the other entity and the third gets null.
        var locked = entities.GetNextAvailableEntityExclusiveLock();
        Assert.NotNull(locked.CheckStartDate);
        var other = entities.GetNextAvailableEntityExclusiveLock();
        Assert.NotEqual(locked.Name, other.Name);
        Assert.Null(entities.GetNextAvailableEntityExclusiveLock());
    }

    [Fact]
    public void J10_SyncSettings_AreStoredUpdatedAndValidated()
    {
        var syncSettings = new SyncSettingsManager(_management);

        syncSettings.SetSyncPartnerSettings(SyncPartnerType.Development, new SyncSettings { Values = new() { ["MaxSyncIncidentCount"] = 7 } });
        // A string where a count belongs is refused. The source settings then keep the
        // constructor's values, as the read below shows.
        Assert.Throws<ArgumentException>(() => syncSettings.SetSyncSourceSettings(SyncSourceType.Development, new SyncSettings { Values = new() { ["MaxGetTicketCount"] = "many" } }));

        // Settings are stored as compact JSON text. Setting the partner settings a second time
        // replaces the row the constructor wrote, so the table holds one row.
        Assert.Equal("""{"MaxSyncIncidentCount":7}""", syncSettings.GetSyncPartnerSettings(SyncPartnerType.Development).Values);
        Assert.Equal("""{"MaxGetTicketCount":10,"MaxUpdateTicketCount":50}""", syncSettings.GetSyncSourceSettings(SyncSourceType.Development).Values);
        using var connection = new SqlConnection(_management);
        connection.Open();
        Assert.Equal(1, new SqlCommand("SELECT COUNT(*) FROM [SyncPartnerSettings]", connection).ExecuteScalar());
    }

    [Fact]
    public async Task J11_J12_SynchronizerSubmitsAndSyncsAndTheCustomerDatabaseKeepsTheTrail()
    {
        var entities = Entities();
        var entity = await CreateDevelopmentEntity(entities, "Sync", "SyncCustomer");
        // The entity stores only the database name, so the customer database can be created after
        // the entity, and the connection string then points at it.
        _standIns.CreateDatabase("SyncCustomer", "SceCustomer.sql");
        var customer = new SceCustomerDatabase(entities.GetEntityDatabaseConnectionString(entity));
        // Each pass gets a fresh Synchronizer, built from the entity's source and partner, with
        // all of them writing to the same customer database.
        Synchronizer Synchronizer() => new(entities.CreateSyncSourceFromEntity(entity, customer), entities.CreateSyncPartnerFromEntity(entity, customer), customer);

        // Submitting stores one Pending citation for each ticket in the citation file: tickets 31,
        // 32 and 33.
        await Synchronizer().SubmitCitations();
        var citations = customer.GetActiveCitations();
        Assert.Equal([31, 32, 33], citations.Select(c => c.TicketId).Order());
        Assert.All(citations, c => Assert.Equal(BcaStatusType.Pending, c.ProcessStatus.BcaStatusType));
        var remoteId = citations.Single(c => c.TicketId == 33).BcaChargingId;

        // The Development partner reports this status on the next sync. The sync maps it to
        // AcceptedByMncis locally and writes SCE_ACCEPTED_BY_MNCIS back to the source for ticket
        // 33.
        Partner.SetStatus(remoteId, "Accepted by MNCIS");
        await Synchronizer().SyncCitations();
        Assert.Equal(BcaStatusType.AcceptedByMncis, customer.GetCitationsByTicketIds([33]).Single().ProcessStatus.BcaStatusType);
        Assert.Equal("SCE_ACCEPTED_BY_MNCIS", Source.TicketStatuses[33]);

        // The request log, filtered by incident 3002, holds one request. The response log,
        // filtered by remote ID over the last hour, holds one response.
        Assert.Single(customer.GetPaginatedSceRequests(0, 10, 3002, null, null, null, null, out var requests));
        Assert.Equal(1, requests);
        Assert.Equal(remoteId, Assert.Single(customer.GetPaginatedSceResponses(0, 10, null, remoteId, DateTime.UtcNow.AddHours(-1), null, out var responses)).RemoteCitationId);
        Assert.Equal(1, responses);
        // A from date later than the to date is refused.
        Assert.Throws<ArgumentException>(() => customer.GetPaginatedSceResponses(0, 10, null, null, DateTime.UtcNow, DateTime.UtcNow.AddHours(-1), out _));

        var added = new ProcessStatus { SceStatusType = StatusType.Rejected, SceStatusCategory = StatusCategory.Error, SourceStatus = "COURT", PartnerStatus = "Court error", ModifiedDate = DateTime.UtcNow, Active = true };
        // InsertProcessStatus returns the new ID, which the object needs before
        // UpdateProcessStatus can change the same row.
        added.ProcessStatusId = customer.InsertProcessStatus(added);
        added.PartnerStatus = "Rejected by court";
        customer.UpdateProcessStatus(added);
        Assert.True(customer.ProcessStatusCollection.GetIsValid(out _));
        // The lookup finds the updated partner status, so the collection reflects both the insert
        // and the update.
        Assert.Equal(added.ProcessStatusId, customer.ProcessStatusCollection.LookupByPartnerStatus("Rejected by court", StatusCategory.Error).ProcessStatusId);
    }

    [Fact]
    public async Task J11_AnIncidentWithoutTicketsInABatchWithTickets_IsSubmittedUnderTheRemoteIdItHas()
    {
        var citationFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "citations.xml");
        // The copy has ticket 33's Tickets element emptied, so its incident reaches the source
        // with no tickets.
        File.WriteAllText(citationFile, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "citations.xml"))
            .Replace("<Tickets><Ticket><TicketId>33</TicketId><CitationNumber>EX-0033</CitationNumber></Ticket></Tickets>", "<Tickets />"));
        var entities = Entities();
        var entity = await CreateDevelopmentEntity(entities, "NoTickets", "NoTicketsCustomer", citationFile);
        _standIns.CreateDatabase("NoTicketsCustomer", "SceCustomer.sql");
        var customer = new SceCustomerDatabase(entities.GetEntityDatabaseConnectionString(entity));
        // The customer database already holds ticket 33 under incident 3002 with remote ID 7999,
        // so the submission can only take that ID from the stored citation.
        customer.InsertOrUpdateCitations([new Citation { IncidentId = 3002, TicketId = 33, CitationNumber = "EX-0033", BcaChargingId = "7999",
            ProcessStatus = customer.ProcessStatusCollection.LookupByBcaStatusType(BcaStatusType.Pending).Single(), ModifiedDate = DateTime.UtcNow, Active = true }]);

        await new Synchronizer(entities.CreateSyncSourceFromEntity(entity, customer), entities.CreateSyncPartnerFromEntity(entity, customer), customer).SubmitCitations();

        Assert.Equal("7999", Assert.Single(customer.GetPaginatedSceRequests(0, 10, 3002, null, null, null, null, out _)).RemoteCitationId);
    }

    [Fact]
    public async Task J11_CitationsThatCannotBeStoredAfterTheirSubmission_FailTheSubmission()
    {
        var entities = Entities();
        var entity = await CreateDevelopmentEntity(entities, "Unstored", "UnstoredCustomer");
        // AllowOneCitationPerIncident constrains the new customer database so that storing the
        // submitted citations fails, and that SqlException must surface from SubmitCitations.
        StandIns.AllowOneCitationPerIncident(_standIns.CreateDatabase("UnstoredCustomer", "SceCustomer.sql"));
        var customer = new SceCustomerDatabase(entities.GetEntityDatabaseConnectionString(entity));

        await Assert.ThrowsAsync<SqlException>(() => new Synchronizer(entities.CreateSyncSourceFromEntity(entity, customer), entities.CreateSyncPartnerFromEntity(entity, customer), customer).SubmitCitations());
    }

    [Fact]
    public void ProviderSettingsValidation_AcceptsTheirJsonAndRefusesMalformedJson()
    {
        // The converter is built on the file secret store, and the validators below deserialize
        // named secrets through these options.
        var options = new JsonSerializerOptions { Converters = { new NamedSecretJsonConverter(_secrets) } };

        Assert.True(Partner.ValidateEntityPartnerSettings(new EntityPartnerSettings { Values = """{"Court":"District 1"}""", NamedSecrets = """{"CourtKey":"Dev-CourtKey"}""" }, options, out _));
        // Each refusal returns false with an error naming the part that failed. Here it is
        // truncated Values JSON; below, a number where a secret name string belongs, and the JSON
        // literal null as sync source values.
        Assert.False(Partner.ValidateEntityPartnerSettings(new EntityPartnerSettings { Values = """{"Court":""", NamedSecrets = "{}" }, options, out var error));
        Assert.StartsWith("Failed to deserialize EntityPartnerSettings Values", error);
        Assert.False(Source.ValidateEntitySourceSettings(new EntitySourceSettings { Values = """{"CitationFile":"c.xml"}""", NamedSecrets = """{"ApiKey":7}""" }, options, out error));
        Assert.StartsWith("Failed to deserialize EntitySourceSettings NamedSecrets", error);
        Assert.False(Source.ValidateSyncSourceSettings(new SyncSourceSettings { Values = "null" }, options, out error));
    }
}
