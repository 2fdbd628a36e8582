/*
 * Maps one SyncPartnerSettings row: a SyncPartnerType, a Values string, a modified time and an
 * active flag. Every column starts at schema 1.1, so InitializeFromReader throws below that
 * version. Otherwise it reads all columns from the current reader row without NULL checks.
 */
using System;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExport.Data.Database.SceManagement
{
    public class SyncPartnerSettings :
           DatabaseObject<SyncPartnerSettings>
    {
        [DatabaseColumn("1.1")]
        [DatabaseIdentityColumn]
        public int SyncPartnerSettingsId { get; set; }

        [DatabaseColumn("1.1")]
        public SyncPartnerType SyncPartnerType { get; set; }
        /// <summary>
        /// This attribute applies to Values below it; the blank line between them does not detach
        /// it.
        /// </summary>
        [DatabaseColumn("1.1")]

        public string Values { get; set; } = String.Empty;

        [DatabaseColumn("1.1")]
        public DateTime ModifiedDate { get; set; }

        [DatabaseColumn("1.1")]
        public bool Active { get; set; }

        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            if (schemaVersion < new Version("1.1"))
            {
                throw new NotSupportedException(
                    $"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version("1.1"))
            {
                this.SyncPartnerSettingsId = reader.GetInt32(reader.GetOrdinal("SyncPartnerSettingsId"));
                // The stored int is cast directly to SyncPartnerType, and an int with no matching
                // member still converts without error.
                this.SyncPartnerType = (SyncPartnerType)
                    reader.GetInt32(reader.GetOrdinal("SyncPartnerType"));
                this.Values = reader.GetString(reader.GetOrdinal("Values"));
                this.ModifiedDate = DateTime.SpecifyKind(
                        reader.GetDateTime(reader.GetOrdinal("ModifiedDate")),
                        DateTimeKind.Utc);
                this.Active = reader.GetBoolean(reader.GetOrdinal("Active"));
            }
        }
    }
}
