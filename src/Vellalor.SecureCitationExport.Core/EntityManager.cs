using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Vellalor.SecureCitationExport.Data.Database;
using Vellalor.SecureCitationExport.Data.Database.SceManagement;
using Vellalor.SecureCitationExport.Data.Json;
using Vellalor.Utilities;
using System.Data.Common;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace Vellalor.SecureCitationExport.Core;
/// <summary>
/// This class contains methods and logic for managing Entity objects stored 
/// in the SCE Management database. This class relies on the 
/// <see href="https://www.nuget.org/packages/Microsoft.Extensions.Logging.Abstractions">Microsoft.Extensions.Logging.Abstractions </see>
/// nuget package.
/// </summary>
public class EntityManager : SceManagerBase
{
    private readonly ILogger _logger = ApplicationLogging.Factory.CreateLogger<EntityManager>();
    private readonly INamedSecretProvider _namedSecretProvider;
    private readonly EntityManagerSettings _settings;

    /// <summary>
    /// Initializes an instance of the EntityManager class.
    /// </summary>
    /// <param name="namedSecretProvider">An initialized INamedSecretProvider instance.</param>
    /// <param name="settings">Instance of EntityManagerSettings containing connection strings and customer database template.</param>
    public EntityManager(
        INamedSecretProvider namedSecretProvider,
        EntityManagerSettings settings)
        : base(settings.SceManagerDatabaseConnectionString, [new NamedSecretJsonConverter(namedSecretProvider)])
    {
        _namedSecretProvider = namedSecretProvider;
        _settings = settings;
    }

    /// <summary>
    /// Tries to create a new Entity in the SCE Management database. This method uses the 'sce_SceManagement_InsertEntity_V1_0' stored procedure.
    /// </summary>
    /// <param name="name">Value for 'Name'.</param>
    /// <param name="connectionStringSettingName">Value for 'ConnectionStringSettingName'.</param>
    /// <param name="submittingAgencyName">Value for 'SubmittingAgencyName'.</param>
    /// <param name="ori">Value for 'Ori'.</param>
    /// <param name="submittingSystemId">Raw BCA System ID value. This method will pass the value to INamedSecretProvider for secure storage. The returned secret name will be saved in the database.</param>
    /// <param name="submittingSystemPassword">Raw BCA System Password value. This method will pass the value to INamedSecretProvider for secure storage. The returned secret name will be saved in the database.</param>
    /// <param name="requestUserId">Value for 'RequestUserId'.</param>
    /// <param name="digiTicketUrl">Value for 'DigiTicketUrl'.</param>
    /// <param name="digiTicketExporter">Value for 'DigiTicketExporter'.</param>
    /// <param name="digiTicketServiceAccountUsername">Raw digiTICKET service account username value.</param>
    /// <param name="digiTicketServiceAccountPassword">Raw digiTICKET service account password value. This method will pass the value to INamedSecretProvider for secure storage. The returned secret name will be saved in the database. The username is stored in the database as plain text.</param>
    /// <returns>True if the Entity is successfully created, false if it is not.</returns>
    public async Task<bool> TryCreateNewEntityAsyncV1_0(
        string name,
        string connectionStringSettingName,
        string submittingAgencyName,
        string ori,
        string submittingSystemId,
        string submittingSystemPassword,
        string requestUserId,
        string digiTicketUrl,
        string digiTicketExporter,
        string digiTicketServiceAccountUsername,
        string digiTicketServiceAccountPassword)
    {
        ArgumentNullException.ThrowIfNull(name, nameof(name));
        ArgumentNullException.ThrowIfNull(connectionStringSettingName, nameof(connectionStringSettingName));
        ArgumentNullException.ThrowIfNull(submittingAgencyName, nameof(submittingAgencyName));
        ArgumentNullException.ThrowIfNull(ori, nameof(ori));
        ArgumentNullException.ThrowIfNull(submittingSystemId, nameof(submittingSystemId));
        ArgumentNullException.ThrowIfNull(submittingSystemPassword, nameof(submittingSystemPassword));
        ArgumentNullException.ThrowIfNull(requestUserId, nameof(requestUserId));
        ArgumentNullException.ThrowIfNull(digiTicketUrl, nameof(digiTicketUrl));
        ArgumentNullException.ThrowIfNull(digiTicketExporter, nameof(digiTicketExporter));
        ArgumentNullException.ThrowIfNull(digiTicketServiceAccountUsername, nameof(digiTicketServiceAccountUsername));
        ArgumentNullException.ThrowIfNull(digiTicketServiceAccountPassword, nameof(digiTicketServiceAccountPassword));

        // The name becomes the prefix of every secret name, for example "Metro-1" gives
        // "Metro-1-SubmittingSystemId". That is why only letters, digits and hyphens are allowed.
        // An empty name fails this check.
        if (!Regex.IsMatch(name, "^[a-zA-Z0-9\\-]+$"))
        {
            throw new ArgumentException("Entity name can only contain alphanumeric characters and hyphens.");
        }

        string submittingSystemIdSecretName;
        string submittingSystemPasswordSecretName;
        string digiTicketServiceAccountPasswordSecretName;

        try
        {
            // Each call receives the names of the secrets created before it, so a failure at step
            // n deletes steps 1 to n-1 before throwing. For example, if the digiTICKET password
            // fails, the ID and password secrets are removed.
            submittingSystemIdSecretName = await CreateSecretWithRollbackAsync($"{name}-SubmittingSystemId", submittingSystemId, "BCA System ID");
            submittingSystemPasswordSecretName = await CreateSecretWithRollbackAsync($"{name}-SubmittingSystemPassword", submittingSystemPassword, "BCA System Password", submittingSystemIdSecretName);
            digiTicketServiceAccountPasswordSecretName = await CreateSecretWithRollbackAsync($"{name}-DigiTicketServiceAccountPassword", digiTicketServiceAccountPassword, "digiTICKET Password", submittingSystemIdSecretName, submittingSystemPasswordSecretName);
        }
        catch (Exception)
        {
            throw new Exception("Could not securely store credentials, aborting.");
        }

        var newEntity = new Entity()
        {
            Name = name,
            ConnectionStringSettingName = connectionStringSettingName,
            SubmittingAgencyName = submittingAgencyName,
            Ori = ori,
            SubmittingSystemId = submittingSystemIdSecretName,
            SubmittingSystemPassword = submittingSystemPasswordSecretName,
            RequestUserId = requestUserId,
            DigiTicketUrl = digiTicketUrl,
            DigiTicketExporter = digiTicketExporter,
            DigiTicketServiceAccount = new DigiTicketServiceAccount()
            {
                Username = digiTicketServiceAccountUsername,
                Password = digiTicketServiceAccountPasswordSecretName,
            }
        };

        // If the insert fails, all three new secrets are deleted and the method returns false
        // instead of throwing. A failed cleanup is logged as a warning and does not change that
        // result.
        try
        {
            SceManagementDatabase.InsertEntityV1_0(newEntity);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Attempt to insert Entity to SCE Management Database failed.");
            _logger.LogInformation("Attempting to delete unused secrets from Azure KeyVault.");
            try
            {
                await RollbackSecretsAsync(
                    submittingSystemIdSecretName,
                    submittingSystemPasswordSecretName,
                    digiTicketServiceAccountPasswordSecretName);
            }
            catch (Exception ex2)
            {
                _logger.LogWarning(ex2, "Could not delete secrets from Azure KeyVault. They may need to be deleted manually.");
            }
            return false;
        }

        return true;
    }

