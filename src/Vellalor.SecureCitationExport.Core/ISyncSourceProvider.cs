using System.Text.Json;
using Vellalor.SecureCitationExport.Data.Database;
using Vellalor.SecureCitationExport.Data.Database.SceManagement;


namespace Vellalor.SecureCitationExport.Core
{
    /// <summary>
    /// Registered per SyncSourceType in SceProviderCache and used to check settings before storage.
    /// </summary>
    public interface ISyncSourceProvider
    {
        /// <summary>
        /// A reference to the SyncSourceSettings Type, so that it can be deserialized
        /// </summary>
        Type SyncSourceSettingsType { get; }

        /// <summary>
        /// Type used to deserialize the entity's Values JSON.
        /// </summary>
        Type EntitySourceSettingsValues { get; }

        /// <summary>
        /// Type used to deserialize the entity's NamedSecrets JSON.
        /// </summary>
        Type EntitySourceSettingsNamedSecrets { get; }

        /// <summary>
        /// The base implementation throws when either settings record is null or cannot be
        /// deserialized.
        /// </summary>
        ISyncSource CreateSyncSource(ProcessStatusCollection processStatusCollection, SyncSourceSettings syncSourceSettings, EntitySourceSettings entitySourceSettings, JsonSerializerOptions jsonSerializerOptions);

        /// <summary>
        /// ValidateEntitySourceSettings json is valid during deserialization.
        /// </summary>
        /// <param name="entitySourceSettingsJson"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        bool ValidateEntitySourceSettings(EntitySourceSettings entitySourceSettingsJson, JsonSerializerOptions jsonSerializerOptions, out string? errorMessage);

        /// <summary>
        /// Verifies the EntitySourceSettings json is valid.
        /// </summary>
        /// <param name="entitySourceSettingValues"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        bool ValidateEntitySourceSettingsValues(string? entitySourceSettingValues, JsonSerializerOptions jsonSerializerOptions, out string? errorMessage);
        /// <summary>
        /// Verifies the EntitySourceSettings json is valid.
        /// </summary>
        /// <param name="entitySourceSettingNamedSecrets"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        bool ValidateEntitySourceSettingsNamedSecrets(string? entitySourceSettingNamedSecrets, JsonSerializerOptions jsonSerializerOptions, out string? errorMessage);
        /// <summary>
        /// Verifies the SyncSourceSettings json is valid.
        /// </summary>
        /// <param name="syncSourceSettings"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        bool ValidateSyncSourceSettings(SyncSourceSettings syncSourceSettings, JsonSerializerOptions jsonSerializerOptions, out string? errorMessage);
    }
}
