/*
 * Holds one e-charging response row: a status code, a description, a message id and a response
 * date. Its citation statuses and service messages hang off it in two lists. InitializeFromReader
 * fills only the scalar columns and guards every one except the identity against NULL. It never
 * populates the two child lists.
 */
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer
{
    public class EChargingResponse : DatabaseObject<EChargingResponse>
    {
        [DatabaseColumn("1.0"), DatabaseIdentityColumn]
        public int EChargingResponseId { get; set; }

        /// <summary>
        /// Declared non-nullable but without an initializer, so it remains null when the column is
        /// NULL. The same holds for StatusDescription and MessageId.
        /// </summary>
        [DatabaseColumn("1.0")]
        public string StatusCode { get; set; }

        [DatabaseColumn("1.0")]
        public string StatusDescription { get; set; }

        [DatabaseColumn("1.0")]
        public string MessageId { get; set; }

        [DatabaseColumn("1.0")]
        public DateTime ResponseDate { get; set; }

        /// <summary>
        /// Both lists start empty and are not filled by InitializeFromReader; a freshly loaded
        /// response has zero children until something adds them.
        /// </summary>
        public List<EChargingCitationStatus> EChargingCitationStatuses { get; set; } = new();

        public List<EChargingServiceMessage> EChargingServiceMessages { get; set; } = new();

        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException($"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                EChargingResponseId = reader.GetInt32(reader.GetOrdinal("EChargingResponseId"));

                int ord = reader.GetOrdinal("StatusCode");
                if (!reader.IsDBNull(ord))
                {
                    StatusCode = reader.GetString(ord);
                }

                ord = reader.GetOrdinal("StatusDescription");
                if (!reader.IsDBNull(ord))
                {
                    StatusDescription = reader.GetString(ord);
                }

                ord = reader.GetOrdinal("MessageId");
                if (!reader.IsDBNull(ord))
                {
                    MessageId = reader.GetString(ord);
                }

                // If ResponseDate is NULL, the property keeps default(DateTime), which is
                // DateTime.MinValue. Otherwise the value is labelled UTC without conversion.
                ord = reader.GetOrdinal("ResponseDate");
                if (!reader.IsDBNull(ord))
                {
                    ResponseDate = DateTime.SpecifyKind(reader.GetDateTime(ord), DateTimeKind.Utc);
                }
            }
        }
    }
}
