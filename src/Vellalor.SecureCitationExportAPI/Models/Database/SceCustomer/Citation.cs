/*
 * Maps one citation row onto this object, reading it from a SqlDataReader according to the schema
 * version passed in. Columns tagged "1.0" are read for any version that passes the minimum check.
 * LastErrorMessage, tagged "1.1", is read only when the schema is at least 1.1. The ProcessStatus
 * property links a ProcessStatus object to the ProcessStatusId column. The reader fills only the
 * id, never the object.
 */
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer
{
    public class Citation : DatabaseObject<Citation>
    {
        public const int LAST_ERROR_MESSAGE_LENGTH = 2000;
        
        /// <summary>
        /// Backing field for ProcessStatus, which has no column attribute; InitializeFromReader
        /// leaves it null.
        /// </summary>
        private ProcessStatus _ProcessStatus;
        [DatabaseColumn("1.0")]
        public bool Active { get; set; }

        [DatabaseColumn("1.0"), DatabaseIdentityColumn]
        public int CitationId { get; set; }

        [DatabaseColumn("1.0")]
        public string BcaChargingId { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string CitationNumber { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public int IncidentId { get; set; }

        [DatabaseColumn("1.0")]
        public bool IsSynced { get; set; }

        [DatabaseColumn("1.1")]
        public string? LastErrorMessage { get; set; }

        [DatabaseColumn("1.0")]
        public DateTime ModifiedDate { get; set; }

        public ProcessStatus? ProcessStatus
        {
            get => _ProcessStatus;
            // Assigning a status copies its id into ProcessStatusId, so a status with
            // ProcessStatusId 3 sets the column value to 3. Assigning null clears only the object
            // and leaves ProcessStatusId as it was.
            set
            {
                _ProcessStatus = value;
                if (value != null)
                {
                    ProcessStatusId = value.ProcessStatusId;
                }
            }
        }

        [DatabaseColumn("1.0")]
        public int? ProcessStatusId { get; set; }

        [DatabaseColumn("1.0")]
        public int TicketId { get; set; }

        /// <summary>
        /// Columns read without an IsDBNull check are required: GetInt32, GetString, GetDateTime
        /// and GetBoolean throw when the value is NULL. Guarded columns keep their prior value on
        /// NULL.
        /// </summary>
        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException($"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                CitationId = reader.GetInt32(reader.GetOrdinal("CitationId"));
                IncidentId = reader.GetInt32(reader.GetOrdinal("IncidentId"));
                TicketId = reader.GetInt32(reader.GetOrdinal("TicketId"));
                CitationNumber = reader.GetString(reader.GetOrdinal("CitationNumber"));

                var bcaChargingIdOrd = reader.GetOrdinal("BcaChargingId");
                // On NULL, BcaChargingId keeps its string.Empty initializer rather than becoming
                // null.
                if (!reader.IsDBNull(bcaChargingIdOrd))
                {
                    BcaChargingId = reader.GetString(bcaChargingIdOrd);
                }

                var processStatusIdOrd = reader.GetOrdinal("ProcessStatusId");
                // On NULL, ProcessStatusId stays null.
                if (!reader.IsDBNull(processStatusIdOrd))
                {
                    ProcessStatusId = reader.GetInt32(processStatusIdOrd);
                }
                
                // SpecifyKind marks the stored value as UTC without shifting its clock time.
                ModifiedDate = DateTime.SpecifyKind(reader.GetDateTime(reader.GetOrdinal("ModifiedDate")), DateTimeKind.Utc);
                IsSynced = reader.GetBoolean(reader.GetOrdinal("IsSynced"));
                Active = reader.GetBoolean(reader.GetOrdinal("Active"));
            }
            
            // GetOrdinal throws IndexOutOfRangeException for a column the result set lacks, so
            // this gate lets 1.0 rows, which have no LastErrorMessage column, still load.
            if (schemaVersion >= new Version("1.1"))
            {
                var lastErrorMessageOrd = reader.GetOrdinal("LastErrorMessage");
                if (!reader.IsDBNull(lastErrorMessageOrd))
                {
                    LastErrorMessage = reader.GetString(lastErrorMessageOrd);
                }
            }
        }
    }
}
