using System.Text.Json;
using Vellalor.SecureCitationExport.Data.Database;
using Vellalor.SecureCitationExport.Data.Database.SceManagement;


namespace Vellalor.SecureCitationExport.Core
{
    /// <summary>
    /// Partner-side counterpart of ISyncSourceProvider. SyncSettingsManager looks one up by
    /// SyncPartnerType and validates through it before saving.
    /// </summary>
    public interface ISyncPartnerProvider
    {
        /// <summary>
        /// A reference to the SyncPartnerSettings Type, so that it can be deserialized
        /// </summary>
        Type SyncPartnerSettingsType { get; }
        /// <summary>
        /// A reference to the EntityPartnerSettingsValues Type, so that it can be deserialized
        /// </summary>
        Type EntityPartnerSettingsValues { get; }
        /// <summary>
        /// A reference to the EntityPartnerSettingsNamedSecrets Type, so that it can be deserialized
        /// </summary>
        Type EntityPartnerSettingsNamedSecrets { get; }

        /// <summary>
        /// Builds a partner from stored JSON settings using the given serializer options. Callers
        /// must pass the same options used when the settings were serialized.
        /// </summary>
        ISyncPartner CreateSyncPartner(
            ProcessStatusCollection processStatusCollection,
            SyncPartnerSettings syncPartnerSettings,
            EntityPartnerSettings entityPartnerSettings,
            JsonSerializerOptions jsonSerializerOptions);

        /// <summary>
        /// ValidateEntityPartnerSettings json is valid during deserialization.
        /// </summary>
        /// <param name="entityPartnerSettings"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        bool ValidateEntityPartnerSettings(EntityPartnerSettings entityPartnerSettings, JsonSerializerOptions jsonSerializerOptions, out string? errorMessage);
        /// <summary>
        /// Verifies the EntityPartnerSettings json is valid.
        /// </summary>
        /// <param name="entityPartnerSettingValues"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        bool ValidateEntityPartnerSettingsValues(string? entityPartnerSettingValues, JsonSerializerOptions jsonSerializerOptions, out string? errorMessage);
        /// <summary>
        /// Verifies the EntityPartnerSettings json is valid.
        /// </summary>
        /// <param name="entityPartnerSettingNamedSecrets"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        bool ValidateEntityPartnerSettingsNamedSecrets(string? entityPartnerSettingNamedSecrets, JsonSerializerOptions jsonSerializerOptions, out string? errorMessage);
        /// <summary>
        /// Verifies the SyncPartnerSettings json is valid.
        /// </summary>
        /// <param name="syncPartnerSettings"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        bool ValidateSyncPartnerSettings(SyncPartnerSettings syncPartnerSettings, JsonSerializerOptions jsonSerializerOptions, out string? errorMessage);
    }
}
