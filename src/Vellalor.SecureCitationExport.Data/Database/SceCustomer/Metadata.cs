/*
 * Loads one row of a name/value metadata table into an IMetadataTable object. InitializeFromReader
 * rejects schemas below MINIMUM_VERSION and otherwise reads all five columns by property name with
 * no NULL checks, so each of these columns must hold a value.
 */
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExport.Data.Database.SceCustomer
{
    internal class Metadata : DatabaseObject<Metadata>, IMetadataTable
    {
        [DatabaseColumn("1.0")]
        public bool Active { get; set; }

        [DatabaseColumn("1.0")]
        [DatabaseIdentityColumn]
        public int MetadataId { get; set; }

        [DatabaseColumn("1.0")]
        public DateTime ModifiedDate { get; set; }

        [DatabaseColumn("1.0")]
        public string Name { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string Value { get; set; } = string.Empty;

        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException($"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                this.MetadataId = reader.GetInt32(reader.GetOrdinal(nameof(this.MetadataId)));
                this.Name = reader.GetString(reader.GetOrdinal(nameof(this.Name)));
                this.Value = reader.GetString(reader.GetOrdinal(nameof(this.Value)));
                // The stored time comes back with no kind, so it is marked as UTC without shifting
                // the clock value; for example, 14:00 read from the row stays 14:00 but now has
                // Kind Utc.
                this.ModifiedDate = DateTime.SpecifyKind(reader.GetDateTime(reader.GetOrdinal(nameof(this.ModifiedDate))), DateTimeKind.Utc);
                this.Active = reader.GetBoolean(reader.GetOrdinal(nameof(this.Active)));
            }
        }
    }
}
