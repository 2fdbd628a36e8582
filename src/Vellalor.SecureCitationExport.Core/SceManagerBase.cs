/*
 * Wraps a SceManagementDatabase opened from a connection string, together with JSON serializer
 * options built once at construction, and exposes both to derived classes through protected
 * fields. The constructor rejects a blank connection string, creates the database object, then
 * adds any caller-supplied converters to a fresh options instance. The two lookup methods read
 * sync partner or sync source settings from that database and throw instead of returning null.
 */
using Microsoft.Extensions.Logging;
using Vellalor.SecureCitationExport.Data.Database;
using Vellalor.SecureCitationExport.Data.Database.SceManagement;
using Vellalor.Utilities;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Vellalor.SecureCitationExport.Core;

public class SceManagerBase
{
    private readonly ILogger _logger = ApplicationLogging.Factory.CreateLogger<SceManagerBase>();
    
    public Version DatabaseVersion => SceManagementDatabase.SchemaVersion;

    protected readonly SceManagementDatabase SceManagementDatabase;
    protected readonly JsonSerializerOptions JsonSerializerOptions;

    /// <summary>
    /// Passes an empty converter array, so the options carry only the default settings.
    /// </summary>
    public SceManagerBase(string sceManagerDatabaseConnectionString) : this(sceManagerDatabaseConnectionString, [])
    { }

    public SceManagerBase(string sceManagerDatabaseConnectionString, JsonConverter[] jsonConverters)
    {
        // Whitespace-only strings are rejected too, and this happens before any database object is
        // created.
        if (string.IsNullOrWhiteSpace(sceManagerDatabaseConnectionString))
            throw new ArgumentException("SCE Manager database connection string cannot be null or empty.", nameof(sceManagerDatabaseConnectionString));

        SceManagementDatabase = new SceManagementDatabase(sceManagerDatabaseConnectionString);

        var defaultJsonSerializerOptions = GetDefaultJsonSerializerOptions();

        // Converters are added in array order, and System.Text.Json uses the first converter in
        // the list that can handle a type.
        foreach (var jsonConverter in jsonConverters)
            defaultJsonSerializerOptions.Converters.Add(jsonConverter);

        defaultJsonSerializerOptions.AllowTrailingCommas = true;
        defaultJsonSerializerOptions.PropertyNameCaseInsensitive = true;

        JsonSerializerOptions = defaultJsonSerializerOptions;
    }

    /// <summary>
    /// Each call returns a new instance, so converters added for one manager never appear in
    /// another manager's options.
    /// </summary>
    private static JsonSerializerOptions GetDefaultJsonSerializerOptions() =>
        new()
        {
            AllowTrailingCommas = true,
            PropertyNameCaseInsensitive = true,
        };

    public SyncPartnerSettings GetSyncPartnerSettings(SyncPartnerType syncPartnerType)
    {
        ArgumentNullException.ThrowIfNull(syncPartnerType);

        // A missing row turns into a plain Exception that names the requested type.
        return SceManagementDatabase.GetSyncPartnerSettings(syncPartnerType) ?? throw new Exception($"SyncPartnerSettings for SyncPartnerType '{syncPartnerType}' not found.");
    }

    public SyncSourceSettings GetSyncSourceSettings(SyncSourceType syncSourceType)
    {
        ArgumentNullException.ThrowIfNull(syncSourceType);

        return SceManagementDatabase.GetSyncSourceSettings(syncSourceType) ?? throw new Exception($"SyncSourceSettings for SyncSourceType '{syncSourceType}' not found.");
    }
}
