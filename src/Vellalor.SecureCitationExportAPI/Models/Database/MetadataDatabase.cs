/*
 * Reads entity objects and metadata from a SQL Server database, builds INSERT and UPDATE text, and
 * runs caller-supplied writes inside a transaction. Construction immediately queries the Metadata
 * table for the schema version, so an unreachable database or a missing version row makes the
 * constructor throw. That version is then passed to every object built by SelectDatabaseObjects.
 * Each operation opens its own connection from the stored connection string, logs the open and
 * close, and closes the connection in a finally block. The logged server and database names are
 * parsed from the same string.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Vellalor.Utilities;
using System;
using System.Text;

namespace Vellalor.SecureCitationExportAPI.Models.Database
{
    public class MetadataDatabase
    {
        protected const string LOGMSG_CLOSED_CONNECTION = "Connection to database {databaseName} closed";
        protected const string LOGMSG_CLOSING_CONNECTION = "Closing connection to database {databaseName}";
        protected const string LOGMSG_CLOSING_CONNECTION_WARNING = "Connection to database {databaseName} could not be closed";
        protected const string LOGMSG_OPENED_CONNECTION = "Connection to database {databaseName} opened";
        protected const string LOGMSG_OPENING_CONNECTION = "Opening connection to database {databaseName}";
        protected const string LOGMSG_OPENING_CONNECTION_ERROR = "Connection to database {databaseName} could not be opened";
        public const string METADATA_TABLE_NAME = "Metadata";
        public const string OBJECT_SCHEMA_VERSION_NAME = "SchemaVersion";
        /// <summary>
        /// Picks the most recently modified active row for the given name, so older or inactive
        /// values for the same name are ignored.
        /// </summary>
        private const string SQL_SELECT_METADATA = @"SELECT TOP 1 [Value] FROM [Metadata] WHERE [Active] = 1 AND [Name] = @NameOfObject ORDER BY [ModifiedDate] DESC";
        private string? _DatabaseName;
        private readonly ILogger _logger = ApplicationLogging.Factory.CreateLogger<MetadataDatabase>();
        private string? _ServerName;
        protected readonly string ConnectionString;
        public string DatabaseName
        {
            // Parsed from the connection string on first access and cached. Later calls reuse the
            // cached value even though the string is never parsed again.
            get { return _DatabaseName ?? (_DatabaseName = new SqlConnectionStringBuilder(ConnectionString).InitialCatalog); }
        }
        public Version SchemaVersion { get; private set; }
        public string ServerName
        {
            get { return _ServerName ?? (_ServerName = new SqlConnectionStringBuilder(ConnectionString).DataSource); }
        }
        public MetadataDatabase(string connectionString)
        {
            ConnectionString = connectionString;
            // This runs a query during construction, so ConnectionString must be assigned before
            // this line.
            SchemaVersion = ReadSchemaVersion();
        }
        /// <summary>
        /// The callback receives the open connection and the transaction. SqlClient requires
        /// commands run on a connection with a pending local transaction to have that transaction
        /// set, so the callback must attach it to its commands.
        /// </summary>
        public void ExecuteTransactionalNonQuery(Action<SqlConnection, SqlTransaction> executeCommand)
        {
            using (SqlConnection connection = new(ConnectionString))
            {
                try
                {
                    _logger.LogInformation(LOGMSG_OPENING_CONNECTION, this.DatabaseName);
                    try
                    {
                        // If opening fails, the finally block sees the connection is not open and
                        // skips the close.
                        connection.Open();
                    }
                    catch (Exception)
                    {
                        _logger.LogError(LOGMSG_OPENING_CONNECTION_ERROR, this.DatabaseName);
                        throw;
                    }
                    _logger.LogInformation(LOGMSG_OPENED_CONNECTION, this.DatabaseName);

                    SqlTransaction transaction = connection.BeginTransaction();
                    try
                    {
                        executeCommand(connection, transaction);

                        try
                        {
                            // A commit failure is logged here and rethrown into the outer catch,
                            // which then also attempts a rollback.
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError("A Transaction Commit exception occurred with a message of: {message}", ex.Message);
                            throw;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "The SQL Command failed to execute non-query operation. Rolling back transaction.");
                        try
                        {
                            transaction.Rollback();
                        }
                        catch (Exception ex2)
                        {
                            _logger.LogError(ex2, "A Rollback exception occurred with a message of: {message}", ex2.Message);
                            // If the rollback itself fails, its exception propagates and replaces
                            // the original command failure.
                            throw;
                        }
                        throw;
                    }
                }
                finally
                {
                    // Close errors are only logged as a warning, so they never hide the
                    // operation's own result or exception. The using block still disposes the
                    // connection afterwards.
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        _logger.LogInformation(LOGMSG_CLOSING_CONNECTION, this.DatabaseName);
                        try
                        {
                            connection.Close();
                            _logger.LogInformation(LOGMSG_CLOSED_CONNECTION, this.DatabaseName);
                        }
                        catch (Exception)
                        {
                            _logger.LogWarning(LOGMSG_CLOSING_CONNECTION_WARNING, this.DatabaseName);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The table name is taken to be the class name, and the WHERE column is the identity
        /// property. If no row matches, the method returns the freshly constructed default T rather
        /// than null, so callers must inspect its identity value to tell whether a row was found.
        /// </summary>
        public T GetDatabaseObjectById<T>(int id) where T : DatabaseObject<T>, new()
        {
            T result = new T();
            string? idPropName = result.GetIdentityColumnName();
            if (idPropName == null)
            {
                _logger.LogError("Error retrieving {T} from SCE Management database. {T} does not have an identity column.", typeof(T).Name, typeof(T).Name);
                throw new NotSupportedException(typeof(T).Name + " does not have an identity column defined.");
            }

            try
            {
                // The command has no connection here; SelectDatabaseObjects attaches one before
                // executing it.
                using (SqlCommand command = new($@"SELECT * FROM {typeof(T).Name} WHERE {idPropName} = @Id"))
                {
                    command.Parameters.AddWithValue("@Id", id);
                    IList<T> dbObjects = SelectDatabaseObjects<T>(command);
                    if (dbObjects.Any())
                    {
                        result = dbObjects.First();
                    }
                }
            }
            catch (Exception)
            {
                _logger.LogError("Error retrieving {T} from database.", typeof(T).Name);
                throw;
            }
            return result;
        }
        protected string GetInsertStringFromPropertyNames(IList<string> propertyNames, string tableName, bool includeScopeIdentity = false)
        {
            try
            {
                StringBuilder sb = new StringBuilder("INSERT INTO [" + tableName + "] (");

                foreach (string propName in propertyNames)
                {
                    // Comma placement compares each name against the first name in the list.
                    if (propName == propertyNames.First())
                    {
                        sb.Append($"[{propName}]");
                    }
                    else
                    {
                        sb.Append($", [{propName}]");
                    }
                }
                sb.AppendLine(") ");
                sb.AppendLine("VALUES ");
                sb.Append('(');
                foreach (string propName in propertyNames)
                {
                    if (propName == propertyNames.First())
                    {
                        sb.Append($"@{propName}");
                    }
                    else
                    {
                        sb.Append($", @{propName}");
                    }
                }
                sb.AppendLine(");");
                if (includeScopeIdentity)
                {
                    // Appended as a second statement so that ExecuteScalar on the command returns
                    // the identity value generated by the insert.
                    sb.AppendLine("SELECT SCOPE_IDENTITY();");
                }

                return sb.ToString();
            }
            catch (ArgumentOutOfRangeException)
            {
                _logger.LogError("Resulting INSERT string for {tableName} was longer than StringBuilder capacity.", tableName);
                throw;
            }
        }
        /// <summary>
        /// Returns the value's string form, or null when no active row exists for the name or the
        /// value is a database null. ReadSchemaVersion relies on that null.
        /// </summary>
        protected string GetMetadataValue(string nameOfObject)
        {
            using (SqlConnection connection = new(ConnectionString))
            {
                try
                {
                    _logger.LogInformation(LOGMSG_OPENING_CONNECTION, this.DatabaseName);
                    try
                    {
                        connection.Open();
                    }
                    catch (Exception)
                    {
                        _logger.LogError(LOGMSG_OPENING_CONNECTION_ERROR, this.DatabaseName);
                        throw;
                    }
                    _logger.LogInformation(LOGMSG_OPENED_CONNECTION, this.DatabaseName);
                    using (SqlCommand command = new(SQL_SELECT_METADATA, connection))
                    {
                        command.Parameters.AddWithValue("@NameOfObject", nameOfObject);
                        _logger.LogInformation("Selecting metadata value for '{MetadataObjectName}'", nameOfObject);

                        try
                        {
                            // ExecuteScalar reads only the first column of the first row, which
                            // matches the TOP 1 query.
                            return command.ExecuteScalar()?.ToString();
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "The SQL Command to select the value of MetadataObject '{MetadataObjectName}' failed.", nameOfObject);
                            throw;
                        }
                    }
                }
                finally
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        _logger.LogInformation(LOGMSG_CLOSING_CONNECTION, this.DatabaseName);
                        try
                        {
                            connection.Close();
                            _logger.LogInformation(LOGMSG_CLOSED_CONNECTION, this.DatabaseName);
                        }
                        catch (Exception)
                        {
                            _logger.LogWarning(LOGMSG_CLOSING_CONNECTION_WARNING, this.DatabaseName);
                        }
                    }
                }
            }
        }
        protected string GetUpdateStringFromPropertyNames(IList<string> propertyNames, string tableName, string whereClause)
        {
            // Rejecting an empty clause prevents producing an UPDATE that would touch every row of
            // the table.
            if (string.IsNullOrEmpty(whereClause))
            {
                throw new ArgumentException($"{nameof(whereClause)} cannot be null or empty", nameof(whereClause));
            }
            try
            {
                StringBuilder sb = new StringBuilder("UPDATE [" + tableName + "] SET ");

                foreach (string propName in propertyNames)
                {
                    if (propName == propertyNames.First())
                    {
                        sb.Append($"[{propName}] = @{propName}");
                    }
                    else
                    {
                        sb.Append($", [{propName}] = @{propName}");
                    }
                }
                sb.AppendLine(" ");
                sb.AppendLine(whereClause);

                return sb.ToString();
            }
            catch (ArgumentOutOfRangeException)
            {
                _logger.LogError("Resulting UPDATE string for {tableName} was longer than StringBuilder capacity.", tableName);
                throw;
            }
        }
        private Version ReadSchemaVersion()
        {
            Version result;
            string? metadataResult;

            try
            {
                // The lookup opens its own connection, so reading the version costs one extra
                // round trip per MetadataDatabase instance.
                metadataResult = this.GetMetadataValue(OBJECT_SCHEMA_VERSION_NAME);
            }
            catch (Exception)
            {
                _logger.LogError("Error retrieving Schema Version from database");
                throw;
            }
            if (metadataResult == null)
            {
                _logger.LogError("SchemaVersion Metadata object could not be found.");
                throw new Exception("SchemaVersion Metadata object could not be found");
            }

            try
            {
                // Version needs at least major and minor parts. "1.2" parses, while "1" or "abc"
                // throw ArgumentException and reach the general catch below. A part such as
                // "99999999999" exceeds Int32 and raises OverflowException.
                result = new Version(metadataResult);
            }
            catch (ArgumentNullException)
            {
                _logger.LogError("SchemaVersion Metadata object was null or empty.");
                throw;
            }
            catch (OverflowException)
            {
                _logger.LogError("Part of {SchemaVersion} value of '{result}' is larger than Int32.MaxValue.", OBJECT_SCHEMA_VERSION_NAME, metadataResult);
                throw;
            }
            catch (Exception)
            {
                _logger.LogError("{SchemaVersion} Metadata version string '{result}' is not in a valid format.", OBJECT_SCHEMA_VERSION_NAME, metadataResult);
                throw;
            }

            _logger.LogInformation("Schema version is {schemaVersion}", result.ToString());
            return result;
        }
        /// <summary>
        /// Any connection already on the caller's command is replaced with a new one, and that
        /// connection is closed before returning. The command itself stays owned and disposed by
        /// the caller.
        /// </summary>
        protected IList<T> SelectDatabaseObjects<T>(SqlCommand command)
                            where T : DatabaseObject<T>, new()
        {
            List<T> result = new List<T>();
            using (SqlConnection connection = new(ConnectionString))
            {
                try
                {
                    _logger.LogInformation(LOGMSG_OPENING_CONNECTION, this.DatabaseName);
                    try
                    {
                        connection.Open();
                    }
                    catch (Exception)
                    {
                        _logger.LogError(LOGMSG_OPENING_CONNECTION_ERROR, this.DatabaseName);
                        throw;
                    }
                    _logger.LogInformation(LOGMSG_OPENED_CONNECTION, this.DatabaseName);

                    command.Connection = connection;
                    try
                    {
                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                // Each row becomes a new T built with the schema version read at
                                // construction, so every object in one call shares the same
                                // version.
                                T? newObject = DatabaseObject<T>.CreateFromReader(dataReader, this.SchemaVersion);
                                if (newObject != null)
                                {
                                    result.Add(newObject);
                                }
                            }
                            // An empty result is logged with a count of 0 and returned as an empty
                            // list, never null.
                            _logger.LogInformation("{count} {objectTypeName} objects selected.", result.Count, typeof(T).Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "The SQL Command failed to read database values into new objects.");
                        throw;
                    }
                }
                finally
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        _logger.LogInformation(LOGMSG_CLOSING_CONNECTION, this.DatabaseName);
                        try
                        {
                            connection.Close();
                            _logger.LogInformation(LOGMSG_CLOSED_CONNECTION, this.DatabaseName);
                        }
                        catch (Exception)
                        {
                            _logger.LogWarning(LOGMSG_CLOSING_CONNECTION_WARNING, this.DatabaseName);
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// A null value or an empty string is both stored as DBNull, so empty text is written to
        /// the database as NULL. Other values, including whitespace-only strings, are passed
        /// through with the type AddWithValue infers.
        /// </summary>
        protected static void AddParameter(SqlCommand command, string parameterName, object? value)
        {
            if (value == null || value is string strValue && string.IsNullOrEmpty(strValue))
            {
                command.Parameters.AddWithValue(parameterName, DBNull.Value);
            }
            else
            {
                command.Parameters.AddWithValue(parameterName, value);
            }
        }
    }
}
