/*
 * Runs one export pass per POST call: it reads settings, picks the oldest unchecked entity from
 * the SCE Management database, then builds that entity's customer database, Key Vault secret
 * provider, BcaService and DigiTicketService in turn. Those objects go to ICitationService, which
 * first synchronizes existing citation statuses and then submits citations; submission is not
 * attempted when synchronization throws. Each caught failure is answered with a 400 whose message
 * names the step. Once an entity has been picked, every failure path and the success path stamp
 * its last-checked date. The picked entity and the management database are shared with a local
 * function that does that stamping for setup failures.
 */
using Microsoft.AspNetCore.Mvc;
using Vellalor.AzureKeyVault;
using Vellalor.SecureCitationExport.BCA;
using Vellalor.SecureCitationExport.DigiTicket;
using Vellalor.SecureCitationExportAPI.Models;
using Vellalor.SecureCitationExportAPI.Models.Database;
using Vellalor.SecureCitationExportAPI.Services.Interfaces;
using Vellalor.Utilities;
using Azure.Identity;
using System.Security;

namespace Vellalor.SecureCitationExportAPI.Controllers;

[ApiController]
[Route("api/[controller]")]
public class CitationController : ControllerBase
{
    /// <summary>
    /// Injected service that does the per-entity status sync and submission work; this controller
    /// only prepares its inputs.
    /// </summary>
    private readonly ICitationService _CitationService;
    private readonly ILogger<CitationController> _logger;

    /// <summary>
    /// The injected factory is handed to ApplicationLogging on every construction, and the logger
    /// is then created from ApplicationLogging.Factory rather than from the factory argument
    /// directly.
    /// </summary>
    public CitationController(ILoggerFactory loggerFactory, ICitationService citationService)
    {
        _CitationService = citationService;

        ApplicationLogging.SetLoggerFactory(loggerFactory);
        this._logger = ApplicationLogging.Factory.CreateLogger<CitationController>();
    }

    [HttpPost]
    public async Task<IActionResult> SyncAndSubmitCitations()
    {
        _logger.LogInformation("SyncAndSubmitCitations executed at: {CurrentTime}", DateTime.UtcNow);

        // Settings construction reads the environment; the three catches below turn its expected
        // failures into 400 responses, while any other exception type is not caught here and
        // leaves the action.
        Settings settings;
        try
        {
            settings = new Settings();
        }
        catch (SecurityException ex)
        {
            _logger.LogCritical(ex, "An Azure security exception occurred while attempting to retrieve environment variables. Cannot continue.");
            return new BadRequestObjectResult("An Azure security exception occurred while attempting to retrieve environment variables. Cannot continue.");
        }
        catch (UndefinedSettingException ex)
        {
            // The exception message is used as the name of the missing variable in both the log
            // and the response.
            _logger.LogCritical("The required environment variable {variableName} is not defined or is empty. Cannot continue.", ex.Message);
            return new BadRequestObjectResult("The required environment variable " + ex.Message + " is not defined or is empty. Cannot continue.");
        }
        catch (FormatException ex)
        {
            _logger.LogCritical(ex, "One or more integer environment variables is not in the correct format.");
            return new BadRequestObjectResult("One or more integer environment variables is not in the correct format.");
        }
        // Logged up front; the same flag is passed into BcaService below.
        _logger.LogInformation("ConnectToBca is set to {ConnectToBca}", settings.ConnectToBca);

        SceManagementDatabase sceManagementDatabase;
        try
        {
            // Any exception from the constructor, whatever its cause, is reported as the version
            // not being determinable.
            sceManagementDatabase = new(settings.DbConnectionSceManagement);
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Sce Management database version could not be determined. Cannot continue.");
            return new BadRequestObjectResult("Sce Management database version could not be determined. Cannot continue.");
        }

        Models.Database.SceManagement.Entity? entity;
        try
        {
            // The configured delay in minutes is passed through; a null result is a normal
            // outcome, answered with 200 OK rather than an error.
            entity = sceManagementDatabase.GetOldestUncheckedEntity(settings.EntitySyncAndSubmitDelayMinutes);
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Error retrieving entity from SCE Management database. Cannot continue.");
            return new BadRequestObjectResult("Error retrieving entity from SCE Management database. Cannot continue.");
        }

        if (entity is null)
        {
            _logger.LogInformation("No entities available to process");
            return new OkObjectResult("No entities available to process");
        }
        _logger.LogInformation("Found entity '{EntityName}'.", entity.Name);

        // A setup step below that fails still stamps the entity, so that it does not stay the oldest
        // and keep every other entity from being picked.
        void UpdateLastCheckedDateAfterFailedSetup()
        {
            // Failure to stamp is only logged here, so the caller still returns the 400 for the
            // setup step that actually failed.
            try
            {
                sceManagementDatabase.UpdateLastCheckedDate(entity);
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "The LastCheckedDate for '{EntityName}' could not be updated. This will likely mean other entities will not be checked. Developer intervention required.", entity.Name);
            }
        }

