using Vellalor.SecureCitationExportAPI.Models;
using Vellalor.Utilities;

namespace Vellalor.SecureCitationExportAPI
{
    /// <summary>
    /// Represents the settings for the API.
    /// </summary>
    public class Settings
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Gets the Azure Key Vault URI.
        /// </summary>
        public string AzureKeyVaultUri { get; private set; }

        /// <summary>
        /// Gets the BCA application GUID.
        /// </summary>
        public string BcaApplicationGuid { get; private set; }

        /// <summary>
        /// Gets the count of incidents in a batch BCA GetStatus request.
        /// </summary>
        public int BcaGetStatusBatchIncidentCount { get; private set; }

        /// <summary>
        /// Gets the BCA service endpoint.
        /// </summary>
        public string BcaServiceEndpoint { get; private set; }

        /// <summary>
        /// Gets a value indicating whether to connect to the BCA service.
        /// </summary>
        public bool ConnectToBca { get; private set; }

        /// <summary>
        /// Gets the database connection for SCE management.
        /// </summary>
        public string DbConnectionSceManagement { get; private set; }

        /// <summary>
        /// Gets the IP address of the device.
        /// </summary>
        public string DeviceIpAddress { get; private set; }

        /// <summary>
        /// Gets the number of tickets in a batch DigiTICKET ExportCitation request.
        /// </summary>
        public int DigiTicketAutoExportTicketCount { get; private set; }

        /// <summary>
        /// Gets the number of tickets in a batch DigiTICKET UpdateStatus request.
        /// </summary>
        public int DigiTicketUpdateStatusTicketCount { get; private set; }

        /// <summary>
        /// Gets the delay time in minutes for entity sync and submission.
        /// </summary>
        public int EntitySyncAndSubmitDelayMinutes { get; private set; }

        private const bool DEFAULT_CONNECT_TO_BCA = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="Settings"/> class.
        /// </summary>
        public Settings()
        {
            _logger = ApplicationLogging.Factory.CreateLogger<Settings>();
            AzureKeyVaultUri = EnsureEnvironmentVariable(SETTING_NAME_AZURE_KEY_VAULT_URI);
            BcaApplicationGuid = EnsureEnvironmentVariable(SETTING_NAME_BCA_APPLICATION_GUID);
            string bcaGetStatusBatchIncidentCount = EnsureEnvironmentVariable(SETTING_NAME_BCA_GET_STATUS_BATCH_INCIDENT_COUNT);
            BcaServiceEndpoint = EnsureEnvironmentVariable(SETTING_NAME_BCA_SERVICE_ENDPOINT);
            DbConnectionSceManagement = EnsureEnvironmentVariable(SETTING_NAME_DB_CONNECTION_SCE_MANAGEMENT);
            DeviceIpAddress = EnsureEnvironmentVariable(SETTING_NAME_DEVICE_IP_ADDRESS);
            string digiTicketAutoExportTicketCount = EnsureEnvironmentVariable(SETTING_NAME_DIGITICKET_AUTO_EXPORT_TICKET_COUNT);
            string digiTicketUpdateStatusTicketCount = EnsureEnvironmentVariable(SETTING_NAME_DIGITICKET_UPDATE_STATUS_TICKET_COUNT);
            string entitySyncAndSubmitDelayMinutes = EnsureEnvironmentVariable(SETTING_NAME_ENTITY_SYNC_AND_SUBMIT_DELAY_MINUTES);

            BcaGetStatusBatchIncidentCount = int.Parse(bcaGetStatusBatchIncidentCount);
            DigiTicketAutoExportTicketCount = int.Parse(digiTicketAutoExportTicketCount);
            DigiTicketUpdateStatusTicketCount = int.Parse(digiTicketUpdateStatusTicketCount);
            EntitySyncAndSubmitDelayMinutes = int.Parse(entitySyncAndSubmitDelayMinutes);

            try
            {
                string connectToBcaString = EnsureEnvironmentVariable(SETTING_NAME_CONNECT_TO_BCA);
                if (bool.TryParse(connectToBcaString, out bool connectToBcaBool))
                {
                    ConnectToBca = connectToBcaBool;
                }
                else
                {
                    _logger.LogWarning("{variableName} cannot be parsed as a boolean value, defaulted to {defaultValue}", SETTING_NAME_CONNECT_TO_BCA, DEFAULT_CONNECT_TO_BCA);
                    ConnectToBca = DEFAULT_CONNECT_TO_BCA;
                }
            }
            catch (UndefinedSettingException)
            {
                _logger.LogInformation("{variableName} defaulted to {defaultValue}", SETTING_NAME_CONNECT_TO_BCA, DEFAULT_CONNECT_TO_BCA);
                ConnectToBca = DEFAULT_CONNECT_TO_BCA;
            }
        }
        private const string WARNING_STRING_NULL_OR_EMPTY = "{variableName} is not defined in App settings or is empty";

        /// <summary>
        /// Name of the Azure Key Vault URI setting.
        /// </summary>
        public const string SETTING_NAME_AZURE_KEY_VAULT_URI = "AzureKeyVaultUri";

        /// <summary>
        /// Name of the BCA application GUID setting.
        /// </summary>
        public const string SETTING_NAME_BCA_APPLICATION_GUID = "BcaApplicationGuid";

        /// <summary>
        /// Name of the BCA GetStatus batch incident count setting.
        /// </summary>
        public const string SETTING_NAME_BCA_GET_STATUS_BATCH_INCIDENT_COUNT = "BcaGetStatusBatchIncidentCount";

        /// <summary>
        /// Name of the BCA service endpoint setting.
        /// </summary>
        public const string SETTING_NAME_BCA_SERVICE_ENDPOINT = "BcaServiceEndpoint";

        /// <summary>
        /// Name of the connect to BCA setting.
        /// </summary>
        public const string SETTING_NAME_CONNECT_TO_BCA = "ConnectToBca";

        /// <summary>
        /// Name of the database connection for SCE management setting.
        /// </summary>
        public const string SETTING_NAME_DB_CONNECTION_SCE_MANAGEMENT = "DbConnection_sce-management";

        /// <summary>
        /// Name of the device IP address setting.
        /// </summary>
        public const string SETTING_NAME_DEVICE_IP_ADDRESS = "DeviceIpAddress";

        /// <summary>
        /// Name of the DigiTICKET auto export ticket count setting.
        /// </summary>
        public const string SETTING_NAME_DIGITICKET_AUTO_EXPORT_TICKET_COUNT = "DigiTicketAutoExportTicketCount";

        /// <summary>
        /// Name of the DigiTICKET update status ticket count setting.
        /// </summary>
        public const string SETTING_NAME_DIGITICKET_UPDATE_STATUS_TICKET_COUNT = "DigiTicketUpdateStatusTicketCount";

        /// <summary>
        /// Name of the entity sync and submit delay minutes setting.
        /// </summary>
        public const string SETTING_NAME_ENTITY_SYNC_AND_SUBMIT_DELAY_MINUTES = "EntitySyncAndSubmitDelayMinutes";

        private string EnsureEnvironmentVariable(string variableName)
        {
            string value = Environment.GetEnvironmentVariable(variableName);


            if (string.IsNullOrEmpty(value))
            {
                _logger.LogWarning(WARNING_STRING_NULL_OR_EMPTY, variableName);
                throw new UndefinedSettingException(variableName);
            }

            return value;
        }
    }
}
