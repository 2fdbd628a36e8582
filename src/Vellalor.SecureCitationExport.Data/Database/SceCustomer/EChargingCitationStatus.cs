/*
 * Maps one EChargingCitationStatus row, which ties an EChargingCitation by id to the
 * EChargingResponse it arrived in, together with its status text, court case number and error
 * message. InitializeFromReader fills the columns from the current reader row and rejects schemas
 * below MINIMUM_VERSION.
 */
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace Vellalor.SecureCitationExport.Data.Database.SceCustomer
{
    /// <summary>
    /// several status records can be associated to an EChargingCitation.  This aggregates the order 
    /// status from eCharging and combines them to status for SCE.
    /// </summary>
    public class EChargingCitationStatus :
        DatabaseObject<EChargingCitationStatus>
    {
        public const string TABLE_NAME = nameof(EChargingCitationStatus);

        [DatabaseColumn(MINIMUM_VERSION)]
        public string? CourtCaseNumber { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public int EChargingCitationId { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        [DatabaseIdentityColumn]
        public int EChargingCitationStatusId { get; set; }

        /// <summary>
        /// Navigation object with no DatabaseColumn attribute; InitializeFromReader leaves it null,
        /// and only EChargingResponseId holds the link.
        /// </summary>
        public EChargingResponse? EChargingResponse { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public int EChargingResponseId { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public string? ErrorMessage { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public string? Status { get; set; }

        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            // Any schema below MINIMUM_VERSION fails before a column is read.
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException(
                    $"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                // The identity column is read without a NULL check.
                this.EChargingCitationStatusId = reader.GetInt32(reader.GetOrdinal("EChargingCitationStatusId"));

                // One ordinal variable is reused for each nullable column. A NULL
                // EChargingResponseId leaves the int at 0, and a NULL Status, CourtCaseNumber or
                // ErrorMessage leaves that property null.
                int ordinal = reader.GetOrdinal("EChargingResponseId");
                if (!reader.IsDBNull(ordinal))
                {
                    this.EChargingResponseId = reader.GetInt32(ordinal);
                }
                // No NULL check here, so a NULL EChargingCitationId makes GetInt32 throw.
                this.EChargingCitationId = reader.GetInt32(reader.GetOrdinal("EChargingCitationId"));

                ordinal = reader.GetOrdinal("Status");
                if (!reader.IsDBNull(ordinal))
                {
                    this.Status = reader.GetString(ordinal);
                }

                ordinal = reader.GetOrdinal("CourtCaseNumber");
                if (!reader.IsDBNull(ordinal))
                {
                    this.CourtCaseNumber = reader.GetString(ordinal);
                }

                ordinal = reader.GetOrdinal("ErrorMessage");
                if (!reader.IsDBNull(ordinal))
                {
                    this.ErrorMessage = reader.GetString(ordinal);
                }
            }
        }
    }
}
