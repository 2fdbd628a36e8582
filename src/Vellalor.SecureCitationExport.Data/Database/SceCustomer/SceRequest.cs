/*
 * Maps one request row to an object, carrying routing, sender and device details plus the
 * correlation and tracking ids stored with it. The *_NAME constants expose column names to
 * callers; they are built with nameof, so they stay equal to the property names that
 * InitializeFromReader looks up. InitializeFromReader reads the 1.0-tagged columns first, then the
 * 1.2-tagged columns only when the schema is at least 1.2. Each column except the id is
 * NULL-checked, so a missing value leaves the property at its initializer or null.
 */
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExport.Data.Database.SceCustomer
{
    public class SceRequest : DatabaseObject<SceRequest>
    {
        public const string TABLE_NAME = nameof(SceRequest);
        /// <summary>
        /// Each constant is the property name itself, which is also the column name read below, so
        /// renaming a property changes both.
        /// </summary>
        public const string INCIDENT_ID_NAME = nameof(IncidentId);
        public const string TICKET_ID_NAME = nameof(TicketId);
        public const string REMOTE_CITATION_ID_NAME = nameof(RemoteCitationId);
        public const string REQUEST_CREATED_DATETIME_NAME = nameof(RequestCreatedDateTime);

        [DatabaseColumn("1.0")]
        [DatabaseIdentityColumn]
        public int SceRequestId { get; set; }

        /// <summary>
        /// The type is nullable, so a NULL column, or a schema older than 1.2, leaves it null
        /// rather than 0.
        /// </summary>
        [DatabaseColumn("1.2")]
        public int? IncidentId { get; set; }

        [DatabaseColumn("1.2")]
        public int? TicketId { get; set; }

        /// <summary>
        /// String properties initialized to empty stay empty when their column is NULL. Those
        /// without an initializer, such as EventName or WsaMessageId, stay null instead.
        /// </summary>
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

        /// <summary>
        /// The type is not nullable, so a NULL column leaves it at DateTime.MinValue on a new
        /// object.
        /// </summary>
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

        /// <summary>
        /// This is raw JSON text kept as a string; nothing here parses it.
        /// </summary>
        [DatabaseColumn("1.2")]
        public string RequestDetailsJson { get; set; }

        /// <summary>
        /// Example: with a schema at least MINIMUM_VERSION but below 1.2, SceRequestId through
        /// BcaCorrelationId are loaded, while IncidentId, TicketId, MessageTrackingId,
        /// RemoteCitationId and RequestDetailsJson stay null. Schema 1.2 or later fills those as
        /// well.
        /// </summary>
        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException($"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                // The identity column is read without a NULL check; every other column below has
                // one.
                this.SceRequestId = reader.GetInt32(reader.GetOrdinal(nameof(this.SceRequestId)));

                var schemaVersionOrdinal = reader.GetOrdinal(nameof(this.SchemaVersion));
                if (!reader.IsDBNull(schemaVersionOrdinal))
                {
                    this.SchemaVersion = reader.GetString(schemaVersionOrdinal);
                }

                var requestCategoryOrdinal = reader.GetOrdinal(nameof(this.RequestCategory));
                if (!reader.IsDBNull(requestCategoryOrdinal))
                {
                    this.RequestCategory = reader.GetString(requestCategoryOrdinal);
                }

                var eventNameOrdinal = reader.GetOrdinal(nameof(this.EventName));
                if (!reader.IsDBNull(eventNameOrdinal))
                {
                    this.EventName = reader.GetString(eventNameOrdinal);
                }

                var eventQualifierOrdinal = reader.GetOrdinal(nameof(this.EventQualifier));
                if (!reader.IsDBNull(eventQualifierOrdinal))
                {
                    this.EventQualifier = reader.GetString(eventQualifierOrdinal);
                }

                var submittingEntityOriOrdinal = reader.GetOrdinal(nameof(this.SubmittingEntityOri));
                if (!reader.IsDBNull(submittingEntityOriOrdinal))
                {
                    this.SubmittingEntityOri = reader.GetString(submittingEntityOriOrdinal);
                }

                var submittingEntityDeviceIdOrdinal = reader.GetOrdinal(nameof(this.SubmittingEntityDeviceId));
                if (!reader.IsDBNull(submittingEntityDeviceIdOrdinal))
                {
                    this.SubmittingEntityDeviceId = reader.GetString(submittingEntityDeviceIdOrdinal);
                }

                var requestCreatedDateTimeOrdinal = reader.GetOrdinal(nameof(this.RequestCreatedDateTime));
                if (!reader.IsDBNull(requestCreatedDateTimeOrdinal))
                {
                    // The stored value comes back with no kind, so it is marked UTC without
                    // changing its clock value.
                    this.RequestCreatedDateTime = DateTime.SpecifyKind(
                        reader.GetDateTime(requestCreatedDateTimeOrdinal),
                        DateTimeKind.Utc);
                }

                var requestEntityNameOrdinal = reader.GetOrdinal(nameof(this.RequestEntityName));
                if (!reader.IsDBNull(requestEntityNameOrdinal))
                {
                    this.RequestEntityName = reader.GetString(requestEntityNameOrdinal);
                }

                var requestEntityOriOrdinal = reader.GetOrdinal(nameof(this.RequestEntityOri));
                if (!reader.IsDBNull(requestEntityOriOrdinal))
                {
                    this.RequestEntityOri = reader.GetString(requestEntityOriOrdinal);
                }

                var requestEntityDeviceIdOrdinal = reader.GetOrdinal(nameof(this.RequestEntityDeviceId));
                if (!reader.IsDBNull(requestEntityDeviceIdOrdinal))
                {
                    this.RequestEntityDeviceId = reader.GetString(requestEntityDeviceIdOrdinal);
                }

                var requestEntityApplicationVersionOrdinal = reader.GetOrdinal(nameof(this.RequestEntityApplicationVersion));
                if (!reader.IsDBNull(requestEntityApplicationVersionOrdinal))
                {
                    this.RequestEntityApplicationVersion = reader.GetString(requestEntityApplicationVersionOrdinal);
                }

                var requestUserIdOrdinal = reader.GetOrdinal(nameof(this.RequestUserId));
                if (!reader.IsDBNull(requestUserIdOrdinal))
                {
                    this.RequestUserId = reader.GetString(requestUserIdOrdinal);
                }

                var wsaRoutingInfoToOrdinal = reader.GetOrdinal(nameof(this.WsaRoutingInfoTo));
                if (!reader.IsDBNull(wsaRoutingInfoToOrdinal))
                {
                    this.WsaRoutingInfoTo = reader.GetString(wsaRoutingInfoToOrdinal);
                }

                var wsaRoutingInfoActionOrdinal = reader.GetOrdinal(nameof(this.WsaRoutingInfoAction));
                if (!reader.IsDBNull(wsaRoutingInfoActionOrdinal))
                {
                    this.WsaRoutingInfoAction = reader.GetString(wsaRoutingInfoActionOrdinal);
                }

                var wsaMessageIdOrdinal = reader.GetOrdinal(nameof(this.WsaMessageId));
                if (!reader.IsDBNull(wsaMessageIdOrdinal))
                {
                    this.WsaMessageId = reader.GetString(wsaMessageIdOrdinal);
                }

                var bcaCorrelationIdOrdinal = reader.GetOrdinal(nameof(this.BcaCorrelationId));
                if (!reader.IsDBNull(bcaCorrelationIdOrdinal))
                {
                    this.BcaCorrelationId = reader.GetString(bcaCorrelationIdOrdinal);
                }
            }

            // These columns are tagged 1.2 and may be absent from older schemas. GetOrdinal on a
            // missing name throws IndexOutOfRangeException, so they are read only under this gate.
            if (schemaVersion >= new Version("1.2"))
            {
                var incidentIdOrdinal = reader.GetOrdinal(nameof(this.IncidentId));
                if (!reader.IsDBNull(incidentIdOrdinal))
                {
                    // A stored 0 becomes 0, while NULL leaves the nullable property null, so the
                    // two cases stay distinct.
                    this.IncidentId = reader.GetInt32(incidentIdOrdinal);
                }

                var ticketIdOrdinal = reader.GetOrdinal(nameof(this.TicketId));
                if (!reader.IsDBNull(ticketIdOrdinal))
                {
                    this.TicketId = reader.GetInt32(ticketIdOrdinal);
                }

                var messageTrackingIdOrdinal = reader.GetOrdinal(nameof(this.MessageTrackingId));
                if (!reader.IsDBNull(messageTrackingIdOrdinal))
                {
                    this.MessageTrackingId = reader.GetString(messageTrackingIdOrdinal);
                }

                var remoteCitationIdOrdinal = reader.GetOrdinal(nameof(this.RemoteCitationId));
                if (!reader.IsDBNull(remoteCitationIdOrdinal))
                {
                    this.RemoteCitationId = reader.GetString(remoteCitationIdOrdinal);
                }

                var requestDetailsJsonOrdinal = reader.GetOrdinal(nameof(this.RequestDetailsJson));
                if (!reader.IsDBNull(requestDetailsJsonOrdinal))
                {
                    this.RequestDetailsJson = reader.GetString(requestDetailsJsonOrdinal);
                }
            }
        }
    }
}
