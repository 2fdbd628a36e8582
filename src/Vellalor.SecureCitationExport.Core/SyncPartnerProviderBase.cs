/*
 * Turns stored JSON settings into typed objects for one sync partner and builds the partner from
 * them. A subclass fixes three types: partner-wide settings, per-entity values and per-entity
 * named secrets. CreateSyncPartner deserializes the three JSON strings with the caller's options
 * and hands the typed objects to the subclass's CreateConcreteSyncPartner. The Validate methods
 * run the same deserialization but catch failures and report them through an error message instead
 * of throwing, so settings can be checked before a partner is created.
 */
using Vellalor.SecureCitationExport.Data.Database;
using Vellalor.SecureCitationExport.Data.Database.SceManagement;
using System;
using System.Text.Json;

namespace Vellalor.SecureCitationExport.Core
{
    /// <summary>
    /// TSyncPartnerSettings is read from SyncPartnerSettings.Values, TEntityPartnerSettingsValues
    /// from EntityPartnerSettings.Values and TEntityPartnerSettingsNamedSecrets from
    /// EntityPartnerSettings.NamedSecrets; a subclass supplies the provider name and
    /// CreateConcreteSyncPartner.
    /// </summary>
    public abstract class SyncPartnerProviderBase<TSyncPartnerSettings, TEntityPartnerSettingsValues, TEntityPartnerSettingsNamedSecrets> : ISyncPartnerProvider
    {
        public abstract string SyncPartnerProviderName { get; }

        /// <summary>
        /// Exposes each type argument as a Type value, so callers can inspect the settings shapes
        /// without knowing the generic arguments.
        /// </summary>
        public Type SyncPartnerSettingsType => typeof(TSyncPartnerSettings);
        public Type EntityPartnerSettingsValues => typeof(TEntityPartnerSettingsValues);
        public Type EntityPartnerSettingsNamedSecrets => typeof(TEntityPartnerSettingsNamedSecrets);

        /// <param name="processStatusCollection">Collection of ProcessStatus objects from SCE for interacting with Sync Partners</param>
        /// <param name="syncPartnerSettings">JSON representation of non-secret sync partner settings</param>
        /// <param name="entityPartnerSettings">JSON representation entity-specific partner settings</param>
        /// <param name="jsonSerializerOptions">JsonSerializerOptions for deserializing provided JSON strings</param>
        public virtual ISyncPartner CreateSyncPartner(
            ProcessStatusCollection processStatusCollection,
            SyncPartnerSettings syncPartnerSettings,
            EntityPartnerSettings entityPartnerSettings,
            JsonSerializerOptions jsonSerializerOptions
        )
        {
            // Both settings objects are checked before any JSON is read, and each message is
            // prefixed with the subclass's provider name.
            if (syncPartnerSettings == default) throw new ArgumentNullException(nameof(syncPartnerSettings), SyncPartnerProviderName + " requires syncPartnerSettings.");
            if (entityPartnerSettings == default) throw new ArgumentNullException(nameof(entityPartnerSettings), SyncPartnerProviderName + " requires entityPartnerSettings.");

            // The strings are passed as stored, with no empty-string substitution: a null string
            // makes JsonSerializer throw ArgumentNullException, malformed JSON throws
            // JsonException, and the JSON literal null throws from DeserializeSettings. Nothing is
            // caught here, so any of these reaches the caller.
            var syncPartnerSettingsObject = DeserializeSettings<TSyncPartnerSettings>(syncPartnerSettings.Values, jsonSerializerOptions);
            var entityPartnerSettingsValues = DeserializeSettings<TEntityPartnerSettingsValues>(entityPartnerSettings.Values, jsonSerializerOptions);
            var entityPartnerSettingsNamedSecrets = DeserializeSettings<TEntityPartnerSettingsNamedSecrets>(entityPartnerSettings.NamedSecrets, jsonSerializerOptions);

            // processStatusCollection is passed through unchecked and is used only by the
            // subclass.
            return CreateConcreteSyncPartner(processStatusCollection, syncPartnerSettingsObject, entityPartnerSettingsValues, entityPartnerSettingsNamedSecrets);
        }

        public abstract ISyncPartner CreateConcreteSyncPartner(
            ProcessStatusCollection processStatusCollection,
            TSyncPartnerSettings syncPartnerSettingsObject,
            TEntityPartnerSettingsValues entityPartnerSettingsValue,
            TEntityPartnerSettingsNamedSecrets entityPartnerSettingsNamedSecrets
        );

