/*
 * Stores new sync source and sync partner settings in the management database, but only after the
 * registered provider accepts them. Each setter first finds the provider for the given type in
 * SceProviderCache. It serializes the supplied settings' Values with the inherited
 * JsonSerializerOptions. It wraps that JSON in a database entity stamped with the current UTC time
 * and marked Active. The provider then checks the entity, and an ArgumentException is thrown if it
 * fails, so nothing is written. The two setters follow identical steps and differ only in the
 * provider and entity kinds.
 */
using System.Text.Json;
using Vellalor.SecureCitationExport.Data.Database.SceManagement;
using Vellalor.SecureCitationExport.Data.Json;


namespace Vellalor.SecureCitationExport.Core
{

    /// <summary>
    /// Manages the interaction with SyncSources
    /// </summary>
    public class SyncSettingsManager : SceManagerBase
    {
        /// <summary>
        /// Creates a manager that works against the given management database
        /// </summary>
        /// <param name="sceManagerDatabaseConnectionString"></param>
        public SyncSettingsManager(string sceManagerDatabaseConnectionString) : base(sceManagerDatabaseConnectionString)
        {
        }

        /// <summary>
        /// Used to set the sync source settings in the database
        /// </summary>
        /// <param name="syncSourceType"></param>
        /// <param name="newSyncSettings"></param>
        public void SetSyncSourceSettings(Data.Database.SyncSourceType syncSourceType, SyncSettings newSyncSettings)
        {
            ArgumentNullException.ThrowIfNull(syncSourceType, nameof(syncSourceType));
            var syncSourceProvider = SceProviderCache.SyncSourceProviders[syncSourceType];
            if (syncSourceProvider == null)
            {
                throw new ArgumentException($"Sync Source provider for type '{syncSourceType}' is not registered.",syncSourceType.ToString());
            }

            // Only Values is serialized; this JSON string becomes the entity's Values, which the
            // provider deserializes to check.
            var newValues = JsonSerializer.Serialize(newSyncSettings.Values, JsonSerializerOptions);

            SyncSourceSettings newSyncSourceSettings = new()
            {
                SyncSourceType = syncSourceType,
                Values = newValues,
                ModifiedDate = DateTime.UtcNow,
                Active = true
            };

            // The provider's error message is discarded; only the pass or fail result matters, so
            // invalid settings never reach the database.
            if(!syncSourceProvider.ValidateSyncSourceSettings(newSyncSourceSettings, JsonSerializerOptions, out string? _))
            {
                throw new ArgumentException($"Sync Source settings for type '{syncSourceType}' are not valid.", nameof(newSyncSettings));
            }
            // Reached only after validation passes; ModifiedDate holds the UTC time of this call.
            SceManagementDatabase.InsertOrUpdateSyncSourceSettings(newSyncSourceSettings);
        }

        /// <summary>
        /// Used to set the sync partner settings in the database
        /// </summary>
        /// <param name="syncPartnerType"></param>
        /// <param name="newSyncSettings"></param>
        /// <exception cref="ArgumentException"></exception>
        public void SetSyncPartnerSettings(Data.Database.SyncPartnerType syncPartnerType, SyncSettings newSyncSettings)
        {
            ArgumentNullException.ThrowIfNull(syncPartnerType, nameof(syncPartnerType));
            var syncPartnerProvider = SceProviderCache.SyncPartnerProviders[syncPartnerType];
            if (syncPartnerProvider == null)
            {
                throw new ArgumentException($"Sync partner provider for type '{syncPartnerType}' is not registered.", syncPartnerType.ToString());
            }

            // Serialized with the same options the provider uses below for its validation.
            var newValues = JsonSerializer.Serialize(newSyncSettings.Values, JsonSerializerOptions);

            SyncPartnerSettings newSyncPartnerSettings = new()
            {
                SyncPartnerType = syncPartnerType,
                Values = newValues,
                ModifiedDate = DateTime.UtcNow,
                Active = true
            };

            // Same check as the source path, using the partner provider; a false result throws
            // before anything is written.
            if (!syncPartnerProvider.ValidateSyncPartnerSettings(newSyncPartnerSettings, JsonSerializerOptions, out string? _))
            {
                throw new ArgumentException($"Sync partner settings for type '{syncPartnerType}' are not valid.", nameof(newSyncSettings));
            }
            // Written only when the partner provider accepted the settings; the entity is stored
            // as Active with the current UTC time.
            SceManagementDatabase.InsertOrUpdateSyncPartnerSettings(newSyncPartnerSettings);
        }
    }
}
