using System.Text.Json;
using Vellalor.SecureCitationExport.Data.Database;
using Vellalor.SecureCitationExport.Data.Database.SceManagement;


namespace Vellalor.SecureCitationExport.Core
{
    /// <summary>
    /// Abstract class from SyncSourceProvider
    /// </summary>
    /// <typeparam name="TSyncSourceSettings"></typeparam>
    /// <typeparam name="TEntitySourceSettingsValues"></typeparam>
    /// <typeparam name="TEntitySourceSettingsNamedSecrets"></typeparam>
    public abstract class SyncSourceProviderBase<TSyncSourceSettings, TEntitySourceSettingsValues, TEntitySourceSettingsNamedSecrets>
        : ISyncSourceProvider
    {
        /// <summary>
        /// Shown in error messages so a failure points to the provider that raised it.
        /// </summary>
        public abstract string SyncSourceProviderName { get; }

        /// <summary>
        /// Exposed as a Type so callers can deserialize settings without knowing the generic
        /// argument.
        /// </summary>
        public Type SyncSourceSettingsType => typeof(TSyncSourceSettings);

        public Type EntitySourceSettingsValues => typeof(TEntitySourceSettingsValues);

        public Type EntitySourceSettingsNamedSecrets => typeof(TEntitySourceSettingsNamedSecrets);

        /// <summary>
        /// This method must be implemented by the concrete class to create a concrete instance of ISyncSource
        /// </summary>
        /// <param name="processStatusCollection"></param>
        /// <param name="syncSourceSettingsObject"></param>
        /// <param name="entitySourceSettingsValue"></param>
        /// <param name="entitySourceSettingsNamedSecrets"></param>
        /// <returns></returns>
        public abstract ISyncSource CreateConcreteSyncSource(
            ProcessStatusCollection processStatusCollection, 
            TSyncSourceSettings syncSourceSettingsObject,
            TEntitySourceSettingsValues entitySourceSettingsValue,
            TEntitySourceSettingsNamedSecrets entitySourceSettingsNamedSecrets);

        /// <summary>
        /// Creates an instance of ISyncSource
        /// </summary>
        /// <param name="processStatusCollection"></param>
        /// <param name="syncSourceSettings"></param>
        /// <param name="entitySourceSettings"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <returns></returns>
        public virtual ISyncSource CreateSyncSource(ProcessStatusCollection processStatusCollection, SyncSourceSettings syncSourceSettings, EntitySourceSettings entitySourceSettings, JsonSerializerOptions jsonSerializerOptions)
        {
            // Both settings records are required, because all three deserialized objects are
            // passed to the concrete factory.
            if (syncSourceSettings == null)
            {
                throw new ArgumentNullException(nameof(syncSourceSettings), $"{SyncSourceProviderName} requires syncSourceSettings.");
            }
            if (entitySourceSettings == null)
            {
                throw new ArgumentNullException(nameof(entitySourceSettings), $"{SyncSourceProviderName} requires entitySourceSettings.");
            }

            // Each of the three steps throws rather than returning null, so the concrete factory
            // never receives a null settings object.
            var syncSourceSettingsObject = DeserializeSettings<TSyncSourceSettings>(syncSourceSettings.Values, jsonSerializerOptions);
            var entitySourceSettingsValue = DeserializeSettings<TEntitySourceSettingsValues>(entitySourceSettings.Values, jsonSerializerOptions);
            // NamedSecrets is deserialized from the entity settings row and not from the sync
            // source settings.
            var entitySourceSettingsNamedSecrets = DeserializeSettings<TEntitySourceSettingsNamedSecrets>(entitySourceSettings.NamedSecrets, jsonSerializerOptions);
            // Deserializing here keeps JSON handling in the base class, so subclasses only build
            // the source from typed objects.
            return CreateConcreteSyncSource(processStatusCollection, syncSourceSettingsObject, entitySourceSettingsValue, entitySourceSettingsNamedSecrets);
        }

        /// <summary>
        /// Verifies the EntitySourceSettings json is valid.  Sets the message if not valid.
        /// </summary>
        /// <param name="entitySourceSettings"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public virtual bool ValidateEntitySourceSettings(EntitySourceSettings entitySourceSettings, JsonSerializerOptions jsonSerializerOptions, out string? errorMessage)
        {
            // Returns false for a null argument instead of throwing, unlike CreateSyncSource.
            if (entitySourceSettings == null)
            {
                errorMessage = $"{SyncSourceProviderName} requires entitySourceSettings.";
                return false;
            }
            // Values are checked before NamedSecrets, and the first failure's message is the one
            // returned.
            if (!ValidateEntitySourceSettingsValues(entitySourceSettings.Values, jsonSerializerOptions, out errorMessage))
            {
                return false;
            }

            if (!ValidateEntitySourceSettingsNamedSecrets(entitySourceSettings.NamedSecrets, jsonSerializerOptions, out errorMessage))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Verifies the EntitySourceSettings Values json is valid.  Sets the message if not valid.
        /// </summary>
        /// <param name="entitySourceSettingValues"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool ValidateEntitySourceSettingsValues(string? entitySourceSettingValues, JsonSerializerOptions jsonSerializerOptions, out string? errorMessage)
        {
            // Cleared first so the out value is null on success.
            errorMessage = null;
            TEntitySourceSettingsValues? entitySourceSettingsValue;
            try
            {
                // A null input becomes an empty string, which the JSON reader rejects, so missing
                // values fail through the catch below.
                entitySourceSettingsValue = DeserializeSettings<TEntitySourceSettingsValues>(entitySourceSettingValues ?? string.Empty, jsonSerializerOptions);
            }
            catch (Exception ex)
            {
                // The exception text is kept in the message so the caller can see why parsing
                // failed.
                errorMessage = $"Failed to deserialize EntitySourceSettings Values: {ex.Message}";
                return false;

            }
            // DeserializeSettings already throws on null, so a null result ends in the catch
            // above.
            if (entitySourceSettingsValue == null)
            {
                errorMessage = $"Failed to deserialize EntitySourceSettings Values.";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Verifies the EntitySourceSettings Named Secrets json is valid.  Sets the message if not valid.
        /// </summary>
        /// <param name="entitySourceSettingNamedSecrets"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool ValidateEntitySourceSettingsNamedSecrets(string? entitySourceSettingNamedSecrets, JsonSerializerOptions jsonSerializerOptions, out string? errorMessage)
        {
            errorMessage = null;
            TEntitySourceSettingsNamedSecrets? entitySourceSettingsNamedSecrets;
            try
            {
                // Same null-to-empty rule as Values, so missing secrets JSON counts as invalid.
                entitySourceSettingsNamedSecrets = DeserializeSettings<TEntitySourceSettingsNamedSecrets>(entitySourceSettingNamedSecrets ?? string.Empty, jsonSerializerOptions);
            }
            catch (Exception ex)
            {
                errorMessage = $"Failed to deserialize EntitySourceSettings NamedSecrets: {ex.Message}";
                return false;

            }
            if (entitySourceSettingsNamedSecrets == null)
            {
                errorMessage = $"Failed to deserialize EntitySourceSettings NamedSecrets.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Verifies the SyncSourceSettings json is valid.
        /// </summary>
        /// <param name="syncSourceSettings"></param>
        /// <param name="jsonSerializerOptions"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool ValidateSyncSourceSettings(SyncSourceSettings syncSourceSettings, JsonSerializerOptions jsonSerializerOptions, out string? errorMessage)
        {
            errorMessage = null;
            // A null record is reported through the message and not by exception, so
            // SetSyncSourceSettings can treat it as a plain failure.
            if (syncSourceSettings == null)
            {
                errorMessage = $"{SyncSourceProviderName} requires syncSourceSettings.";
                return false;
            }
            TSyncSourceSettings? syncSourceSettingsObject;
            try
            {
                // A null Values column becomes an empty string and fails to parse.
                syncSourceSettingsObject = DeserializeSettings<TSyncSourceSettings>(syncSourceSettings.Values ?? string.Empty, jsonSerializerOptions);
            }
            catch (Exception ex)
            {
                errorMessage = $"Failed to deserialize SyncSourceSettings Values: {ex.Message}";
                return false;
            }
            if (syncSourceSettingsObject == null)
            {
                errorMessage = $"Failed to deserialize SyncSourceSettings Values.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deserializes a settings json string into the requested type.  Throws if the result is null.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="settingsJson"></param>
        /// <param name="serializerOptions"></param>
        /// <returns></returns>
        public T DeserializeSettings<T>(string settingsJson, JsonSerializerOptions serializerOptions)
        {
            // The JSON literal "null" gives null for reference types, which this method turns into
            // an exception.
            var settings = JsonSerializer.Deserialize<T>(settingsJson, serializerOptions);
            if (settings != null)
            {
                return settings;
            }
            // Callers in this class catch any Exception, so this throw becomes a validation
            // failure there.
            throw new Exception("Failed to deserialize settings object.");
        }

        /// <summary>
        /// Serializes a settings object into a json string.  Throws if the result is null.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="syncSourceSettings"></param>
        /// <param name="serializerOptions"></param>
        /// <returns></returns>
        public string SerializeSettings<T>(T syncSourceSettings, JsonSerializerOptions serializerOptions)
        {
            // Serialize does not return null, so the check below is defensive.
            var settingsJson = JsonSerializer.Serialize(syncSourceSettings, serializerOptions);
            if (settingsJson != null)
            {
                return settingsJson;
            }
            throw new Exception("Failed to serialize settings object json.");
        }
    }
}