    /// <summary>
    /// Tries to create a new Entity in the SCE Management database. This method uses the 'sce_SceManagement_InsertEntity_V1_1' stored procedure. This method can be used to create an Entity to use with any type of SyncSource or SyncPartner.
    /// </summary>
    /// <param name="name">Value for 'Name'.</param>
    /// <param name="databaseName">Value for 'DatabaseName'. The customer database will be stored on the same database server as the SCE Management database. The value for <see cref="EntityManagerSettings.SceCustomerDatabaseConnectionStringTemplate"/> will be used to get credentials needed to access the database.</param>
    /// <param name="syncSourceType">Value for 'SyncSourceType'.</param>
    /// <param name="syncPartnerType">Value for 'SyncPartnerType'.</param>
    /// <param name="entitySourceSettings">Value for 'EntitySourceSettings'.</param>
    /// <param name="entityPartnerSettings">Value for 'EntityPartnerSettings'.</param>
    /// <returns>True if the Entity is successfully created, false if it is not.</returns>
    /// <exception cref="InvalidCastException">Thrown if the value passed to <paramref name="syncSourceType"/> or <paramref name="syncPartnerType"/> is not a valid type name.</exception>
    public async Task<bool> TryCreateNewEntityAsyncV1_1(string name, string databaseName, string syncSourceType, string syncPartnerType, EntitySettings? entitySourceSettings, EntitySettings? entityPartnerSettings)
    {
        ArgumentNullException.ThrowIfNull(name, nameof(name));
        ArgumentNullException.ThrowIfNull(databaseName, nameof(databaseName));
        ArgumentNullException.ThrowIfNull(syncSourceType, nameof(syncSourceType));
        ArgumentNullException.ThrowIfNull(syncPartnerType, nameof(syncPartnerType));
        if (!Regex.IsMatch(name, "^[a-zA-Z0-9\\-]+$"))
        {
            throw new ArgumentException("Entity name can only contain alphanumeric characters and hyphens.");
        }
        SyncSourceType syncSourceTypeEnum;
        try
        {
            // Enum.Parse is case-sensitive and also accepts numeric strings. Any parse failure
            // becomes an InvalidCastException naming the bad value.
            syncSourceTypeEnum = Enum.Parse<SyncSourceType>(syncSourceType);
        }
        catch (Exception)
        {
            throw new InvalidCastException($"SyncSourceType '{syncSourceType}' is not a valid SyncSourceType.");
        }

        SyncPartnerType syncPartnerTypeEnum;
        try
        {
            syncPartnerTypeEnum = Enum.Parse<SyncPartnerType>(syncPartnerType);
        }
        catch (Exception)
        {
            throw new InvalidCastException($"SyncPartnerType '{syncPartnerType}' is not a valid SyncPartnerType.");
        }

        // CreateEntitySecretsJson adds each secret to this shared list as soon as it is created. A
        // failure partway through, including a failed validation afterwards, can therefore delete
        // exactly the secrets made so far.
        List<string> rollbackSecretNames = [];
        var newEntity = new Entity()
        {
            Name = name,
            DatabaseName = databaseName,
            SyncSourceType = syncSourceTypeEnum,
            SyncPartnerType = syncPartnerTypeEnum,
            Active = false
        };

        try
        {
            string entitySourceSettingsValuesJson;
            string entitySourceSettingsSecretsJson;
            // Source and partner settings are both optional. When one is null, its settings object
            // is not set, and no secrets or validation are done for it.
            if (entitySourceSettings is not null)
            {
                entitySourceSettingsValuesJson = JsonSerializer.Serialize(entitySourceSettings.Values, JsonSerializerOptions);
                entitySourceSettingsSecretsJson = await CreateEntitySecretsJson(name, entitySourceSettings.NamedSecrets, syncSourceTypeEnum.ToString(), rollbackSecretNames);
                newEntity.EntitySourceSettings = new EntitySourceSettings() { Version = entitySourceSettings.Version, Values = entitySourceSettingsValuesJson, NamedSecrets = entitySourceSettingsSecretsJson, ModifiedDate = DateTime.UtcNow, Active = true };
                // Validation runs after the secrets exist, because it checks the settings object
                // that holds the secret names. A failure throws into the catch below, which
                // deletes those secrets.
                if (!SceProviderCache.SyncSourceProviders[syncSourceTypeEnum].ValidateEntitySourceSettings(newEntity.EntitySourceSettings, JsonSerializerOptions, out _))
                {
                    throw new Exception($"The EntitySourceSettings JSON for entity '{name}' is not valid for the SyncSourceType '{syncSourceTypeEnum}'.");
                }
            }
            if (entityPartnerSettings is not null)
            {
                var entityPartnerSettingsValuesJson = JsonSerializer.Serialize(entityPartnerSettings.Values, JsonSerializerOptions);
                var entityPartnerSettingsSecretsJson = await CreateEntitySecretsJson(name, entityPartnerSettings.NamedSecrets, syncPartnerTypeEnum.ToString(), rollbackSecretNames);
                newEntity.EntityPartnerSettings = new EntityPartnerSettings() { Version = entityPartnerSettings.Version, Values = entityPartnerSettingsValuesJson, NamedSecrets = entityPartnerSettingsSecretsJson, ModifiedDate = DateTime.UtcNow, Active = true };
                if (!SceProviderCache.SyncPartnerProviders[syncPartnerTypeEnum].ValidateEntityPartnerSettings(newEntity.EntityPartnerSettings, JsonSerializerOptions, out _))
                {
                    throw new Exception($"The EntityPartnerSettings JSON for entity '{name}' is not valid for the SyncPartnerType '{syncPartnerTypeEnum}'.");
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("The following exception occurred while creating a secret for in INamedSecretProvider: {ExceptionMessage}", ex.Message);
            await RollbackSecretsAsync(rollbackSecretNames.ToArray());
            return false;
        }

        // A failed insert also deletes every secret made for the source and partner settings, then
        // returns false.
        try
        {
            SceManagementDatabase.InsertEntityV1_1(newEntity);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Attempt to insert Entity to SCE Management Database failed.");
            _logger.LogInformation("Attempting to delete unused secrets from Named Secret Provider.");
            try
            {
                await RollbackSecretsAsync(rollbackSecretNames.ToArray());
            }
            catch (Exception ex2)
            {
                _logger.LogWarning(ex2, "Could not delete secrets from Named Secret Provider. They may need to be deleted manually.");
            }
            return false;
        }

        return true;
    }

    /// <summary>
    /// Creates an SqlConnectionString for the associated Entity's customer database using the value in <see cref="EntityManagerSettings.SceCustomerDatabaseConnectionStringTemplate"/>  and returns it.
    /// </summary>
	/// <param name="entity">The Entity to look up DatabaseName and InstanceName to form the connection.</param>
    /// <returns>The processed connection string.</returns>
    /// <exception cref="Exception">Thrown if the associated Entity does not have a DatabaseName value defined.</exception>
    public string GetEntityDatabaseConnectionString(Entity entity)
    {
        ArgumentNullException.ThrowIfNull(entity, nameof(entity));
        // A null or empty DatabaseName throws here, so a connection string is never built against
        // the template's own catalog.
        if (string.IsNullOrEmpty(entity.DatabaseName))
        {
            throw new Exception($"Entity '{entity.Name}' does not have a DatabaseName value defined.");
        }

        // Since SCE Management and SCE Customer databases are located on the same database server, we can copy the connection string, change the DB name, and return a connection string for the customer database.
        var connectionStringBuilder = new SqlConnectionStringBuilder(_settings.SceCustomerDatabaseConnectionStringTemplate)
        {
            InitialCatalog = entity.DatabaseName
        };

        return connectionStringBuilder.ConnectionString;
    }

    /// <summary>
    /// Creates an ISyncPartner implementation instance, based on the type specified by <see cref="Entity.SyncPartnerType"/>, based on available provider implementation and properly instantiated using the entity's values for source settings, secrets, and <see cref="ProcessStatusCollection"/>.
    /// </summary>
    /// <param name="entity">The entity to create the ISyncPartner for.</param>
    /// <param name="sceCustomerDatabase">Database connection for the entity's associated customer database. Used for the instantiated ProcessStatusCollection.</param>
    /// <returns>Initialized ISyncPartner instance, based on the type specified by <see cref="Entity.SyncPartnerType"/>.</returns>
    public ISyncPartner CreateSyncPartnerFromEntity(Entity entity, SceCustomerDatabase sceCustomerDatabase)
        => SceProviderCache.SyncPartnerProviders[entity.SyncPartnerType].CreateSyncPartner(sceCustomerDatabase.ProcessStatusCollection, GetSyncPartnerSettings(entity.SyncPartnerType), entity.EntityPartnerSettings, JsonSerializerOptions);

    /// <summary>
    /// Creates an ISyncSource implementation instance, based on the type specified by <see cref="Entity.SyncSourceType"/>, based on available provider implementation and properly instantiated using the entity's values for source settings, secrets, and <see cref="ProcessStatusCollection"/>.
    /// </summary>
    /// <param name="entity">The entity to create the ISyncSource for.</param>
    /// <param name="sceCustomerDatabase">Database connection for the entity's associated customer database. Used for the instantiated ProcessStatusCollection.</param>
    /// <returns>Initialized ISyncSource instance, based on the type specified by <see cref="Entity.SyncSourceType"/>.</returns>
    public ISyncSource CreateSyncSourceFromEntity(Entity entity, SceCustomerDatabase sceCustomerDatabase)
        => SceProviderCache.SyncSourceProviders[entity.SyncSourceType].CreateSyncSource(sceCustomerDatabase.ProcessStatusCollection, GetSyncSourceSettings(entity.SyncSourceType), entity.EntitySourceSettings, JsonSerializerOptions);

    /// <summary>
    /// Returns an Entity object that match the provided name.
    /// </summary>
    /// <exception cref="Exception">Thrown if the entity is not found or could not be selected.</exception>
    public Entity GetEntity(string entityName)
    {
        ArgumentNullException.ThrowIfNull(entityName, nameof(entityName));
        // GetEntityByName returning null covers both a missing row and a failed select. Both
        // become the same exception.
        var entity = SceManagementDatabase.GetEntityByName(entityName);
        if (entity is null)
        {
            throw new Exception($"Entity with name '{entityName}' does not exist or could not be selected.");
        }
        return entity;
    }

    /// <summary>
    /// Returns the an Entity that is next in line for synchronization based on the row that was last checked the longest time ago. This method uses the 'sce_SceManagement_SelectOldestUncheckedEntity' stored procedure.
    /// </summary>
    public Entity GetNextAvailableEntity()
        => SceManagementDatabase.GetOldestUncheckedEntity(_settings.EntitySyncAndSubmitDelayMinutes);

    /// <summary>
    /// Returns an Entity object that is next in line for synchronization based on the row that was last checked the longest time ago. This method uses the 'sce_SceManagement_SelectEntityExclusiveLockForSync' stored procedure. This is intended to be used to get Entity instances for synchronization so that only one instance of the synchronization process will process the Entity during overlapping executions.
    /// </summary>
    public Entity GetNextAvailableEntityExclusiveLock()
        => SceManagementDatabase.GetEntityExclusiveLockForSync(_settings.EntitySyncAndSubmitDelayMinutes);

    /// <summary>
    /// Locally updates the Entity's CheckStartDate to the current time in UTC, and updates the database entry using the "sce_SceManagement_UpdateCheckStartDate" stored procedure.
    /// </summary>
    /// <returns>The same Entity instance that was provided, but with the CheckStartDate value updated.</returns>
    public Entity UpdateStartCheckDate(Entity entity)
    {
        ArgumentNullException.ThrowIfNull(entity, nameof(entity));
        entity.CheckStartDate = DateTime.UtcNow;
        // The start date is always set on the object, but it is written to the database only when
        // the schema version is 1.1 or later. On older databases the change stays local.
        if (DatabaseVersion >= new Version("1.1"))
        {
            SceManagementDatabase.UpdateCheckStartDate(entity);
        }

        return entity;
    }

    /// <summary>
    /// Locally updates the Entity's LastCheckedDate to the current time in UTC, and updates the database entry using the "sce_SceManagement_UpdateLastCheckedDate" stored procedure.
    /// </summary>
    /// <returns>The same Entity instance that was provided, but with the LastCheckedDate value updated.</returns>
    public Entity UpdateLastCheckedDate(Entity entity)
    {
        ArgumentNullException.ThrowIfNull(entity, nameof(entity));
        // Unlike the start date, this write is not gated on the database version.
        entity.LastCheckedDate = DateTime.UtcNow;
        SceManagementDatabase.UpdateLastCheckedDate(entity);
        return entity;
    }

    /// <summary>
    /// Creates one provider secret per entry and returns JSON that maps each original key to the
    /// created secret name, not to the raw value. Each created name is appended to
    /// rollbackSecretNames before the next one is attempted. An empty input yields an empty JSON
    /// object.
    /// </summary>
    private async Task<string> CreateEntitySecretsJson(string entityName, Dictionary<string, string> namedSecrets, string settingsTypeName, List<string> rollbackSecretNames)
    {
        var createdSecretNames = new Dictionary<string, object>();
        foreach (var secret in namedSecrets)
        {
            var createdSecretName = await CreateFormattedSecret(entityName, secret.Key, secret.Value, settingsTypeName);
            // Newlines are stripped from names before logging, so one entry cannot span several
            // log lines.
            _logger.LogInformation("Successfully created secret {SecretName} in INamedSecretProvider.", createdSecretName.Replace(Environment.NewLine, ""));
            rollbackSecretNames.Add(createdSecretName);

            createdSecretNames[secret.Key] = createdSecretName;
        }

        return JsonSerializer.Serialize(createdSecretNames, JsonSerializerOptions);
    }

    /// <summary>
    /// The secret name is "{entity}-{key}" and the content type is "{type} {key}". For example,
    /// entity "A1", key "ApiKey" and type "T" give the name "A1-ApiKey" and the content type "T
    /// ApiKey".
    /// </summary>
    private async Task<string> CreateFormattedSecret(string entityName, string secretName, string secretValue, string settingsTypeName)
        => await _namedSecretProvider.CreateSecretAsync($"{entityName}-{secretName}", secretValue, $"{settingsTypeName} {secretName}");

    /// <summary>
    /// Creates a secret using _namedSecretProvider, and if an exception occurs, it will delete any secrets specified at rollbackSecretNames, throw an exception.
    /// </summary>
    /// <returns>The created secret name.</returns>
    /// <exception cref="Exception">Thrown if an exception occurs while attempting to create a secret.</exception>
    private async Task<string> CreateSecretWithRollbackAsync(string secretName, string value, string contentType, params string[] rollbackSecretNames)
    {
        string createdSecretName;
        try
        {
            // The provider returns the name that is actually stored. This returned value, not
            // secretName, is what gets saved and later rolled back.
            createdSecretName = await _namedSecretProvider.CreateSecretAsync(secretName, value, contentType);
            _logger.LogInformation("Successfully created secret {SecretName} in INamedSecretProvider.", createdSecretName.Replace(Environment.NewLine, ""));
        }
        catch (Exception ex)
        {
            // The earlier secrets are deleted before rethrowing, so the caller only has to clean
            // up secrets created after this call returns.
            _logger.LogError("The following exception occurred while creating a secret for {SecretName} in INamedSecretProvider: {ExceptionMessage}", secretName.Replace(Environment.NewLine, ""), ex.Message);
            await RollbackSecretsAsync(rollbackSecretNames);
            throw new Exception("Could not create secret with INamedSecretProvider");
        }

        return createdSecretName;
    }

    /// <summary>
    /// Tries every name even if some deletes fail. Each failure is logged as a warning and not
    /// rethrown, so one stuck secret does not stop cleanup of the rest. An empty list does nothing.
    /// </summary>
    private async Task RollbackSecretsAsync(params string[] rollbackSecretNames)
    {
        foreach (var rollbackSecretName in rollbackSecretNames)
        {
            try
            {
                _logger.LogInformation("Attempting to delete secret {SecretName} from INamedSecretProvider to save space.", rollbackSecretName.Replace(Environment.NewLine, ""));
                await _namedSecretProvider.DeleteSecretAsync(rollbackSecretName);
            }
            catch (Exception)
            {
                _logger.LogWarning("Could not delete secret {SecretName} from INamedSecretProvider. It may need to be deleted manually.", rollbackSecretName.Replace(Environment.NewLine, ""));
            }
        }
    }

    /// <summary>
    /// Updates the EntitySettings for an Entity by passing the Dictionary of 
    /// settings and serializing it.
    /// </summary>
    public void SetEntitySourceSettings(string entityName, Dictionary<string, object> entitySettings)
    {
        // GetEntity throws if the entity does not exist. The stored Values JSON is replaced as a
        // whole, not merged.
        var entity = GetEntity(entityName);
        var updatedSettingsJson = JsonSerializer.Serialize(entitySettings, JsonSerializerOptions);
        if (!entity.EntitySourceSettingsId.HasValue)
        {
            throw new InvalidOperationException($"Entity '{entityName}' does not have any EntitySourceSettings defined.");
        }

        SceManagementDatabase.UpdateEntitySettingValues<EntitySourceSettings>(entity.EntitySourceSettingsId.Value, updatedSettingsJson);
    }

    /// <summary>
    /// Returns null when the entity has no source settings or no Values, or when the stored JSON
    /// cannot be parsed. A missing entity still throws from GetEntity.
    /// </summary>
    public Dictionary<string, object>? GetEntitySourceSettings(string entityName)
    {
        var entity = GetEntity(entityName);
        if (entity.EntitySourceSettingsId is null || entity.EntitySourceSettings is null || entity.EntitySourceSettings.Values is null)
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<Dictionary<string, object>>(entity.EntitySourceSettings.Values, JsonSerializerOptions);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Failed to deserialize EntitySourceSettings for entity '{EntityName}'.", entityName);
            return null;
        }
    }

    /// <summary>
    /// Updates the EntitySettings for an Entity by passing the Dictionary of 
    /// settings and serializing it.
    /// </summary>
    public void SetEntityPartnerSettings(string entityName, Dictionary<string, object> entitySettings)
    {
        var entity = GetEntity(entityName);
        var updatedSettingsJson = JsonSerializer.Serialize(entitySettings, JsonSerializerOptions);
        if (!entity.EntityPartnerSettingsId.HasValue)
        {
            throw new InvalidOperationException($"Entity '{entityName}' does not have any EntityPartnerSettings defined.");
        }

        SceManagementDatabase.UpdateEntitySettingValues<EntityPartnerSettings>(entity.EntityPartnerSettingsId.Value, updatedSettingsJson);
    }

    /// <summary>
    /// Returns null when the entity has no partner settings or no Values, or when the stored JSON
    /// cannot be parsed.
    /// </summary>
    public Dictionary<string, object>? GetEntityPartnerSettings(string entityName)
    {
        var entity = GetEntity(entityName);
        if (entity.EntityPartnerSettingsId is null || entity.EntityPartnerSettings is null || entity.EntityPartnerSettings.Values is null)
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<Dictionary<string, object>>(entity.EntityPartnerSettings.Values, JsonSerializerOptions);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Failed to deserialize EntityPartnerSettings for entity '{EntityName}'.", entityName);
            return null;
        }
    }

