/*
 * Maps one EChargingResponse row: the status code, description, message id and response time of
 * one reply. It also holds in memory the EChargingCitationStatus and EChargingServiceMessage
 * records that belong to that reply. InitializeFromReader fills only the scalar columns from the
 * current reader row; the two lists start empty and are not filled here.
 */
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExport.Data.Database.SceCustomer
{
    /// <summary>
    /// the result of comunicating to eCharging about citations, one response links to EChargingCitationStatus
    /// and EChargingServiceMessage that were recieved in the Response of the communication to eCharging. 
    /// </summary>
    public class EChargingResponse :
        DatabaseObject<EChargingResponse>
    {
        public const string TABLE_NAME = nameof(EChargingResponse);


        /// <summary>
        /// Parameterless constructor with an empty body; the list properties are already created by
        /// their initializers.
        /// </summary>
        public EChargingResponse()
        {

        }
        // core attributes
        [DatabaseColumn(MINIMUM_VERSION)]
        [DatabaseIdentityColumn]
        public int EChargingResponseId { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public string? StatusCode { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public string? StatusDescription { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public string? MessageId { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        public DateTime ResponseDate { get; set; }

        /// <summary>
        /// Neither list is a column. Both start as new empty lists, so they are never null unless a
        /// caller assigns null.
        /// </summary>
        public List<EChargingCitationStatus> EChargingCitationStatuses { get; set; } = new List<EChargingCitationStatus>();

        public List<EChargingServiceMessage> EChargingServiceMessages { get; set; } = new List<EChargingServiceMessage>();

        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            // Schemas below MINIMUM_VERSION fail before any column is read.
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException(
                    $"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                this.EChargingResponseId = reader.GetInt32(reader.GetOrdinal("EChargingResponseId"));
                // StatusCode, StatusDescription and MessageId stay null when their column is NULL.
                int statusCodeOrdinal = reader.GetOrdinal("StatusCode");
                if (!reader.IsDBNull(statusCodeOrdinal))
                {
                    this.StatusCode = reader.GetString(statusCodeOrdinal);
                }
                int statusDescriptionOrdinal = reader.GetOrdinal("StatusDescription");
                if (!reader.IsDBNull(statusDescriptionOrdinal))
                {
                    this.StatusDescription = reader.GetString(statusDescriptionOrdinal);
                }
                int messageIdOrdinal = reader.GetOrdinal("MessageId");
                if (!reader.IsDBNull(messageIdOrdinal))
                {
                    this.MessageId = reader.GetString(messageIdOrdinal);
                }
                // A NULL ResponseDate leaves default(DateTime), which is DateTime.MinValue with
                // Kind Unspecified. Otherwise the value is relabelled as UTC without shifting its
                // clock time.
                int responseDateOrdinal = reader.GetOrdinal("ResponseDate");
                if (!reader.IsDBNull(responseDateOrdinal))
                {
                    this.ResponseDate = DateTime.SpecifyKind(
                        reader.GetDateTime(responseDateOrdinal),
                        DateTimeKind.Utc);
                }
            }
        }
    }
}