        /// <summary>
        /// Checks run in order: missing settings, then Values, then NamedSecrets; the first failure
        /// returns false and leaves its message in errorMessage. Being virtual, it can be
        /// overridden to add provider-specific checks.
        /// </summary>
        public virtual bool ValidateEntityPartnerSettings(EntityPartnerSettings entityPartnerSettings, JsonSerializerOptions jsonSerializerOptions, out string errorMessage)
        {
            if (entityPartnerSettings == default)
            {
                errorMessage = SyncPartnerProviderName + " requires entityPartnerSettings.";
                return false;
            }

            if (!ValidateEntityPartnerSettingsValues(entityPartnerSettings.Values, jsonSerializerOptions, out errorMessage)) return false;

            if (!ValidateEntityPartnerSettingsNamedSecrets(entityPartnerSettings.NamedSecrets, jsonSerializerOptions, out errorMessage)) return false;

            return true;
        }

        public bool ValidateEntityPartnerSettingsValues(string entityPartnerSettingValues, JsonSerializerOptions jsonSerializerOptions, out string errorMessage)
        {
            // errorMessage stays null when validation passes.
            errorMessage = default;

            TEntityPartnerSettingsValues entityPartnerSettingsValues;
            try
            {
                // A null string becomes empty, which JsonSerializer rejects with JsonException, so
                // a missing value is reported as a deserialize failure instead of throwing.
                // Example: the text null makes DeserializeSettings throw, giving "Failed to
                // deserialize EntityPartnerSettings Values: Failed to deserialize settings
                // object."
                entityPartnerSettingsValues = DeserializeSettings<TEntityPartnerSettingsValues>(entityPartnerSettingValues ?? string.Empty, jsonSerializerOptions);
            }
            catch (Exception e)
            {
                errorMessage = "Failed to deserialize EntityPartnerSettings Values: " + e.Message;
                return false;
            }

            if (entityPartnerSettingsValues == null)
            {
                errorMessage = "Failed to deserialize EntityPartnerSettings Values.";
                return false;
            }

            return true;
        }

        public bool ValidateEntityPartnerSettingsNamedSecrets(string entityPartnerSettingNamedSecrets, JsonSerializerOptions jsonSerializerOptions, out string errorMessage)
        {
            errorMessage = default;

            TEntityPartnerSettingsNamedSecrets entityPartnerSettingsNamedSecrets;
            try
            {
                // Same pattern as the Values check, applied to the NamedSecrets string and
                // reported with its own prefix.
                entityPartnerSettingsNamedSecrets = DeserializeSettings<TEntityPartnerSettingsNamedSecrets>(entityPartnerSettingNamedSecrets ?? string.Empty, jsonSerializerOptions);
            }
            catch (Exception e)
            {
                errorMessage = "Failed to deserialize EntityPartnerSettings NamedSecrets: " + e.Message;
                return false;
            }

            if (entityPartnerSettingsNamedSecrets == null)
            {
                errorMessage = "Failed to deserialize EntityPartnerSettings NamedSecrets.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the entity check, this reads a single string, SyncPartnerSettings.Values, and a
        /// missing settings object fails before any deserialization.
        /// </summary>
        public bool ValidateSyncPartnerSettings(SyncPartnerSettings syncPartnerSettings, JsonSerializerOptions jsonSerializerOptions, out string errorMessage)
        {
            errorMessage = default;

            if (syncPartnerSettings == default)
            {
                errorMessage = SyncPartnerProviderName + " requires syncPartnerSettings.";
                return false;
            }

            TSyncPartnerSettings syncPartnerSettingsObject;
            try
            {
                syncPartnerSettingsObject = DeserializeSettings<TSyncPartnerSettings>(syncPartnerSettings.Values ?? string.Empty, jsonSerializerOptions);
            }
            catch (Exception e)
            {
                errorMessage = "Failed to deserialize SyncPartnerSettings Values: " + e.Message;
                return false;
            }

            if (syncPartnerSettingsObject == null)
            {
                errorMessage = "Failed to deserialize SyncPartnerSettings Values.";
                return false;
            }

            return true;
        }

        public T DeserializeSettings<T>(string settingsJson, JsonSerializerOptions serializerOptions)
        {
            // Shared by creation and validation; a JSON literal null, which Deserialize returns as
            // null for reference types, is turned into an Exception so callers do not receive a
            // null settings object.
            return JsonSerializer.Deserialize<T>(settingsJson, serializerOptions) ?? throw new Exception("Failed to deserialize settings object.");
        }

        /// <summary>
        /// Writes a settings object to JSON with the given options, the reverse of
        /// DeserializeSettings.
        /// </summary>
        public string SerializeSettings<T>(T syncPartnerSettings, JsonSerializerOptions serializerOptions)
        {
            return JsonSerializer.Serialize(syncPartnerSettings, serializerOptions) ?? throw new Exception("Failed to serialize settings object json.");
        }
    }
}
