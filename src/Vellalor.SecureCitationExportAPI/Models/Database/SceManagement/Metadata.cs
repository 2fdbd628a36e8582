/*
 * Maps one row of the Metadata table, a named Value with an Active flag and a ModifiedDate.
 * InitializeFromReader reads each column by property name and refuses schema versions below
 * MINIMUM_VERSION.
 */
using Microsoft.Data.SqlClient;
using System;

namespace Vellalor.SecureCitationExportAPI.Models.Database.SceManagement
{
  /// <summary>
  /// Specific object that represents a single record from the Metadata table.
  /// </summary>
  internal class Metadata : DatabaseObject<Metadata>, IMetadataTable
  {
    [DatabaseColumn("1.0")]
    public bool Active { get; set; }
    [DatabaseColumn("1.0")]
    [DatabaseIdentityColumn]
    public int MetadataId { get; set; }
    [DatabaseColumn("1.0")]
    public string Name { get; set; } = string.Empty;
    [DatabaseColumn("1.0")]
    public DateTime ModifiedDate { get; set; }
    [DatabaseColumn("1.0")]
    public string Value { get; set; } = string.Empty;

    protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
    {
      if (schemaVersion < new Version(MINIMUM_VERSION)) throw new NotSupportedException($"Schema version {schemaVersion} is not supported");

      // Assume same as 1.0, until future expansion

      if (schemaVersion >= new Version(MINIMUM_VERSION))
      {
        MetadataId = reader.GetInt32(reader.GetOrdinal(nameof(MetadataId)));
        Name = reader.GetString(reader.GetOrdinal(nameof(Name)));
        // Name and Value are read with GetString and no NULL check, so a NULL in either column
        // makes the read throw.
        Value = reader.GetString(reader.GetOrdinal(nameof(Value)));
        // SpecifyKind labels the stored time as UTC rather than converting it, so it compares
        // correctly with other UTC times.
        ModifiedDate = DateTime.SpecifyKind(reader.GetDateTime(reader.GetOrdinal(nameof(ModifiedDate))), DateTimeKind.Utc);

        Active = reader.GetBoolean(reader.GetOrdinal(nameof(Active)));
      }
    }
  }
}
