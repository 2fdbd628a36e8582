/*
 * Holds one name/value metadata row with its modified date and active flag, read from a
 * SqlDataReader. Every column is read without a NULL check, so any NULL in a supported-version row
 * makes the load throw.
 */
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer
{
    internal class Metadata : DatabaseObject<Metadata>, IMetadataTable
    {
        [DatabaseColumn("1.0")]
        public bool Active { get; set; }

        [DatabaseColumn("1.0"), DatabaseIdentityColumn]
        public int MetadataId { get; set; }

        [DatabaseColumn("1.0")]
        public string Name { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public DateTime ModifiedDate { get; set; }

        [DatabaseColumn("1.0")]
        public string Value { get; set; } = string.Empty;

        /// <summary>
        /// Rejects schemas below the minimum, then reads all five columns unconditionally.
        /// </summary>
        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException($"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                MetadataId = reader.GetInt32(reader.GetOrdinal("MetadataId"));

                Name = reader.GetString(reader.GetOrdinal("Name"));
                Value = reader.GetString(reader.GetOrdinal("Value"));
                // The stored time is labelled UTC without conversion.
                ModifiedDate = DateTime.SpecifyKind(reader.GetDateTime(reader.GetOrdinal("ModifiedDate")), DateTimeKind.Utc);
                Active = reader.GetBoolean(reader.GetOrdinal("Active"));
            }
        }
    }
}