        // The entity stores the name of an environment variable, not the connection string itself;
        // a missing variable and an empty value both end the run.
        var sceCustomerDatabaseConnectionString = Environment.GetEnvironmentVariable(entity.ConnectionStringSettingName);
        if (string.IsNullOrEmpty(sceCustomerDatabaseConnectionString))
        {
            _logger.LogCritical("Connection string to SCE Customer database for '{EntityName}' is null or empty. Cannot continue.", entity.Name);
            _logger.LogDebug("Please add '{ConnectionStringSettingName}' to the Web Config Settings with a valid connection string as its value.", entity.ConnectionStringSettingName);
            UpdateLastCheckedDateAfterFailedSetup();
            return new BadRequestObjectResult("Connection string to SCE Customer database for '" + entity.Name + "' is null or empty. Cannot continue.");
        }

        SceCustomerDatabase sceCustomerDatabase;
        try
        {
            sceCustomerDatabase = new(sceCustomerDatabaseConnectionString);
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Customer database version could not be determined for '{EntityName}'. Cannot continue.", entity.Name);
            UpdateLastCheckedDateAfterFailedSetup();
            return new BadRequestObjectResult("Customer database version could not be determined for '" + entity.Name + "'. Cannot continue.");
        }

        SecretProvider secretProvider;
        try
        {
            // Passing false excludes the interactive browser credential from
            // DefaultAzureCredential's chain, so a run never waits on a sign-in prompt.
            secretProvider = new(settings.AzureKeyVaultUri, new DefaultAzureCredential(false));
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "An exception occurred while creating the SecretProvider.");
            UpdateLastCheckedDateAfterFailedSetup();
            return new BadRequestObjectResult("An exception occurred while creating the SecretProvider.");
        }

        string submittingSystemId, submittingSystemPassword;
        try
        {
            this._logger.LogInformation("Connecting to Azure KeyVault to retrieve submitting system credentials");
            // Both entity fields hold Key Vault secret names; the id is read first, and a failure
            // on either read ends the run with the same message.
            submittingSystemId = await secretProvider.GetSecretValueAsync(entity.SubmittingSystemId);
            submittingSystemPassword = await secretProvider.GetSecretValueAsync(entity.SubmittingSystemPassword);
            this._logger.LogInformation("Successfully retrieved submitting system credentials");
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Unable to retrieve submitting system credentials from Azure KeyVault");
            UpdateLastCheckedDateAfterFailedSetup();
            return new BadRequestObjectResult("Unable to retrieve submitting system credentials from Azure KeyVault");
        }

        BcaService bcaService;
        try
        {
            // Global settings (application GUID, endpoint, ConnectToBca, device IP) are combined
            // with the entity's agency name, Ori, request user id and the two secrets just read.
            bcaService = new(settings.BcaApplicationGuid, entity.SubmittingAgencyName, entity.Ori, submittingSystemId, submittingSystemPassword, entity.RequestUserId, settings.BcaServiceEndpoint, settings.ConnectToBca, settings.DeviceIpAddress);
        }
        catch (Exception ex)
        {
            // The exception message is copied into the response body as well as the log.
            _logger.LogCritical(ex, "BcaService could not be started due to the following error: {errorMessage}", ex.Message);
            UpdateLastCheckedDateAfterFailedSetup();
            return new BadRequestObjectResult("BcaService could not be started due to the following error: " + ex.Message);
        }

        string digiTicketServiceAccountPassword;
        // Checked only after BcaService has been built, so an entity without a service account
        // still goes through BCA setup before being stamped and rejected.
        if (entity.DigiTicketServiceAccount is null)
        {
            _logger.LogWarning("No digiTICKET Service Account is associated with this entity. digiTICKET connection is not possible.");
            UpdateLastCheckedDateAfterFailedSetup();
            return new BadRequestObjectResult("No digiTICKET Service Account is associated with this entity. digiTICKET connection is not possible.");
        }
        try
        {
            this._logger.LogInformation("Connecting to Azure KeyVault to retrieve digiTICKET Service Account credentials");
            // Only the password comes from Key Vault; the username below is taken straight from
            // the entity record.
            digiTicketServiceAccountPassword = await secretProvider.GetSecretValueAsync(entity.DigiTicketServiceAccount.Password);
            this._logger.LogInformation("Successfully retrieved digiTICKET Service Account credentials");
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Unable to retrieve digiTICKET Service Account credentials from Azure KeyVault");
            UpdateLastCheckedDateAfterFailedSetup();
            return new BadRequestObjectResult("Unable to retrieve digiTICKET Service Account credentials from Azure KeyVault");
        }

        DigiTicketService digiTicketService;
        try
        {
            // DigiTicketServiceAccount is known to be non-null here because the null case returned
            // above.
            digiTicketService = new(entity.DigiTicketUrl, entity.DigiTicketServiceAccount.Username, digiTicketServiceAccountPassword);
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "DigiTicketService could not be started due to the following error: {errorMessage}", ex.Message);
            UpdateLastCheckedDateAfterFailedSetup();
            return new BadRequestObjectResult("DigiTicketService could not be started due to the following error: " + ex.Message);
        }

        // Holds the message of whichever step failed, for the outer catch to return; a stamping
        // failure there overwrites it.
        string lastError = "Unknown Error. Cannot continue.";
        try
        {
            // The inner catches log and label their step, then rethrow so the single outer catch
            // does the stamping and the response; SubmitCitations runs only after status sync
            // completes without throwing.
            try
            {
                await _CitationService.GetExistingCitationStatuses(bcaService, digiTicketService, sceCustomerDatabase, entity.DigiTicketExporter, settings);
            }
            catch (Exception ex)
            {
                this._logger.LogCritical(ex, "Cannot synchronize citationXml status from BCA eCharging. Cannot continue.");
                lastError = "Cannot synchronize citationXml status from BCA eCharging. Cannot continue.";
                throw;
            }

            try
            {
                await _CitationService.SubmitCitations(bcaService, digiTicketService, sceCustomerDatabase, entity.DigiTicketExporter, settings);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Cannot submit citations to BCA eCharging. Cannot continue.");
                lastError = "Cannot submit citations to BCA eCharging. Cannot continue.";
                throw;
            }
        }
        catch (Exception)
        {
            // Stamping here is inline rather than through the setup helper so that its own failure
            // can replace lastError in the response.
            try
            {
                sceManagementDatabase.UpdateLastCheckedDate(entity);
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "The LastCheckedDate for '{EntityName}' could not be updated. This will likely mean other entities will not be checked. Developer intervention required.", entity.Name);
                lastError = "The LastCheckedDate for '" + entity.Name + "' could not be updated. This will likely mean other entities will not be checked. Developer intervention required.";
            }
            return new BadRequestObjectResult(lastError);
        }

        try
        {
            // Even after sync and submission succeed, a failure to stamp here turns the call into
            // a 400.
            sceManagementDatabase.UpdateLastCheckedDate(entity);
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "The LastCheckedDate for '{EntityName}' could not be updated. This will likely mean other entities will not be checked. Developer intervention required.", entity.Name);
            return new BadRequestObjectResult("The LastCheckedDate for '" + entity.Name + "' could not be updated. This will likely mean other entities will not be checked. Developer intervention required.");
        }

        _logger.LogInformation("SyncAndSubmitCitations function completed successfully for '{entityName}'", entity.Name);
        return new OkObjectResult("SyncAndSubmitCitations function completed successfully for '" + entity.Name + "'");
    }
}