    /// <summary>
    /// Returns null when NamedSecrets is null. A JsonException from malformed JSON is passed on to
    /// the caller.
    /// </summary>
    private Dictionary<string, string>? GetEntitySecrets(IEntitySetting entitySetting)
    {
        if (entitySetting.NamedSecrets is null)
        {
            return null;
        }
        return JsonSerializer.Deserialize<Dictionary<string, string>>(entitySetting.NamedSecrets, JsonSerializerOptions);
    }

    /// <summary>
    /// Returns a List of named secret keys used for the Entity's EntityPartnerSettings.
    /// </summary>
    public List<string> GetEntityPartnerSecretNames(string entityName)
    {
        var entity = GetEntity(entityName);
        if (!entity.EntityPartnerSettingsId.HasValue || entity.EntityPartnerSettings is null)
        {
            return [];
        }

        List<string>? result;
        try
        {
            var secretNames = GetEntitySecrets(entity.EntityPartnerSettings);
            result = secretNames?.Keys.ToList();
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Failed to deserialize EntityPartnerSettings NamedSecrets for entity '{EntityName}'.", entityName);
            result = null;
        }

        return result ?? [];
    }

    /// <summary>
    /// Returns a List of named secret keys used for the Entity's EntitySourceSettings.
    /// </summary>
    public List<string> GetEntitySourceSecretNames(string entityName)
    {
        var entity = GetEntity(entityName);
        if (!entity.EntitySourceSettingsId.HasValue || entity.EntitySourceSettings is null)
        {
            return [];
        }

        List<string>? result;
        try
        {
            var secretNames = GetEntitySecrets(entity.EntitySourceSettings);
            result = secretNames?.Keys.ToList();
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Failed to deserialize EntitySourceSettings NamedSecrets for entity '{EntityName}'.", entityName);
            result = null;
        }

        return result ?? [];
    }

