/*
 * Represents one status row for a ticket submission, holding both the BcaStatusType code and the
 * SCE status fields tagged for schema 1.2. InitializeFromReader reads the base columns for any
 * supported schema and the 1.2 columns only when the schema is at least 1.2, so on older schemas
 * those properties keep their defaults. Equals and GetHashCode use all nine stored properties,
 * including the row id, so two instances are equal only when they match field by field.
 */
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExport.Data.Database.SceCustomer
{
    public class ProcessStatus : DatabaseObject<ProcessStatus>
    {
        public const string TABLE_NAME = nameof(ProcessStatus);

        [DatabaseColumn("1.0")]
        public bool Active { get; set; }

        /// <summary>
        /// Starts as None, and it stays None after loading when the column is NULL.
        /// </summary>
        [DatabaseColumn("1.0")]
        public BcaStatusType BcaStatusType { get; set; } = BcaStatusType.None;

        [DatabaseColumn("1.2")]
        public StatusType SceStatusType { get; set; }

        [DatabaseColumn("1.2")]
        public StatusCategory SceStatusCategory { get; set; }

        [DatabaseColumn("1.2")]
        public string SourceStatus { get; set; }

        [DatabaseColumn("1.2")]
        public string PartnerStatus { get; set; }

        [DatabaseColumn("1.0")]
        public string DigiTicketParameterKey { get; set; }

        [DatabaseColumn("1.0")]
        public DateTime ModifiedDate { get; set; }

        [DatabaseColumn("1.0")]
        [DatabaseIdentityColumn]
        public int ProcessStatusId { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // An exact runtime type match is required, so an instance of a derived type never
            // equals a ProcessStatus.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            var otherProcessStatus = (ProcessStatus)obj;

            // Dates are compared by Ticks, so the same clock time with a different DateTimeKind
            // still counts as equal.
            return this.ProcessStatusId == otherProcessStatus.ProcessStatusId
                && this.SceStatusType == otherProcessStatus.SceStatusType
                && this.SceStatusCategory == otherProcessStatus.SceStatusCategory
                && this.SourceStatus == otherProcessStatus.SourceStatus
                && this.PartnerStatus == otherProcessStatus.PartnerStatus
                && this.DigiTicketParameterKey == otherProcessStatus.DigiTicketParameterKey
                && this.BcaStatusType == otherProcessStatus.BcaStatusType
                && this.ModifiedDate.Ticks == otherProcessStatus.ModifiedDate.Ticks
                && this.Active == otherProcessStatus.Active;
        }

        public override int GetHashCode()
        {
            // This hashes the same nine values that Equals compares, in the same form (Ticks for
            // the date), so equal objects hash alike; when a column is added, both lists must
            // change together.
            var state = default(HashCode);
            state.Add(this.ProcessStatusId);
            state.Add(this.SceStatusType);
            state.Add(this.SceStatusCategory);
            state.Add(this.SourceStatus);
            state.Add(this.PartnerStatus);
            state.Add(this.DigiTicketParameterKey);
            state.Add(this.BcaStatusType);
            state.Add(this.ModifiedDate.Ticks);
            state.Add(this.Active);

            return state.ToHashCode();
        }

        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException($"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                this.ProcessStatusId = reader.GetInt32(reader.GetOrdinal(nameof(this.ProcessStatusId)));

                var digiTicketParameterKeyOrdinal = reader.GetOrdinal(nameof(this.DigiTicketParameterKey));
                if (!reader.IsDBNull(digiTicketParameterKeyOrdinal))
                {
                    this.DigiTicketParameterKey = reader.GetString(digiTicketParameterKeyOrdinal);
                }

                var bcaStatusTypeOrdinal = reader.GetOrdinal(nameof(this.BcaStatusType));
                if (!reader.IsDBNull(bcaStatusTypeOrdinal))
                {
                    // The column holds the enum as text: "AcceptedByMncis" parses to 4. Enum.Parse
                    // also accepts a numeric string such as "4", is case-sensitive here, and
                    // throws ArgumentException for an unknown name.
                    this.BcaStatusType = Enum.Parse<BcaStatusType>(reader.GetString(bcaStatusTypeOrdinal));
                }

                this.ModifiedDate = DateTime.SpecifyKind(reader.GetDateTime(reader.GetOrdinal(nameof(this.ModifiedDate))), DateTimeKind.Utc);
                this.Active = reader.GetBoolean(reader.GetOrdinal(nameof(this.Active)));
            }

            // These columns are tagged 1.2; GetOrdinal throws IndexOutOfRangeException for a
            // column name the row lacks, so they are read only under this gate.
            if (schemaVersion >= new Version("1.2"))
            {
                var sceStatusTypeOrdinal = reader.GetOrdinal(nameof(this.SceStatusType));
                if (!reader.IsDBNull(sceStatusTypeOrdinal))
                {
                    // The value is stored as an integer and cast without a range check: 3 becomes
                    // Accepted, 99 becomes SceSubmissionError, and an unlisted value such as 7 is
                    // kept as an unnamed StatusType.
                    this.SceStatusType = (StatusType)reader.GetInt32(sceStatusTypeOrdinal);
                }

                var sceStatusCategoryOrdinal = reader.GetOrdinal(nameof(this.SceStatusCategory));
                if (!reader.IsDBNull(sceStatusCategoryOrdinal))
                {
                    this.SceStatusCategory = (StatusCategory)reader.GetInt32(sceStatusCategoryOrdinal);
                }

                var sourceStatusOrdinal = reader.GetOrdinal(nameof(this.SourceStatus));
                if (!reader.IsDBNull(sourceStatusOrdinal))
                {
                    this.SourceStatus = reader.GetString(sourceStatusOrdinal);
                }

                var partnerStatusOrdinal = reader.GetOrdinal(nameof(this.PartnerStatus));
                if (!reader.IsDBNull(partnerStatusOrdinal))
                {
                    this.PartnerStatus = reader.GetString(partnerStatusOrdinal);
                }
            }
        }
    }
}
