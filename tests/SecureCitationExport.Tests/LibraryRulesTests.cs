/*
 * Unit tests that need no server: how ProcessStatusCollection validates and looks up statuses in
 * its default and backwards-compatible modes, how NamedSecretJsonConverter maps secret names to
 * values through a provider, and how FileSecretProvider keeps secrets in a JSON file. Each test
 * builds its own statuses or its own temporary directory.
 */
using System.Text.Json;
using Vellalor.SecureCitationExport.AzureKeyVault;
using Vellalor.SecureCitationExport.Core;
using Vellalor.SecureCitationExport.Data.Database;
using Vellalor.SecureCitationExport.Data.Database.SceCustomer;

namespace SecureCitationExport.Tests;

/// <summary>The library's rules that need no server.</summary>
public class LibraryRulesTests
{
    private static ProcessStatus Status(int id, BcaStatusType bca, StatusType sce, StatusCategory category, string? partner, string source, bool active = true) => new()
    {
        ProcessStatusId = id, BcaStatusType = bca, SceStatusType = sce, SceStatusCategory = category,
        PartnerStatus = partner!, SourceStatus = source, DigiTicketParameterKey = source, Active = active,
    };

    /// <summary>
    /// Returns new objects on each call, so clearing Active in one test cannot reach another. The
    /// six use distinct SceStatusType values, ids 1 to 4 in Status and 5 and 6 in Error, with no
    /// partner text repeated within a category.
    /// </summary>
    private static List<ProcessStatus> Statuses() =>
    [
        Status(1, BcaStatusType.Pending, StatusType.Pending, StatusCategory.Status, "Submitted", "PENDING"),
        Status(2, BcaStatusType.AcceptedByMncis, StatusType.Accepted, StatusCategory.Status, "Accepted by MNCIS", "ACCEPTED"),
        Status(3, BcaStatusType.RejectedByBca, StatusType.Rejected, StatusCategory.Status, "Rejected by BCA", "REJECTED"),
        Status(4, BcaStatusType.Unknown, StatusType.Unknown, StatusCategory.Status, "Unknown", "UNKNOWN"),
        Status(5, BcaStatusType.SceSubmissionError, StatusType.SceSubmissionError, StatusCategory.Error, "SCE Submission Error", "SCE_ERROR"),
        Status(6, BcaStatusType.Deleted, StatusType.Deleted, StatusCategory.Error, "Citation ID does not exist", "DELETED"),
    ];

    [Fact]
    public void ProcessStatusCollection_GetIsValid_ReportsEveryMissingStatusAndDuplicate()
    {
        Assert.True(new ProcessStatusCollection(Statuses()).GetIsValid(out var none));
        Assert.Null(none);

        // Dropping ids 3 and 4 and adding id 7 with id 1's partner text in the same category makes
        // three problems, and all three appear in one message.
        var broken = Statuses().Where(s => s.SceStatusType is not (StatusType.Unknown or StatusType.Rejected)).ToList();
        broken.Add(Status(7, BcaStatusType.Pending, StatusType.Pending, StatusCategory.Status, "Submitted", "PENDING_AGAIN"));
        Assert.False(new ProcessStatusCollection(broken).GetIsValid(out var message));
        Assert.Contains("No Active Unknown ProcessStatus defined.", message);
        Assert.Contains("No Active Rejected ProcessStatus defined.", message);
        Assert.Contains("Duplicate PartnerStatus found for SceStatusCategory: Submitted (Status)", message);

        // Select clears Active on each item as ToList runs it. The exact match, trailing space
        // included, shows that with nothing active only this one line is reported, not a line per
        // missing type.
        var inactive = Statuses().Select(s => { s.Active = false; return s; }).ToList();
        Assert.False(new ProcessStatusCollection(inactive, useBackwardsCompatibility: true).GetIsValid(out message));
        Assert.Equal("No Active ProcessStatuses have been defined. ", message);
    }