    /// <summary>
    /// Updates the NamedSecrets for an Entity's EntityPartnerSettings by passing the Dictionary of 
    /// secrets and serializing it.
    /// </summary>
    public async Task<Dictionary<string,bool>> SetEntityPartnerSecrets(string entityName, NamedSecretsUpdate namedSecretsUpdate)
    {
        var entity = GetEntity(entityName);
        if (!entity.EntityPartnerSettingsId.HasValue || entity.EntityPartnerSettings is null)
        {
            throw new Exception($"Entity '{entityName}' does not have any EntityPartnerSettings defined.");
        }

        // A missing NamedSecrets value is treated as an empty map, so every key in the update is
        // added as new.
        var existingNamedSecrets = GetEntitySecrets(entity.EntityPartnerSettings) ?? new Dictionary<string, string>();
        return await SetEntitySecrets(entity.Name, namedSecretsUpdate, existingNamedSecrets, entity.SyncPartnerType.ToString(), updatedNamedSecretsJson =>
        {
            // This runs inside SetEntitySecrets after the new secrets are created. Throwing here
            // rolls them back and leaves the stored row unchanged.
            if (!SceProviderCache.SyncPartnerProviders[entity.SyncPartnerType].ValidateEntityPartnerSettingsNamedSecrets(updatedNamedSecretsJson, JsonSerializerOptions, out var validationError))
            {
                throw new Exception($"Validation of updated EntityPartnerSettings NamedSecrets failed for entity '{entity.Name}': {validationError}");
            }

            SceManagementDatabase.UpdateEntitySettingNamedSecrets<EntityPartnerSettings>(entity.EntityPartnerSettingsId.Value, updatedNamedSecretsJson);
            _logger.LogInformation("Updated EntityPartnerSettings NamedSecrets for entity {EntityName}.", entity.Name);
        });
    }

