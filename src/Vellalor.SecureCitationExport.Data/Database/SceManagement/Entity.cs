/*
 * Maps one Entity row, which holds per-entity settings. These include the linked service account
 * id, source and partner settings ids, submission identifiers, connection and URL settings, and
 * the sync source and partner types. InitializeFromReader fills the MINIMUM_VERSION columns from
 * the current reader row, then reads the 1.1 columns only when the schema is at least 1.1, so on
 * older schemas those columns keep their defaults. Three transient properties can hold the linked
 * account and settings objects, which correspond to the id columns but are not loaded here.
 */
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExport.Data.Database.SceManagement
{
    public class Entity :
        DatabaseObject<Entity>
    {
        [DatabaseColumn(MINIMUM_VERSION)]
        [DatabaseIdentityColumn]
        public int EntityId { set; get; }

        /// <summary>
        /// A non-nullable int, so a NULL column leaves it at 0.
        /// </summary>
        [DatabaseColumn(MINIMUM_VERSION)]
        public int DigiTicketServiceAccountId { set; get; }

        /// <summary>
        /// Schema 1.1 column; it is null when the schema is older or the column is NULL, as is
        /// EntityPartnerSettingsId.
        /// </summary>
        [DatabaseColumn("1.1")]
        public int? EntitySourceSettingsId { set; get; }

        [DatabaseColumn("1.1")]
        public int? EntityPartnerSettingsId { set; get; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public string Name { set; get; } = string.Empty;

        [DatabaseColumn(MINIMUM_VERSION)]
        public string? SubmittingAgencyName { set; get; }

        /// <summary>
        /// Defaults to DigiTicket, and that default remains when the schema is below 1.1 or the
        /// column is NULL.
        /// </summary>
        [DatabaseColumn("1.1")]
        public SyncSourceType SyncSourceType { set; get; } = SyncSourceType.DigiTicket;

        /// <summary>
        /// Defaults to BcaECharging under the same conditions as SyncSourceType.
        /// </summary>
        [DatabaseColumn("1.1")]
        public SyncPartnerType SyncPartnerType { set; get; } = SyncPartnerType.BcaECharging;

        /// <summary>
        /// These strings are declared nullable but start at string.Empty, and InitializeFromReader
        /// assigns only non-NULL values. After a load they are therefore string.Empty, not null,
        /// when the column is NULL. SubmittingAgencyName and DatabaseName have no initializer and
        /// do stay null.
        /// </summary>
        [DatabaseColumn(MINIMUM_VERSION)]
        public string? Ori { set; get; } = string.Empty;

        [DatabaseColumn(MINIMUM_VERSION)]
        public string? SubmittingSystemId { set; get; } = string.Empty;

        [DatabaseColumn(MINIMUM_VERSION)]
        public string? SubmittingSystemPassword { set; get; } = string.Empty;

        [DatabaseColumn(MINIMUM_VERSION)]
        public string? RequestUserId { set; get; } = string.Empty;

        [DatabaseColumn(MINIMUM_VERSION)]
        public string? ConnectionStringSettingName { set; get; } = string.Empty;

        [DatabaseColumn(MINIMUM_VERSION)]
        public string? DigiTicketUrl { set; get; } = string.Empty;

        [DatabaseColumn(MINIMUM_VERSION)]
        public string? DigiTicketExporter { set; get; } = string.Empty;
        
        [DatabaseColumn("1.1")]
        public string? DatabaseName { set; get; }

        [DatabaseColumn("1.1")]
        public DateTime? CheckStartDate { set; get; }
        
        /// <summary>
        /// A NULL column leaves DateTime.MinValue with Kind Unspecified; a stored value is
        /// relabelled as UTC.
        /// </summary>
        [DatabaseColumn(MINIMUM_VERSION)]
        public DateTime LastCheckedDate { set; get; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public bool Active { set; get; }

        // transients

        public DigiTicketServiceAccount? DigiTicketServiceAccount { get; set; }

        /// <summary>
        /// The transients carry no DatabaseColumn attribute and InitializeFromReader never sets
        /// them. They stay null until a caller assigns the object that matches
        /// DigiTicketServiceAccountId, EntitySourceSettingsId or EntityPartnerSettingsId.
        /// </summary>
        public EntitySourceSettings? EntitySourceSettings { get; set; }

        public EntityPartnerSettings? EntityPartnerSettings { get; set; }

        protected override void InitializeFromReader(
            SqlDataReader reader,
            Version schemaVersion)
        {
            // Any schema below MINIMUM_VERSION fails before a column is read.
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException(
                    $"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                this.EntityId = reader.GetInt32(reader.GetOrdinal("EntityId"));
                // Each nullable column is checked with IsDBNull first; for a NULL value the
                // property keeps its initial value.
                int digiTicketServiceAccountIdOrdinal = reader.GetOrdinal("DigiTicketServiceAccountId");
                if (!reader.IsDBNull(digiTicketServiceAccountIdOrdinal))
                {
                    this.DigiTicketServiceAccountId = reader.GetInt32(digiTicketServiceAccountIdOrdinal);
                }
                // Name is read without a NULL check, so a NULL Name makes GetString throw, as does
                // a NULL EntityId or Active.
                this.Name = reader.GetString(reader.GetOrdinal("Name"));
                int submittingAgencyNameOrdinal = reader.GetOrdinal("SubmittingAgencyName");
                if (!reader.IsDBNull(submittingAgencyNameOrdinal))
                {
                    this.SubmittingAgencyName = reader.GetString(submittingAgencyNameOrdinal);
                }
                int oriOrdinal = reader.GetOrdinal("Ori");
                if (!reader.IsDBNull(oriOrdinal))
                {
                    this.Ori = reader.GetString(oriOrdinal);
                }
                int submittingSystemIdOrdinal = reader.GetOrdinal("SubmittingSystemId");
                if (!reader.IsDBNull(submittingSystemIdOrdinal))
                {
                    this.SubmittingSystemId = reader.GetString(submittingSystemIdOrdinal);
                }
                int submittingSystemPasswordOrdinal = reader.GetOrdinal("SubmittingSystemPassword");
                if (!reader.IsDBNull(submittingSystemPasswordOrdinal))
                {
                    this.SubmittingSystemPassword = reader.GetString(submittingSystemPasswordOrdinal);
                }
                int requestUserIdOrdinal = reader.GetOrdinal("RequestUserId");
                if (!reader.IsDBNull(requestUserIdOrdinal))
                {
                    this.RequestUserId = reader.GetString(requestUserIdOrdinal);
                }
                int connectionStringSettingNameOrdinal = reader.GetOrdinal("ConnectionStringSettingName");
                if (!reader.IsDBNull(connectionStringSettingNameOrdinal))
                {
                    this.ConnectionStringSettingName = reader.GetString(connectionStringSettingNameOrdinal);
                }
                int digiTicketUrlOrdinal = reader.GetOrdinal("DigiTicketUrl");
                if (!reader.IsDBNull(digiTicketUrlOrdinal))
                {
                    this.DigiTicketUrl = reader.GetString(digiTicketUrlOrdinal);
                }
                int digiTicketExporterOrdinal = reader.GetOrdinal("DigiTicketExporter");
                if (!reader.IsDBNull(digiTicketExporterOrdinal))
                {
                    this.DigiTicketExporter = reader.GetString(digiTicketExporterOrdinal);
                }
                int lastCheckedDateOrdinal = reader.GetOrdinal("LastCheckedDate");
                if (!reader.IsDBNull(lastCheckedDateOrdinal))
                {
                    this.LastCheckedDate = DateTime.SpecifyKind(
                        reader.GetDateTime(lastCheckedDateOrdinal),
                        DateTimeKind.Utc);
                }
                this.Active = reader.GetBoolean(reader.GetOrdinal("Active"));
            }

            // Below 1.1 these columns are not looked up at all, because GetOrdinal throws
            // IndexOutOfRangeException for a column missing from the result set.
            if (schemaVersion >= new Version("1.1"))
            {
                int syncSourceTypeOrdinal = reader.GetOrdinal("SyncSourceType");
                if (!reader.IsDBNull(syncSourceTypeOrdinal))
                {
                    // The stored int is cast straight to the enum. The cast does not check that
                    // the value is a defined member, so an unknown number yields an unnamed
                    // SyncSourceType value; SyncPartnerType below behaves the same way.
                    this.SyncSourceType = (SyncSourceType)
                        reader.GetInt32(syncSourceTypeOrdinal);
                }
                int syncPartnerTypeOrdinal = reader.GetOrdinal("SyncPartnerType");
                if (!reader.IsDBNull(syncPartnerTypeOrdinal))
                {
                    this.SyncPartnerType = (SyncPartnerType)
                        reader.GetInt32(syncPartnerTypeOrdinal);
                }
                int entitySourceSettingsIdOrdinal = reader.GetOrdinal("EntitySourceSettingsId");
                if (!reader.IsDBNull(entitySourceSettingsIdOrdinal))
                {
                    this.EntitySourceSettingsId =
                        reader.GetInt32(entitySourceSettingsIdOrdinal);
                }
                int entityPartnerSettingsIdOrdinal = reader.GetOrdinal("EntityPartnerSettingsId");
                if (!reader.IsDBNull(entityPartnerSettingsIdOrdinal))
                {
                    this.EntityPartnerSettingsId =
                        reader.GetInt32(entityPartnerSettingsIdOrdinal);
                }
                int databaseNameOrdinal = reader.GetOrdinal("DatabaseName");
                if (!reader.IsDBNull(databaseNameOrdinal))
                {
                    this.DatabaseName =
                        reader.GetString(databaseNameOrdinal);
                }
                // CheckStartDate is nullable, so unlike LastCheckedDate a NULL column leaves null
                // rather than DateTime.MinValue.
                int checkStartDateOrdinal = reader.GetOrdinal("CheckStartDate");
                if (!reader.IsDBNull(checkStartDateOrdinal))
                {
                    this.CheckStartDate = DateTime.SpecifyKind(
                        reader.GetDateTime(checkStartDateOrdinal),
                        DateTimeKind.Utc);
                }
            }
        }
    }
}
