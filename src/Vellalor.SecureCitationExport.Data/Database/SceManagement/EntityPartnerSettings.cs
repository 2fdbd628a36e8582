/*
 * Maps one EntityPartnerSettings row, which stores a settings version string, a Values string and
 * a NamedSecrets string, plus a modified time and active flag. The class is exposed through
 * IEntitySetting. Every column exists only from schema 1.1, so InitializeFromReader rejects older
 * schemas and then copies all columns from the current reader row.
 */
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace Vellalor.SecureCitationExport.Data.Database.SceManagement
{
    public class EntityPartnerSettings :
        DatabaseObject<EntityPartnerSettings>,
        IEntitySetting
    {
        [DatabaseColumn("1.1")]
        [DatabaseIdentityColumn]
        public int EntityPartnerSettingsId { get; set; }

        /// <summary>
        /// The string property named Version does not disturb new Version(...) or the Version
        /// parameter type, because those positions look up only types.
        /// </summary>
        [DatabaseColumn("1.1")]
        public string Version { get; set; } = string.Empty;

        [DatabaseColumn("1.1")]
        public string Values { get; set; } = string.Empty;

        [DatabaseColumn("1.1")]
        public string NamedSecrets { get; set; } = string.Empty;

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
                this.EntityPartnerSettingsId = reader.GetInt32(reader.GetOrdinal("EntityPartnerSettingsId"));
                // No column here is NULL-checked, so a NULL in any of them makes the typed getter
                // throw.
                this.Version = reader.GetString(reader.GetOrdinal("Version"));
                this.Values = reader.GetString(reader.GetOrdinal("Values"));
                this.NamedSecrets = reader.GetString(reader.GetOrdinal("NamedSecrets"));
                this.ModifiedDate = DateTime.SpecifyKind(
                    reader.GetDateTime(reader.GetOrdinal("ModifiedDate")),
                    DateTimeKind.Utc);
                this.Active = reader.GetBoolean(reader.GetOrdinal("Active"));
            }
        }
    }
}
