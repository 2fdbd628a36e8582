using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Vellalor.SecureCitationExportAPI.Models.Database
{
    /// <summary>
    /// Represents the database connections and transactions for the SCE Customer database.
    /// </summary>
    public class SceCustomerDatabase : MetadataDatabase
    {
        private const string LOG_SCOPE = "SCE Customer Database ({CustomerName})";
        public const string OBJECT_BCA_VERSION_NAME = "BcaVersion";

        /// <summary>
        /// Dictionary mapping BCA status names to BcaStatusType enum values.
        /// This is used for BCA schema version 1.0.
        /// </summary>
        public Dictionary<String, BcaStatusType> BcaStatusTypeDictionary_V1_0 { get; } = new Dictionary<String, BcaStatusType>(StringComparer.OrdinalIgnoreCase)
        {
            { "Assigned to Prosecuting Authority", BcaStatusType.Pending },
            { "Assigned to Law Enforcement", BcaStatusType.Pending },
            { "Signed by Prosecuting Authority", BcaStatusType.Pending },
            { "Signed by Law Enforcement", BcaStatusType.Pending },
            { "Signed by Judge", BcaStatusType.Pending },
            { "Assigned to Court", BcaStatusType.Pending },
            { "Assigned to Judge", BcaStatusType.Pending },
            { "Filed with Courts", BcaStatusType.Pending },
            { "Submitted to MNCIS", BcaStatusType.Pending },
            { "Submitted to BCA", BcaStatusType.Pending },
            { "Rejected by Law Enforcement", BcaStatusType.RejectedByBca },
            { "Rejected by Judge", BcaStatusType.RejectedByBca },
            { "Rejected by MNCIS", BcaStatusType.RejectedByMncis },
            { "Accepted by MNCIS", BcaStatusType.AcceptedByMncis },
            { "Archived", BcaStatusType.Unknown },
            { "Deleted", BcaStatusType.Deleted }
        };

        /// <summary>
        /// Keys are phrases searched for inside longer error messages, not full matches. Unlike the
        /// status dictionary, its comparer is not used by that search.
        /// </summary>
        public Dictionary<String, BcaStatusType> BcaErrorMessageStatusDictionary_V1_0 { get; } = new Dictionary<String, BcaStatusType>(StringComparer.OrdinalIgnoreCase)
        {
            { "Citation ID does not exist in eCharging", BcaStatusType.Deleted }
        };
        /// <summary>
        /// The logger comes from the shared application factory rather than dependency injection,
        /// so this class can be created with only a connection string.
        /// </summary>
        private readonly ILogger _logger = Utilities.ApplicationLogging.Factory.CreateLogger<SceCustomerDatabase>();
        private IList<ProcessStatus> _ProcessStatusCache;

        public SceCustomerDatabase(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Attempts to lazily load the process statuses from the database.
        /// If the process statuses are already cached, it will return the cached values.
        /// </summary>
        public IList<ProcessStatus> ProcessStatusCache
        {
            get
            {
                // The cache is filled on first use and kept for the life of this instance, so
                // status rows changed later in the database are not seen until a new instance is
                // made. The check-then-assign has no locking, so two threads may each load the
                // list.
                if (_ProcessStatusCache == null)
                {
                    _ProcessStatusCache = GetProcessStatuses();
                }
                return _ProcessStatusCache;
            }
        }

        /// <summary>
        /// Gets citations that are currently active, up to an optional maximum number of incidents.
        /// The citations will be fully populated with their related ProcessStatus.
        /// </summary>
        /// <param name="maxIncidents">The optional maximum number of unique IncidentIds to return</param>
        /// <returns>List<Citation></returns>
        public IList<Citation> GetActiveCitations(int? maxIncidents = null)
        {
            string sql;
            if (!maxIncidents.HasValue)
            {
                sql = "SELECT * FROM [Citation] WHERE [Active] = 1";
            }
            else
            {
                // With a limit, TOP picks the IncidentIds whose oldest active row was modified
                // first, one per incident, and the outer query returns the active rows of those
                // incidents.
                sql = "SELECT * FROM [Citation] WHERE [Active] = 1 AND [IncidentId] IN (SELECT TOP(@MaxQuantity) [IncidentId] FROM [Citation] WHERE [Active] = 1 GROUP BY [IncidentId] ORDER BY MIN([ModifiedDate]) ASC)";
            }

            using (SqlCommand sqlCommand = new SqlCommand(sql))
            {
                // The parameter is added even when the SQL has no @MaxQuantity; the unlimited
                // query simply ignores it.
                AddParameter(sqlCommand, "@MaxQuantity", maxIncidents);

                try
                {
                    var citations = SelectDatabaseObjects<Citation>(sqlCommand);

                    //We need to populate the ProcessStatus objects in the citations
                    foreach (var citation in citations)
                    {
                        // A citation whose ProcessStatusId matches no active status in the cache
                        // keeps a null ProcessStatus.
                        citation.ProcessStatus = ProcessStatusCache.FirstOrDefault(x => x.ProcessStatusId == citation.ProcessStatusId);
                    }

                    return citations;
                }
                catch (Exception)
                {
                    _logger.LogError("Error retrieving Citations from SCE Customer database.");
                    throw;
                }
            }
        }

        /// <summary>
        /// Retrieves citations by their incident IDs.
        /// The citations will be fully populated with their related ProcessStatus.
        /// </summary>
        /// <param name="incidentIds"></param>
        /// <returns></returns>
        public IList<Citation> GetCitationsByIncidentIds(List<int> incidentIds)
        {
            // An empty list returns early because "IN ()" is not valid SQL.
            if (incidentIds.Count < 1)
            {
                _logger.LogWarning("No IncidentIds provided to GetCitationsByIncidentIds. Returning empty list.");
                return new List<Citation>();
            }

            // The IN list is built from integers, so every value is a plain number; a list of 1, 2
            // and 3 gives "IN (1, 2, 3)".
            string sql = "SELECT * FROM [Citation] " +
                $"WHERE [IncidentId] IN ({string.Join(", ", incidentIds)})";

            using (SqlCommand sqlCommand = new SqlCommand(sql))
            {
                return GetCitationsInternal(sqlCommand);
            }
        }

        /// <summary>
        /// This is the core method to retrieve Citations.
        /// Caller is responsible for creating the SqlCommand, including the correct WHERE clause parameters.
        /// The citations will be fully populated with their related ProcessStatus.
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <returns></returns>
        private IList<Citation> GetCitationsInternal(SqlCommand sqlCommand)
        {            
            try
            {
                var citations = SelectDatabaseObjects<Citation>(sqlCommand);

                //We need to populate the ProcessStatus objects in the citations. Some of them may be null.
                foreach (var citation in citations)
                {
                    if (citation.ProcessStatusId.HasValue)
                    {
                        // A null ProcessStatusId is skipped and leaves ProcessStatus unset; an id
                        // with no active match also ends up null.
                        citation.ProcessStatus = ProcessStatusCache.FirstOrDefault(x => x.ProcessStatusId == citation.ProcessStatusId.Value);
                    }                    
                }

                return citations;
            }
            catch (Exception)
            {
                _logger.LogError("Error retrieving Citations from SCE Customer database.");
                throw;
            }
        }

        /// <summary>
        /// Gets the process statuses from the database.
        /// </summary>
        /// <returns></returns>
        private IList<ProcessStatus> GetProcessStatuses()
        {
            _logger.LogInformation("Building ProcessStatus cache...");

            // Only active statuses are cached, so lookups by id or BcaStatusType never see
            // inactive rows.
            string sql = "SELECT * FROM [ProcessStatus] WHERE [Active] = 1";

            using (SqlCommand sqlCommand = new SqlCommand(sql))
            {
                try
                {
                    return SelectDatabaseObjects<ProcessStatus>(sqlCommand);
                }
                catch (Exception)
                {
                    _logger.LogError("Error retrieving ProcessStatuses from SCE Customer database.");
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts the EChargingCitationStatuses into the database.
        /// The EChargingResponseId of each EChargingCitationStatus must already be set.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        private void InsertEChargingCitationStatuses(IList<EChargingCitationStatus> eChargingCitationStatuses, SqlConnection connection, SqlTransaction transaction)
        {
            //These are inserted separately because we need the new ID from the EChargingResponse insert

            var properties = EChargingCitationStatus.GetDatabaseColumns(SchemaVersion);
            // The identity column is left out of the insert; the database assigns it, and
            // ExecuteScalar reads back the new id.
            properties.Remove("EChargingCitationStatusId");
            string sql = GetInsertStringFromPropertyNames(properties, "EChargingCitationStatus", true);

            foreach (var item in eChargingCitationStatuses)
            {
                using (var command = new SqlCommand(sql, connection, transaction))
                {
                    AddParameter(command, "@EChargingResponseId", item.EChargingResponseId);
                    AddParameter(command, "@EChargingCitationId", item.EChargingCitationId);
                    AddParameter(command, "@Status", item.Status);
                    AddParameter(command, "@CourtCaseNumber", item.CourtCaseNumber);
                    AddParameter(command, "@ErrorMessage", item.ErrorMessage);

                    // The scalar is expected to be the new identity value returned by the
                    // generated insert statement.
                    var result = Convert.ToInt32(command.ExecuteScalar());
                    _logger.LogInformation("Successfully inserted EChargingCitationStatus with ID of '{recordId}'", result);
                }
            }
        }
        /// <summary>
        /// Inserts an EChargingResponse into the database.
        /// </summary>
        /// <param name="eChargingResponse"></param>
        public void InsertEChargingResponse(EChargingResponse eChargingResponse)
        {
            // The response and all of its children are written in one transaction.
            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                InsertEChargingResponse(eChargingResponse, connection, transaction);
            });
        }
        /// <summary>
        /// Inserts an EChargingResponse into the database.
        /// </summary>
        /// <param name="eChargingResponse"></param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        private void InsertEChargingResponse(EChargingResponse eChargingResponse, SqlConnection connection, SqlTransaction transaction)
        {
            var properties = EChargingResponse.GetDatabaseColumns(SchemaVersion);
            // The key is dropped so the database generates it; the returned id is then copied into
            // the child rows.
            properties.Remove("EChargingResponseId");
            string sql = GetInsertStringFromPropertyNames(properties, "EChargingResponse", true);

            using (var command = new SqlCommand(sql, connection, transaction))
            {
                AddParameter(command, "@StatusCode", eChargingResponse.StatusCode);
                AddParameter(command, "@StatusDescription", eChargingResponse.StatusDescription);
                AddParameter(command, "@MessageId", eChargingResponse.MessageId);
                AddParameter(command, "@ResponseDate", eChargingResponse.ResponseDate);
                var result = Convert.ToInt32(command.ExecuteScalar());
                _logger.LogInformation("Successfully inserted EChargingResponse with ID of {recordId} and a Message ID of '{messageId}'"
                    , result, eChargingResponse.MessageId);

                //Now we need to insert the EChargingCitationStatus and EChargingServiceMessage records that belong to this EChargingResponse
                foreach (var item in eChargingResponse.EChargingCitationStatuses)
                {
                    // Children must receive the parent id before they are inserted, because their
                    // inserts bind EChargingResponseId from each item.
                    item.EChargingResponseId = result;
                }
                foreach (var item in eChargingResponse.EChargingServiceMessages)
                {
                    item.EChargingResponseId = result;
                }

                // Empty child lists are skipped so no insert SQL is built for them. All inserts
                // share one transaction, so a failure in any child undoes the parent row as well.
                if (eChargingResponse.EChargingCitationStatuses.Count > 0)
                {
                    InsertEChargingCitationStatuses(eChargingResponse.EChargingCitationStatuses, connection, transaction);
                }
                if (eChargingResponse.EChargingServiceMessages.Count > 0)
                {
                    InsertEChargingServiceMessages(eChargingResponse.EChargingServiceMessages, connection, transaction);
                }
            }
        }

        /// <summary>
        /// Inserts the EChargingServiceMessages into the database.
        /// The EChargingResponseId of each EChargingServiceMessage must already be set.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        private void InsertEChargingServiceMessages(IList<EChargingServiceMessage> eChargingServiceMessages, SqlConnection connection, SqlTransaction transaction)
        {
            //These are inserted separately because we need the new ID from the EChargingResponse insert

            List<string> properties = EChargingServiceMessage.GetDatabaseColumns(SchemaVersion);
            // The identity column is left for the database to assign.
            properties.Remove("EChargingServiceMessageId");
            string sql = GetInsertStringFromPropertyNames(properties, "EChargingServiceMessage", true);

            foreach (var item in eChargingServiceMessages)
            {
                using (var command = new SqlCommand(sql, connection, transaction))
                {
                    AddParameter(command, "@EChargingResponseId", item.EChargingResponseId);
                    AddParameter(command, "@MessageLevel", item.MessageLevel);
                    AddParameter(command, "@FieldIndex", item.FieldIndex);
                    AddParameter(command, "@Field", item.Field);
                    AddParameter(command, "@Text", item.Text);
                    AddParameter(command, "@Code", item.Code);

                    var result = Convert.ToInt32(command.ExecuteScalar());
                    _logger.LogInformation("Successfully inserted EChargingServiceMessage with ID of '{recordId}'", result);
                }
            }
        }

        /// <summary>
        /// Inserts or updates a Citation in the database.
        /// If no Citation with the same IncidentId and TicketId exists, it will be inserted as a new Citation.
        /// Otherwise, it will be updated to match the propertie values of the provided object.
        /// </summary>
        /// <param name="citation"></param>
        private void InsertOrUpdateCitation(Citation citation, SqlConnection connection, SqlTransaction transaction)
        {
            var properties = Citation.GetDatabaseColumns(SchemaVersion);
            properties.Remove("CitationId");
            StringBuilder sb = new StringBuilder();
            // Citations are matched on the pair IncidentId and TicketId; an update changes only
            // the listed columns and never the matching keys.
            sb.AppendLine("IF NOT EXISTS (SELECT [CitationId] FROM [Citation] WHERE [IncidentId] = @IncidentId AND [TicketId] = @TicketId) ");
            sb.AppendLine("BEGIN");
            // false is passed here, so the insert is built for embedding in the IF block.
            sb.Append(GetInsertStringFromPropertyNames(properties, "Citation", false));
            sb.AppendLine("END");
            sb.AppendLine("ELSE");
            sb.AppendLine("BEGIN");
            sb.AppendLine("UPDATE [Citation] ");
            sb.AppendLine("SET [CitationNumber] = @CitationNumber, ");
            sb.AppendLine("[BcaChargingId] = @BcaChargingId, ");
            sb.AppendLine("[ProcessStatusId] = @ProcessStatusId, ");
            // LastErrorMessage exists only from schema version 1.1 on; the SET clause and its
            // parameter must be added under the same check or the command fails on a missing
            // column or parameter.
            if (SchemaVersion >= new Version("1.1"))
            {
                sb.AppendLine("[LastErrorMessage] = @LastErrorMessage, ");
            }
            sb.AppendLine("[IsSynced] = @IsSynced, ");
            sb.AppendLine("[ModifiedDate] = @ModifiedDate, ");
            sb.AppendLine("[Active] = @Active ");
            sb.AppendLine("WHERE [IncidentId] = @IncidentId AND [TicketId] = @TicketId");
            sb.AppendLine("END");

            using (var command = new SqlCommand(sb.ToString(), connection, transaction))
            {
                AddParameter(command, "@TicketId", citation.TicketId);
                AddParameter(command, "@IncidentId", citation.IncidentId);
                AddParameter(command, "@CitationNumber", citation.CitationNumber);
                AddParameter(command, "@BcaChargingId", citation.BcaChargingId);
                AddParameter(command, "@ProcessStatusId", citation.ProcessStatusId);
                // Must match the version check that adds LastErrorMessage to the SET clause.
                if (SchemaVersion >= new Version("1.1"))
                {
                    AddParameter(command, "@LastErrorMessage", citation.LastErrorMessage);
                }
                AddParameter(command, "@IsSynced", citation.IsSynced);
                AddParameter(command, "@ModifiedDate", citation.ModifiedDate);
                AddParameter(command, "@Active", citation.Active);
                command.ExecuteNonQuery();
                _logger.LogInformation("Successfully inserted or updated Citation with IncidentId of '{incidentId}', TicketId of '{ticketId}', and BcaChargingId of '{bcaChargingId}'", citation.IncidentId, citation.TicketId, citation.BcaChargingId);
            }
        }

        /// <summary>
        /// Inserts or updates a list of citations.
        /// All citations will be inserted or updated as part of the same transaction.
        /// </summary>
        /// <param name="citations"></param>
        public void InsertOrUpdateCitations(IList<Citation> citations)
        {
            // Every citation in the list is written in one transaction, so one failure leaves none
            // of them saved.
            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                foreach (var item in citations)
                {
                    InsertOrUpdateCitation(item, connection, transaction);
                }
            });
        }
        /// <summary>
        /// Inserts a new SceRequest into the database from the SCE API.
        /// </summary>
        /// <param name="header"></param>
        /// <param name="bcaCorrelationId"></param>
        public void InsertSceRequest(BCAServices.Header header, string bcaCorrelationId = null)
        {
            // Only the first WSA routing entry is stored, so RoutingInfo must hold at least one
            // item; an empty array throws here.
            InsertSceRequest(new SceRequest()
            {   //Map the SCE header to the SceRequest object
                SchemaVersion = header.schemaVersion,
                RequestCategory = header.RequestCategory.ToString(),
                EventName = header.EventName,
                EventQualifier = header.EventQualifier.ToString(),
                SubmittingEntityOri = header.SubmittingEntityORI,
                SubmittingEntityDeviceId = header.SubmittingEntityDeviceID,
                RequestCreatedDateTime = header.RequestDetails.RequestCreatedDateTime,
                RequestEntityName = header.RequestDetails.RequestEntityName,
                RequestEntityOri = header.RequestDetails.RequestEntityORI,
                RequestEntityDeviceId = header.RequestDetails.RequestEntityDeviceID,
                RequestEntityApplicationVersion = header.RequestDetails.RequestEntityApplicationVersion,
                RequestUserId = header.RequestDetails.RequestUserID,
                WsaRoutingInfoTo = header.WSA.RoutingInfo[0].To.Value,
                WsaRoutingInfoAction = header.WSA.RoutingInfo[0].Action.Value,
                WsaMessageId = header.WSA.MessageID.Value,
                BcaCorrelationId = bcaCorrelationId
            });

        }

        /// <summary>
        /// Inserts a new SceRequest into the database from the SCE API.
        /// </summary>
        /// <param name="sceRequest"></param>
        public void InsertSceRequest(SceRequest sceRequest)
        {
            // A single request insert is still run through the transactional helper so it follows
            // the same connection and commit handling.
            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                InsertSceRequest(sceRequest, connection, transaction);
            });
        }

        /// <summary>
        /// Inserts a new SceRequest into the database from the SCE API.
        /// </summary>
        /// <param name="sceRequest"></param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        private void InsertSceRequest(SceRequest sceRequest, SqlConnection connection, SqlTransaction transaction)
        {
            var properties = SceRequest.GetDatabaseColumns(SchemaVersion);
            // The key column is left for the database to assign.
            properties.Remove("SceRequestId");
            string sql = GetInsertStringFromPropertyNames(properties, "SceRequest", true);

            using (var command = new SqlCommand(sql, connection, transaction))
            {
                AddParameter(command, "@SchemaVersion", sceRequest.SchemaVersion);
                AddParameter(command, "@RequestCategory", sceRequest.RequestCategory);
                AddParameter(command, "@EventName", sceRequest.EventName);
                AddParameter(command, "@EventQualifier", sceRequest.EventQualifier);
                AddParameter(command, "@SubmittingEntityOri", sceRequest.SubmittingEntityOri);
                AddParameter(command, "@SubmittingEntityDeviceId", sceRequest.SubmittingEntityDeviceId);
                AddParameter(command, "@RequestCreatedDateTime", sceRequest.RequestCreatedDateTime);
                AddParameter(command, "@RequestEntityName", sceRequest.RequestEntityName);
                AddParameter(command, "@RequestEntityOri", sceRequest.RequestEntityOri);
                AddParameter(command, "@RequestEntityDeviceId", sceRequest.RequestEntityDeviceId);
                AddParameter(command, "@RequestEntityApplicationVersion", sceRequest.RequestEntityApplicationVersion);
                AddParameter(command, "@RequestUserId", sceRequest.RequestUserId);
                AddParameter(command, "@WsaRoutingInfoTo", sceRequest.WsaRoutingInfoTo);
                AddParameter(command, "@WsaRoutingInfoAction", sceRequest.WsaRoutingInfoAction);
                AddParameter(command, "@WsaMessageId", sceRequest.WsaMessageId);
                AddParameter(command, "@BcaCorrelationId", sceRequest.BcaCorrelationId);
                var result = Convert.ToInt32(command.ExecuteScalar());
                _logger.LogInformation("Successfully inserted SceRequest with ID of {recordId} and a Message ID of '{messageId}'", result, sceRequest.WsaMessageId);
            }
        }

        /// <summary>
        /// Lookup the ProcessStatus based on the BCA status string.
        /// All of these should be in the cache.
        /// If a ProcessStatus is not found for a given BCA status, an exception will be thrown.
        /// </summary>
        /// <param name="bcaStatus"></param>
        /// <returns>Matching ProcessStatus</returns>
        /// <exception cref="Exception"></exception>
        public ProcessStatus LookupProcessStatusByBcaStatus(string bcaStatus)
        {
            // A status text missing from the dictionary falls back to Unknown, so the cache must
            // hold an Unknown row or the lookup throws. "Archived" also maps to Unknown, as the table
            // says.
            BcaStatusType bcaStatusType = BcaStatusType.Unknown;

            //Store the BCA status type in the local variable
            if (BcaStatusTypeDictionary_V1_0.TryGetValue(bcaStatus, out var matchedStatusType))
            {
                bcaStatusType = matchedStatusType;                
            }
            //Now we can get the ProcessStatusId from the cache
            return ProcessStatusCache.FirstOrDefault(x => x.BcaStatusType == bcaStatusType)
                ?? throw new Exception($"ProcessStatus with BcaStatus of '{bcaStatusType}' not found in cache.");
        }

        /// <summary>
        /// Looks up the ProcessStatus based on the BCA error message.
        /// Not matter what gets the error, we need to parse the error message using a static dictionary.
        /// The error is returned by the BCA GetChargingStatus and GetCase methods.
        /// If a ProcessStatus is not found for a given BCA error message, an exception will be thrown.
        /// </summary>
        /// <param name="bcaErrorMessage"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public ProcessStatus LookupProcessStatusByBcaErrorMessage(string bcaErrorMessage)
        {
            // Defaults to Unknown when no known phrase is found in the message.
            BcaStatusType bcaStatusType = BcaStatusType.Unknown;

            try
            {
                // Matching is by substring: any message that contains a key, with the same case
                // since Contains is ordinal here, maps to that key's status. When several keys
                // match, the first in enumeration order wins.
                if (BcaErrorMessageStatusDictionary_V1_0.Any(x => bcaErrorMessage.Contains(x.Key)))
                {
                    var errorMessageStatus = BcaErrorMessageStatusDictionary_V1_0.First(x => bcaErrorMessage.Contains(x.Key));
                    bcaStatusType = errorMessageStatus.Value;
                }
            }
            catch (ArgumentNullException)
            {
                // A null message makes Contains throw ArgumentNullException; that case is logged
                // and rethrown to the caller.
                _logger.LogError("Could not lookup ProcessStatus from BcaErrorMessageDictionary due to unexpected null values.");
                throw;
            }
            catch (InvalidOperationException ex)
            {
                // If First finds nothing after Any said there was a match, the status falls back
                // to Unknown rather than failing the lookup.
                _logger.LogWarning(ex, "BcaErrorMessageStatusDictionary indicated that an error was in the dictionary but then could not find it subsequently. See Exception for more details.");
                bcaStatusType = BcaStatusType.Unknown;
            }
            
            //Now we can get the ProcessStatusId from the cache
            return ProcessStatusCache.FirstOrDefault(x => x.BcaStatusType == bcaStatusType)
                    ?? throw new Exception($"ProcessStatus with BcaStatus of '{bcaStatusType}' not found in cache.");            
        }
    }
}