    [Fact]
    public void ProcessStatusCollection_Lookups_MatchByTextAndFallBackToUnknown()
    {
        var statuses = new ProcessStatusCollection(Statuses());

        // Partner lookup matches when the given text contains a status's partner text in the
        // requested category: id 2 here, id 6 on the next line.
        Assert.Equal(2, statuses.LookupByPartnerStatus("Citation Accepted by MNCIS today", StatusCategory.Status).ProcessStatusId);
        Assert.Equal(6, statuses.LookupByPartnerStatus("Error: Citation ID does not exist in eCharging", StatusCategory.Error).ProcessStatusId);
        // This is a Status-category text, so the Error search finds nothing and falls back to
        // Unknown, id 4, though Unknown is in Status.
        Assert.Equal(4, statuses.LookupByPartnerStatus("Accepted by MNCIS", StatusCategory.Error).ProcessStatusId);
        // In this mode source lookup ignores case, so lower-case text matches REJECTED; with no
        // match the sequence holds only Unknown.
        Assert.Equal([3], statuses.LookupBySourceStatus("rejected", StatusCategory.Status).Select(s => s.ProcessStatusId));
        Assert.Equal([4], statuses.LookupBySourceStatus("nothing like it", StatusCategory.Status).Select(s => s.ProcessStatusId));
        Assert.Equal(5, statuses[5].ProcessStatusId);
        // With no statuses there is neither a match nor an Unknown to fall back on, so the lookup
        // throws.
        Assert.Throws<InvalidOperationException>(() => new ProcessStatusCollection([]).LookupByPartnerStatus("x", StatusCategory.Status));
    }

    [Fact]
    public void ProcessStatusCollection_BackwardsCompatibility_UsesTheFixedBcaTablesAndExactSourceKeys()
    {
        var statuses = new ProcessStatusCollection(Statuses(), useBackwardsCompatibility: true);

        // No status has these texts; in this mode the results come from fixed tables, not from the
        // list's partner texts.
        Assert.Equal(BcaStatusType.Pending, statuses.LookupByPartnerStatus("signed by judge", StatusCategory.Status).BcaStatusType);
        Assert.Equal(BcaStatusType.Unknown, statuses.LookupByPartnerStatus("Archived", StatusCategory.Status).BcaStatusType);
        Assert.Equal(BcaStatusType.Deleted, statuses.LookupByPartnerStatus("Court: Citation ID does not exist in eCharging", StatusCategory.Error).BcaStatusType);
        Assert.Equal([2], statuses.LookupBySourceStatus("ACCEPTED", StatusCategory.Status).Select(s => s.ProcessStatusId));
        // Source keys must match exactly here: lower case finds nothing, and the result is empty,
        // not the default mode's Unknown fallback.
        Assert.Empty(statuses.LookupBySourceStatus("accepted", StatusCategory.Status));
    }

    [Fact]
    public async Task NamedSecretJsonConverter_ReadsNamesThatResolveThroughTheProviderAndWritesOnlyNames()
    {
        var provider = new FileSecretProvider(Path.Combine(Directory.CreateTempSubdirectory().FullName, "secrets.json"));
        await provider.CreateSecretAsync("Agency-ApiKey", "s3cret");
        var options = new JsonSerializerOptions { Converters = { new NamedSecretJsonConverter(provider) } };

        var secrets = JsonSerializer.Deserialize<Dictionary<string, NamedSecret>>("""{"ApiKey":"Agency-ApiKey"}""", options)!;

        Assert.Equal("s3cret", await secrets["ApiKey"].GetSecretValue());
        Assert.Equal("""{"ApiKey":"Agency-ApiKey"}""", JsonSerializer.Serialize(secrets, options));
        // A number or an empty string is rejected as a name.
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<Dictionary<string, NamedSecret>>("""{"ApiKey":5}""", options));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<Dictionary<string, NamedSecret>>("""{"ApiKey":""}""", options));
    }

    [Fact]
    public async Task J13_FileSecretProvider_CreatesGetsUpdatesAndDeletesSecretsInItsFile()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "secrets.json");
        var provider = new FileSecretProvider(file);

        Assert.Equal("Agency-Password", await provider.CreateSecretAsync("Agency-Password", "first"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => provider.CreateSecretAsync("Agency-Password", "again"));
        await provider.UpdateSecretValueAsync("Agency-Password", "second");
        // A second provider reading the same file sees the update, so each change is written to
        // the file.
        Assert.Equal("second", await new FileSecretProvider(file).GetSecretValueAsync("Agency-Password"));

        await provider.DeleteSecretAsync("Agency-Password");
        await Assert.ThrowsAsync<KeyNotFoundException>(() => new FileSecretProvider(file).GetSecretValueAsync("Agency-Password"));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => provider.DeleteSecretAsync("Agency-Password"));

        // Truncated JSON makes the create fail to parse the file, and the next line shows the
        // failed call left the file unchanged.
        File.WriteAllText(file, """{"Agency-Password":"third",""");
        await Assert.ThrowsAnyAsync<JsonException>(() => new FileSecretProvider(file).CreateSecretAsync("Agency-ApiKey", "key"));
        Assert.Equal("""{"Agency-Password":"third",""", File.ReadAllText(file));
    }
}
