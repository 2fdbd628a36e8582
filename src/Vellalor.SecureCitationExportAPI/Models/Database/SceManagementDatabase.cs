using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Vellalor.SecureCitationExportAPI.Models.Database.SceManagement;
using Vellalor.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vellalor.SecureCitationExportAPI.Models.Database
{
  /// <summary>
  /// Expanded implementation of <see cref="MetadataDatabase"/> that adds specific methods to work
  /// with the SCE management database.
  /// </summary>
  /// <param name="connectionString">Connection string to use for database operations.</param>
  internal class SceManagementDatabase(string connectionString) : MetadataDatabase(connectionString)
  {
    #region Constants
    /// <summary>
    /// Scope to use for logging.
    /// </summary>
    private const string LOG_SCOPE = "SCE Management Database";
    /// <summary>
    /// Base <see cref="SqlCommand.CommandText"/> used to select the oldest entity.
    /// </summary>
    private const string SQL_SELECT_OLDEST_CLAUSE = "SELECT TOP 1 * FROM Entity WHERE Active = 1 AND (LastCheckedDate IS NULL OR LastCheckedDate <= DATEADD(minute, @timeToAdd, GETUTCDATE())) ORDER BY LastCheckedDate ASC";
    #endregion

    #region Private Fields
    /// <summary>
    /// <see cref="ILogger"/> instance to use for all logging operations.
    /// </summary>
    private readonly ILogger _Logger = ApplicationLogging.Factory.CreateLogger<SceManagementDatabase>();
    #endregion

    #region Internal Methods
    /// <summary>
    /// Gets all entities from the SCE Management database.
    /// </summary>
    /// <returns><see cref="IList{T}">List</see> of <see cref="Entity"/> objects.</returns>
    internal IList<Entity> GetEntities()
    {
      IList<Entity> entities = [];

      try
      {
        using var command = new SqlCommand("SELECT * FROM [Entity]");

        entities = SelectDatabaseObjects<Entity>(command);
      }
      catch (Exception)
      {
        _Logger.LogError("Error retrieving Entities from SCE Management database.");

        // Rethrow exception
        throw;
      }

      return entities;
    }
    /// <summary>
    /// Gets the entity by the provided <paramref name="entityName"/>.
    /// </summary>
    /// <param name="entityName">Name of the entity to look for.</param>
    /// <returns><see cref="Entity"/> instance if a match is found; <see langword="null"/> otherwise</returns>
    internal Entity? GetEntityByName(string entityName)
    {
      Entity? entity = null;

      try
      {
        using var command = new SqlCommand("SELECT TOP 1 * FROM [Entity] WHERE [Name] = @EntityName");
        AddParameter(command, "@EntityName", entityName);

        var entities = SelectDatabaseObjects<Entity>(command);

        if (entities.Any())
        {
          entity = entities.First();
        }

        if (entity is not null)
        {
          entity.DigiTicketServiceAccount = GetDatabaseObjectById<DigiTicketServiceAccount>(entity.DigiTicketServiceAccountId)!;
        }
      }
      catch (Exception)
      {
        _Logger.LogError("Error retrieving Entity from SCE Management database.");

        // Rethrow exception
        throw;
      }

      return entity;
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Gets the <see cref="Entity"/>, that has not been checked, and has been waiting the longest.
    /// </summary>
    /// <param name="entitySyncAndSubmitDelayMinutes">Optional amount of minutes to add to 
    /// <see cref="Entity.LastCheckedDate"/></param>  to determine if enough time has passed since the last 
    /// time an entity was sync'ed and submitted.
    /// <returns><see cref="Entity"/> object with the oldest <see cref="Entity.LastCheckedDate"/></returns>
    public Entity? GetOldestUncheckedEntity(int entitySyncAndSubmitDelayMinutes)
    {
      // Every log entry written while choosing the entity, including the error on failure, falls
      // under the SCE Management Database scope.
      using (_Logger.BeginScope(LOG_SCOPE))
      {
        Entity? entity = null;

        try
        {
          // We want to subtract the minutes so that we can determine if the LastCheckedDate
          // is too close to the current time.

          var timeToAdd = entitySyncAndSubmitDelayMinutes * -1;

          // The delay is negated so DATEADD moves the cutoff back in time; with a delay of 30, an
          // entity last checked at 09:45 UTC is skipped at 10:00 UTC, while one checked at 09:30
          // qualifies. Entities never checked (NULL) always qualify, and SQL Server sorts NULL
          // first in ascending order, so they are picked before any dated entity.
          using var selectOldestCommand = new SqlCommand(SQL_SELECT_OLDEST_CLAUSE);
          AddParameter(selectOldestCommand, "@timeToAdd", timeToAdd);

          var entities = SelectDatabaseObjects<Entity>(selectOldestCommand);

          // TOP 1 in the query limits the result to at most one row; an empty list means no active
          // entity is due yet, and null is returned.
          if (entities.Any())
          {
            // There should only ever be one in the list!

            entity = entities.First();
          }

          if (entity is not null)
          {
            // The account is loaded in a second query because Entity.DigiTicketServiceAccount has
            // no column attribute and is not filled from the Entity row.
            entity.DigiTicketServiceAccount = GetDatabaseObjectById<DigiTicketServiceAccount>(entity.DigiTicketServiceAccountId)!;

            _Logger.LogInformation("Selected DigiTicketServiceAccount with ID of {recordId}.", entity.DigiTicketServiceAccountId);
          }

          return entity;
        }
        catch (Exception)
        {
          _Logger.LogError("Error retrieving Oldest Entity from SCE Management database.");

          // Rethrow exception
          throw;
        }
      }
    }
    /// <summary>
    /// Inserts a <see cref="DigiTicketServiceAccount"/> object to the SCE Management database, based on the 
    /// provided <paramref name="entity"/> object.
    /// </summary>
    /// <param name="entity"><see cref="Entity"/> object that contains the details of the 
    /// <see cref="DigiTicketServiceAccount"/> to insert.</param>
    public void InsertDigiTicketServiceAccountOnEntity(Entity entity)
    {
      if (entity is null)
      {
        _Logger.LogError("Entity object is null. Cannot insert null object.");
        throw new ArgumentNullException(nameof(entity));
      }

      if (entity.DigiTicketServiceAccount is null)
      {
        _Logger.LogError("Entity cannot have a null value for DigiTicketServiceAccount.");
        throw new ArgumentNullException(nameof(entity), "Missing DigiTicketServiceAccount object instance.");
      }

      // The identity and Active columns are removed so the insert leaves them to the database; the
      // true flag passed below asks the insert string to yield the new identity, which
      // ExecuteScalar reads.
      var dtsaColumnNames = DatabaseObject<DigiTicketServiceAccount>.GetDatabaseColumns(SchemaVersion);
      dtsaColumnNames.Remove(nameof(DigiTicketServiceAccount.DigiTicketServiceAccountId));
      dtsaColumnNames.Remove(nameof(DigiTicketServiceAccount.Active));

      var dtsaInsertQueryString = GetInsertStringFromPropertyNames(dtsaColumnNames, nameof(DigiTicketServiceAccount), true);

      // The account insert and the entity update share one transaction, so a failed update also
      // discards the new account row instead of leaving it unlinked.
      ExecuteTransactionalNonQuery((connection, transaction) =>
      {
        using var command = new SqlCommand(dtsaInsertQueryString, connection, transaction);

        command.Parameters.AddWithValue("@Username", entity.DigiTicketServiceAccount.Username);
        command.Parameters.AddWithValue("@Password", entity.DigiTicketServiceAccount.Password);

        // The id returned here is the only link between the new account and the entity; it must be
        // read before the second command is built.
        var dtsaId = Convert.ToInt32(command.ExecuteScalar());

        var updateEntityString = $"UPDATE [{nameof(Entity)}] SET [DigiTicketServiceAccountId] = @DigiTicketServiceAccountId WHERE [EntityId] = @EntityId";

        using var updateEntityCommand = new SqlCommand(updateEntityString, connection, transaction);
        AddParameter(updateEntityCommand, $"@{nameof(Entity.DigiTicketServiceAccountId)}", dtsaId);
        AddParameter(updateEntityCommand, $"@{nameof(Entity.EntityId)}", entity.EntityId);

        updateEntityCommand.ExecuteNonQuery();

        // Newlines are stripped from the username so a crafted value cannot split the log entry
        // into several lines.
        _Logger.LogInformation("Successfully inserted DigiTicketServiceAccount '{accountName}', and updated entity with Id '{entityId}'.",
          entity.DigiTicketServiceAccount.Username.Replace(Environment.NewLine, ""), entity.EntityId);
      });
    }
    /// <summary>
    /// Inserts an <see cref="Entity"/> object to the SCE Management database.
    /// </summary>
    /// <param name="entity"><see cref="Entity"/> object that contains the details to create.
    /// <see cref="Entity.DigiTicketServiceAccount"/> must not be <see langword="null"/>.</param>
    public void InsertEntity(Entity entity)
    {
      if (entity is null)
      {
        _Logger.LogError("Entity object is null. Cannot insert null object.");
        throw new ArgumentNullException(nameof(entity));
      }

      if (entity.DigiTicketServiceAccount is null)
      {
        _Logger.LogError("Entity cannot have a null value for DigiTicketServiceAccount.");
        throw new ArgumentNullException(nameof(entity), "Missing DigiTicketServiceAccount object instance.");
      }

      var dtsaColumnNames = DatabaseObject<DigiTicketServiceAccount>.GetDatabaseColumns(SchemaVersion);
      dtsaColumnNames.Remove(nameof(DigiTicketServiceAccount.DigiTicketServiceAccountId));
      dtsaColumnNames.Remove(nameof(DigiTicketServiceAccount.Active));

      var dtsaInsertQueryString = GetInsertStringFromPropertyNames(dtsaColumnNames, nameof(DigiTicketServiceAccount), true);

      // EntityId, LastCheckedDate and Active are left out, so a new entity gets its id and Active
      // value from the database and a NULL LastCheckedDate, which makes it the first pick of
      // GetOldestUncheckedEntity.
      var entityColumnNames = DatabaseObject<Entity>.GetDatabaseColumns(SchemaVersion);
      entityColumnNames.Remove(nameof(Entity.EntityId));
      entityColumnNames.Remove(nameof(Entity.LastCheckedDate));
      entityColumnNames.Remove(nameof(Entity.Active));

      var entityInsertString = GetInsertStringFromPropertyNames(entityColumnNames, nameof(Entity), false);

      // Both inserts run in one transaction; if the entity insert fails, the account inserted just
      // before is rolled back too.
      ExecuteTransactionalNonQuery((connection, transaction) =>
      {
        using var command = new SqlCommand(dtsaInsertQueryString, connection, transaction);

        command.Parameters.AddWithValue("@Username", entity.DigiTicketServiceAccount.Username);
        command.Parameters.AddWithValue("@Password", entity.DigiTicketServiceAccount.Password);

        var dtsaId = Convert.ToInt32(command.ExecuteScalar());

        using var entityInsertCommand = new SqlCommand(entityInsertString, connection, transaction);
        // Parameters are named after the remaining Entity columns so they match the placeholders
        // built from those same property names.
        AddParameter(entityInsertCommand, $"@{nameof(Entity.DigiTicketServiceAccountId)}", dtsaId);
        AddParameter(entityInsertCommand, $"@{nameof(Entity.Name)}", entity.Name);
        AddParameter(entityInsertCommand, $"@{nameof(Entity.SubmittingAgencyName)}", entity.SubmittingAgencyName);
        AddParameter(entityInsertCommand, $"@{nameof(Entity.Ori)}", entity.Ori);
        AddParameter(entityInsertCommand, $"@{nameof(Entity.SubmittingSystemId)}", entity.SubmittingSystemId);
        AddParameter(entityInsertCommand, $"@{nameof(Entity.SubmittingSystemPassword)}", entity.SubmittingSystemPassword);
        AddParameter(entityInsertCommand, $"@{nameof(Entity.RequestUserId)}", entity.RequestUserId);
        AddParameter(entityInsertCommand, $"@{nameof(Entity.ConnectionStringSettingName)}", entity.ConnectionStringSettingName);
        AddParameter(entityInsertCommand, $"@{nameof(Entity.DigiTicketUrl)}", entity.DigiTicketUrl);
        AddParameter(entityInsertCommand, $"@{nameof(Entity.DigiTicketExporter)}", entity.DigiTicketExporter);

        entityInsertCommand.ExecuteNonQuery();

        _Logger.LogInformation("Successfully inserted DigiTicketServiceAccount '{accountName}', and Entity '{entityName}'.",
          entity.DigiTicketServiceAccount.Username.Replace(Environment.NewLine, ""), entity.Name);
      });
    }

    /// <summary>
    /// Updates an existing <see cref="DigiTicketServiceAccount"/> object instance from SCE Management database.
    /// </summary>
    /// <param name="digiTicketServiceAccount"><see cref="DigiTicketServiceAccount"/> to update.
    /// <see cref="DigiTicketServiceAccount.DigiTicketServiceAccountId"/> must not be <c>0</c>.</param>
    /// <param name="username">Value to set on <see cref="DigiTicketServiceAccount.Username"/>.</param>
    internal void UpdateDigiTicketServiceAccountUsername(DigiTicketServiceAccount digiTicketServiceAccount, string username)
    {
      if (digiTicketServiceAccount is null)
      {
        _Logger.LogError("DigiTicketServiceAccount object is null. Cannot update null object.");
        throw new ArgumentNullException(nameof(digiTicketServiceAccount));
      }

      // An empty username is rejected like a null one, so an account is never set to a blank
      // username.
      if (string.IsNullOrEmpty(username))
      {
        _Logger.LogError("Username must have a value");
        throw new ArgumentNullException(nameof(username));
      }

      var commandString = $"UPDATE [{nameof(DigiTicketServiceAccount)}] SET [{nameof(DigiTicketServiceAccount.Username)}] = @{nameof(DigiTicketServiceAccount.Username)} WHERE [{nameof(DigiTicketServiceAccount.DigiTicketServiceAccountId)}] = @{nameof(DigiTicketServiceAccount.DigiTicketServiceAccountId)}";

      ExecuteTransactionalNonQuery((connection, transaction) =>
      {
        using (var command = new SqlCommand(commandString, connection, transaction))
        {
          command.Parameters.AddWithValue($"@{nameof(DigiTicketServiceAccount.Username)}", username);
          command.Parameters.AddWithValue($"@{nameof(DigiTicketServiceAccount.DigiTicketServiceAccountId)}", digiTicketServiceAccount.DigiTicketServiceAccountId);

          // Execute the command
          command.ExecuteNonQuery();
        }

        _Logger.LogInformation("Successfully updated DigiTicketServiceAccount with an ID of '{id}' to Username: '{username}'.",
            digiTicketServiceAccount.DigiTicketServiceAccountId, username.Replace(Environment.NewLine, ""));
      });
    }
    /// <summary>
    /// Updates an existing <see cref="Entity"/> object instance from SCE Management database.
    /// </summary>
    /// <param name="entityToUpdate"><see cref="Entity"/> to update.
    /// <see cref="Entity.EntityId"/> must not be <c>0</c>.</param>
    /// <param name="entityWithChanges"><see cref="Entity"/> object with changes for updates</param>
    /// <exception cref="ArgumentOutOfRangeException">Thrown when no differences are found between the two objects.</exception>
    internal void UpdateEntity(Entity entityToUpdate, Entity entityWithChanges)
    {
      // Only the changed columns are written, and the id always comes from entityToUpdate, so
      // values in entityWithChanges cannot move the update to another row.
      var differences = entityToUpdate.GetDifferences(entityWithChanges);

      // Zero differences is treated as a caller error and throws rather than running an update
      // that would change nothing.
      if (differences.Count < 1) throw new ArgumentOutOfRangeException(nameof(entityWithChanges), "No differences found between the two Entity objects.");

      // Get the name of the ID column to use in the WHERE clause
      string idColumnName = entityToUpdate.GetIdentityColumnName();
      object idValue = entityToUpdate.GetIdentityValue();

      string whereClause = $"WHERE {idColumnName} = @{idColumnName}";

      var columns = differences.Keys.ToList();

      var commandString = GetUpdateStringFromPropertyNames(columns, nameof(Entity), whereClause);

      ExecuteTransactionalNonQuery((connection, transaction) =>
      {
        using (var command = new SqlCommand(commandString, connection, transaction))
        {
          AddParameter(command, $"@{idColumnName}", idValue);

          foreach (var kvp in differences)
          {
            AddParameter(command, $"@{kvp.Key}", kvp.Value);
          }

          // Execute the command
          command.ExecuteNonQuery();

          _Logger.LogInformation("Successfully updated Entity with an ID of '{id}'.", idValue);
        }
      });
    }
    /// <summary>
    /// Updates the <see cref="Entity.LastCheckedDate"/> property for the provided <see cref="Entity"/>.
    /// </summary>
    /// <remarks>Sets <see cref="Entity.LastCheckedDate"/> value to current UTC time.</remarks>
    /// <param name="entity"><see cref="Entity"/> object to update.</param>
    public void UpdateLastCheckedDate(Entity entity)
    {
      // The in-memory entity is changed before the database write; if the update fails, the object
      // still holds the new time while the row does not.
      entity.LastCheckedDate = DateTime.UtcNow;

      var commandString = $"UPDATE [{nameof(Entity)}] SET [{nameof(Entity.LastCheckedDate)}] = @{nameof(Entity.LastCheckedDate)} WHERE [{nameof(Entity.EntityId)}] = @{nameof(Entity.EntityId)}";

      ExecuteTransactionalNonQuery((connection, transaction) =>
      {
        using (var command = new SqlCommand(commandString, connection, transaction))
        {
          AddParameter(command, $"@{nameof(Entity.LastCheckedDate)}", entity.LastCheckedDate);
          AddParameter(command, $"@{nameof(Entity.EntityId)}", entity.EntityId);

          // Execute the command
          command.ExecuteNonQuery();

          _Logger.LogInformation("Successfully updated LastCheckedDate of Entity with ID of '{entityId}'", entity.EntityId);
        }
      });
    }
    #endregion
  }
}
