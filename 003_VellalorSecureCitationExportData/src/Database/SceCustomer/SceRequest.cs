using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExport.Data.Database.SceCustomer
{
    /// <summary>
    /// An outgoing request row; 1.0 columns are read for any supported schema, and 1.2 columns only
    /// when the schema is 1.2 or later.
    /// </summary>
    public class SceRequest : DatabaseObject<SceRequest>
    {
        public const string TABLE_NAME = nameof(SceRequest);
        public const string INCIDENT_ID_NAME = nameof(IncidentId);
        public const string TICKET_ID_NAME = nameof(TicketId);
        public const string REMOTE_CITATION_ID_NAME = nameof(RemoteCitationId);
        public const string REQUEST_CREATED_DATETIME_NAME = nameof(RequestCreatedDateTime);

        [DatabaseColumn("1.0")]
        [DatabaseIdentityColumn]
        public int SceRequestId { get; set; }

        /// <summary>
        /// Nullable so rows read under older schemas, or with NULL here, keep no value instead of
        /// zero.
        /// </summary>
        [DatabaseColumn("1.2")]
        public int? IncidentId { get; set; }

        [DatabaseColumn("1.2")]
        public int? TicketId { get; set; }

        [DatabaseColumn("1.0")]
        public string SchemaVersion { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string RequestCategory { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string EventName { get; set; }

        [DatabaseColumn("1.0")]
        public string EventQualifier { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string SubmittingEntityOri { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string SubmittingEntityDeviceId { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public DateTime RequestCreatedDateTime { get; set; }

        [DatabaseColumn("1.0")]
        public string RequestEntityName { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string RequestEntityOri { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string RequestEntityDeviceId { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string RequestEntityApplicationVersion { get; set; }

        [DatabaseColumn("1.0")]
        public string RequestUserId { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string WsaRoutingInfoTo { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string WsaRoutingInfoAction { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string WsaMessageId { get; set; }

        [DatabaseColumn("1.0")]
        public string BcaCorrelationId { get; set; }

        [DatabaseColumn("1.2")]
        public string MessageTrackingId { get; set; }

        [DatabaseColumn("1.2")]
        public string RemoteCitationId { get; set; }

        [DatabaseColumn("1.2")]
        public string RequestDetailsJson { get; set; }

        /// <summary>
        /// Every column except SceRequestId is null-checked, so a NULL keeps the property's
        /// default, often an empty string.
        /// </summary>
        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException($"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                // The identity column is read without a null check and is expected always present.
                this.SceRequestId = reader.GetInt32(reader.GetOrdinal(nameof(this.SceRequestId)));

                var ganSchemaVersion = reader.GetOrdinal(nameof(this.SchemaVersion));
                if (!reader.IsDBNull(ganSchemaVersion))
                {
                    this.SchemaVersion = reader.GetString(ganSchemaVersion);
                }

                var ganRequestCategory = reader.GetOrdinal(nameof(this.RequestCategory));
                if (!reader.IsDBNull(ganRequestCategory))
                {
                    this.RequestCategory = reader.GetString(ganRequestCategory);
                }

                var ganEventName = reader.GetOrdinal(nameof(this.EventName));
                if (!reader.IsDBNull(ganEventName))
                {
                    this.EventName = reader.GetString(ganEventName);
                }

                var ganEventQualifier = reader.GetOrdinal(nameof(this.EventQualifier));
                if (!reader.IsDBNull(ganEventQualifier))
                {
                    this.EventQualifier = reader.GetString(ganEventQualifier);
                }

                var ganSubmittingEntityOri = reader.GetOrdinal(nameof(this.SubmittingEntityOri));
                if (!reader.IsDBNull(ganSubmittingEntityOri))
                {
                    this.SubmittingEntityOri = reader.GetString(ganSubmittingEntityOri);
                }

                var ganSubmittingEntityDeviceId = reader.GetOrdinal(nameof(this.SubmittingEntityDeviceId));
                if (!reader.IsDBNull(ganSubmittingEntityDeviceId))
                {
                    this.SubmittingEntityDeviceId = reader.GetString(ganSubmittingEntityDeviceId);
                }

                // A NULL here leaves RequestCreatedDateTime at DateTime.MinValue.
                var ganRequestCreatedDateTime = reader.GetOrdinal(nameof(this.RequestCreatedDateTime));
                if (!reader.IsDBNull(ganRequestCreatedDateTime))
                {
                    // Tagged UTC without converting, so the stored clock time is kept as is.
                    this.RequestCreatedDateTime = DateTime.SpecifyKind(
                        reader.GetDateTime(ganRequestCreatedDateTime),
                        DateTimeKind.Utc);
                }

                var ganRequestEntityName = reader.GetOrdinal(nameof(this.RequestEntityName));
                if (!reader.IsDBNull(ganRequestEntityName))
                {
                    this.RequestEntityName = reader.GetString(ganRequestEntityName);
                }

                var ganRequestEntityOri = reader.GetOrdinal(nameof(this.RequestEntityOri));
                if (!reader.IsDBNull(ganRequestEntityOri))
                {
                    this.RequestEntityOri = reader.GetString(ganRequestEntityOri);
                }

                var ganRequestEntityDeviceId = reader.GetOrdinal(nameof(this.RequestEntityDeviceId));
                if (!reader.IsDBNull(ganRequestEntityDeviceId))
                {
                    this.RequestEntityDeviceId = reader.GetString(ganRequestEntityDeviceId);
                }

                var ganRequestEntityApplicationVersion = reader.GetOrdinal(nameof(this.RequestEntityApplicationVersion));
                if (!reader.IsDBNull(ganRequestEntityApplicationVersion))
                {
                    this.RequestEntityApplicationVersion = reader.GetString(ganRequestEntityApplicationVersion);
                }

                var ganRequestUserId = reader.GetOrdinal(nameof(this.RequestUserId));
                if (!reader.IsDBNull(ganRequestUserId))
                {
                    this.RequestUserId = reader.GetString(ganRequestUserId);
                }

                var ganWsaRoutingInfoTo = reader.GetOrdinal(nameof(this.WsaRoutingInfoTo));
                if (!reader.IsDBNull(ganWsaRoutingInfoTo))
                {
                    this.WsaRoutingInfoTo = reader.GetString(ganWsaRoutingInfoTo);
                }

                var ganWsaRoutingInfoAction = reader.GetOrdinal(nameof(this.WsaRoutingInfoAction));
                if (!reader.IsDBNull(ganWsaRoutingInfoAction))
                {
                    this.WsaRoutingInfoAction = reader.GetString(ganWsaRoutingInfoAction);
                }

                var ganWsaMessageId = reader.GetOrdinal(nameof(this.WsaMessageId));
                if (!reader.IsDBNull(ganWsaMessageId))
                {
                    this.WsaMessageId = reader.GetString(ganWsaMessageId);
                }

                var ganBcaCorrelationId = reader.GetOrdinal(nameof(this.BcaCorrelationId));
                if (!reader.IsDBNull(ganBcaCorrelationId))
                {
                    this.BcaCorrelationId = reader.GetString(ganBcaCorrelationId);
                }
            }

            // Must read these only for 1.2 or later; GetOrdinal throws IndexOutOfRangeException if
            // the column is missing from an older result set.
            if (schemaVersion >= new Version("1.2"))
            {
                var ganIncidentId = reader.GetOrdinal(nameof(this.IncidentId));
                if (!reader.IsDBNull(ganIncidentId))
                {
                    this.IncidentId = reader.GetInt32(ganIncidentId);
                }

                var ganTicketId = reader.GetOrdinal(nameof(this.TicketId));
                if (!reader.IsDBNull(ganTicketId))
                {
                    this.TicketId = reader.GetInt32(ganTicketId);
                }

                var ganMessageTrackingId = reader.GetOrdinal(nameof(this.MessageTrackingId));
                if (!reader.IsDBNull(ganMessageTrackingId))
                {
                    this.MessageTrackingId = reader.GetString(ganMessageTrackingId);
                }

                var ganRemoteCitationId = reader.GetOrdinal(nameof(this.RemoteCitationId));
                if (!reader.IsDBNull(ganRemoteCitationId))
                {
                    this.RemoteCitationId = reader.GetString(ganRemoteCitationId);
                }

                var ganRequestDetailsJson = reader.GetOrdinal(nameof(this.RequestDetailsJson));
                if (!reader.IsDBNull(ganRequestDetailsJson))
                {
                    this.RequestDetailsJson = reader.GetString(ganRequestDetailsJson);
                }
            }
        }
    }
}
