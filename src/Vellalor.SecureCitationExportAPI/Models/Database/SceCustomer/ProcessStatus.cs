/*
 * Holds one process status row: a parameter key, a BcaStatusType value, a modified date and an
 * active flag. Instances compare by value over all five columns, and the hash uses the same five,
 * so equal objects hash equally. InitializeFromReader parses the status type from its stored text.
 */
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer
{
    public class ProcessStatus : DatabaseObject<ProcessStatus>
    {
        [DatabaseColumn("1.0")]
        public bool Active { get; set; }

        /// <summary>
        /// Stays Unknown until InitializeFromReader parses the stored value.
        /// </summary>
        [DatabaseColumn("1.0")]
        public BcaStatusType BcaStatusType { get; set; } = BcaStatusType.Unknown;

        [DatabaseColumn("1.0")]
        public string DigiTicketParameterKey { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public DateTime ModifiedDate { get; set; }

        [DatabaseColumn("1.0"), DatabaseIdentityColumn]
        public int ProcessStatusId { get; set; }

        /// <summary>
        /// The exact-type check means an instance of a derived type never equals a base
        /// ProcessStatus, even with identical fields.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj == null) return false;
            if (obj.GetType() != this.GetType()) return false;
            var other = (ProcessStatus)obj;
            // Comparing Ticks ignores DateTimeKind, so two dates with the same clock value but
            // different Kind still match.
            return this.ProcessStatusId == other.ProcessStatusId 
                && this.DigiTicketParameterKey == other.DigiTicketParameterKey
                && this.BcaStatusType == other.BcaStatusType
                && this.ModifiedDate.Ticks == other.ModifiedDate.Ticks
                && this.Active == other.Active;
        }

        /// <summary>
        /// Uses the same five members as Equals; the DateTime hash is also Kind-independent, so it
        /// stays consistent with the Ticks comparison.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(ProcessStatusId, DigiTicketParameterKey, BcaStatusType, ModifiedDate, Active);
        }

        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException($"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                ProcessStatusId = reader.GetInt32(reader.GetOrdinal("ProcessStatusId"));
                DigiTicketParameterKey = reader.GetString(reader.GetOrdinal("DigiTicketParameterKey"));
                // Enum.Parse reads the column as text and throws when the text names no
                // BcaStatusType member; matching is case-sensitive.
                BcaStatusType = Enum.Parse<BcaStatusType>(reader.GetString(reader.GetOrdinal("BcaStatusType")));
                ModifiedDate = DateTime.SpecifyKind(reader.GetDateTime(reader.GetOrdinal("ModifiedDate")), DateTimeKind.Utc);
                Active = reader.GetBoolean(reader.GetOrdinal("Active"));
            }
        }
    }
}
