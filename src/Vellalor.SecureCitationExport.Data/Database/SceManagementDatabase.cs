/*
 * Reads and writes the SQL Server tables that describe each Entity and its sync settings: Entity
 * rows, their per-entity source and partner settings rows (or a single service account row under
 * schema 1.0), and the shared SyncSourceSettings and SyncPartnerSettings rows. Statements are
 * built here and run through the inherited helpers SelectDatabaseObjects,
 * ExecuteTransactionalQuery, ExecuteTransactionalNonQuery, AddParameter and
 * GetInsertStringFromPropertyNames. The inherited SchemaVersion decides which columns are written
 * and which related rows are loaded onto an Entity. GetEntityExclusiveLockForSync claims an entity
 * by stamping CheckStartDate under row locks, then reads the row back to confirm the stamp. Writes
 * that touch several tables run inside one transaction, so a child row and the Entity row that
 * refers to it are written together.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Vellalor.SecureCitationExport.Data.Database.SceManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Vellalor.SecureCitationExport.Data.Database
{
    /// <summary>
    /// Every query and command here goes through the connection handling of MetadataDatabase, and
    /// most table and column names are produced with nameof, so renaming a model property also
    /// renames the column the SQL expects.
    /// </summary>
    public class SceManagementDatabase : MetadataDatabase
    {
        #region Static Members
        /// <summary>
        /// Compared against the inherited SchemaVersion. Below 1.1 an Entity is loaded with one
        /// DigiTicketServiceAccount by a required id; at 1.1 and above it is loaded with optional
        /// EntitySourceSettings and EntityPartnerSettings by nullable ids.
        /// </summary>
        public static Version Schema_V1_0 = new Version("1.0");

        /// <summary>
        /// The threshold in SelectEntityForeignObjects. Any SchemaVersion at or above this value
        /// takes the settings branch, so a later schema such as 1.2 is treated like 1.1.
        /// </summary>
        public static Version Schema_V1_1 = new Version("1.1");
        #endregion

        #region Scoped Variables
        /// <summary>
        /// Passed to BeginScope by the two methods that pick an entity to work on, so their log
        /// entries, including those from SelectEntityForeignObjects, carry this scope.
        /// </summary>
        private const string LOG_SCOPE = "SCE Management Database";

        /// <summary>
        /// Each instance creates its own logger from the shared application factory. The type
        /// argument sets the logger category.
        /// </summary>
        private readonly ILogger _Logger = Utilities.ApplicationLogging.Factory.CreateLogger<SceManagementDatabase>();

        private const string SQL_SELECT_OLDEST_CLAUSE = "SELECT TOP 1 * FROM Entity WHERE Active = 1 AND (LastCheckedDate IS NULL OR LastCheckedDate <= DATEADD(minute, @timeToAdd, GETUTCDATE())) ORDER BY LastCheckedDate ASC";
        #endregion

        /// <summary>
        /// The connection string goes unchanged to MetadataDatabase, which opens the connections
        /// these methods use.
        /// </summary>
        public SceManagementDatabase(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Returns every Entity row, active or not, exactly as mapped by SelectDatabaseObjects.
        /// Unlike the single-entity getters it does not load settings or the service account, so
        /// those properties stay unset.
        /// </summary>
        public IList<Entity> GetEntities()
        {
            IList<Entity> entities = new List<Entity>();
            try
            {
                using (var cmd = new SqlCommand("SELECT * FROM [Entity]"))
                {
                    entities = SelectDatabaseObjects<Entity>(cmd);
                }
            }
            catch (Exception)
            {
                // The bare throw that follows rethrows the original exception with its stack
                // trace. The log entry only records which operation failed.
                _Logger.LogError("Error retrieving Entities from SCE Management database.");
                throw;
            }

            return entities;
        }

        /// <summary>
        /// Returns null when no row has the given name. TOP 1 caps the result at one row, and with
        /// no ORDER BY the query does not fix which row is returned if several share a name.
        /// </summary>
        public Entity GetEntityByName(string entityName)
        {
            Entity entity = null;
            try
            {
                using (var cmd = new SqlCommand("SELECT TOP 1 * FROM [Entity] WHERE [Name] = @EntityName"))
                {
                    AddParameter(cmd, "@EntityName", entityName);
                    var entities = SelectDatabaseObjects<Entity>(cmd);
                    if (entities.Any())
                    {
                        entity = entities.First();
                    }

                    // Runs outside the if block on purpose. SelectEntityForeignObjects does
                    // nothing for a null entity, so a miss still returns null without another
                    // query.
                    SelectEntityForeignObjects(entity);
                }
            }
            catch (Exception)
            {
                _Logger.LogError("Error retrieving Entity from SCE Management database.");
                throw;
            }

            return entity;
        }

        /// <summary>
        /// Only reads. Nothing is locked or stamped, so two callers can get the same entity.
        /// GetEntityExclusiveLockForSync is the method that claims a row.
        /// </summary>
        public Entity GetOldestUncheckedEntity(int entitySyncAndSubmitDelayMinutes)
        {
            using (_Logger.BeginScope(LOG_SCOPE))
            {
                Entity entity = null;
                try
                {
                    // Negates the delay for DATEADD in SQL_SELECT_OLDEST_CLAUSE. A delay of 30
                    // becomes -30, which moves the cutoff 30 minutes into the past. A negative
                    // delay would move the cutoff into the future.
                    int timeToAdd = entitySyncAndSubmitDelayMinutes * -1;                  

                    using (var cmd = new SqlCommand(SQL_SELECT_OLDEST_CLAUSE))
                    {
                        AddParameter(cmd, "@timeToAdd", timeToAdd);
                        var entities = SelectDatabaseObjects<Entity>(cmd);
                        if (entities.Any())
                        {
                            entity = entities.First();
                        }

                        SelectEntityForeignObjects(entity);
                    }
                }
                catch (Exception)
                {
                    _Logger.LogError("Error retrieving Oldest Entity from SCE Management database.");
                    throw;
                }

                return entity;
            }
        }

        /// <summary>
        /// Claims one active entity whose CheckStartDate is null or older than the delay. Inside a
        /// transaction it selects the row with ROWLOCK, UPDLOCK and HOLDLOCK, so a concurrent
        /// caller running the same select waits on that row. It then stamps CheckStartDate with the
        /// current UTC time. After the transaction the row is read again to check that the stamp
        /// changed. Returns the re-read entity with its related objects, or null.
        /// </summary>
        public Entity GetEntityExclusiveLockForSync(int entitySyncAndSubmitDelayMinutes, string entityName = null)
        {
            using (_Logger.BeginScope(LOG_SCOPE))
            {
                IList<Entity> entities;
                Entity lockedEntity = null;
                try
                {
                    string selectString;
                    string updateString;

                    // A null or empty name selects the oldest eligible entity of any name.
                    // Otherwise only the named entity can be claimed, and only if it is active and
                    // outside the delay.
                    if (String.IsNullOrEmpty(entityName))
                    {
                        selectString = "SELECT TOP 1 * FROM [Entity] WITH (ROWLOCK, UPDLOCK, HOLDLOCK) WHERE [Active] = @Active AND (CheckStartDate IS NULL OR CheckStartDate <= DATEADD(minute, @TimeToAdd, GETUTCDATE())) ORDER BY CheckStartDate ASC";
                    }
                    else
                    {
                        selectString = "SELECT TOP 1 * FROM [Entity] WITH (ROWLOCK, UPDLOCK, HOLDLOCK) WHERE [Name] = @Name AND [Active] = @Active AND (CheckStartDate IS NULL OR CheckStartDate <= DATEADD(minute, @TimeToAdd, GETUTCDATE())) ORDER BY CheckStartDate ASC";
                    }
                    updateString = "UPDATE [Entity] SET [CheckStartDate] = @CheckStartDate WHERE [EntityId] = @EntityId";

                    // The base helper supplies the connection and transaction, and whatever list
                    // the lambda returns becomes entities. The select and the update must share
                    // this transaction for the update lock to stay held until the CheckStartDate
                    // update runs.
                    entities = ExecuteTransactionalQuery<Entity>((connection, transaction) =>
                    {
                        entities = new List<Entity>();

                        // Same negation as in GetOldestUncheckedEntity. It is applied to
                        // CheckStartDate here, not LastCheckedDate, so this delay counts from when
                        // work on the entity started.
                        int timeToAdd = entitySyncAndSubmitDelayMinutes * -1;
                        using (var selectCommand = new SqlCommand(selectString, connection, transaction))
                        {
                            AddParameter(selectCommand, "@TimeToAdd", timeToAdd);
                            // The check is for null, not empty. An empty name uses the statement
                            // without @Name but still adds the parameter, which SQL Server accepts
                            // because nothing refers to it.
                            if(entityName != null)
                            {
                                AddParameter(selectCommand, "@Name", entityName);
                            }
                            AddParameter(selectCommand, "@Active", true);

                            //Consume resultset via new reader before disposing of select command.
                            var entityDataObjects = new List<Entity>();
                            // The reader has to be closed before the update command runs on the
                            // same connection. A SqlConnection without multiple active result sets
                            // cannot run a second command while a reader is open.
                            using (var reader = selectCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Each row is mapped with the current SchemaVersion so only
                                    // the columns of that schema are read. A null result is
                                    // skipped rather than added.
                                    var entityDataObject = DatabaseObject<Entity>.CreateFromReader(reader, SchemaVersion);
                                    if (entityDataObject != null)
                                    {
                                        entityDataObjects.Add(entityDataObject);
                                    }
                                }
                            }

                            if (entityDataObjects.Count > 0)
                            {
                                _Logger.LogInformation("{count} {objectTypeName} objects selected.", entityDataObjects.Count, typeof(Entity).Name);
                            }
                            else
                            {
                                // Nothing matched. The empty list is returned without running the
                                // update, so no row is stamped and the method returns null.
                                return entities;
                            }

                            // TOP 1 means at most one row reaches this point. First() takes the
                            // row that sorted oldest by CheckStartDate.
                            var entity = entityDataObjects.First();

                            // The new stamp goes only to the database. The in-memory entity keeps
                            // its old CheckStartDate, and the check after the transaction relies
                            // on that difference.
                            using (var updateCommand = new SqlCommand(updateString, connection, transaction))
                            {
                                //Update DB
                                AddParameter(updateCommand, "@CheckStartDate", DateTime.UtcNow);
                                AddParameter(updateCommand, "@EntityId", entity.EntityId);
                                updateCommand.ExecuteNonQuery();

                                //Add to return object
                                entities.Add(entity);
                            }

                            return entities;
                        }
                    });

                    //Check that the update succeeded before selecting the entity again.
                    if (entities.Any())
                    {
                        // updatedEntity is the copy read inside the transaction, so its
                        // CheckStartDate is the value from before the stamp.
                        var updatedEntity = entities.First();
                        // Reads the row again by id through the base helper, outside the finished
                        // transaction, so it sees the committed CheckStartDate.
                        var entityFromTable = GetDatabaseObjectById<Entity>(updatedEntity.EntityId);
                        // Success means the stored value differs from the pre-update one. Example:
                        // a never-checked row has null in memory and a fresh UTC time in the
                        // table, so Equals is false and the row is claimed.
                        if (entityFromTable != null && !updatedEntity.CheckStartDate.Equals(entityFromTable.CheckStartDate))
                        {
                            _Logger.LogInformation("Successfully updated CheckStartDate of Entity with ID of '{entityId}'", updatedEntity.EntityId);
                            lockedEntity = entityFromTable;
                            // Related settings or the service account are loaded onto the re-read
                            // instance, so the caller gets current column values along with its
                            // related objects.
                            SelectEntityForeignObjects(lockedEntity);
                        }
                        else
                        {
                            // A missing row or an unchanged CheckStartDate leaves lockedEntity null, so
                            // the caller treats this the same as having nothing to sync.
                            _Logger.LogError("Failed to update CheckStartDate of Entity with ID of '{entityId}'", updatedEntity.EntityId);
                        }
                    }
                }
                catch (Exception)
                {
                    _Logger.LogError("Error retrieving Oldest Entity from SCE Management database.");
                    throw;
                }

                // Null covers both cases: nothing was eligible, or the re-read did not confirm the
                // stamp. A thrown exception is logged and rethrown instead.
                return lockedEntity;
            }
        }
        
        /// <summary>
        /// Loads the related rows named by the entity's foreign key ids, choosing the set by
        /// SchemaVersion. A null entity is ignored. Each related row is a separate
        /// GetDatabaseObjectById call.
        /// </summary>
        private void SelectEntityForeignObjects(Entity entity)
        {
            if(entity != null)
            {
                if (SchemaVersion >= Schema_V1_1)
                {
                    // A null id leaves the property null without a query. If an id is set but no
                    // row matches, the property is null as well, and the log line below is
                    // skipped.
                    entity.EntitySourceSettings = entity.EntitySourceSettingsId.HasValue ? GetDatabaseObjectById<EntitySourceSettings>(entity.EntitySourceSettingsId.Value) : null;
                    if (entity.EntitySourceSettings != null)
                    {
                        _Logger.LogInformation("Selected EntitySourceSettings with ID of {recordId}.", entity.EntitySourceSettingsId);
                    }

                    entity.EntityPartnerSettings = entity.EntityPartnerSettingsId.HasValue ? GetDatabaseObjectById<EntityPartnerSettings>(entity.EntityPartnerSettingsId.Value) : null;
                    if(entity.EntityPartnerSettings != null)
                    {
                        _Logger.LogInformation("Selected EntityPartnerSettings with ID of {recordId}.", entity.EntityPartnerSettingsId);
                    }
                }
                else if (SchemaVersion < Schema_V1_1)
                {
                    // Under schema 1.0 the id is not nullable, so the lookup always runs. The log
                    // line is written whether or not a row was found.
                    entity.DigiTicketServiceAccount = GetDatabaseObjectById<DigiTicketServiceAccount>(entity.DigiTicketServiceAccountId);
                    _Logger.LogInformation("Selected DigiTicketServiceAccount with ID of {recordId}.", entity.DigiTicketServiceAccountId);
                }
            }    
        }

        /// <summary>
        /// Loads the one shared settings row for a partner type, ignoring inactive rows, or returns
        /// null if there is none. If several active rows share the type, TOP 1 without ORDER BY
        /// does not fix which one is returned.
        /// </summary>
        public SyncPartnerSettings GetSyncPartnerSettings(SyncPartnerType syncPartnerType)
        {
            SyncPartnerSettings syncPartnerSettings = null;
            try
            {
                using (var cmd = new SqlCommand($"SELECT TOP 1 * FROM [{nameof(SyncPartnerSettings)}] WHERE [{nameof(SyncPartnerSettings.SyncPartnerType)}] = @{nameof(SyncPartnerSettings.SyncPartnerType)} AND [{nameof(SyncPartnerSettings.Active)}] = @{nameof(SyncPartnerSettings.Active)}"))
                {
                    AddParameter(cmd, $"@{nameof(SyncPartnerSettings.SyncPartnerType)}", syncPartnerType);
                    AddParameter(cmd, $"@{nameof(SyncPartnerSettings.Active)}", true);

                    var syncPartnerSettingsEntries = SelectDatabaseObjects<SyncPartnerSettings>(cmd);

                    if (syncPartnerSettingsEntries.Count > 0)
                    {
                        syncPartnerSettings = syncPartnerSettingsEntries.First();
                    }
                }
            }
            catch (Exception)
            {
                _Logger.LogError("Error retrieving SyncPartnerSettings from SCE Management database.");
                throw;
            }

            return syncPartnerSettings;
        }

        /// <summary>
        /// Same lookup as GetSyncPartnerSettings, against the SyncSourceSettings table and keyed by
        /// SyncSourceType.
        /// </summary>
        public SyncSourceSettings GetSyncSourceSettings(SyncSourceType syncSourceType)
        {
            SyncSourceSettings syncSourceSettings = null;
            try
            {
                using (var cmd = new SqlCommand($"SELECT TOP 1 * FROM [{nameof(SyncSourceSettings)}] WHERE [{nameof(SyncSourceSettings.SyncSourceType)}] = @{nameof(SyncSourceSettings.SyncSourceType)} AND [{nameof(SyncSourceSettings.Active)}] = @{nameof(SyncSourceSettings.Active)}"))
                {
                    AddParameter(cmd, $"@{nameof(SyncSourceSettings.SyncSourceType)}", syncSourceType);
                    AddParameter(cmd, $"@{nameof(SyncSourceSettings.Active)}", true);

                    var syncSourceSettingsEntries = SelectDatabaseObjects<SyncSourceSettings>(cmd);

                    if (syncSourceSettingsEntries.Count > 0)
                    {
                        syncSourceSettings = syncSourceSettingsEntries.First();
                    }
                }
            }
            catch (Exception)
            {
                _Logger.LogError("Error retrieving SyncSourceSettings from SCE Management database.");
                throw;
            }

            return syncSourceSettings;
        }

        private void InsertOrUpdateSyncSourceSettings(SyncSourceSettings syncSourceSettings, SqlConnection connection, SqlTransaction transaction)
        {
            if (syncSourceSettings == null)
            {
                _Logger.LogError("SyncSourceSettings object is null. Cannot insert or update null object.");
                throw new ArgumentNullException(nameof(syncSourceSettings));
            }

            // The identity column is dropped so the database assigns it. The methods that read a
            // new id back with ExecuteScalar pass true as the last argument; this one passes false
            // and runs ExecuteNonQuery.
            var allColumns = DatabaseObject<SyncSourceSettings>.GetDatabaseColumns(SchemaVersion);
            allColumns.Remove(nameof(SyncSourceSettings.SyncSourceSettingsId));

            //Build query
            var queryBuilder = new StringBuilder();
            queryBuilder.AppendLine($"IF NOT EXISTS (");
            queryBuilder.AppendLine($"SELECT [{nameof(SyncSourceSettings.SyncSourceSettingsId)}] ");
            queryBuilder.AppendLine($"FROM [{nameof(SyncSourceSettings)}] ");
            queryBuilder.AppendLine($"WHERE [{nameof(SyncSourceSettings.SyncSourceType)}] = @{nameof(SyncSourceSettings.SyncSourceType)} ");
            queryBuilder.AppendLine($"AND [{nameof(SyncSourceSettings.Active)}] = @ActiveCurrent)");
            queryBuilder.AppendLine("BEGIN");
            // The insert half takes its columns from the schema and its values from the
            // @-parameters added below. It must stay inside BEGIN and END so the IF NOT EXISTS
            // test controls it.
            queryBuilder.Append(GetInsertStringFromPropertyNames(allColumns, nameof(SyncSourceSettings), false));
            queryBuilder.AppendLine("END");
            queryBuilder.AppendLine("ELSE");
            queryBuilder.AppendLine("BEGIN");
            queryBuilder.AppendLine($"UPDATE [{nameof(SyncSourceSettings)}] ");
            queryBuilder.AppendLine($"SET [{nameof(SyncSourceSettings.Values)}] = @{nameof(SyncSourceSettings.Values)}, ");
            queryBuilder.AppendLine($"[{nameof(SyncSourceSettings.ModifiedDate)}] = @{nameof(SyncSourceSettings.ModifiedDate)}, ");
            queryBuilder.AppendLine($"[{nameof(SyncSourceSettings.Active)}] = @{nameof(SyncSourceSettings.Active)} ");
            // The WHERE repeats the same type and active test as the IF NOT EXISTS above, so the
            // update only touches a row the test found.
            queryBuilder.AppendLine($"WHERE [{nameof(SyncSourceSettings.SyncSourceType)}] = @{nameof(SyncSourceSettings.SyncSourceType)} ");
            queryBuilder.AppendLine($"AND [{nameof(SyncSourceSettings.Active)}] = @ActiveCurrent ");
            queryBuilder.AppendLine("END");
            string queryString = queryBuilder.ToString();

            using (var syncSourceSettingsInsert = new SqlCommand(queryString, connection, transaction))
            {
                // Both branches of the batch share these parameters. @Active is the new value from
                // the object, and @ActiveCurrent is the constant used to find the existing row.
                AddParameter(syncSourceSettingsInsert, $"@{nameof(SyncSourceSettings.SyncSourceType)}", syncSourceSettings.SyncSourceType);
                AddParameter(syncSourceSettingsInsert, $"@{nameof(SyncSourceSettings.Values)}", syncSourceSettings.Values);
                AddParameter(syncSourceSettingsInsert, $"@{nameof(SyncSourceSettings.ModifiedDate)}", syncSourceSettings.ModifiedDate);
                AddParameter(syncSourceSettingsInsert, $"@{nameof(SyncSourceSettings.Active)}", syncSourceSettings.Active);
                AddParameter(syncSourceSettingsInsert, $"@ActiveCurrent", true);

                syncSourceSettingsInsert.ExecuteNonQuery();
                _Logger.LogInformation("Successfully inserted or updated SyncSourceSettings with SyncSourceType of '{syncSourceType}'", syncSourceSettings.SyncSourceType.ToString());
            }
        }

        /// <summary>
        /// Public entry point that opens its own transaction around the private overload.
        /// </summary>
        public void InsertOrUpdateSyncSourceSettings(SyncSourceSettings syncSourceSettings)
        {
            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                InsertOrUpdateSyncSourceSettings(syncSourceSettings, connection, transaction);
            });
        }

        /// <summary>
        /// Same insert-or-update batch as InsertOrUpdateSyncSourceSettings, for the
        /// SyncPartnerSettings table keyed by SyncPartnerType, with the same rule that only the
        /// active row is matched or replaced.
        /// </summary>
        private void InsertOrUpdateSyncPartnerSettings(SyncPartnerSettings syncPartnerSettings, SqlConnection connection, SqlTransaction transaction)
        {
            if (syncPartnerSettings == null)
            {
                _Logger.LogError("SyncPartnerSettings object is null. Cannot insert or update null object.");
                throw new ArgumentNullException(nameof(syncPartnerSettings));
            }

            // The identity column is removed so the insert leaves it to the database.
            var allColumns = DatabaseObject<SyncPartnerSettings>.GetDatabaseColumns(SchemaVersion);
            allColumns.Remove(nameof(SyncPartnerSettings.SyncPartnerSettingsId));
            
            //Build query
            var queryBuilder = new StringBuilder();
            queryBuilder.AppendLine($"IF NOT EXISTS (");
            queryBuilder.AppendLine($"SELECT [{nameof(SyncPartnerSettings.SyncPartnerSettingsId)}] ");
            queryBuilder.AppendLine($"FROM [{nameof(SyncPartnerSettings)}] ");
            queryBuilder.AppendLine($"WHERE [{nameof(SyncPartnerSettings.SyncPartnerType)}] = @{nameof(SyncPartnerSettings.SyncPartnerType)} ");
            queryBuilder.AppendLine($"AND [{nameof(SyncPartnerSettings.Active)}] = @ActiveCurrent)");
            queryBuilder.AppendLine("BEGIN");
            queryBuilder.Append(GetInsertStringFromPropertyNames(allColumns, nameof(SyncPartnerSettings), false));
            queryBuilder.AppendLine("END");
            queryBuilder.AppendLine("ELSE");
            queryBuilder.AppendLine("BEGIN");
            queryBuilder.AppendLine($"UPDATE [{nameof(SyncPartnerSettings)}] ");
            queryBuilder.AppendLine($"SET [{nameof(SyncPartnerSettings.Values)}] = @{nameof(SyncPartnerSettings.Values)}, ");
            queryBuilder.AppendLine($"[{nameof(SyncPartnerSettings.ModifiedDate)}] = @{nameof(SyncPartnerSettings.ModifiedDate)}, ");
            queryBuilder.AppendLine($"[{nameof(SyncPartnerSettings.Active)}] = @{nameof(SyncPartnerSettings.Active)} ");
            queryBuilder.AppendLine($"WHERE [{nameof(SyncPartnerSettings.SyncPartnerType)}] = @{nameof(SyncPartnerSettings.SyncPartnerType)} ");
            queryBuilder.AppendLine($"AND [{nameof(SyncPartnerSettings.Active)}] = @ActiveCurrent ");
            queryBuilder.AppendLine("END");
            string queryString = queryBuilder.ToString();

            using (var syncPartnerSettingsInsert = new SqlCommand(queryString, connection, transaction))
            {
                // @ActiveCurrent selects the row to update. @Active carries the value written to
                // it.
                AddParameter(syncPartnerSettingsInsert, $"@{nameof(SyncPartnerSettings.SyncPartnerType)}", syncPartnerSettings.SyncPartnerType);
                AddParameter(syncPartnerSettingsInsert, $"@{nameof(SyncPartnerSettings.Values)}", syncPartnerSettings.Values);
                AddParameter(syncPartnerSettingsInsert, $"@{nameof(SyncPartnerSettings.ModifiedDate)}", syncPartnerSettings.ModifiedDate);
                AddParameter(syncPartnerSettingsInsert, $"@{nameof(SyncPartnerSettings.Active)}", syncPartnerSettings.Active);
                AddParameter(syncPartnerSettingsInsert, $"@ActiveCurrent", true);

                syncPartnerSettingsInsert.ExecuteNonQuery();
                _Logger.LogInformation("Successfully inserted or updated SyncPartnerSettings with SyncPartnerType of '{syncPartnerType}'", syncPartnerSettings.SyncPartnerType.ToString());
            }
        }

        /// <summary>
        /// Opens a transaction and delegates to the private overload.
        /// </summary>
        public void InsertOrUpdateSyncPartnerSettings(SyncPartnerSettings syncPartnerSettings)
        {
            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                InsertOrUpdateSyncPartnerSettings(syncPartnerSettings, connection, transaction);
            });
        }

        /// <summary>
        /// For schema 1.0 data: inserts a new DigiTicketServiceAccount row and points an existing
        /// Entity at it. Both statements share one transaction, so the entity is not left pointing
        /// at an account that failed to insert. Both null checks run before any SQL.
        /// </summary>
        public void InsertDigiTicketServiceAccountOnEntity(Entity entity)
        {
            if (entity == null)
            {
                _Logger.LogError("Entity object is null. Cannot insert null object.");
                throw new ArgumentNullException(nameof(entity));
            }

            if (entity.DigiTicketServiceAccount == null)
            {
                _Logger.LogError("Entity cannot have a null value for DigiTicketServiceAccount.");
                throw new ArgumentNullException(nameof(entity), "Missing DigiTicketServiceAccount object instance.");
            }

            // Both the identity column and Active are left out of the insert, so those columns get
            // whatever the table supplies. Passing true matches reading the new id with
            // ExecuteScalar below.
            var dtsaColumns = DatabaseObject<DigiTicketServiceAccount>.GetDatabaseColumns(SchemaVersion);
            dtsaColumns.Remove(nameof(DigiTicketServiceAccount.DigiTicketServiceAccountId));
            dtsaColumns.Remove(nameof(DigiTicketServiceAccount.Active));
            var dtsaInsertQueryString = GetInsertStringFromPropertyNames(dtsaColumns, nameof(DigiTicketServiceAccount), true);

            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                using (var dtsaInsert = new SqlCommand(dtsaInsertQueryString, connection, transaction))
                {
                    dtsaInsert.Parameters.AddWithValue($"@{nameof(DigiTicketServiceAccount.Username)}", entity.DigiTicketServiceAccount.Username);
                    dtsaInsert.Parameters.AddWithValue($"@{nameof(DigiTicketServiceAccount.Password)}", entity.DigiTicketServiceAccount.Password);

                    // ExecuteScalar returns the new account's id, which becomes the Entity's
                    // foreign key in the next statement.
                    var newDtsaId = Convert.ToInt32(dtsaInsert.ExecuteScalar());

                    using (var updateEntityCommand = new SqlCommand($"UPDATE [{nameof(Entity)}] SET [{nameof(Entity.DigiTicketServiceAccountId)}] = @{nameof(Entity.DigiTicketServiceAccountId)} WHERE [{nameof(Entity.EntityId)}] = @{nameof(Entity.EntityId)}", connection, transaction))
                    {
                        AddParameter(updateEntityCommand, $"@{nameof(Entity.DigiTicketServiceAccountId)}", newDtsaId);
                        AddParameter(updateEntityCommand, $"@{nameof(Entity.EntityId)}", entity.EntityId);
                        updateEntityCommand.ExecuteNonQuery();
                        // Line breaks are stripped from the username before logging, so a username
                        // containing them cannot split the log entry.
                        _Logger.LogInformation("Successfully inserted DigiTicketServiceAccount '{accountName}', and updated entity with Id '{entityId}'.", entity.DigiTicketServiceAccount.Username.Replace(Environment.NewLine, ""), entity.EntityId);
                    }
                }

            });
        }

        /// <summary>
        /// Builds Entity columns from Schema_V1_0 whatever SchemaVersion is. It inserts the account
        /// row first and then an Entity row referring to it, in one transaction.
        /// </summary>
        [Obsolete("EntityVersion 1.0 is deprecated. Upgrade to version 1.1.")]
        public void InsertEntityV1_0(Entity entity)
        {
            if (entity == null)
            {
                _Logger.LogError("Entity object is null. Cannot insert null object.");
                throw new ArgumentNullException(nameof(entity));
            }

            if (entity.DigiTicketServiceAccount == null)
            {
                _Logger.LogError("Entity cannot have a null value for DigiTicketServiceAccount.");
                throw new ArgumentNullException(nameof(entity), "Missing DigiTicketServiceAccount object instance.");
            }

            // The account columns still come from the current SchemaVersion; only the Entity
            // column list is fixed to 1.0.
            var dtsaColumns = DatabaseObject<DigiTicketServiceAccount>.GetDatabaseColumns(SchemaVersion);
            dtsaColumns.Remove(nameof(DigiTicketServiceAccount.DigiTicketServiceAccountId));
            dtsaColumns.Remove(nameof(DigiTicketServiceAccount.Active));
            var dtsaInsertQueryString = GetInsertStringFromPropertyNames(dtsaColumns, nameof(DigiTicketServiceAccount), true);

            var entityColumns = DatabaseObject<Entity>.GetDatabaseColumns(Schema_V1_0);
            entityColumns.Remove(nameof(Entity.EntityId));
            // EntityId, LastCheckedDate and Active are left out, so the new row takes the table's
            // values for them. GetOldestUncheckedEntity only returns rows whose Active is 1.
            entityColumns.Remove(nameof(Entity.LastCheckedDate));
            entityColumns.Remove(nameof(Entity.Active));
            var entityInsertString = GetInsertStringFromPropertyNames(entityColumns, nameof(Entity), false);

            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                using (var dtsaInsert = new SqlCommand(dtsaInsertQueryString, connection, transaction))
                {
                    dtsaInsert.Parameters.AddWithValue($"@{nameof(DigiTicketServiceAccount.Username)}", entity.DigiTicketServiceAccount.Username);
                    dtsaInsert.Parameters.AddWithValue($"@{nameof(DigiTicketServiceAccount.Password)}", entity.DigiTicketServiceAccount.Password);

                    // The id read here must exist before the Entity insert because that insert
                    // needs it as DigiTicketServiceAccountId.
                    var newDtsaId = Convert.ToInt32(dtsaInsert.ExecuteScalar());
                    using (var entityInsert = new SqlCommand(entityInsertString, connection, transaction))
                    {
                        // Every column kept in entityColumns needs a matching parameter here. The
                        // insert string refers to each one by its @name.
                        AddParameter(entityInsert, $"@{nameof(Entity.DigiTicketServiceAccountId)}", newDtsaId);
                        AddParameter(entityInsert, $"@{nameof(Entity.Name)}", entity.Name);
                        AddParameter(entityInsert, $"@{nameof(Entity.SubmittingAgencyName)}", entity.SubmittingAgencyName);
                        AddParameter(entityInsert, $"@{nameof(Entity.Ori)}", entity.Ori);
                        AddParameter(entityInsert, $"@{nameof(Entity.SubmittingSystemId)}", entity.SubmittingSystemId);
                        AddParameter(entityInsert, $"@{nameof(Entity.SubmittingSystemPassword)}", entity.SubmittingSystemPassword);
                        AddParameter(entityInsert, $"@{nameof(Entity.RequestUserId)}", entity.RequestUserId);
                        AddParameter(entityInsert, $"@{nameof(Entity.ConnectionStringSettingName)}", entity.ConnectionStringSettingName);
                        AddParameter(entityInsert, $"@{nameof(Entity.DigiTicketUrl)}", entity.DigiTicketUrl);
                        AddParameter(entityInsert, $"@{nameof(Entity.DigiTicketExporter)}", entity.DigiTicketExporter);
                        entityInsert.ExecuteNonQuery();
                        _Logger.LogInformation("Successfully inserted DigiTicketServiceAccount '{accountName}', and Entity '{entityName}'.", entity.DigiTicketServiceAccount.Username.Replace(Environment.NewLine, ""), entity.Name);
                    }
                }
            });
        }

        /// <summary>
        /// Inserts an Entity in the schema 1.1 layout. Each settings object that is present is
        /// inserted first, and its new id is captured. The Entity row is then inserted with those
        /// ids, or null ids when the settings are absent. All of it runs in one transaction.
        /// </summary>
        public void InsertEntityV1_1(Entity entity)
        {
            if (entity == null)
            {
                _Logger.LogError("Entity object is null. Cannot insert null object.");
                throw new ArgumentNullException(nameof(entity));
            }

            string entitySourceSettingsInsertString = null;
            string entityPartnerSettingsInsertString = null;
            // Each insert string is built only when the matching settings object exists. The null
            // strings later tell the transaction body to skip that insert.
            if (entity.EntitySourceSettings != null)
            {
                var entitySourceSettingsColumns = DatabaseObject<EntitySourceSettings>.GetDatabaseColumns(SchemaVersion);
                entitySourceSettingsColumns.Remove(nameof(EntitySourceSettings.EntitySourceSettingsId));
                entitySourceSettingsInsertString = GetInsertStringFromPropertyNames(entitySourceSettingsColumns, nameof(EntitySourceSettings), true);
            }
            if (entity.EntityPartnerSettings != null)
            {
                var entityPartnerSettingsColumns = DatabaseObject<EntityPartnerSettings>.GetDatabaseColumns(SchemaVersion);
                entityPartnerSettingsColumns.Remove(nameof(EntityPartnerSettings.EntityPartnerSettingsId));
                entityPartnerSettingsInsertString = GetInsertStringFromPropertyNames(entityPartnerSettingsColumns, nameof(EntityPartnerSettings), true);
            }

            // The column list starts from the current SchemaVersion, and the removals below cut it
            // down to what the parameters supply: Name, the two settings ids, the two sync types,
            // DatabaseName and Active.
            var entityColumns = DatabaseObject<Entity>.GetDatabaseColumns(SchemaVersion);

            entityColumns.Remove(nameof(Entity.EntityId));
            entityColumns.Remove(nameof(Entity.DigiTicketServiceAccountId));
            entityColumns.Remove(nameof(Entity.ConnectionStringSettingName));
            entityColumns.Remove(nameof(Entity.DigiTicketExporter));
            entityColumns.Remove(nameof(Entity.DigiTicketUrl));
            entityColumns.Remove(nameof(Entity.Ori));
            entityColumns.Remove(nameof(Entity.SubmittingAgencyName));
            entityColumns.Remove(nameof(Entity.RequestUserId));
            entityColumns.Remove(nameof(Entity.SubmittingSystemId));
            entityColumns.Remove(nameof(Entity.SubmittingSystemPassword));
            // CheckStartDate and LastCheckedDate are left out. If the table leaves them null, the
            // new entity matches the IS NULL branch of both selection queries and is picked up on
            // the next pass.
            entityColumns.Remove(nameof(Entity.CheckStartDate));
            entityColumns.Remove(nameof(Entity.LastCheckedDate));
            
            var entityInsertString = GetInsertStringFromPropertyNames(entityColumns, nameof(Entity), false);

            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                // Stay null when a settings object is absent, and are then written as the Entity's
                // foreign key values.
                int? entitySourceSettingsId = null;
                int? entityPartnerSettingsId = null;

                if (entitySourceSettingsInsertString != null && entity.EntitySourceSettings != null)
                {
                    using (var entitySourceSettingsInsert = new SqlCommand(entitySourceSettingsInsertString, connection, transaction))
                    {
                        // Parameter names come from the shared interfaces, so both settings types
                        // must expose the same Version, Values, NamedSecrets, ModifiedDate and
                        // Active columns.
                        AddParameter(entitySourceSettingsInsert, $"@{nameof(IEntitySetting.Version)}", entity.EntitySourceSettings.Version);
                        AddParameter(entitySourceSettingsInsert, $"@{nameof(IEntitySetting.Values)}", entity.EntitySourceSettings.Values);
                        AddParameter(entitySourceSettingsInsert, $"@{nameof(IEntitySetting.NamedSecrets)}", entity.EntitySourceSettings.NamedSecrets);
                        AddParameter(entitySourceSettingsInsert, $"@{nameof(ISceManagementDatabaseObject.ModifiedDate)}", entity.EntitySourceSettings.ModifiedDate);
                        AddParameter(entitySourceSettingsInsert, $"@{nameof(IDataActiveCheck.Active)}", entity.EntitySourceSettings.Active);

                        // The ExecuteScalar result is the new settings row id, read back because
                        // the insert string was built with true.
                        entitySourceSettingsId = Convert.ToInt32(entitySourceSettingsInsert.ExecuteScalar());
                    }
                }

                if (entityPartnerSettingsInsertString != null && entity.EntityPartnerSettings != null)
                {
                    using (var entityPartnerSettingsInsert = new SqlCommand(entityPartnerSettingsInsertString, connection, transaction))
                    {
                        AddParameter(entityPartnerSettingsInsert, $"@{nameof(IEntitySetting.Version)}", entity.EntityPartnerSettings.Version);
                        AddParameter(entityPartnerSettingsInsert, $"@{nameof(IEntitySetting.Values)}", entity.EntityPartnerSettings.Values);
                        AddParameter(entityPartnerSettingsInsert, $"@{nameof(IEntitySetting.NamedSecrets)}", entity.EntityPartnerSettings.NamedSecrets);
                        AddParameter(entityPartnerSettingsInsert, $"@{nameof(ISceManagementDatabaseObject.ModifiedDate)}", entity.EntityPartnerSettings.ModifiedDate);
                        AddParameter(entityPartnerSettingsInsert, $"@{nameof(IDataActiveCheck.Active)}", entity.EntityPartnerSettings.Active);

                        entityPartnerSettingsId = Convert.ToInt32(entityPartnerSettingsInsert.ExecuteScalar());
                    }
                }

                // Runs after both settings inserts, so the ids captured above are already set when
                // the Entity row is written.
                using (var entityInsert = new SqlCommand(entityInsertString, connection, transaction))
                {
                    AddParameter(entityInsert, $"@{nameof(Entity.Name)}", entity.Name);
                    AddParameter(entityInsert, $"@{nameof(Entity.EntitySourceSettingsId)}", entitySourceSettingsId);
                    AddParameter(entityInsert, $"@{nameof(Entity.EntityPartnerSettingsId)}", entityPartnerSettingsId);
                    AddParameter(entityInsert, $"@{nameof(Entity.SyncSourceType)}", entity.SyncSourceType);
                    AddParameter(entityInsert, $"@{nameof(Entity.SyncPartnerType)}", entity.SyncPartnerType);
                    AddParameter(entityInsert, $"@{nameof(Entity.DatabaseName)}", entity.DatabaseName);
                    AddParameter(entityInsert, $"@{nameof(Entity.Active)}", entity.Active);

                    entityInsert.ExecuteNonQuery();
                    _Logger.LogInformation("Successfully inserted Entity '{entityName}'.", entity.Name);
                }
            });
        }
        
        /// <summary>
        /// Changes only the Username of one service account row, found by its id, and leaves the
        /// password as it is. A null or empty username is rejected with ArgumentNullException
        /// before any SQL runs.
        /// </summary>
        public void UpdateDigiTicketServiceAccountUsername(DigiTicketServiceAccount digiTicketServiceAccount, string username)
        {
            if (digiTicketServiceAccount == null)
            {
                _Logger.LogError("DigiTicketServiceAccount object is null. Cannot update null object.");
                throw new ArgumentNullException(nameof(digiTicketServiceAccount));
            }

            if (String.IsNullOrEmpty(username))
            {
                _Logger.LogError("Username must have a value");
                throw new ArgumentNullException(nameof(username));
            }

            string commandString = $"UPDATE [{nameof(DigiTicketServiceAccount)}] SET [{nameof(DigiTicketServiceAccount.Username)}] = @{nameof(DigiTicketServiceAccount.Username)} WHERE [{nameof(DigiTicketServiceAccount.DigiTicketServiceAccountId)}] = @{nameof(DigiTicketServiceAccount.DigiTicketServiceAccountId)}";

            // A single UPDATE inside its own transaction. If no row has that id, nothing changes
            // and no error is raised, because the affected-row count is not checked.
            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                using (var command = new SqlCommand(commandString, connection, transaction))
                {
                    command.Parameters.AddWithValue($"@{nameof(DigiTicketServiceAccount.Username)}", username);
                    command.Parameters.AddWithValue($"@{nameof(DigiTicketServiceAccount.DigiTicketServiceAccountId)}", digiTicketServiceAccount.DigiTicketServiceAccountId);
                    command.ExecuteNonQuery();
                }

                // Logged inside the transaction body after the update. Line breaks in the username
                // are stripped first.
                _Logger.LogInformation("Successfully updated DigiTicketServiceAccount with an ID of '{id}' to Username: '{username}'.", digiTicketServiceAccount.DigiTicketServiceAccountId, username.Replace(Environment.NewLine, ""));
            });
        }

        /// <summary>
        /// Update a single Entity in the Entity table based on the provided Entity differences.
        /// </summary>
        public void UpdateEntity(Entity entityToUpdate, Entity entityWithChanges)
        {
            // GetDifferences is used as a map from property name to new value. Only those
            // properties go into the SET clause, so unchanged columns are not written. Identical
            // objects throw ArgumentOutOfRangeException before any SQL is built.
            var differences = entityToUpdate.GetDifferences(entityWithChanges);
            if (differences.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(entityWithChanges), "No differences found between the two Entity objects.");
            }

            // The row is found by the identity column and value of entityToUpdate, never of
            // entityWithChanges, so a changed id in the second object does not redirect the
            // update.
            var idColumnName = entityToUpdate.GetIdentityColumnName();
            var idValue = entityToUpdate.GetIdentityValue();

            var whereClause = $"WHERE {idColumnName} = @{idColumnName}";
            var propertyNames = new List<string>(differences.Keys);
            // Each name in propertyNames appears as a column and as an @name parameter. The loop
            // below binds one value per difference under the same key.
            var commandString = GetUpdateStringFromPropertyNames(propertyNames, nameof(Entity), whereClause);

            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                using (var command = new SqlCommand(commandString, connection, transaction))
                {
                    AddParameter(command, $"@{idColumnName}", idValue);

                    foreach (var difference in differences)
                    {
                        AddParameter(command, $"@{difference.Key}", difference.Value);
                    }

                    command.ExecuteNonQuery();

                    _Logger.LogInformation("Successfully updated Entity with an ID of '{id}'.", idValue);
                }
            });
        }

        /// <summary>
        /// Writes the entity's in-memory CheckStartDate exactly as it is. Unlike
        /// UpdateLastCheckedDate it does not set the time itself, so the caller chooses the value.
        /// </summary>
        public void UpdateCheckStartDate(Entity entity)
        {
            string commandString = $"UPDATE [{nameof(Entity)}] SET [{nameof(Entity.CheckStartDate)}] = @{nameof(Entity.CheckStartDate)} WHERE [{nameof(Entity.EntityId)}] = @{nameof(Entity.EntityId)}";

            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                using (var command = new SqlCommand(commandString, connection, transaction))
                {
                    AddParameter(command, $"@{nameof(Entity.CheckStartDate)}", entity.CheckStartDate);
                    AddParameter(command, $"@{nameof(Entity.EntityId)}", entity.EntityId);
                    command.ExecuteNonQuery();

                    _Logger.LogInformation("Successfully updated CheckStartDate of Entity with ID of '{entityId}'", entity.EntityId);
                }
            });
        }

        /// <summary>
        /// Stamps the current UTC time on the entity object first and then writes that same value.
        /// The caller's object holds the new time even if the database write throws. Once written,
        /// GetOldestUncheckedEntity skips this entity until its delay has passed.
        /// </summary>
        public void UpdateLastCheckedDate(Entity entity)
        {
            //set the last checked date to utc now.
            entity.LastCheckedDate = DateTime.UtcNow;

            string commandString = $"UPDATE [{nameof(Entity)}] SET [{nameof(Entity.LastCheckedDate)}] = @{nameof(Entity.LastCheckedDate)} WHERE [{nameof(Entity.EntityId)}] = @{nameof(Entity.EntityId)}";

            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                using (var command = new SqlCommand(commandString, connection, transaction))
                {
                    AddParameter(command, $"@{nameof(Entity.LastCheckedDate)}", entity.LastCheckedDate);
                    AddParameter(command, $"@{nameof(Entity.EntityId)}", entity.EntityId);
                    command.ExecuteNonQuery();

                    _Logger.LogInformation("Successfully updated LastCheckedDate of Entity with ID of '{entityId}'", entity.EntityId);
                }
            });
        }

        /// <summary>
        /// Updates the Values JSON of one settings row of type T in its own transaction. T must be
        /// a DatabaseObject with a parameterless constructor so a throwaway instance can supply the
        /// table and identity column names.
        /// </summary>
        public void UpdateEntitySettingValues<T>(int id, string entitySettingsValuesJson) where T : DatabaseObject<T>, IEntitySetting, new()
        {
            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                UpdateEntitySettingsValues<T>(id, entitySettingsValuesJson, connection, transaction);
            });
        }

        /// <summary>
        /// The table name is the runtime class name of T, so the class and the table must share a
        /// name. ModifiedDate is always set to the current UTC time, not taken from the caller. An
        /// id that matches no row changes nothing and raises no error.
        /// </summary>
        private void UpdateEntitySettingsValues<T>(int id, string entitySettingsValuesJson, SqlConnection connection, SqlTransaction transaction) where T : DatabaseObject<T>, IEntitySetting, new()
        {
            var esEntity = new T();
            var tableName = esEntity.GetType().Name;
            var idColumn = esEntity.GetIdentityColumnName();

            // Only the Values and ModifiedDate columns are written; NamedSecrets and the other
            // settings columns keep their stored values.
            var esUpdateCommandString = $"UPDATE [{tableName}] " +
                $"SET [{SettingEntity.ValuesColumnName}] = @{SettingEntity.ValuesColumnName}, " +
                $"[{ISceManagementDatabaseObject.ModifiedDateColumnName}] = @{ISceManagementDatabaseObject.ModifiedDateColumnName} " +
                $"WHERE [{idColumn}] = @{idColumn}";
            using (var esUpdateCommand = new SqlCommand(esUpdateCommandString, connection, transaction))
            {
                AddParameter(esUpdateCommand, $"@{SettingEntity.ValuesColumnName}", entitySettingsValuesJson);
                AddParameter(esUpdateCommand, $"@{idColumn}", id);
                AddParameter(esUpdateCommand, $"@{ISceManagementDatabaseObject.ModifiedDateColumnName}", DateTime.UtcNow);
                esUpdateCommand.ExecuteNonQuery();
                _Logger.LogInformation("Successfully updated {tableName} Values with ID of '{id}'.", tableName, id);
            };
        }

        /// <summary>
        /// Same pattern as UpdateEntitySettingValues, for the NamedSecrets JSON column.
        /// </summary>
        public void UpdateEntitySettingNamedSecrets<T>(int id, string entitySettingsNamedSecretsJson) where T : DatabaseObject<T>, IEntitySetting, new()
        {
            ExecuteTransactionalNonQuery((connection, transaction) =>
            {
                UpdateEntitySettingsNamedSecrets<T>(id, entitySettingsNamedSecretsJson, connection, transaction);
            });
        }

        /// <summary>
        /// Writes only NamedSecrets and ModifiedDate on the row of T's table whose identity column
        /// equals id. Table and column names come from a new T instance, as in
        /// UpdateEntitySettingsValues.
        /// </summary>
        private void UpdateEntitySettingsNamedSecrets<T>(int id, string entitySettingsNamedSecretsJson, SqlConnection connection, SqlTransaction transaction) where T : DatabaseObject<T>, IEntitySetting, new()
        {
            var esEntity = new T();
            var tableName = esEntity.GetType().Name;
            var idColumn = esEntity.GetIdentityColumnName();

            var esUpdateCommandString = $"UPDATE [{tableName}] " +
                $"SET [{SettingEntity.NamedSecretsColumnName}] = @{SettingEntity.NamedSecretsColumnName}, " +
                $"[{ISceManagementDatabaseObject.ModifiedDateColumnName}] = @{ISceManagementDatabaseObject.ModifiedDateColumnName} " +
                $"WHERE [{idColumn}] = @{idColumn}";
            using (var esUpdateCommand = new SqlCommand(esUpdateCommandString, connection, transaction))
            {
                // The JSON string is bound as given. Nothing here parses or checks it before the
                // write.
                AddParameter(esUpdateCommand, $"@{SettingEntity.NamedSecretsColumnName}", entitySettingsNamedSecretsJson);
                AddParameter(esUpdateCommand, $"@{idColumn}", id);
                AddParameter(esUpdateCommand, $"@{ISceManagementDatabaseObject.ModifiedDateColumnName}", DateTime.UtcNow);
                esUpdateCommand.ExecuteNonQuery();
                _Logger.LogInformation("Successfully updated {tableName} NamedSecrets with ID of '{id}'.", tableName, id);
            };
        }
    }
}
