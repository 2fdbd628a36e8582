/*
 * Maps one row of the DigiTicketServiceAccount table onto an object. InitializeFromReader fills
 * the four columns by name. SceManagementDatabase loads it by id to attach to an Entity, and its
 * inserts write only Username and Password.
 */
using Microsoft.Data.SqlClient;
using System;

namespace Vellalor.SecureCitationExportAPI.Models.Database.SceManagement
{
  internal class DigiTicketServiceAccount : DatabaseObject<DigiTicketServiceAccount>
  {
    [DatabaseColumn("1.0")]
    public bool Active { get; set; }
    [DatabaseColumn("1.0")]
    [DatabaseIdentityColumn]
    public int DigiTicketServiceAccountId { get; set; }
    [DatabaseColumn("1.0")]
    public string Password { get; set; } = string.Empty;
    [DatabaseColumn("1.0")]
    public string Username { get; set; } = string.Empty;

    protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
    {
      if (schemaVersion < new Version(MINIMUM_VERSION)) throw new NotSupportedException($"Schema version {schemaVersion} is not supported");

      // Assume same as 1.0, until future expansion

      if (schemaVersion >= new Version(MINIMUM_VERSION))
      {
        DigiTicketServiceAccountId = reader.GetInt32(reader.GetOrdinal(nameof(DigiTicketServiceAccountId)));
        // GetString throws on a database NULL, and neither Username nor Password is guarded by
        // IsDBNull, so both columns must hold values for the read to succeed.
        Username = reader.GetString(reader.GetOrdinal(nameof(Username)));
        Password = reader.GetString(reader.GetOrdinal(nameof(Password)));

        Active = reader.GetBoolean(reader.GetOrdinal(nameof(Active)));
      }
    }
  }
}
