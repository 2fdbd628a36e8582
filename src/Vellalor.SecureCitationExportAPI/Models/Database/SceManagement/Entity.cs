/*
 * Maps one row of the Entity table, copying each column by name in InitializeFromReader.
 * DigiTicketServiceAccount is filled afterwards by SceManagementDatabase with a separate lookup by
 * DigiTicketServiceAccountId. Inserts leave out EntityId, LastCheckedDate and Active, and
 * GetOldestUncheckedEntity picks rows by Active and LastCheckedDate.
 */
using Microsoft.Data.SqlClient;
using System;

namespace Vellalor.SecureCitationExportAPI.Models.Database.SceManagement
{
  /// <summary>
  /// Specific object that represents a single record from the Entity table.
  /// </summary>
  internal class Entity : DatabaseObject<Entity>
  {
    [DatabaseColumn("1.0")]
    public bool Active { get; set; }
    [DatabaseColumn("1.0")]
    public string ConnectionStringSettingName { get; set; } = string.Empty;
    /// <summary>
    /// This property has no column attribute, so the reader never sets it and it stays null until
    /// SceManagementDatabase loads the account by id. InsertEntity and
    /// InsertDigiTicketServiceAccountOnEntity throw when it is null.
    /// </summary>
    public DigiTicketServiceAccount? DigiTicketServiceAccount { get; set; }
    [DatabaseColumn("1.0")]
    public int DigiTicketServiceAccountId { get; set; }
    [DatabaseColumn("1.0")]
    public string DigiTicketExporter { get; internal set; } = string.Empty;
    [DatabaseColumn("1.0")]
    public string DigiTicketUrl { get; set; } = string.Empty;
    [DatabaseColumn("1.0")]
    [DatabaseIdentityColumn]
    public int EntityId { get; set; }
    /// <summary>
    /// Stays at DateTime.MinValue when the column is NULL. The oldest-entity query treats NULL as
    /// due and orders by this column ascending.
    /// </summary>
    [DatabaseColumn("1.0")]
    public DateTime LastCheckedDate { get; set; }
    [DatabaseColumn("1.0")]
    public string Name { get; set; } = string.Empty;
    [DatabaseColumn("1.0")]
    public string Ori { get; set; } = string.Empty;
    [DatabaseColumn("1.0")]
    public string RequestUserId { get; set; } = string.Empty;
    [DatabaseColumn("1.0")]
    public string? SubmittingAgencyName { get; set; }
    [DatabaseColumn("1.0")]
    public string SubmittingSystemId { get; set; } = string.Empty;
    [DatabaseColumn("1.0")]
    public string SubmittingSystemPassword { get; set; } = string.Empty;

    protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
    {
      if (schemaVersion < new Version(MINIMUM_VERSION)) throw new NotSupportedException($"Schema version {schemaVersion} is not supported");

      // Assume same as 1.0, until future expansion

      if (schemaVersion >= new Version(MINIMUM_VERSION))
      {
        // Columns are located through nameof of the property, so renaming a property without
        // renaming its column makes GetOrdinal throw.
        EntityId = reader.GetInt32(reader.GetOrdinal(nameof(EntityId)));
        DigiTicketServiceAccountId = reader.GetInt32(reader.GetOrdinal(nameof(DigiTicketServiceAccountId)));
        Name = reader.GetString(reader.GetOrdinal(nameof(Name)));

        // SubmittingAgencyName is the only string column here checked for NULL. The other
        // GetString calls throw on a NULL value.
        var submittingAgencyNameOrdinal = reader.GetOrdinal(nameof(SubmittingAgencyName));
        if (!reader.IsDBNull(submittingAgencyNameOrdinal)) SubmittingAgencyName = reader.GetString(submittingAgencyNameOrdinal);

        Ori = reader.GetString(reader.GetOrdinal(nameof(Ori)));
        SubmittingSystemId = reader.GetString(reader.GetOrdinal(nameof(SubmittingSystemId)));
        SubmittingSystemPassword = reader.GetString(reader.GetOrdinal(nameof(SubmittingSystemPassword)));
        RequestUserId = reader.GetString(reader.GetOrdinal(nameof(RequestUserId)));
        ConnectionStringSettingName = reader.GetString(reader.GetOrdinal(nameof(ConnectionStringSettingName)));
        DigiTicketUrl = reader.GetString(reader.GetOrdinal(nameof(DigiTicketUrl)));
        DigiTicketExporter = reader.GetString(reader.GetOrdinal(nameof(DigiTicketExporter)));

        var lastCheckedDateOrdinal = reader.GetOrdinal(nameof(LastCheckedDate));
        // SpecifyKind labels the stored value as UTC without shifting it, which matches
        // UpdateLastCheckedDate writing DateTime.UtcNow.
        if (!reader.IsDBNull(lastCheckedDateOrdinal)) LastCheckedDate = DateTime.SpecifyKind(reader.GetDateTime(lastCheckedDateOrdinal), DateTimeKind.Utc);

        Active = reader.GetBoolean(reader.GetOrdinal(nameof(Active)));
      }
    }
  }
}
