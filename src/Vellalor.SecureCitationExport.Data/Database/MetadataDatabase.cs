/*
 * Wraps one SQL Server database reached through a connection string. The constructor reads the
 * active SchemaVersion row from the Metadata table, so building an instance opens a connection and
 * throws if the version is missing or malformed. Every operation opens its own connection, logs
 * each open and close, and closes the connection in a finally block, where a failing close only
 * logs a warning. The transactional helpers run a caller's delegate inside a transaction. The
 * protected helpers build INSERT and UPDATE text from column names, bind parameters, and read rows
 * into DatabaseObject subclasses using the stored schema version.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Vellalor.Utilities;
using System.Text;

namespace Vellalor.SecureCitationExport.Data.Database;

public class MetadataDatabase
{
    /// <summary>
    /// Message templates whose {databaseName} placeholder is filled with DatabaseName as a
    /// structured log value.
    /// </summary>
    protected const string LOGMSG_CLOSED_CONNECTION = "Connection to database {databaseName} closed";
    protected const string LOGMSG_CLOSING_CONNECTION = "Closing connection to database {databaseName}";
    protected const string LOGMSG_CLOSING_CONNECTION_WARNING = "Connection to database {databaseName} could not be closed";
    protected const string LOGMSG_OPENED_CONNECTION = "Connection to database {databaseName} opened";
    protected const string LOGMSG_OPENING_CONNECTION = "Opening connection to database {databaseName}";
    protected const string LOGMSG_OPENING_CONNECTION_ERROR = "Connection to database {databaseName} could not be opened";
    public const string METADATA_TABLE_NAME = "Metadata";

    public const string OBJECT_SCHEMA_VERSION_NAME = "SchemaVersion";
    /// <summary>
    /// Picks the newest active row for a name: when several active rows share that name, the latest
    /// ModifiedDate wins.
    /// </summary>
    private const string SQL_SELECT_METADATA = @"SELECT TOP 1 [Value] FROM [Metadata] WHERE [Active] = 1 AND [Name] = @NameOfObject ORDER BY [ModifiedDate] DESC";
    private string? _DatabaseName;
    private readonly ILogger _logger = ApplicationLogging.Factory.CreateLogger<MetadataDatabase>();
    private string? _ServerName;
    protected readonly string ConnectionString;

    /// <summary>
    /// Parsed from the connection string's Initial Catalog on first read and then cached;
    /// ServerName does the same with Data Source.
    /// </summary>
    public string DatabaseName => _DatabaseName ?? (_DatabaseName = new SqlConnectionStringBuilder(ConnectionString).InitialCatalog);
    /// <summary>
    /// Fixed for the life of the object; SelectDatabaseObjects passes it along for every row it
    /// reads.
    /// </summary>
    public Version SchemaVersion { get; private set; }

    public string ServerName => _ServerName ?? (_ServerName = new SqlConnectionStringBuilder(ConnectionString).DataSource);

    /// <summary>
    /// The schema version is read here, so the constructor needs a reachable database and throws
    /// whatever ReadSchemaVersion throws.
    /// </summary>
    public MetadataDatabase(string connectionString)
    {
        ConnectionString = connectionString;
        SchemaVersion = ReadSchemaVersion();
    }

    /// <summary>
    /// Runs executeCommand on a fresh connection inside one transaction and commits if it returns.
    /// The delegate must use the given connection and transaction for its commands. It must not
    /// commit or roll back itself, because the Commit or Rollback here would then fail.
    /// </summary>
    public void ExecuteTransactionalNonQuery(Action<SqlConnection, SqlTransaction> executeCommand)
    {
        using (var connection = new SqlConnection(ConnectionString))
        {
            try
            {
                _logger.LogInformation(LOGMSG_OPENING_CONNECTION, DatabaseName);
                // An open failure is logged and rethrown; the finally block then finds the
                // connection not open and does nothing.
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    _logger.LogError(LOGMSG_OPENING_CONNECTION_ERROR, DatabaseName);
                    throw;
                }

                _logger.LogInformation(LOGMSG_OPENED_CONNECTION, DatabaseName);

                SqlTransaction transaction = connection.BeginTransaction();

                try
                {
                    executeCommand(connection, transaction);
                    try
                    {
                        // A failed commit is logged here and rethrown into the outer catch, which
                        // logs again and tries to roll back.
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
                    // Handles failures of both the delegate and the commit. After a successful
                    // rollback the original exception is rethrown, but if the rollback itself
                    // throws, that exception replaces the original.
                    _logger.LogError(ex, "The SQL Command failed to execute non-query operation. Rolling back transaction.");
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (Exception ex2)
                    {
                        _logger.LogError(ex2, "A Rollback exception occurred with a message of: {message}", ex2.Message);
                        throw;
                    }

                    throw;
                }
            }
            finally
            {
                // Close errors are logged as warnings and swallowed so they never hide the
                // exception or result of the work above; the using block still disposes the
                // connection.
                if (connection.State == System.Data.ConnectionState.Open)
                {
                    _logger.LogInformation(LOGMSG_CLOSING_CONNECTION, DatabaseName);
                    try
                    {
                        connection.Close();
                        _logger.LogInformation(LOGMSG_CLOSED_CONNECTION, DatabaseName);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(LOGMSG_CLOSING_CONNECTION_WARNING, DatabaseName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same flow as ExecuteTransactionalNonQuery, but returns the list the delegate builds. The
    /// list is returned only after a successful commit, and any failure rethrows instead of
    /// returning the initial empty list.
    /// </summary>
    public IList<T> ExecuteTransactionalQuery<T>(Func<SqlConnection, SqlTransaction, IList<T>> executeCommand) where T : DatabaseObject<T>, new()
    {
        IList<T> results = new List<T>();

        using (var connection = new SqlConnection(ConnectionString))
        {
            try
            {
                _logger.LogInformation(LOGMSG_OPENING_CONNECTION, DatabaseName);
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    _logger.LogError(LOGMSG_OPENING_CONNECTION_ERROR, DatabaseName);
                    throw;
                }

                _logger.LogInformation(LOGMSG_OPENED_CONNECTION, DatabaseName);

                SqlTransaction transaction = connection.BeginTransaction();

                try
                {
                    results = executeCommand(connection, transaction);
                    try
                    {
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
                        throw;
                    }

                    throw;
                }
            }
            finally
            {
                if (connection.State == System.Data.ConnectionState.Open)
                {
                    _logger.LogInformation(LOGMSG_CLOSING_CONNECTION, DatabaseName);
                    try
                    {
                        connection.Close();
                        _logger.LogInformation(LOGMSG_CLOSED_CONNECTION, DatabaseName);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(LOGMSG_CLOSING_CONNECTION_WARNING, DatabaseName);
                    }
                }
            }
        }

        return results;
    }

    public T GetDatabaseObjectById<T>(int id) where T : DatabaseObject<T>, new()
    {
        T databaseObject = new T();
        string? identityColumnName = databaseObject.GetIdentityColumnName();

        if (identityColumnName == null)
        {
            _logger.LogError("Error retrieving {T} from SCE Management database. {T} does not have an identity column.", typeof(T).Name, typeof(T).Name);
            throw new NotSupportedException($"{typeof(T).Name} does not have an identity column defined.");
        }

        try
        {
            // The command has no connection yet; SelectDatabaseObjects attaches its own connection
            // and reads the rows.
            using var command = new SqlCommand($"SELECT * FROM {typeof(T).Name} WHERE {identityColumnName} = @Id");
            command.Parameters.AddWithValue("@Id", id);
            IList<T> results = SelectDatabaseObjects<T>(command);

            if (results.Any())
            {
                databaseObject = results.First();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("Error retrieving {T} from database.", typeof(T).Name);
            throw;
        }

        return databaseObject;
    }

    protected string GetInsertStringFromPropertyNames(IList<string> propertyNames, string tableName, bool includeScopeIdentity = false)
    {
        try
        {
            StringBuilder sqlInsertSb = new StringBuilder("INSERT INTO [" + tableName + "] (");

            foreach (string propertyName in propertyNames)
            {
                if (propertyName == propertyNames.First())
                {
                    sqlInsertSb.Append($"[{propertyName}]");
                }
                else
                {
                    sqlInsertSb.Append($", [{propertyName}]");
                }
            }

            sqlInsertSb.AppendLine(") ");
            sqlInsertSb.AppendLine("VALUES ");
            sqlInsertSb.Append("(");

            foreach (string propertyName in propertyNames)
            {
                if (propertyName == propertyNames.First())
                {
                    sqlInsertSb.Append($"@{propertyName}");
                }
                else
                {
                    sqlInsertSb.Append($", @{propertyName}");
                }
            }

            sqlInsertSb.AppendLine(");");

            // SELECT SCOPE_IDENTITY() returns the identity value created by this INSERT in the
            // same batch, so running the text with ExecuteScalar yields the new key.
            if (includeScopeIdentity)
            {
                sqlInsertSb.AppendLine("SELECT SCOPE_IDENTITY();");
            }

            return sqlInsertSb.ToString();
        }
        catch (ArgumentOutOfRangeException)
        {
            // StringBuilder throws ArgumentOutOfRangeException when it grows past its maximum
            // capacity; the exception is logged with the table name and rethrown.
            _logger.LogError("Resulting INSERT string for {tableName} was longer than StringBuilder capacity.", tableName);
            throw;
        }
    }

    /// <summary>
    /// Returns the newest active Value for nameOfObject as text, or null when no row matches. A
    /// database NULL in Value comes back as an empty string, because DBNull converts to empty text.
    /// </summary>
    protected string GetMetadataValue(string nameOfObject)
    {
        string metadataValue;

        using (SqlConnection connection = new SqlConnection(ConnectionString))
        {
            try
            {
                _logger.LogInformation(LOGMSG_OPENING_CONNECTION, DatabaseName);
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    _logger.LogError(LOGMSG_OPENING_CONNECTION_ERROR, DatabaseName);
                    throw;
                }

                _logger.LogInformation(LOGMSG_OPENED_CONNECTION, DatabaseName);

                using (SqlCommand command = new SqlCommand(SQL_SELECT_METADATA, connection))
                {
                    command.Parameters.AddWithValue("@NameOfObject", nameOfObject);

                    _logger.LogInformation("Selecting metadata value for '{MetadataObjectName}'", nameOfObject);

                    try
                    {
                        metadataValue = command.ExecuteScalar()?.ToString();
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
                    _logger.LogInformation(LOGMSG_CLOSING_CONNECTION, DatabaseName);
                    try
                    {
                        connection.Close();
                        _logger.LogInformation(LOGMSG_CLOSED_CONNECTION, DatabaseName);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(LOGMSG_CLOSING_CONNECTION_WARNING, DatabaseName);
                    }
                }
            }
        }

        return metadataValue;
    }

    protected string GetUpdateStringFromPropertyNames(IList<string> propertyNames, string tableName, string whereClause)
    {
        // An empty clause is refused, so the statement is never built without a row filter.
        if (string.IsNullOrEmpty(whereClause))
        {
            throw new ArgumentException("whereClause cannot be null or empty", nameof(whereClause));
        }

        try
        {
            StringBuilder sqlUpdateSb = new StringBuilder("UPDATE [" + tableName + "] SET ");
            foreach (string propertyName in propertyNames)
            {
                if (propertyName == propertyNames.First())
                {
                    sqlUpdateSb.Append($"[{propertyName}] = @{propertyName}");
                }
                else
                {
                    sqlUpdateSb.Append($", [{propertyName}] = @{propertyName}");
                }
            }
            sqlUpdateSb.AppendLine(" ");

            sqlUpdateSb.AppendLine(whereClause);

            return sqlUpdateSb.ToString();
        }
        catch (ArgumentOutOfRangeException)
        {
            _logger.LogError("Resulting UPDATE string for {tableName} was longer than StringBuilder capacity.", tableName);
            throw;
        }
    }

    /// <summary>
    /// Turns the SchemaVersion metadata value into a Version, logging each way this can fail before
    /// rethrowing.
    /// </summary>
    private Version ReadSchemaVersion()
    {
        Version result;
        string resultString;

        try
        {
            resultString = GetMetadataValue(OBJECT_SCHEMA_VERSION_NAME);
        }
        catch (Exception ex)
        {
            _logger.LogError("Error retrieving Schema Version from database");
            throw;
        }

        // When no active SchemaVersion row exists the value is null, which is reported as a plain
        // Exception.
        if (resultString == null)
        {
            _logger.LogError("SchemaVersion Metadata object could not be found.");
            throw new Exception("SchemaVersion Metadata object could not be found");
        }

        // Version needs two to four dot-separated numeric parts. "2.1" parses, while "2", "abc" or
        // an empty value throw and end up in the last catch.
        try
        {
            result = new Version(resultString);
        }
        catch (ArgumentNullException ex)
        {
            _logger.LogError("SchemaVersion Metadata object was null or empty.");
            throw;
        }
        catch (OverflowException ex)
        {
            _logger.LogError("Part of {SchemaVersion} value of '{result}' is larger than Int32.MaxValue.", OBJECT_SCHEMA_VERSION_NAME, resultString);
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError("{SchemaVersion} Metadata version string '{result}' is not in a valid format.", OBJECT_SCHEMA_VERSION_NAME, resultString);
            throw;
        }

        _logger.LogInformation("Schema version is {schemaVersion}", result.ToString());
        return result;
    }

    /// <summary>
    /// Attaches a new connection to the caller's command, runs it, and turns each row into a T
    /// through CreateFromReader, passing this database's SchemaVersion on to InitializeFromReader.
    /// The command itself is not disposed here; the caller keeps ownership of it.
    /// </summary>
    protected IList<T> SelectDatabaseObjects<T>(SqlCommand command) where T : DatabaseObject<T>, new()
    {
        List<T> results = new List<T>();

        using (SqlConnection connection = new SqlConnection(ConnectionString))
        {
            try
            {
                _logger.LogInformation(LOGMSG_OPENING_CONNECTION, DatabaseName);
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    _logger.LogError(LOGMSG_OPENING_CONNECTION_ERROR, DatabaseName);
                    throw;
                }

                _logger.LogInformation(LOGMSG_OPENED_CONNECTION, DatabaseName);

                command.Connection = connection;
                try
                {
                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            T? databaseObject = DatabaseObject<T>.CreateFromReader(dataReader, SchemaVersion);
                            if (databaseObject != null)
                            {
                                results.Add(databaseObject);
                            }
                        }

                        // The count is logged only after every row has been read. A failure in any
                        // row's InitializeFromReader aborts the whole read, and no list is
                        // returned.
                        _logger.LogInformation("{count} {objectTypeName} objects selected.", results.Count, typeof(T).Name);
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
                    _logger.LogInformation(LOGMSG_CLOSING_CONNECTION, DatabaseName);
                    try
                    {
                        connection.Close();
                        _logger.LogInformation(LOGMSG_CLOSED_CONNECTION, DatabaseName);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(LOGMSG_CLOSING_CONNECTION_WARNING, DatabaseName);
                    }
                }
            }
        }

        return results;
    }

    /// <summary>
    /// Runs a command that should return a single number and reads the first column of the first
    /// row. A result of 42 gives 42, while no rows, a NULL, text, or a value outside the int range
    /// all give 0.
    /// </summary>
    protected int GetCountOfDatabaseObjectsByCommand(SqlCommand command)
    {
        int result = 0;

        using (SqlConnection connection = new SqlConnection(ConnectionString))
        {
            try
            {
                _logger.LogInformation(LOGMSG_OPENING_CONNECTION, DatabaseName);
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    _logger.LogError(LOGMSG_OPENING_CONNECTION_ERROR, DatabaseName);
                    throw;
                }

                _logger.LogInformation(LOGMSG_OPENED_CONNECTION, DatabaseName);

                // As in SelectDatabaseObjects, the caller's command is bound to the connection
                // opened here.
                command.Connection = connection;
                try
                {
                    var scalar = command.ExecuteScalar();

                    if (scalar != null)
                    {
                        if (int.TryParse(scalar.ToString(), out int count))
                        {
                            result = count;
                        }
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
                    _logger.LogInformation(LOGMSG_CLOSING_CONNECTION, DatabaseName);
                    try
                    {
                        connection.Close();
                        _logger.LogInformation(LOGMSG_CLOSED_CONNECTION, DatabaseName);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(LOGMSG_CLOSING_CONNECTION_WARNING, DatabaseName);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Stores null and empty strings as database NULL, so an empty string written through this
    /// helper reads back as NULL. Other values go in as given, and AddWithValue infers the SQL type
    /// from the runtime type.
    /// </summary>
    protected static void AddParameter(SqlCommand command, string parameterName, object value)
    {
        if (value is null || (value is string text && string.IsNullOrEmpty(text)))
        {
            command.Parameters.AddWithValue(parameterName, DBNull.Value);
        }
        else
        {
            command.Parameters.AddWithValue(parameterName, value);
        }
    }
}
