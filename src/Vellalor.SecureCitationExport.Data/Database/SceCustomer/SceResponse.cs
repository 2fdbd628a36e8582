/*
 * Maps one response row, a table tagged for schema 1.2 only, to an object holding its tracking
 * ids, response date and raw JSON details. InitializeFromReader refuses any schema below 1.2. It
 * then reads the id directly and the other four columns with NULL checks, leaving each null when
 * its column is NULL.
 */
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExport.Data.Database.SceCustomer
{
    public class SceResponse : DatabaseObject<SceResponse>
    {
        public const string TABLE_NAME = nameof(SceResponse);
        /// <summary>
        /// These column names are exposed as constants through nameof, so they always equal the
        /// property names read below.
        /// </summary>
        public const string MESSAGE_TRACKING_ID_NAME = nameof(MessageTrackingId);
        public const string REMOTE_CITATION_ID_NAME = nameof(RemoteCitationId);
        public const string RESPONSE_DATE_NAME = nameof(ResponseDate);

        [DatabaseColumn("1.2")]
        [DatabaseIdentityColumn]
        public int SceResponseId { get; set; }

        /// <summary>
        /// The type is nullable, so a NULL column stays null rather than becoming
        /// DateTime.MinValue.
        /// </summary>
        [DatabaseColumn("1.2")]
        public DateTime? ResponseDate { get; set; }

        [DatabaseColumn("1.2")]
        public string MessageTrackingId { get; set; }

        [DatabaseColumn("1.2")]
        public string RemoteCitationId { get; set; }

        [DatabaseColumn("1.2")]
        public string ResponseDetailsJson { get; set; }

        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            if (schemaVersion < new Version("1.2"))
            {
                throw new NotSupportedException($"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version("1.2"))
            {
                this.SceResponseId = reader.GetInt32(reader.GetOrdinal(nameof(this.SceResponseId)));

                var responseDateOrdinal = reader.GetOrdinal(nameof(this.ResponseDate));
                if (!reader.IsDBNull(responseDateOrdinal))
                {
                    // Unlike the request and status dates, this value is stored as read, without
                    // DateTime.SpecifyKind, so its Kind stays as the reader returns it.
                    this.ResponseDate = reader.GetDateTime(responseDateOrdinal);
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

                var responseDetailsJsonOrdinal = reader.GetOrdinal(nameof(this.ResponseDetailsJson));
                if (!reader.IsDBNull(responseDetailsJsonOrdinal))
                {
                    this.ResponseDetailsJson = reader.GetString(responseDetailsJsonOrdinal);
                }
            }
        }
    }
}
