/*
 * Maps one Metadata row, a Name and Value string pair with a modified time and active flag,
 * exposed through IMetadataTable. InitializeFromReader rejects schemas below MINIMUM_VERSION and
 * copies all five columns from the current reader row.
 */
using System;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Vellalor.SecureCitationExport.Data.Database;

namespace Vellalor.SecureCitationExport.Data.Database.SceManagement
{
    public class Metadata : 
        DatabaseObject<Metadata>,
        IMetadataTable
    {
        [DatabaseColumn(MINIMUM_VERSION)]
        public bool Active { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        [DatabaseIdentityColumn]
        public int MetadataId { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public DateTime ModifiedDate { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public string Name { get; set; } = string.Empty;

        [DatabaseColumn(MINIMUM_VERSION)]
        public string Value { get; set; } = string.Empty;

        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            // Older schemas fail before any column is read.
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException(
                    $"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                // None of these columns is NULL-checked, so a NULL Name or Value makes GetString
                // throw rather than leaving string.Empty.
                this.MetadataId = reader.GetInt32(reader.GetOrdinal("MetadataId"));
                this.Name = reader.GetString(reader.GetOrdinal("Name"));
                this.Value = reader.GetString(reader.GetOrdinal("Value"));
                // SpecifyKind marks the stored time as UTC without converting it.
                this.ModifiedDate = DateTime.SpecifyKind(
                    reader.GetDateTime(reader.GetOrdinal("ModifiedDate")), 
                    DateTimeKind.Utc);
                this.Active = reader.GetBoolean(reader.GetOrdinal("Active"));
            }
        }
    }
}
