/*
 * Holds one request envelope row: its schema and category, event name and qualifier, submitting
 * and requesting entities, user, and routing and correlation identifiers. InitializeFromReader
 * fills it from a SqlDataReader after rejecting schemas below the minimum. Most string columns are
 * required and read directly. EventName, RequestEntityApplicationVersion, WsaMessageId and
 * BcaCorrelationId are read only when non-NULL and stay null otherwise.
 */
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer
{
    public class SceRequest : DatabaseObject<SceRequest>
    {
        [DatabaseColumn("1.0")]
        public string? BcaCorrelationId { get; set; }

        [DatabaseColumn("1.0")]
        public string? EventName { get; set; }

        [DatabaseColumn("1.0")]
        public string EventQualifier { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string RequestCategory { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public DateTime RequestCreatedDateTime { get; set; }

        [DatabaseColumn("1.0")]
        public string RequestEntityDeviceId { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string RequestEntityName { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string RequestEntityOri { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string? RequestEntityApplicationVersion { get; set; }

        [DatabaseColumn("1.0")]
        public string RequestUserId { get; set; } = string.Empty;

        /// <summary>
        /// This string comes from the row's own column; it is separate from the schemaVersion
        /// argument that decides which columns InitializeFromReader reads.
        /// </summary>
        [DatabaseColumn("1.0")]
        public string SchemaVersion { get; set; } = string.Empty;

        [DatabaseColumn("1.0"), DatabaseIdentityColumn]
        public int SceRequestId { get; set; }

        [DatabaseColumn("1.0")]
        public string SubmittingEntityDeviceId { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string SubmittingEntityOri { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string? WsaMessageId { get; set; }

        [DatabaseColumn("1.0")]
        public string WsaRoutingInfoAction { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string WsaRoutingInfoTo { get; set; } = string.Empty;

        /// <summary>
        /// Columns are read by name, so their order in the result set does not matter. Any
        /// unguarded column that is NULL throws, and so does a missing column. The nullable
        /// properties keep null when their column is NULL. The non-nullable string properties that
        /// aren't read on NULL would keep string.Empty, but all of them are read unguarded here.
        /// </summary>
        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException($"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                SceRequestId = reader.GetInt32(reader.GetOrdinal("SceRequestId"));
                SchemaVersion = reader.GetString(reader.GetOrdinal("SchemaVersion"));
                RequestCategory = reader.GetString(reader.GetOrdinal("RequestCategory"));
                
                // EventName is optional, unlike EventQualifier below, which must be present.
                var ord = reader.GetOrdinal("EventName");
                if (!reader.IsDBNull(ord))
                {
                    EventName = reader.GetString(ord);
                }

                EventQualifier = reader.GetString(reader.GetOrdinal("EventQualifier"));
                SubmittingEntityOri = reader.GetString(reader.GetOrdinal("SubmittingEntityOri"));
                SubmittingEntityDeviceId = reader.GetString(reader.GetOrdinal("SubmittingEntityDeviceId"));
                // The creation time is labelled UTC without any shift of its value.
                RequestCreatedDateTime = DateTime.SpecifyKind(reader.GetDateTime(reader.GetOrdinal("RequestCreatedDateTime")), DateTimeKind.Utc);
                RequestEntityName = reader.GetString(reader.GetOrdinal("RequestEntityName"));
                RequestEntityOri = reader.GetString(reader.GetOrdinal("RequestEntityOri"));
                RequestEntityDeviceId = reader.GetString(reader.GetOrdinal("RequestEntityDeviceId"));

                // The application version is optional; a NULL leaves the property null.
                ord = reader.GetOrdinal("RequestEntityApplicationVersion");
                if (!reader.IsDBNull(ord))
                {
                    RequestEntityApplicationVersion = reader.GetString(ord);
                }

                RequestUserId = reader.GetString(reader.GetOrdinal("RequestUserId"));
                WsaRoutingInfoTo = reader.GetString(reader.GetOrdinal("WsaRoutingInfoTo"));
                WsaRoutingInfoAction = reader.GetString(reader.GetOrdinal("WsaRoutingInfoAction"));

                // WsaMessageId and BcaCorrelationId are optional identifiers; each stays null when
                // its column is NULL.
                ord = reader.GetOrdinal("WsaMessageId");
                if (!reader.IsDBNull(ord))
                {
                    WsaMessageId = reader.GetString(ord);
                }

                ord = reader.GetOrdinal("BcaCorrelationId");
                if (!reader.IsDBNull(ord))
                {
                    BcaCorrelationId = reader.GetString(ord);
                }
            }
        }
    }
}
