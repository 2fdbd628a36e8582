/*
 * Reads and writes citation, process-status, request, response and e-charging rows in a SQL Server
 * database, using helpers inherited from MetadataDatabase and shaping each statement to the
 * database's SchemaVersion. Read methods build a SqlCommand and pass it to SelectDatabaseObjects.
 * Citation reads then attach ProcessStatus objects from a lazily built, cached collection of the
 * whole ProcessStatus table. The paged readers run a page query and a COUNT query that share one
 * WHERE clause and one parameter helper. Public write methods run inside
 * ExecuteTransactionalNonQuery, which hands a connection and transaction to private overloads so
 * that parent and child rows go through the same pair, and ProcessStatus writes drop the cached
 * collection.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Vellalor.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Vellalor.SecureCitationExport.Data.Database.SceCustomer;

namespace Vellalor.SecureCitationExport.Data.Database
{
    /// <summary>
    /// Data access for one customer database, built on the connection string given to
    /// MetadataDatabase; the base class also supplies SchemaVersion, which most methods compare
    /// against Schema_V1_2 to pick columns, parameters and log messages.
    /// </summary>
    public class SceCustomerDatabase : MetadataDatabase
    {
        private const string LOG_SCOPE = "SCE Customer Database ({CustomerName})";

        private readonly Microsoft.Extensions.Logging.ILogger _logger = ApplicationLogging.Factory.CreateLogger<SceCustomerDatabase>();

        public const string OBJECT_BCA_VERSION_NAME = "BcaVersion";
        /// <summary>
        /// Threshold between the two column layouts used here: below 1.2 the legacy columns are
        /// used, at 1.2 or above the newer ones, and several methods throw or do nothing below it.
        /// </summary>
        public static Version Schema_V1_2 = new Version("1.2");

        public SceCustomerDatabase(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Cache behind ProcessStatusCollection; null means "not loaded yet" and is reset by
        /// InsertProcessStatus and UpdateProcessStatus so the next read reloads the table.
        /// </summary>
        private ProcessStatusCollection? _ProcessStatusCollection;
        /// <summary>
        /// Loads every ProcessStatus row on first access and reuses the result until a
        /// ProcessStatus write clears it; citation reads use it to look statuses up by id instead
        /// of joining.
        /// </summary>
        public ProcessStatusCollection ProcessStatusCollection
        {
            get
            {
                // Computed on every access but only used when the collection is built, so the
                // legacy flag reflects the schema version at load time.
                bool legacyMode = SchemaVersion < Schema_V1_2;

                if (_ProcessStatusCollection == null) 
                { 
                    _ProcessStatusCollection = new ProcessStatusCollection(GetProcessStatuses(), legacyMode); 
                }

                return _ProcessStatusCollection;
            }
        }

        /// <summary>
        /// Shared by all citation readers: runs the given command, then fills each citation's
        /// ProcessStatus from the cached collection; the first citation with an id triggers the
        /// table load if the cache is empty.
        /// </summary>
        private IList<Citation> GetCitationsInternal(SqlCommand sqlCommand)
        {
            IList<Citation> citations;

            try
            {
                // The command carries no connection here; SelectDatabaseObjects from the base
                // class is what executes it.
                citations = SelectDatabaseObjects<Citation>(sqlCommand);

                // Get ProcessStatus object from dictionary and attach it to the Citation object
                foreach (Citation citation in citations)
                {
                    // Citations with a null ProcessStatusId keep a null ProcessStatus; only ids
                    // that have a value are looked up.
                    if (citation.ProcessStatusId.HasValue)
                        citation.ProcessStatus = ProcessStatusCollection[citation.ProcessStatusId.Value];
                }
            }
            catch (Exception)
            {
                // Logs without the exception object and rethrows with throw; so the caller still
                // gets the original stack trace.
                _logger.LogError("Error retrieving Citations from SCE Customer database.");

                throw;
            }

            return citations;
        }

        /// <summary>
        /// Returns every citation whose TicketId is in the list; the list is required to be
        /// non-null, since Count is read before anything else.
        /// </summary>
        public IList<Citation> GetCitationsByTicketIds(List<int> ticketIds)
        {
            // An empty list would produce "IN ()", which is invalid SQL, so it returns early with
            // an empty result and a warning.
            if (ticketIds.Count < 1)
            {
                _logger.LogWarning("No TicketIds provided to GetCitationsByTicketIds. Returning empty list.");
                return [];
            }

            // The ids are ints, so string.Join writes them as plain numbers into the IN list, for
            // example [4, 9, 12] becomes "IN (4, 9, 12)"; duplicates are written twice, but each
            // matching row is still returned once.
            string cmdText = $"SELECT * FROM [{Citation.TABLE_NAME}] " +
                $"WHERE [{Citation.TICKET_ID_NAME}] IN ({string.Join(", ", ticketIds)})";

            using (SqlCommand command = new SqlCommand(cmdText))
            {
                return GetCitationsInternal(command);
            }
        }

        /// <summary>
        /// Same pattern as GetCitationsByTicketIds, filtering on the incident id column instead; an
        /// empty list again returns an empty result without querying.
        /// </summary>
        public IList<Citation> GetCitationsByIncidentIds(List<int> incidentIds)
        {
            if (incidentIds.Count < 1)
            {
                _logger.LogWarning("No IncidentIds provided to GetCitationsByIncidentIds. Returning empty list.");
                return [];
            }

            string cmdText = $"SELECT * FROM [{Citation.TABLE_NAME}] " +
                $"WHERE [{Citation.INCIDENT_ID_NAME}] IN ({string.Join(", ", incidentIds)})";

            using (SqlCommand command = new SqlCommand(cmdText))
            {
                return GetCitationsInternal(command);
            }
        }

        /// <summary>
        /// Returns active citations, optionally limited to a number of incidents rather than rows.
        /// </summary>
        public IList<Citation> GetActiveCitations(int? maxIncidents = null)
        {
            // Without a limit, every active citation is returned. With a limit, the subquery
            // selects up to @MaxQuantity distinct incident ids, oldest modification first, and the
            // outer query then returns every active citation row with those incident ids. The
            // limit counts incidents, so the result can hold more rows than the limit.
            string cmdText = maxIncidents == null
                ? $"SELECT * FROM [{Citation.TABLE_NAME}] WHERE [{Citation.ACTIVE_COLUMN_NAME}] = 1"
                : $"SELECT * FROM [{Citation.TABLE_NAME}] WHERE [{Citation.ACTIVE_COLUMN_NAME}] = 1 AND [{Citation.INCIDENT_ID_NAME}] IN " +
                $"(SELECT TOP(@MaxQuantity) [{Citation.INCIDENT_ID_NAME}] FROM [{Citation.TABLE_NAME}] " +
                $"WHERE [{Citation.ACTIVE_COLUMN_NAME}] = 1 GROUP BY [{Citation.INCIDENT_ID_NAME}] ORDER BY MIN([{Citation.MODIFIED_DATE_COLUMN_NAME}]) ASC)";

            using (SqlCommand command = new SqlCommand(cmdText))
            {
                // Added in both cases; the unlimited query text never mentions @MaxQuantity, so
                // the value only matters when maxIncidents has a value.
                AddParameter(command, "@MaxQuantity", maxIncidents);

                return GetCitationsInternal(command);
            }
        }

        /// <summary>
        /// Returns one page of citations, newest ModifiedDate first, and sets count to the total
        /// number of rows matching the same filters, ignoring paging.
        /// </summary>
        public IList<Citation> GetPaginatedCitations(int pageNumber, int pageSize, int? incidentId, int? ticketId, string citationNumber, string remoteCitationId, DateTime? fromDate, DateTime? toDate, bool? active, out int count)
        {
            // pageNumber is zero-based: page 0 is the first page.
            if (pageNumber < 0)
                throw new ArgumentException("pageNumber must be 0 or greater.");

            if (pageSize < 1)
                throw new ArgumentException("pageSize must be 1 or greater.");

            // Equal dates pass; both bounds are inclusive in the filter below.
            if (fromDate.HasValue && toDate.HasValue && fromDate > toDate)
                throw new ArgumentException("fromDate cannot be greater than toDate.");

            // Rows to skip before the page starts; for example page 2 with pageSize 25 gives
            // offset 50, so rows 51 to 75 of the ordered result are returned.
            int offset = pageNumber * pageSize;

            List<string> filterClauses = new List<string>();

            if (incidentId.HasValue)
                filterClauses.Add($"[{Citation.INCIDENT_ID_NAME}] = @incidentId");

            if (ticketId.HasValue)
                filterClauses.Add($"[{Citation.TICKET_ID_NAME}] = @ticketId");

            // Null or empty strings add no clause; other text becomes a substring match through
            // the % wrapping in AddCitationFilterParameters, so "123" also matches "A1234", and
            // any % or _ inside the text keeps its LIKE meaning.
            if (!string.IsNullOrEmpty(citationNumber))
                filterClauses.Add($"[{Citation.CITATION_NUMBER_NAME}] LIKE @citationNumber");

            if (!string.IsNullOrEmpty(remoteCitationId))
                filterClauses.Add($"[{Citation.BCA_CHARGING_ID_NAME}] LIKE @remoteCitationId");

            if (fromDate.HasValue)
                filterClauses.Add($"[{Citation.MODIFIED_DATE_COLUMN_NAME}] >= @fromDate");

            if (toDate.HasValue)
                filterClauses.Add($"[{Citation.MODIFIED_DATE_COLUMN_NAME}] <= @toDate");

            if (active.HasValue)
                filterClauses.Add($"[{Citation.ACTIVE_COLUMN_NAME}] = @active");

            // With no filters the clause is empty and both queries cover the whole table; the
            // trailing space keeps it apart from ORDER BY.
            string filterWhereClause = filterClauses.Count > 0 ? "WHERE " + string.Join(" AND ", filterClauses) + " " : string.Empty;

            // OFFSET and FETCH need an ORDER BY, and ordering on ModifiedDate also keeps pages
            // stable between calls while that column is unchanged.
            string selectQuery = $"SELECT * FROM [{Citation.TABLE_NAME}] {filterWhereClause}" +
                $"ORDER BY [{Citation.MODIFIED_DATE_COLUMN_NAME}] DESC OFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY";

            // Local helper applied to both the page and the count command so each binds the same
            // filter values; it adds all seven parameters even when their clauses are absent from
            // the WHERE text.
            void AddCitationFilterParameters(SqlCommand sqlCommand)
            {
                AddParameter(sqlCommand, "@incidentId", incidentId);
                AddParameter(sqlCommand, "@ticketId", ticketId);
                // An empty citationNumber is not null, so it becomes "%%" here, but no clause was
                // added for it, so it filters nothing.
                AddParameter(sqlCommand, "@citationNumber", citationNumber == null ? DBNull.Value : "%" + citationNumber + "%");
                AddParameter(sqlCommand, "@remoteCitationId", remoteCitationId == null ? DBNull.Value : "%" + remoteCitationId + "%");
                AddParameter(sqlCommand, "@fromDate", fromDate);
                AddParameter(sqlCommand, "@toDate", toDate);
                AddParameter(sqlCommand, "@active", active);
            }

            using (SqlCommand selectCommand = new SqlCommand(selectQuery))
            {
                AddParameter(selectCommand, "@offset", offset);
                AddParameter(selectCommand, "@pageSize", pageSize);
                AddCitationFilterParameters(selectCommand);

                // Page rows are read before the count; a failure here is logged inside
                // GetCitationsInternal and leaves count unassigned because the exception
                // propagates.
                IList<Citation> result = GetCitationsInternal(selectCommand);

                // Reuses the exact filterWhereClause of the page query, so the count matches what
                // paging walks through.
                string countQuery = $"SELECT COUNT(*) FROM [{Citation.TABLE_NAME}] {filterWhereClause}";

                using (SqlCommand countCommand = new SqlCommand(countQuery))
                {
                    AddCitationFilterParameters(countCommand);

                    try
                    {
                        // count is only assigned on success; if this throws, the already-fetched
                        // page is discarded with the exception.
                        count = GetCountOfDatabaseObjectsByCommand(countCommand);
                    }
                    catch (Exception exception)
                    {
                        _logger.LogError(exception, "Error retrieving count of Citations from SCE Customer database.");

                        throw;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Returns one page of SceRequest rows, newest RequestCreatedDateTime first, plus the total
        /// matching count; the same validation, offset and shared-filter pattern as
        /// GetPaginatedCitations applies.
        /// </summary>
        public IList<SceRequest> GetPaginatedSceRequests(int pageNumber, int pageSize, int? incidentNumber, int? ticketNumber, string remoteCitationId, DateTime? fromDate, DateTime? toDate, out int count)
        {
            // Checked before argument validation, so on an older schema this throws
            // InvalidOperationException even when the arguments are also invalid.
            if (SchemaVersion < Schema_V1_2)
                throw new InvalidOperationException("GetPaginatedSceRequests requires Schema Version 1.2 or higher.");

            if (pageNumber < 0)
                throw new ArgumentException("pageNumber must be 0 or greater.");

            if (pageSize < 1)
                throw new ArgumentException("pageSize must be 1 or greater.");

            if (fromDate.HasValue && toDate.HasValue && fromDate > toDate)
                throw new ArgumentException("fromDate cannot be greater than toDate.");

            int offset = pageNumber * pageSize;

            List<string> filterClauses = new List<string>();
            if (incidentNumber.HasValue)
                filterClauses.Add($"[{SceRequest.INCIDENT_ID_NAME}] = @incidentNumber");

            if (ticketNumber.HasValue)
                filterClauses.Add($"[{SceRequest.TICKET_ID_NAME}] = @ticketNumber");

            // Substring match on the remote citation id column; empty or null text adds no clause.
            if (!string.IsNullOrEmpty(remoteCitationId))
                filterClauses.Add($"[{SceRequest.REMOTE_CITATION_ID_NAME}] LIKE @remoteCitationId");

            if (fromDate.HasValue)
                filterClauses.Add($"[{SceRequest.REQUEST_CREATED_DATETIME_NAME}] >= @fromDate");

            if (toDate.HasValue)
                filterClauses.Add($"[{SceRequest.REQUEST_CREATED_DATETIME_NAME}] <= @toDate");

            string filterWhereClause = filterClauses.Count > 0 ? "WHERE " + string.Join(" AND ", filterClauses) + " " : string.Empty;

            // Ordering on RequestCreatedDateTime matches the date range filter, so fromDate and
            // toDate bound the same column the pages are sorted on.
            string selectQuery = $"SELECT * FROM [{SceRequest.TABLE_NAME}] {filterWhereClause}" +
                $"ORDER BY [{SceRequest.REQUEST_CREATED_DATETIME_NAME}] DESC OFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY";

            // Binds all five filter parameters for both commands; incidentNumber and ticketNumber
            // are compared to the incident and ticket id columns.
            void AddSceRequestFilterParameters(SqlCommand sqlCommand)
            {
                AddParameter(sqlCommand, "@incidentNumber", incidentNumber);
                AddParameter(sqlCommand, "@ticketNumber", ticketNumber);
                AddParameter(sqlCommand, "@remoteCitationId", remoteCitationId == null ? DBNull.Value : "%" + remoteCitationId + "%");
                AddParameter(sqlCommand, "@fromDate", fromDate);
                AddParameter(sqlCommand, "@toDate", toDate);
            }

            using (SqlCommand selectCommand = new SqlCommand(selectQuery))
            {
                AddParameter(selectCommand, "@offset", offset);
                AddParameter(selectCommand, "@pageSize", pageSize);
                AddSceRequestFilterParameters(selectCommand);

                IList<SceRequest> result;
                try
                {
                    // SceRequest rows are returned as stored; unlike citations they get no
                    // ProcessStatus lookup.
                    result = SelectDatabaseObjects<SceRequest>(selectCommand);
                }
                catch (Exception)
                {
                    _logger.LogError("Error retrieving SceRequests from SCE Customer database.");

                    throw;
                }

                // Same WHERE text as the page query, so count reflects all matching requests
                // across pages.
                string countQuery = $"SELECT COUNT(*) FROM [{SceRequest.TABLE_NAME}] {filterWhereClause}";
                using (SqlCommand countCommand = new SqlCommand(countQuery))
                {
                    AddSceRequestFilterParameters(countCommand);
                    try
                    {
                        count = GetCountOfDatabaseObjectsByCommand(countCommand);
                    }
                    catch (Exception exception)
                    {
                        _logger.LogError(exception, "Error retrieving count of SceRequests from SCE Customer database.");

                        throw;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Returns one page of SceResponse rows, newest ResponseDate first, with the total matching
        /// count; it requires schema 1.2 and follows the same paging pattern as the other paged
        /// readers.
        /// </summary>
        public IList<SceResponse> GetPaginatedSceResponses(int pageNumber, int pageSize, string? messageTrackingId, string? remoteCitationId, DateTime? fromDate, DateTime? toDate, out int count)
        {
            if (SchemaVersion < Schema_V1_2)
                throw new InvalidOperationException("GetPaginatedSceResponses requires Schema Version 1.2 or higher.");

            if (pageNumber < 0)
                throw new ArgumentException("pageNumber must be 0 or greater.");

            if (pageSize < 1)
                throw new ArgumentException("pageSize must be 1 or greater.");

            if (fromDate.HasValue && toDate.HasValue && fromDate > toDate)
                throw new ArgumentException("fromDate cannot be greater than toDate.");

            int offset = pageNumber * pageSize;

            List<string> filterClauses = [];

            // messageTrackingId is matched as a substring through LIKE, not by equality, so a
            // partial id returns every response that contains it.
            if (!string.IsNullOrEmpty(messageTrackingId))
                filterClauses.Add($"[{SceResponse.MESSAGE_TRACKING_ID_NAME}] LIKE @messageTrackingId");

            if (!string.IsNullOrEmpty(remoteCitationId))
                filterClauses.Add($"[{SceResponse.REMOTE_CITATION_ID_NAME}] LIKE @remoteCitationId");

            if (fromDate.HasValue)
                filterClauses.Add($"[{SceResponse.RESPONSE_DATE_NAME}] >= @fromDate");

            if (toDate.HasValue)
                filterClauses.Add($"[{SceResponse.RESPONSE_DATE_NAME}] <= @toDate");

            string filterWhereClause = filterClauses.Count > 0 ? "WHERE " + string.Join(" AND ", filterClauses) + " " : string.Empty;

            // Dates filter and order on ResponseDate, so a date range selects a contiguous block
            // of the ordering.
            string selectQuery = $"SELECT * FROM [{SceResponse.TABLE_NAME}] {filterWhereClause}" +
                $"ORDER BY [{SceResponse.RESPONSE_DATE_NAME}] DESC OFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY";

            // Null strings are bound as DBNull; empty strings become "%%", which is harmless
            // because no clause was added for them.
            void AddSceResponseFilterParameters(SqlCommand sqlCommand)
            {
                AddParameter(sqlCommand, "@messageTrackingId", messageTrackingId == null ? DBNull.Value : "%" + messageTrackingId + "%");
                AddParameter(sqlCommand, "@remoteCitationId", remoteCitationId == null ? DBNull.Value : "%" + remoteCitationId + "%");
                AddParameter(sqlCommand, "@fromDate", fromDate);
                AddParameter(sqlCommand, "@toDate", toDate);
            }

            using (SqlCommand selectCommand = new SqlCommand(selectQuery))
            {
                AddParameter(selectCommand, "@offset", offset);
                AddParameter(selectCommand, "@pageSize", pageSize);
                AddSceResponseFilterParameters(selectCommand);

                IList<SceResponse> result;
                try
                {
                    result = SelectDatabaseObjects<SceResponse>(selectCommand);
                }
                catch (Exception)
                {
                    _logger.LogError("Error retrieving SceResponses from SCE Customer database.");

                    throw;
                }

                string countQuery = $"SELECT COUNT(*) FROM [{SceResponse.TABLE_NAME}] {filterWhereClause}";

                using (SqlCommand countCommand = new SqlCommand(countQuery))
                {
                    AddSceResponseFilterParameters(countCommand);

                    try
                    {
                        count = GetCountOfDatabaseObjectsByCommand(countCommand);
                    }
                    catch (Exception exception)
                    {
                        _logger.LogError(exception, "Error retrieving count of SceResponses from SCE Customer database.");

                        throw;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Reads the whole ProcessStatus table; only called when ProcessStatusCollection builds its
        /// cache.
        /// </summary>
        private IList<ProcessStatus> GetProcessStatuses()
        {
            _logger.LogInformation("Building ProcessStatus cache...");

            using (SqlCommand command = new SqlCommand("SELECT * FROM [ProcessStatus]"))
            {
                IList<ProcessStatus> processStatuses;

                try
                {
                    processStatuses = SelectDatabaseObjects<ProcessStatus>(command);
                }
                catch (Exception)
                {
                    _logger.LogError("Error retrieving ProcessStatuses from SCE Customer database.");

                    throw;
                }

                return processStatuses;
            }
        }

        /// <summary>
        /// Inserts one ProcessStatus inside a transaction and returns the new id; it stays 0 only
        /// if the delegate never assigns it.
        /// </summary>
        public int InsertProcessStatus(ProcessStatus processStatus)
        {
            int insertedProcessStatusId = 0;

            ExecuteTransactionalNonQuery((connection, transaction) => 
            {
                insertedProcessStatusId = InsertProcessStatus(processStatus, connection, transaction);
            });

            // Drops the cache only after the transactional call returns, so a failed insert leaves
            // the old collection in place.
            _ProcessStatusCollection = null;

            return insertedProcessStatusId;
        }

        /// <summary>
        /// Builds an INSERT from the schema's column list for ProcessStatus and binds the matching
        /// parameters; each name left in the list needs a parameter bound below, so adding a column
        /// means changing both places.
        /// </summary>
        private int InsertProcessStatus(
            ProcessStatus processStatus, 
            SqlConnection connection, 
            SqlTransaction transaction)
        {
            List<string> propertyNames = ProcessStatus.GetDatabaseColumns(SchemaVersion);
            // The identity column is generated by the database and must not be part of the INSERT.
            propertyNames.Remove(nameof(ProcessStatus.ProcessStatusId));

            // Below 1.2 the newer status columns are dropped, leaving the legacy pair that is
            // bound in the matching branch below.
            if (SchemaVersion < Schema_V1_2)
            {
                propertyNames.Remove(nameof(ProcessStatus.SceStatusType));
                propertyNames.Remove(nameof(ProcessStatus.SceStatusCategory));
                propertyNames.Remove(nameof(ProcessStatus.SourceStatus));
                propertyNames.Remove(nameof(ProcessStatus.PartnerStatus));
            }

            // At 1.2 or above the legacy pair is dropped instead; the two branches are exclusive,
            // so exactly one set survives.
            if (SchemaVersion >= Schema_V1_2)
            {
                propertyNames.Remove(nameof(ProcessStatus.DigiTicketParameterKey));
                propertyNames.Remove(nameof(ProcessStatus.BcaStatusType));
            }

            // The true flag yields a statement whose scalar result is read below as the new id.
            string commandText = GetInsertStringFromPropertyNames(propertyNames, ProcessStatus.TABLE_NAME, true);

            using (SqlCommand command = new SqlCommand(commandText, connection, transaction))
            {
                // These two branches mirror the column removals above; a parameter bound for a
                // removed column would not be referenced by the statement.
                if (SchemaVersion < Schema_V1_2)
                {
                    AddParameter(command, "@DigiTicketParameterKey", processStatus.DigiTicketParameterKey);
                    AddParameter(command, "@BcaStatusType", processStatus.BcaStatusType);
                }

                if (SchemaVersion >= Schema_V1_2)
                {
                    AddParameter(command, "@SceStatusType", processStatus.SceStatusType);
                    AddParameter(command, "@SceStatusCategory", processStatus.SceStatusCategory);
                    AddParameter(command, "@SourceStatus", processStatus.SourceStatus);
                    AddParameter(command, "@PartnerStatus", processStatus.PartnerStatus);
                }

                AddParameter(command, "@ModifiedDate", processStatus.ModifiedDate);
                AddParameter(command, "@Active", processStatus.Active);
                // ExecuteScalar returns the first column of the first row; Convert.ToInt32 turns
                // it into the id returned to the public overload.
                int recordId = Convert.ToInt32(command.ExecuteScalar());

                _logger.LogInformation(
                    "Successfully inserted ProcessStatus with ID of '{recordId}'",
                    recordId);

                return recordId;
            }
        }

        /// <summary>
        /// Updates one ProcessStatus by its identity inside a transaction, then clears the cache so
        /// later citation reads see the new values.
        /// </summary>
        public void UpdateProcessStatus(ProcessStatus processStatus)
        {
            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                UpdateProcessStatus(processStatus, connection, transaction); 
            });

            // Skipped when the update throws, including when no row matched, so the cache is only
            // cleared after a successful update.
            _ProcessStatusCollection = null;
        }

        /// <summary>
        /// Builds an UPDATE over the same schema-dependent column set as the insert, keyed on the
        /// entity's identity column.
        /// </summary>
        private void UpdateProcessStatus(
            ProcessStatus processStatus, 
            SqlConnection connection, 
            SqlTransaction transaction)
        {
            List<string> propertyNames = ProcessStatus.GetDatabaseColumns(SchemaVersion);
            propertyNames.Remove(nameof(ProcessStatus.ProcessStatusId));

            if (SchemaVersion < Schema_V1_2)
            {
                propertyNames.Remove(nameof(ProcessStatus.SceStatusType));
                propertyNames.Remove(nameof(ProcessStatus.SceStatusCategory));
                propertyNames.Remove(nameof(ProcessStatus.SourceStatus));
                propertyNames.Remove(nameof(ProcessStatus.PartnerStatus));
            }

            if (SchemaVersion >= Schema_V1_2)
            {
                propertyNames.Remove(nameof(ProcessStatus.DigiTicketParameterKey));
                propertyNames.Remove(nameof(ProcessStatus.BcaStatusType));
            }

            // The identity column name and value come from the entity itself, and the same name is
            // used for both the WHERE clause and its parameter.
            string identityColumnName = processStatus.GetIdentityColumnName();
            object identity = processStatus.GetIdentityValue();

            // For example, with an identity column named ProcessStatusId this yields "WHERE
            // ProcessStatusId = @ProcessStatusId", bound a few lines below.
            string whereClause = $"WHERE {identityColumnName} = @{identityColumnName}";
            string commandText = GetUpdateStringFromPropertyNames(propertyNames, ProcessStatus.TABLE_NAME, whereClause);

            using (SqlCommand command = new SqlCommand(commandText, connection, transaction))
            {
                if (SchemaVersion < Schema_V1_2)
                {
                    AddParameter(command, "@DigiTicketParameterKey", processStatus.DigiTicketParameterKey);
                    AddParameter(command, "@BcaStatusType", processStatus.BcaStatusType);
                }

                if (SchemaVersion >= Schema_V1_2)
                {
                    AddParameter(command, "@SceStatusType", processStatus.SceStatusType);
                    AddParameter(command, "@SceStatusCategory", processStatus.SceStatusCategory);
                    AddParameter(command, "@SourceStatus", processStatus.SourceStatus);
                    AddParameter(command, "@PartnerStatus", processStatus.PartnerStatus);
                }

                AddParameter(command, "@ModifiedDate", processStatus.ModifiedDate);
                AddParameter(command, "@Active", processStatus.Active);
                // Binds the key for the WHERE clause; it is the only parameter that does not
                // correspond to a SET column.
                AddParameter(command, "@" + identityColumnName, identity);

                // Affected-row count; zero means the identity matched no row, which is turned into
                // an exception instead of a silent no-op.
                int count = command.ExecuteNonQuery();

                if (count == 0)
                    throw new Exception($"No ProcessStatuses were updated for Process Status ID '{processStatus.ProcessStatusId}'");

                _logger.LogInformation(
                    "Successfully updated Process Status with ID of '{recordId}'",
                    processStatus.ProcessStatusId);
            }
        }

        /// <summary>
        /// Inserts each status row with one shared statement text and a fresh command per row;
        /// every row must already carry its parent EChargingResponseId.
        /// </summary>
        private void InsertEChargingCitationStatuses(
            IList<EChargingCitationStatus> eChargingCitationStatuses,
            SqlConnection connection,
            SqlTransaction transaction)
        {
            List<string> propertyNames = EChargingCitationStatus.GetDatabaseColumns(SchemaVersion);
            propertyNames.Remove(nameof(EChargingCitationStatus.EChargingCitationStatusId));

            // Statement text is built once outside the loop because the column set does not change
            // per row.
            string commandText = GetInsertStringFromPropertyNames(propertyNames, EChargingCitationStatus.TABLE_NAME, true);

            foreach (EChargingCitationStatus eChargingCitationStatus in eChargingCitationStatuses)
            {
                using (SqlCommand command = new SqlCommand(commandText, connection, transaction))
                {
                    AddParameter(command, "@EChargingResponseId", eChargingCitationStatus.EChargingResponseId);
                    AddParameter(command, "@EChargingCitationId", eChargingCitationStatus.EChargingCitationId);
                    AddParameter(command, "@Status", eChargingCitationStatus.Status);
                    AddParameter(command, "@CourtCaseNumber", eChargingCitationStatus.CourtCaseNumber);
                    AddParameter(command, "@ErrorMessage", eChargingCitationStatus.ErrorMessage);

                    // Each row's new id is read only for logging; it is not written back to the
                    // object.
                    int recordId = Convert.ToInt32(command.ExecuteScalar());

                    _logger.LogInformation("Successfully inserted EChargingCitationStatus with ID of '{recordId}'", recordId);
                }
            }
        }

        /// <summary>
        /// Inserts a response and all of its child rows through the one connection and transaction
        /// the base class passes in.
        /// </summary>
        public void InsertEChargingResponse(EChargingResponse eChargingResponse)
        {
            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                InsertEChargingResponse(eChargingResponse, connection, transaction); 
            });
        }

        /// <summary>
        /// Inserts the parent row first to get its id, stamps that id on every child, then inserts
        /// the children; the order matters because the children reference the parent id.
        /// </summary>
        private void InsertEChargingResponse(
            EChargingResponse eChargingResponse,
            SqlConnection connection,
            SqlTransaction transaction)
        {
            List<string> propertyNames = EChargingResponse.GetDatabaseColumns(SchemaVersion);
            propertyNames.Remove(nameof(EChargingResponse.EChargingResponseId));

            string commandText = GetInsertStringFromPropertyNames(propertyNames, EChargingResponse.TABLE_NAME, true);

            using (SqlCommand command = new SqlCommand(commandText, connection, transaction))
            {
                AddParameter(command, "@StatusCode", eChargingResponse.StatusCode);
                AddParameter(command, "@StatusDescription", eChargingResponse.StatusDescription);
                AddParameter(command, "@MessageId", eChargingResponse.MessageId);
                AddParameter(command, "@ResponseDate", eChargingResponse.ResponseDate);

                // The new parent id read from the INSERT; children cannot be inserted until this
                // value exists.
                int recordId = Convert.ToInt32(command.ExecuteScalar());

                _logger.LogInformation(
                    "Successfully inserted EChargingResponse with ID of {recordId} and a Message ID of '{messageId}'",
                    recordId,
                    eChargingResponse.MessageId);

                // Mutates the caller's child objects, so after the call they hold the database id
                // of their parent.
                foreach (EChargingCitationStatus eChargingCitationStatus in eChargingResponse.EChargingCitationStatuses)
                    eChargingCitationStatus.EChargingResponseId = recordId;

                foreach (EChargingServiceMessage eChargingServiceMessage in eChargingResponse.EChargingServiceMessages)
                    eChargingServiceMessage.EChargingResponseId = recordId;

                // Empty child lists are skipped, so no child statement is built when there is
                // nothing to insert.
                if (eChargingResponse.EChargingCitationStatuses.Count > 0)
                    InsertEChargingCitationStatuses(eChargingResponse.EChargingCitationStatuses, connection, transaction);

                if (eChargingResponse.EChargingServiceMessages.Count > 0)
                    InsertEChargingServiceMessages(eChargingResponse.EChargingServiceMessages, connection, transaction);
            }
        }

        /// <summary>
        /// Same per-row pattern as InsertEChargingCitationStatuses, for service messages tied to a
        /// response by EChargingResponseId.
        /// </summary>
        private void InsertEChargingServiceMessages(
            IList<EChargingServiceMessage> eChargingServiceMessages,
            SqlConnection connection,
            SqlTransaction transaction)
        {
            List<string> propertyNames = EChargingServiceMessage.GetDatabaseColumns(SchemaVersion);
            propertyNames.Remove(nameof(EChargingServiceMessage.EChargingServiceMessageId));

            string commandText = GetInsertStringFromPropertyNames(propertyNames, EChargingServiceMessage.TABLE_NAME, true);

            foreach (EChargingServiceMessage eChargingServiceMessage in eChargingServiceMessages)
            {
                using (SqlCommand command = new SqlCommand(commandText, connection, transaction))
                {
                    AddParameter(command, "@EChargingResponseId", eChargingServiceMessage.EChargingResponseId);
                    AddParameter(command, "@MessageLevel", eChargingServiceMessage.MessageLevel);
                    AddParameter(command, "@FieldIndex", eChargingServiceMessage.FieldIndex);
                    AddParameter(command, "@Field", eChargingServiceMessage.Field);
                    AddParameter(command, "@Text", eChargingServiceMessage.Text);
                    AddParameter(command, "@Code", eChargingServiceMessage.Code);

                    int recordId = Convert.ToInt32(command.ExecuteScalar());

                    _logger.LogInformation("Successfully inserted EChargingServiceMessage with ID of '{recordId}'", recordId);
                }
            }
        }

        /// <summary>
        /// Writes one citation as an upsert keyed on the (IncidentId, TicketId) pair: a new pair
        /// inserts a row, an existing pair updates the other columns of the matching rows.
        /// </summary>
        private void InsertOrUpdateCitation(
            Citation citation,
            SqlConnection connection,
            SqlTransaction transaction)
        {
            List<string> propertyNames = Citation.GetDatabaseColumns(SchemaVersion);
            propertyNames.Remove(nameof(Citation.CitationId));

            StringBuilder insertOrUpdateStringBuilder = new StringBuilder();
            // The existence check and the UPDATE both use the IncidentId and TicketId pair, so
            // those two values are never changed by this method.
            insertOrUpdateStringBuilder.AppendLine("IF NOT EXISTS (SELECT [CitationId] FROM [Citation] WHERE [IncidentId] = @IncidentId AND [TicketId] = @TicketId) ");
            insertOrUpdateStringBuilder.AppendLine("BEGIN");
            // The false flag requests the plain INSERT text without the id-returning form, since
            // the command is run with ExecuteNonQuery and no id is read.
            insertOrUpdateStringBuilder.Append(GetInsertStringFromPropertyNames(propertyNames, Citation.TABLE_NAME, false));
            insertOrUpdateStringBuilder.AppendLine("END");
            insertOrUpdateStringBuilder.AppendLine("ELSE");
            insertOrUpdateStringBuilder.AppendLine("BEGIN");
            // The update branch lists its columns explicitly, so a new column needs adding here as
            // well as to the bound parameters.
            insertOrUpdateStringBuilder.AppendLine("UPDATE [Citation] ");
            insertOrUpdateStringBuilder.AppendLine("SET [CitationNumber] = @CitationNumber, ");
            insertOrUpdateStringBuilder.AppendLine("[BcaChargingId] = @BcaChargingId, ");
            insertOrUpdateStringBuilder.AppendLine("[ProcessStatusId] = @ProcessStatusId, ");

            // LastErrorMessage is set only on schema 1.1 or above; on older databases the column
            // is left out of both the SET list and the parameters.
            if (SchemaVersion >= new Version("1.1"))
                insertOrUpdateStringBuilder.AppendLine("[LastErrorMessage] = @LastErrorMessage, ");

            insertOrUpdateStringBuilder.AppendLine("[IsSynced] = @IsSynced, ");
            insertOrUpdateStringBuilder.AppendLine("[ModifiedDate] = @ModifiedDate, ");
            insertOrUpdateStringBuilder.AppendLine("[Active] = @Active ");
            insertOrUpdateStringBuilder.AppendLine("WHERE [IncidentId] = @IncidentId AND [TicketId] = @TicketId");
            insertOrUpdateStringBuilder.AppendLine("END");

            using (SqlCommand command = new SqlCommand(insertOrUpdateStringBuilder.ToString(), connection, transaction))
            {
                AddParameter(command, "@TicketId", citation.TicketId);
                AddParameter(command, "@IncidentId", citation.IncidentId);
                AddParameter(command, "@CitationNumber", citation.CitationNumber);
                AddParameter(command, "@BcaChargingId", citation.BcaChargingId);
                AddParameter(command, "@ProcessStatusId", citation.ProcessStatusId);

                // Must follow the same version test as the SET list above so the placeholder and
                // the parameter appear together.
                if (SchemaVersion >= new Version("1.1"))
                    AddParameter(command, "@LastErrorMessage", citation.LastErrorMessage);

                AddParameter(command, "@IsSynced", citation.IsSynced);
                AddParameter(command, "@ModifiedDate", citation.ModifiedDate);
                AddParameter(command, "@Active", citation.Active);

                // Row counts are not checked here; whichever branch runs, the call only fails on a
                // database error.
                command.ExecuteNonQuery();

                _logger.LogInformation(
                    "Successfully inserted or updated Citation with IncidentId of '{incidentId}', TicketId of '{ticketId}', and BcaChargingId of '{bcaChargingId}'",
                    citation.IncidentId,
                    citation.TicketId,
                    citation.BcaChargingId);
            }
        }

        /// <summary>
        /// Upserts every citation through the same connection and transaction, in list order; an
        /// exception from any citation ends the loop and propagates to the caller.
        /// </summary>
        public void InsertOrUpdateCitations(IList<Citation> citations)
        {
            ExecuteTransactionalNonQuery((connection, transaction) => 
            {
                foreach (Citation citation in citations)
                    InsertOrUpdateCitation(citation, connection, transaction);
            });
        }

        /// <summary>
        /// Inserts all requests through one connection and transaction, in list order.
        /// </summary>
        public void InsertSceRequests(IList<SceRequest> sceRequests)
        {
            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                foreach (SceRequest request in sceRequests)
                    InsertSceRequest(request, connection, transaction);
            });
        }

        /// <summary>
        /// Single-row variant that opens its own transactional call for one request.
        /// </summary>
        public void InsertSceRequest(SceRequest sceRequest)
        {
            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                InsertSceRequest(sceRequest, connection, transaction);
            });
        }

        /// <summary>
        /// Binds the base request parameters for every schema, plus five more columns that only
        /// exist at 1.2 or above; the INSERT column list comes from the same schema version, so the
        /// two stay aligned.
        /// </summary>
        private void InsertSceRequest(SceRequest sceRequest, SqlConnection connection, SqlTransaction transaction)
        {

            List<string> propertyNames = SceRequest.GetDatabaseColumns(SchemaVersion);
            propertyNames.Remove(nameof(SceRequest.SceRequestId));
            string commandText = GetInsertStringFromPropertyNames(propertyNames, SceRequest.TABLE_NAME, true);

            using (SqlCommand command = new SqlCommand(commandText, connection, transaction))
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

                // These columns are added only for 1.2 or above, matching the column list
                // GetDatabaseColumns returns for that version.
                if (SchemaVersion >= Schema_V1_2)
                {
                    AddParameter(command, "@IncidentId", sceRequest.IncidentId);
                    AddParameter(command, "@TicketId", sceRequest.TicketId);
                    AddParameter(command, "@MessageTrackingId", sceRequest.MessageTrackingId);
                    AddParameter(command, "@RemoteCitationId", sceRequest.RemoteCitationId);
                    AddParameter(command, "@RequestDetailsJson", sceRequest.RequestDetailsJson);
                }

                int recordId = Convert.ToInt32(command.ExecuteScalar());

                // The log names MessageTrackingId when the schema has it and WsaMessageId
                // otherwise, since MessageTrackingId is only stored from 1.2.
                if (SchemaVersion >= Schema_V1_2)
                {
                    _logger.LogInformation(
                        "Successfully inserted SceRequest with ID of {recordId} and a Message Tracking ID of '{messageTrackingId}'",
                        recordId,
                        sceRequest.MessageTrackingId);
                }
                else
                {
                    _logger.LogInformation(
                        "Successfully inserted SceRequest with ID of {recordId} and a Message ID of '{messageId}'",
                        recordId,
                        sceRequest.WsaMessageId);
                }
            }
        }

        /// <summary>
        /// Inserts all responses in one transactional call, but only on schema 1.2 or above; on
        /// older schemas it returns without writing or reporting anything, unlike the paged reader,
        /// which throws.
        /// </summary>
        public void InsertSceResponses(IList<SceResponse> sceResponses)
        {
            if (SchemaVersion >= Schema_V1_2)
            {
                ExecuteTransactionalNonQuery((connection, transaction) =>
                {
                    foreach (SceResponse response in sceResponses)
                        InsertSceResponse(response, connection, transaction);
                });
            }
        }

        /// <summary>
        /// Inserts one response row with its four data columns and logs the new id with its message
        /// tracking id.
        /// </summary>
        private void InsertSceResponse(
            SceResponse sceResponse,
            SqlConnection connection,
            SqlTransaction transaction)
        {
            List<string> propertyNames = SceResponse.GetDatabaseColumns(SchemaVersion);
            propertyNames.Remove(nameof(SceResponse.SceResponseId));
            string commandText = GetInsertStringFromPropertyNames(propertyNames, SceResponse.TABLE_NAME, true);
            using (SqlCommand command = new SqlCommand(commandText, connection, transaction))
            {
                AddParameter(command, "@ResponseDate", sceResponse.ResponseDate);
                AddParameter(command, "@MessageTrackingId", sceResponse.MessageTrackingId);
                AddParameter(command, "@RemoteCitationId", sceResponse.RemoteCitationId);
                AddParameter(command, "@ResponseDetailsJson", sceResponse.ResponseDetailsJson);

                // The returned id is used only for the log entry and is not written back to the
                // SceResponse.
                int recordId = Convert.ToInt32(command.ExecuteScalar());
                _logger.LogInformation(
                    "Successfully inserted SceResponse with ID of {recordId} and a Message Tracking ID of '{messageTrackingId}'",
                    recordId,
                    sceResponse.MessageTrackingId);
            }
        }
    }
}
