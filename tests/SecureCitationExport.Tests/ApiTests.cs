using System.Net;
using System.Net.Http.Json;
using Azure.Identity;
using Microsoft.Data.SqlClient;
using Vellalor.AzureKeyVault;
using Vellalor.SecureCitationExport.DigiTicket;
using Vellalor.SecureCitationExport.DigiTicket.Model.Json;
using Vellalor.SecureCitationExportAPI.Models.Database;
using Vellalor.SecureCitationExportAPI.Models.Database.SceManagement;
using Vellalor.SecureCitationExportAPI.Models.Json;

namespace SecureCitationExport.Tests;

/// <summary>The API's jobs, each through HTTP on the API as Program starts it, against the stand-ins.</summary>
[Collection(nameof(StandIns))]
public class ApiTests(StandIns standIns)
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test gets its own client on
    /// the same running API.
    /// </summary>
    private readonly HttpClient _api = standIns.Api();

    /// <summary>A fresh management database for the test, so that the oldest due entity is the test's own.</summary>
    private SceManagementDatabase UseManagementDatabase(string name)
    {
        // The variable must be set before the test's first request, because it is how the API
        // reaches the management database for that test.
        Environment.SetEnvironmentVariable("DbConnection_sce-management", standIns.CreateDatabase(name, "SceManagement.sql"));
        // Reads the same database that the variable points at, so assertions see the rows the API
        // wrote.
        return new SceManagementDatabase(standIns.ConnectionString(name));
    }

    /// <summary>
    /// Defaults give an entity that BCA accepts, with exporter "none". ConnectionStringSettingName
    /// becomes "&lt;name&gt;Customer", which AddActiveEntity uses as the environment variable name
    /// and the tests reopen by that name. For example, "RochesterCustomer" comes from
    /// NewEntity("Rochester", "j1"). The tests pair each exporter with the DigiTicket ticket ids
    /// they expect: "j1" with 90001 to 90003, "rejected" with 91001, "fault" with 92001 and "long"
    /// with 93001.
    /// </summary>
    private NewEntity NewEntity(string name, string exporter = "none", string password = StandIns.SUBMITTING_SYSTEM_PASSWORD) => new()
    {
        EntityName = name, SubmittingAgencyName = $"{name} Police", Ori = "MN0270000", SubmittingSystemId = StandIns.SUBMITTING_SYSTEM_ID,
        SubmittingSystemPassword = password, RequestUserId = "officer1", ConnectionStringSettingName = $"{name}Customer",
        DigiTicketExporter = exporter, DigiTicketUrl = $"http://127.0.0.1:{standIns.DigiTicketPort}",
        DigiTicketServiceAccountUsername = StandIns.DIGITICKET_USERNAME, DigiTicketServiceAccountPassword = StandIns.DIGITICKET_PASSWORD,
    };

    /// <summary>
    /// Reads the vault URI from the AzureKeyVaultUri environment variable; passing false keeps
    /// DefaultAzureCredential from trying interactive sign-in.
    /// </summary>
    private static SecretProvider Vault() => new(Environment.GetEnvironmentVariable("AzureKeyVaultUri")!, new DefaultAzureCredential(false));

    private async Task<Entity> AddActiveEntity(SceManagementDatabase database, NewEntity newEntity)
    {
        // The customer database and its variable must exist before the POST, under the same
        // setting name that the POST stores for the entity.
        Environment.SetEnvironmentVariable(newEntity.ConnectionStringSettingName, standIns.CreateDatabase(newEntity.ConnectionStringSettingName, "SceCustomer.sql"));
        // The POST and then the PUT setting Active to true must both answer OK; a failure stops
        // the test here. The row is then reloaded, so the returned Entity includes both changes.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsJsonAsync("/api/Entity", newEntity)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await _api.PutAsJsonAsync("/api/Entity", new ExistingEntity { EntityName = newEntity.EntityName, Active = true })).StatusCode);
        return database.GetEntityByName(newEntity.EntityName)!;
    }

    private async Task<TicketStatusInfo> DigiTicketStatus(int ticketId) =>
        (await new DigiTicketService($"http://127.0.0.1:{standIns.DigiTicketPort}", StandIns.DIGITICKET_USERNAME, StandIns.DIGITICKET_PASSWORD).GetTicketStatus([ticketId]))!.Single()!;

    [Fact]
    public async Task J3_AddNewEntity_StoresThreeSecretsAndTheRows()
    {
        // The management database must be empty so that the POST below is the only entity in it.
        var database = UseManagementDatabase("J3Management");

        var response = await _api.PostAsJsonAsync("/api/Entity", NewEntity("Duluth"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The entity row holds names of vault secrets, not the values; each value is looked up
        // through a new SecretProvider and compared with what was posted.
        var entity = database.GetEntityByName("Duluth")!;
        Assert.Equal(StandIns.DIGITICKET_USERNAME, entity.DigiTicketServiceAccount!.Username);
        Assert.Equal(StandIns.SUBMITTING_SYSTEM_ID, await Vault().GetSecretValueAsync(entity.SubmittingSystemId));
        Assert.Equal(StandIns.SUBMITTING_SYSTEM_PASSWORD, await Vault().GetSecretValueAsync(entity.SubmittingSystemPassword));
        Assert.Equal(StandIns.DIGITICKET_PASSWORD, await Vault().GetSecretValueAsync(entity.DigiTicketServiceAccount.Password));

        // The test asserts only that this second POST, for "Saint Paul", does not answer OK.
        Assert.NotEqual(HttpStatusCode.OK, (await _api.PostAsJsonAsync("/api/Entity", NewEntity("Saint Paul"))).StatusCode);
    }

    [Fact]
    public async Task J4_ListEntities_ReturnsTheEntitiesAdded()
    {
        // Neither POST's status is checked here; the listing alone decides the result.
        UseManagementDatabase("J4Management");
        await _api.PostAsJsonAsync("/api/Entity", NewEntity("Ely"));
        await _api.PostAsJsonAsync("/api/Entity", NewEntity("Hibbing"));

        var entities = await _api.GetFromJsonAsync<List<ExistingEntity>>("/api/Entity");

        // Order() sorts the names, so the test does not depend on the order in which the API lists
        // entities.
        Assert.Equal(["Ely", "Hibbing"], entities!.Select(e => e.EntityName).Order());
        Assert.All(entities!, e => Assert.Equal("MN0270000", e.Ori));
    }

    [Fact]
    public async Task J5_UpdateEntity_ChangesTheRowOnceAndReportsNoChangeAfter()
    {
        var database = UseManagementDatabase("J5Management");
        await _api.PostAsJsonAsync("/api/Entity", NewEntity("Winona"));
        var update = new ExistingEntity { EntityName = "Winona", Ori = "MN0850000", Active = true };

        var first = await _api.PutAsJsonAsync("/api/Entity", update);
        // The second PUT sends identical values, so the API compares them with the stored row and
        // answers with the no-change message. Its status code is not asserted.
        var second = await _api.PutAsJsonAsync("/api/Entity", update);

        Assert.Equal(HttpStatusCode.OK, first.StatusCode);
        var entity = database.GetEntityByName("Winona")!;
        Assert.Equal(("MN0850000", true), (entity.Ori, entity.Active));
        Assert.Equal("No changes were made as all values were the same.", await second.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task J2_UpdateSubmittingSystem_ChecksTheCurrentCredentialsAndStoresTheNewOnes()
    {
        var database = UseManagementDatabase("J2Management");
        await _api.PostAsJsonAsync("/api/Entity", NewEntity("Bemidji"));
        // The row is read before either update. The checks at the end resolve the same secret
        // names, which shows that the new credentials overwrite the existing secrets rather than
        // creating secrets under new names.
        var entity = database.GetEntityByName("Bemidji")!;

        // The wrong current password must be refused with 401. The row is read before this request
        // and is not reread, so the test does not show what the refused request left in the vault.
        var wrong = await _api.PutAsJsonAsync("/api/SubmittingSystem", new CredentialsUpdate
        {
            EntityName = "Bemidji", CurrentId = StandIns.SUBMITTING_SYSTEM_ID, CurrentPassword = "not-it", NewPassword = "new-password",
        });
        var right = await _api.PutAsJsonAsync("/api/SubmittingSystem", new CredentialsUpdate
        {
            EntityName = "Bemidji", CurrentId = StandIns.SUBMITTING_SYSTEM_ID, CurrentPassword = StandIns.SUBMITTING_SYSTEM_PASSWORD,
            NewId = "SCE-SYSTEM-2", NewPassword = "new-password",
        });

        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        Assert.Equal(HttpStatusCode.OK, right.StatusCode);
        Assert.Equal("SCE-SYSTEM-2", await Vault().GetSecretValueAsync(entity.SubmittingSystemId));
        Assert.Equal("new-password", await Vault().GetSecretValueAsync(entity.SubmittingSystemPassword));
    }

    [Fact]
    public async Task J6_ServiceAccount_ChangesAnExistingAccountAndCreatesAMissingOne()
    {
        var database = UseManagementDatabase("J6Management");
        await _api.PostAsJsonAsync("/api/Entity", NewEntity("Austin"));
        await _api.PostAsJsonAsync("/api/Entity", NewEntity("Albert"));
        // Sets Albert's service account id to 0 directly in SQL so that the entity has no
        // DigiTicket account, which sends the later PUT down the path that creates one.
        using (var connection = new SqlConnection(standIns.ConnectionString("J6Management")))
        {
            connection.Open();
            new SqlCommand("UPDATE [Entity] SET [DigiTicketServiceAccountId] = @Id WHERE [Name] = @Name", connection)
            {
                // The cast to object selects SqlParameter(string, object). A bare literal 0
                // converts implicitly to SqlDbType and would select the type overload, leaving the
                // parameter with no value.
                Parameters = { new SqlParameter("@Id", (object)0), new SqlParameter("@Name", "Albert") },
            }.ExecuteNonQuery();
        }

        var changed = await _api.PutAsJsonAsync("/api/ServiceAccount", new CredentialsUpdate
        {
            EntityName = "Austin", CurrentId = StandIns.DIGITICKET_USERNAME, CurrentPassword = StandIns.DIGITICKET_PASSWORD, NewPassword = "changed",
        });
        // Albert has no account to check, so placeholder current credentials are sent and only the
        // new ones matter.
        var created = await _api.PutAsJsonAsync("/api/ServiceAccount", new CredentialsUpdate
        {
            EntityName = "Albert", CurrentId = "none", CurrentPassword = "none", NewId = "albert-service", NewPassword = "created",
        });

        Assert.Equal(HttpStatusCode.OK, changed.StatusCode);
        // The entity is reread after the PUT, so the password secret name comes from the updated
        // row.
        Assert.Equal("changed", await Vault().GetSecretValueAsync(database.GetEntityByName("Austin")!.DigiTicketServiceAccount!.Password));
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        var account = database.GetEntityByName("Albert")!.DigiTicketServiceAccount!;
        Assert.Equal("albert-service", account.Username);
        Assert.Equal("created", await Vault().GetSecretValueAsync(account.Password));
    }

    [Fact]
    public async Task J1_SyncAndSubmit_SubmitsNewIncidentsThenSyncsTheirBcaStatusBack()
    {
        var database = UseManagementDatabase("J1Management");
        await AddActiveEntity(database, NewEntity("Rochester", "j1"));
        var customer = new SceCustomerDatabase(standIns.ConnectionString("RochesterCustomer"));

        // POST /api/Citation with no body starts one run.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("/api/Citation", null)).StatusCode);

        var citations = customer.GetActiveCitations();
        // The run stores all three incidents as pending. 90001 and 90002 share a BCA charging id
        // and 90003 gets its own, so one BCA status change later affects two tickets.
        Assert.Equal([90001, 90002, 90003], citations.Select(c => c.TicketId).Order());
        Assert.All(citations, c => Assert.Equal(BcaStatusType.Pending, c.ProcessStatus.BcaStatusType));
        var chargingIds = citations.ToDictionary(c => c.TicketId, c => c.BcaChargingId);
        Assert.Equal(chargingIds[90001], chargingIds[90002]);
        Assert.NotEqual(chargingIds[90001], chargingIds[90003]);
        Assert.Equal("SCE_PENDING", (await DigiTicketStatus(90003)).ProcessStatus);

        var accepted = await new HttpClient().PostAsync($"http://127.0.0.1:{standIns.BcaPort}/status/{chargingIds[90001]}?status=Accepted%20by%20MNCIS", null);
        Assert.Equal(HttpStatusCode.OK, accepted.StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("/api/Citation", null)).StatusCode);

        // After the second run, only 90003, whose charging id was not changed, stays active. Both
        // tickets under the accepted charging id are exported, and 90003 is not.
        Assert.Equal([90003], customer.GetActiveCitations().Select(c => c.TicketId));
        Assert.Equal("SCE_ACCEPTED_BY_MNCIS", (await DigiTicketStatus(90001)).ProcessStatus);
        Assert.True(standIns.DigiTicket.IsExported("j1", 90001) && standIns.DigiTicket.IsExported("j1", 90002));
        Assert.False(standIns.DigiTicket.IsExported("j1", 90003));
    }

    [Fact]
    public async Task J1_AnEntityWhoseSetupFails_IsStampedSoThatTheNextEntityGetsItsTurn()
    {
        var database = UseManagementDatabase("J1SetupManagement");
        await AddActiveEntity(database, NewEntity("J1Unset"));
        await AddActiveEntity(database, NewEntity("J1Next"));
        // Clearing the variable after both entities are added makes the customer connection for
        // J1Unset fail during the run.
        Environment.SetEnvironmentVariable("J1UnsetCustomer", null);

        // Two runs, with their responses unchecked. The test expects both entities to end with a
        // LastCheckedDate: the failing J1Unset is stamped too, and J1Next still gets its turn.
        await _api.PostAsync("/api/Citation", null);
        await _api.PostAsync("/api/Citation", null);

        Assert.All(["J1Unset", "J1Next"], name => Assert.NotEqual(default, database.GetEntityByName(name)!.LastCheckedDate));
    }

    [Theory]
    [InlineData("rejected", 91001, "wrong-password", "Source: BCA. \r\nAuthenticationFailed")]
    [InlineData("fault", 92001, StandIns.SUBMITTING_SYSTEM_PASSWORD, "Source: BCA. \r\nThe BCA endpoint returned the following schema error: Client - OSB-382500")]
    public async Task J1_IncidentsThatGetNoChargingId_AreReportedToDigiTicketAsRejectedByBca(string exporter, int ticketId, string password, string reason)
    {
        var database = UseManagementDatabase($"J1{exporter}Management");
        await AddActiveEntity(database, NewEntity($"J1{exporter}", exporter, password));

        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("/api/Citation", null)).StatusCode);

        var status = await DigiTicketStatus(ticketId);
        Assert.Equal("SCE_REJECTED_BY_BCA", status.ProcessStatus);
        // StartsWith allows text after the expected reason; the "Source: BCA. " prefix and the
        // \r\n separator must match exactly.
        Assert.StartsWith(reason, status.Reason);
        // An incident that gets no charging id leaves no active citation in the customer database.
        Assert.Empty(new SceCustomerDatabase(standIns.ConnectionString($"J1{exporter}Customer")).GetActiveCitations());
    }

    [Fact]
    public async Task J1_CitationsThatCannotBeStoredAfterTheirSubmission_FailTheRun()
    {
        var database = UseManagementDatabase("J1UnstoredManagement");
        await AddActiveEntity(database, NewEntity("J1Unstored", "unstored"));
        // Called after the entity and its customer database exist. It is what makes storing the
        // submitted citations fail in this test.
        StandIns.AllowOneCitationPerIncident(standIns.ConnectionString("J1UnstoredCustomer"));

        var response = await _api.PostAsync("/api/Citation", null);

        // The whole run answers 400 with a fixed message instead of reporting the failure per
        // ticket.
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("Cannot submit citations to BCA eCharging. Cannot continue.", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task J1_ValidationMessagesLongerThan2000Characters_AreCutForDigiTicket()
    {
        var database = UseManagementDatabase("J1LongManagement");
        await AddActiveEntity(database, NewEntity("J1Long", "long"));

        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("/api/Citation", null)).StatusCode);

        var status = await DigiTicketStatus(93001);
        Assert.Equal("SCE_REJECTED_BY_MNCIS", status.ProcessStatus);
        // The reason is cut to exactly 2000 characters, including the trailing "...", and keeps
        // the "Source: eCharging." prefix at its start.
        Assert.Equal(2000, status.Reason!.Length);
        Assert.StartsWith("Source: eCharging. \r\nOne or more validation errors occurred", status.Reason);
        Assert.EndsWith("...", status.Reason);
    }
}