    /// <summary>
    /// Updates the NamedSecrets for an Entity's EntitySourceSettings by passing the Dictionary of 
    /// secrets and serializing it.
    /// </summary>
    public async Task<Dictionary<string, bool>> SetEntitySourceSecrets(string entityName, NamedSecretsUpdate namedSecretsUpdate)
    {
        var entity = GetEntity(entityName);
        if (!entity.EntitySourceSettingsId.HasValue || entity.EntitySourceSettings is null)
        {
            throw new Exception($"Entity '{entityName}' does not have any EntitySourceSettings defined.");
        }

        var existingNamedSecrets = GetEntitySecrets(entity.EntitySourceSettings) ?? new Dictionary<string, string>();
        return await SetEntitySecrets(entity.Name, namedSecretsUpdate, existingNamedSecrets, entity.SyncSourceType.ToString(), updatedNamedSecretsJson =>
        { 
            // This runs inside SetEntitySecrets after the new secrets are created. Throwing here
            // rolls them back and leaves the stored row unchanged.
            if (!SceProviderCache.SyncSourceProviders[entity.SyncSourceType].ValidateEntitySourceSettingsNamedSecrets(updatedNamedSecretsJson, JsonSerializerOptions, out var validationError))
            {
                throw new Exception($"Validation of updated EntitySourceSettings NamedSecrets failed for entity '{entity.Name}': {validationError}");
            }

            SceManagementDatabase.UpdateEntitySettingNamedSecrets<EntitySourceSettings>(entity.EntitySourceSettingsId.Value, updatedNamedSecretsJson);
            _logger.LogInformation("Updated EntitySourceSettings NamedSecrets for entity {EntityName}.", entity.Name);
        });
    }

