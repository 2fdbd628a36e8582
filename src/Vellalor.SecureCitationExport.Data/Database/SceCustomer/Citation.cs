/*
 * Maps one row of the Citation table to an object. InitializeFromReader fills the columns from the
 * current row of a SqlDataReader. It refuses schemas older than MINIMUM_VERSION and reads
 * LastErrorMessage only from schema 1.1 on. The public name constants come from nameof, so they
 * always match the property names. ProcessStatus is an in-memory link rather than a column;
 * assigning a non-null value copies its id into ProcessStatusId, the stored foreign key.
 */
using System;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExport.Data.Database.SceCustomer
{
    public class Citation : DatabaseObject<Citation>
    {
        /// <summary>
        /// nameof yields the plain identifier, so TABLE_NAME is "Citation" and
        /// MODIFIED_DATE_COLUMN_NAME is "ModifiedDate". Renaming a property changes these constants
        /// but not the string literals that InitializeFromReader passes to GetOrdinal.
        /// </summary>
        public const string TABLE_NAME = nameof(Citation);
        public const string INCIDENT_ID_NAME = nameof(IncidentId);
        public const string TICKET_ID_NAME = nameof(TicketId);
        public const string CITATION_NUMBER_NAME = nameof(CitationNumber);
        public const string BCA_CHARGING_ID_NAME = nameof(BcaChargingId);
        public const string MODIFIED_DATE_COLUMN_NAME = nameof(ModifiedDate);
        public const string ACTIVE_COLUMN_NAME = nameof(Active);

        /// <summary>
        /// Length limit paired with LastErrorMessage; InitializeFromReader reads that column as
        /// stored without comparing it to this value.
        /// </summary>
        public const int LAST_ERROR_MESSAGE_LENGTH = 2000;

        /// <summary>
        /// Backing field for ProcessStatus; it stays null after InitializeFromReader, which sets
        /// only ProcessStatusId.
        /// </summary>
        private ProcessStatus _ProcessStatus;

        [DatabaseColumn(MINIMUM_VERSION)]
        [DatabaseIdentityColumn]
        public int CitationId { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public int IncidentId { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public int TicketId { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public string CitationNumber { get; set; } = string.Empty;

        [DatabaseColumn(MINIMUM_VERSION)]
        public string BcaChargingId { get; set; } = string.Empty;

        /// <summary>
        /// A FK that associates the last ProcessStatus that this citation completed with this citation.
        /// </summary>
        [DatabaseColumn(MINIMUM_VERSION)]
        public int? ProcessStatusId { get; set; }

        /// <summary>
        /// As citations are processed, the results of those operations are stored in ProcessStatus related 
        /// records, see <see cref="ProcessStatus"/>.
        /// Setting it also sets <see cref="ProcessStatusId"/>.
        /// </summary>
        public ProcessStatus ProcessStatus {
            get { return _ProcessStatus; }
            set 
            {
                _ProcessStatus = value;
                // Assigning null clears the object but leaves ProcessStatusId as it was. The id is
                // copied only at assignment, so a later change to value.ProcessStatusId is not
                // carried over.
                if (value is not null)
                {
                    this.ProcessStatusId = value.ProcessStatusId;
                }
            }
        }

        /// <summary>
        /// Tagged "1.1" to match the version gate in InitializeFromReader; on an older schema this
        /// property stays null.
        /// </summary>
        [DatabaseColumn("1.1")]
        public string? LastErrorMessage { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public bool IsSynced { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public DateTime ModifiedDate { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public bool Active { get; set; }

        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            // Loading stops here for any schema below MINIMUM_VERSION, before any column is read.
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException(
                    $"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                // CitationId, IncidentId, TicketId, CitationNumber, ModifiedDate, IsSynced and
                // Active are read without NULL checks, so a NULL in any of them makes the typed
                // getter throw. A NULL BcaChargingId keeps string.Empty, and a NULL
                // ProcessStatusId keeps null.
                this.CitationId = reader.GetInt32(reader.GetOrdinal("CitationId"));
                this.IncidentId = reader.GetInt32(reader.GetOrdinal("IncidentId"));
                this.TicketId = reader.GetInt32(reader.GetOrdinal("TicketId"));
                this.CitationNumber = reader.GetString(reader.GetOrdinal("CitationNumber"));
                int bcaChargingIdOrdinal = reader.GetOrdinal("BcaChargingId");
                if (!reader.IsDBNull(bcaChargingIdOrdinal))
                {
                    this.BcaChargingId = reader.GetString(bcaChargingIdOrdinal);
                }
                int processStatusIdOrdinal = reader.GetOrdinal("ProcessStatusId");
                if (!reader.IsDBNull(processStatusIdOrdinal))
                {
                    this.ProcessStatusId = reader.GetInt32(processStatusIdOrdinal);
                }
                // SpecifyKind only relabels the value as UTC without shifting it, so a stored
                // 14:30 stays 14:30 with Kind Utc.
                this.ModifiedDate = DateTime.SpecifyKind(
                    reader.GetDateTime(reader.GetOrdinal("ModifiedDate")),
                    DateTimeKind.Utc);
                this.IsSynced = reader.GetBoolean(reader.GetOrdinal("IsSynced"));
                this.Active = reader.GetBoolean(reader.GetOrdinal("Active"));
            }

            // Below 1.1 LastErrorMessage is not looked up at all, because GetOrdinal throws
            // IndexOutOfRangeException for a column the result set lacks.
            if (schemaVersion >= new Version("1.1"))
            {
                int lastErrorMessageOrdinal = reader.GetOrdinal("LastErrorMessage");
                if (!reader.IsDBNull(lastErrorMessageOrdinal))
                {
                    this.LastErrorMessage = reader.GetString(lastErrorMessageOrdinal);
                }
            }
        }
    }
}
