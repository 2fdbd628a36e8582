/*
 * Holds one e-charging citation status row, filled from a SqlDataReader once the schema version
 * passes the minimum check. The row points to its parent response only through
 * EChargingResponseId. The EChargingResponse object property has no column attribute and is not
 * set by InitializeFromReader.
 */
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer
{
    public class EChargingCitationStatus : DatabaseObject<EChargingCitationStatus>
    {
        [DatabaseColumn("1.0")]
        public string? CourtCaseNumber { get; set; }

        [DatabaseColumn("1.0")]
        public int EChargingCitationId { get; set; }

        [DatabaseColumn("1.0"), DatabaseIdentityColumn]
        public int EChargingCitationStatusId { get; set; }

        /// <summary>
        /// Navigation property with no column attribute; it stays null after a reader load.
        /// </summary>
        public EChargingResponse? EChargingResponse { get; set; }

        [DatabaseColumn("1.0")]
        public int EChargingResponseId { get; set; }

        [DatabaseColumn("1.0")]
        public string? ErrorMessage { get; set; }

        [DatabaseColumn("1.0")]
        public string? Status { get; set; }

        /// <summary>
        /// Only EChargingCitationStatusId and EChargingCitationId are read unguarded, so a NULL in
        /// either throws. Each nullable string column left NULL stays null.
        /// </summary>
        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException($"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                EChargingCitationStatusId = reader.GetInt32(reader.GetOrdinal("EChargingCitationStatusId"));

                int ord = reader.GetOrdinal("EChargingResponseId");
                // EChargingResponseId is a non-nullable int, so a NULL here leaves it at 0 rather
                // than null.
                if (!reader.IsDBNull(ord))
                {
                    EChargingResponseId = reader.GetInt32(ord);
                }

                EChargingCitationId = reader.GetInt32(reader.GetOrdinal("EChargingCitationId"));

                ord = reader.GetOrdinal("Status");
                if (!reader.IsDBNull(ord))
                {
                    Status = reader.GetString(ord);
                }

                ord = reader.GetOrdinal("CourtCaseNumber");
                if (!reader.IsDBNull(ord))
                {
                    CourtCaseNumber = reader.GetString(ord);
                }

                ord = reader.GetOrdinal("ErrorMessage");
                if (!reader.IsDBNull(ord))
                {
                    ErrorMessage = reader.GetString(ord);
                }
            }
        }
    }
}