    /// <summary>
    /// Applies a NamedSecretsUpdate to an existing dictionary of secrets, updating the database accordingly. Assumes the update keys match json keys in either EntityPartnerSettings Values or EntitySourceSettings Values.
    /// </summary>
    /// <param name="entityName">Name of the Entity whose secrets are being updated.</param>
    /// <param name="namedSecretsUpdate">Dictionary of secrets to be added/updated, and list of keys to be removed.</param>
    /// <param name="existingSecrets">The current dictionary of secrets to base updates and deletions on.</param>
    /// <param name="entitySettingType">The type of the EntitySettings being updated.</param>
    /// <param name="validateAndUpdate">An action to be executed in order to validate the new/updated secrets, and update the database.</param>
    private async Task<Dictionary<string, bool>> SetEntitySecrets(string entityName, NamedSecretsUpdate namedSecretsUpdate, Dictionary<string, string> existingSecrets, string entitySettingType, Action<string> validateAndUpdate)
    {
        // Applies a NamedSecretsUpdate in a fixed order. First it removes deleted keys from the
        // map. Then it creates secrets for new keys. Next it validates and commits the new name
        // map to the database. Only after that commit does it change values of existing secrets
        // and delete the removed ones in the provider. The result maps every key named in the
        // update to true or false. If neither Update nor Delete is given, the result is an empty
        // map and nothing is touched.
        if (namedSecretsUpdate.Update is null && namedSecretsUpdate.Delete is null)
        {
            return new();
        }

        // A key may not appear in both Update and Delete. Later steps rely on this: an update key
        // is still present in existingSecrets when its value is written, because no delete could
        // have removed it.
        if (namedSecretsUpdate.Update is not null && namedSecretsUpdate.Delete is not null &&
            namedSecretsUpdate.Update.Keys.Intersect(namedSecretsUpdate.Delete).ToList().Count > 0)
        {
            throw new ArgumentException("The same key cannot be updated and deleted in one action.");
        }

        // Keep track of pending updates so existingSecrets can be updated and committed at one time, along with the validation.
        List<string> pendingUpdates = [];
        // Keep track of current success/fail
        Dictionary<string, bool> secretsUpdatedSuccessfully = [];

        // Initialize success/fail tracking
        if (namedSecretsUpdate.Update is not null)
        {
            // Every requested key starts as false, so the caller gets an entry for each key even
            // if processing stops early. A key that is deleted but not found, or whose provider
            // call fails, stays false.
            foreach (var key in namedSecretsUpdate.Update.Keys)
            {
                secretsUpdatedSuccessfully[key] = false;
            }
        }
        if (namedSecretsUpdate.Delete is not null)
        {
            foreach (var key in namedSecretsUpdate.Delete)
            {
                secretsUpdatedSuccessfully[key] = false;
            }
        }
        
        // Handle deletes first so that existing secret names don't conflict with new ones that were recently deleted.
        Dictionary<string, string> secretsToDelete = [];
        if (namedSecretsUpdate.Delete is not null && namedSecretsUpdate.Delete.Count > 0)
        {
            foreach (var deleteKey in namedSecretsUpdate.Delete)
            {
                // Deleting a key removes it from existingSecrets, which is the caller's
                // dictionary, so the JSON committed below no longer lists it. The provider secret
                // itself is kept until the very end, so an early failure leaves the stored names
                // still pointing at live secrets.
                if (existingSecrets.TryGetValue(deleteKey, out var currentSecretValue))
                {
                    secretsToDelete.Add(deleteKey, currentSecretValue);
                    existingSecrets.Remove(deleteKey);
                    pendingUpdates.Add(deleteKey);
                    _logger.LogInformation("Marked secret {SecretName} for deletion from entity {EntityName}.", deleteKey, entityName);
                }
                else
                {
                    _logger.LogWarning("Secret {SecretName} not found in existing secrets for entity {EntityName}, skipping deletion.", deleteKey, entityName);
                }
            }
        }

        // Handle new & updated secrets in INamedSecretProvider
        List<string> rollbackSecrets = [];
        Dictionary<string, string> secretsToAdd = [];
        Dictionary<string, string> secretsToUpdate = [];

        if (namedSecretsUpdate.Update is not null && namedSecretsUpdate.Update.Count > 0)
        {
            foreach (var updateKey in namedSecretsUpdate.Update)
            {
                // Keys already in the map only get a new value under their existing secret name,
                // so the stored name map does not change for them. Keys not in the map need a new
                // secret and a new map entry.
                if (existingSecrets.ContainsKey(updateKey.Key))
                {
                    secretsToUpdate[updateKey.Key] = updateKey.Value;
                }
                else
                {
                    secretsToAdd[updateKey.Key] = updateKey.Value;
                }
            }
        }

        try
        {
            // Create new secrets.
            // Do not attempt to update any actual secret values until a final validation has been done.
            foreach (var secret in secretsToAdd)
            {
                var createdSecretName = await CreateFormattedSecret(entityName, secret.Key, secret.Value, entitySettingType);
                rollbackSecrets.Add(createdSecretName);
                pendingUpdates.Add(secret.Key);
                existingSecrets[secret.Key] = createdSecretName;
            }

            // Apply validation & update the database last
            if (secretsToAdd.Count > 0 || secretsToDelete.Count > 0)
            {
                var updatedNamedSecretsJson = JsonSerializer.Serialize(existingSecrets, JsonSerializerOptions);
                validateAndUpdate.Invoke(updatedNamedSecretsJson);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create and commit secrets to the database, attempting to rollback created secrets...");
            await RollbackSecretsAsync(rollbackSecrets.ToArray());
            return secretsUpdatedSuccessfully;
        }

        // Mark pending updates as successful since DB was updated successfully.
        foreach (var pendingUpdate in pendingUpdates)
        {
            secretsUpdatedSuccessfully[pendingUpdate] = true;
        }

        // Finally, commit values for secrets that were not new, and mark them as success/fail as appropriate.
        foreach (var secret in secretsToUpdate)
        {
            if (existingSecrets.TryGetValue(secret.Key, out var existingSecretName))
            {
                try
                {
                    await _namedSecretProvider.UpdateSecretValueAsync(existingSecretName, secret.Value);
                    secretsUpdatedSuccessfully[secret.Key] = true;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to update secret {SecretName} for entity {EntityName}.", secret.Key, entityName);
                }
            }
        }

        // Do "deletes" in provider last, so rollback doesn't break stuff if anything up to this point fails.
        foreach (var secret in secretsToDelete)
        {
            try
            {
                await _namedSecretProvider.DeleteSecretAsync(secret.Value);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to delete secret {SecretName} for entity {EntityName}.", secret.Key, entityName);
            }
        }

        return secretsUpdatedSuccessfully;
    }
}
