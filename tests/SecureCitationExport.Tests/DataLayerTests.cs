/*
 * Tests the management and customer database classes against databases that the shared StandIns
 * fixture builds from the SceManagement.sql and SceCustomer.sql scripts. The first test follows an
 * entity from insertion through activation to the last-checked stamp that hides it from
 * GetOldestUncheckedEntity. The second upserts citations, pages through them with filters and
 * limits active citations by incident. The third checks that ExecuteTransactionalNonQuery undoes
 * earlier statements when a later one throws. Each test creates its own named database, so their
 * rows never meet.
 */
using Microsoft.Data.SqlClient;
using Vellalor.SecureCitationExportAPI.Models.Database;
using Vellalor.SecureCitationExportAPI.Models.Database.SceManagement;
using CustomerDatabase = Vellalor.SecureCitationExport.Data.Database.SceCustomerDatabase;
using LibraryCitation = Vellalor.SecureCitationExport.Data.Database.SceCustomer.Citation;

namespace SecureCitationExport.Tests;

[Collection(nameof(StandIns))]
public class DataLayerTests(StandIns standIns)
{
    [Fact]
    public void ManagementDatabase_InsertsFindsPicksAndStampsAnEntity()
    {
        var database = new SceManagementDatabase(standIns.CreateDatabase("DataLayerManagement", "SceManagement.sql"));
        database.InsertEntity(new Entity
        {
            Name = "Agency1", SubmittingAgencyName = "Agency One", Ori = "MN0000000", SubmittingSystemId = "Agency1-SubmittingSystemId",
            SubmittingSystemPassword = "Agency1-SubmittingSystemPassword", RequestUserId = "user", ConnectionStringSettingName = "Customer1",
            DigiTicketUrl = "http://127.0.0.1:1", DigiTicketExporter = "exporter",
            DigiTicketServiceAccount = new DigiTicketServiceAccount { Username = "svc", Password = "Agency1-DigiTicketServiceAccountPassword" },
        });

        var entity = database.GetEntityByName("Agency1")!;
        Assert.Equal("MN0000000", entity.Ori);
        // A freshly inserted entity is inactive, and while it stays inactive
        // GetOldestUncheckedEntity returns null.
        Assert.False(entity.Active);
        Assert.Equal("svc", entity.DigiTicketServiceAccount!.Username);
        Assert.Null(database.GetOldestUncheckedEntity(0));

        // UpdateEntity takes both the old and the new state, so the change is made on a shallow
        // clone and the unchanged original is passed next to it.
        var active = entity.ShallowClone();
        active.Active = true;
        database.UpdateEntity(entity, active);
        // The argument acts as a wait in the last-checked comparison. Right after
        // UpdateLastCheckedDate, 5 excludes the entity, while -1 admits it again.
        Assert.Equal(entity.EntityId, database.GetOldestUncheckedEntity(5)!.EntityId);

        database.UpdateLastCheckedDate(entity);
        Assert.Null(database.GetOldestUncheckedEntity(5));
        Assert.Equal(entity.EntityId, database.GetOldestUncheckedEntity(-1)!.EntityId);
    }

    [Fact]
    public void CustomerDatabase_UpsertsCitationsAndPagesThroughThem()
    {
        var database = new CustomerDatabase(standIns.CreateDatabase("DataLayerCustomer", "SceCustomer.sql"));
        // The Pending status comes from the rows the SceCustomer.sql script seeds. Single demands
        // that exactly one row maps to Pending.
        var pending = database.ProcessStatusCollection.LookupByBcaStatusType(Vellalor.SecureCitationExport.Data.Database.BcaStatusType.Pending).Single();
        // Adding the ticket ID as minutes gives each citation a distinct ModifiedDate.
        LibraryCitation NewCitation(int incidentId, int ticketId, string chargingId) => new()
        {
            IncidentId = incidentId, TicketId = ticketId, CitationNumber = $"C-{ticketId}", BcaChargingId = chargingId,
            ProcessStatus = pending, ModifiedDate = DateTime.UtcNow.AddMinutes(ticketId), Active = true,
        };

        database.InsertOrUpdateCitations([NewCitation(1, 11, "501"), NewCitation(1, 12, "501"), NewCitation(2, 21, "502")]);
        var updated = NewCitation(2, 21, "777");
        updated.Active = false;
        // Inserting ticket 21 again with charging ID 777 and Active false updates that row instead
        // of adding a fourth, as the count of 3 below confirms.
        database.InsertOrUpdateCitations([updated]);

        Assert.Equal([11, 12], database.GetActiveCitations().Select(c => c.TicketId).Order());
        // The argument limits how many incidents are returned, and an incident's citations come
        // back together. At this point only incident 1, with tickets 11 and 12, is active.
        Assert.All(database.GetActiveCitations(1), c => Assert.Equal(1, c.IncidentId));

        // The boolean filters on Active, so false with charging ID 777 finds only the deactivated
        // ticket 21. The next call passes null and drops that filter.
        var page = database.GetPaginatedCitations(0, 1, null, null, "C-", "777", null, null, false, out var count);
        Assert.Equal(1, count);
        Assert.Equal(21, Assert.Single(page).TicketId);
        // With three matching rows and a page size of 2, page index 1 holds the single third row,
        // while count still reports all 3.
        Assert.Single(database.GetPaginatedCitations(1, 2, null, null, "C-", null, null, null, null, out count));
        Assert.Equal(3, count);

        database.InsertOrUpdateCitations([NewCitation(3, 31, "503")]);
        // With a limit of 2, incidents 1 and 3 are returned. Incident 2 is inactive, so tickets
        // 11, 12 and 31 come back.
        Assert.Equal([11, 12, 31], database.GetActiveCitations(2).Select(c => c.TicketId).Order());
        var inactive = NewCitation(1, 12, "501");
        inactive.Active = false;
        database.InsertOrUpdateCitations([inactive]);
        // After ticket 12 is deactivated, a limit of 1 yields incident 1 with ticket 11 alone.
        Assert.Equal([11], database.GetActiveCitations(1).Select(c => c.TicketId));
    }

    [Fact]
    public void FailingStatementRollsTheTransactionBack()
    {
        var database = new CustomerDatabase(standIns.CreateDatabase("DataLayerRollback", "SceCustomer.sql"));

        // Both statements share one transaction. The second names a table that does not exist, so
        // SQL Server raises a SqlException after the first insert has run.
        Assert.Throws<SqlException>(() => database.ExecuteTransactionalNonQuery((connection, transaction) =>
        {
            new SqlCommand("INSERT INTO [Metadata] ([Name], [Value]) VALUES (@Name, @Value)", connection, transaction)
            {
                Parameters = { new SqlParameter("@Name", "Rolled"), new SqlParameter("@Value", "back") },
            }.ExecuteNonQuery();
            new SqlCommand("INSERT INTO [NoSuchTable] ([Name]) VALUES (@Name)", connection, transaction) { Parameters = { new SqlParameter("@Name", "x") } }.ExecuteNonQuery();
        }));

        // A separate connection, outside the transaction, counts the row. Zero shows that the
        // first insert was rolled back, not committed.
        using var connection = new SqlConnection(standIns.ConnectionString("DataLayerRollback"));
        connection.Open();
        Assert.Equal(0, new SqlCommand("SELECT COUNT(*) FROM [Metadata] WHERE [Name] = @Name", connection) { Parameters = { new SqlParameter("@Name", "Rolled") } }.ExecuteScalar());
    }
}
