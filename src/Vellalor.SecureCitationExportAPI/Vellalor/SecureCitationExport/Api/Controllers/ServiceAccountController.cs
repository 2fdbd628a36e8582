/*
 * A single HTTP PUT endpoint creates or rotates the digiTICKET service-account credentials held
 * for a named entity. The request is validated first. A Settings object is then built from
 * environment variables to get the database connection string and key vault URI, and per-request
 * SCE Management database and SecretProvider instances are created from it. An entity with no
 * account gets a new secret and an inserted account row. Otherwise the supplied username and
 * password are checked against the stored ones, the username may be changed, and the secret value
 * is overwritten. Failures are returned as 400 or 401 results rather than thrown.
 */
using Azure.Identity;
using Microsoft.AspNetCore.Mvc;
using Vellalor.AzureKeyVault;
using Vellalor.SecureCitationExportAPI;
using Vellalor.SecureCitationExportAPI.Models;
using Vellalor.SecureCitationExportAPI.Models.Database;
using Vellalor.SecureCitationExportAPI.Models.Database.SceManagement;
using Vellalor.SecureCitationExportAPI.Models.Json;
using Vellalor.SecureCitationExportAPI.Services.Interfaces;
using Vellalor.Utilities;

namespace Vellalor.SecureCitationExport.Api.Controllers
{
    /// <summary>
    /// API controller for managing service accounts.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class ServiceAccountController : ControllerBase
    {
        private readonly ILogger<ServiceAccountController> _logger;
        /// <summary>
        /// Used only when an account is being created; reads and updates of existing secrets go
        /// through the SecretProvider built inside the request.
        /// </summary>
        private readonly ISecretService _SecretService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceAccountController"/> class.
        /// </summary>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <param name="secretService">The secret service.</param>
        public ServiceAccountController(ILoggerFactory loggerFactory, ISecretService secretService)
        {
            _SecretService = secretService;
            // The Settings constructor creates its logger from ApplicationLogging.Factory, so the
            // factory is registered here before any Settings is built by the action below.
            ApplicationLogging.SetLoggerFactory(loggerFactory);
            _logger = ApplicationLogging.Factory.CreateLogger<ServiceAccountController>();
        }

        /// <summary>
        /// Updates the digiTICKET service account credentials.
        /// </summary>
        /// <param name="credentialsUpdate">The credentials update data.</param>
        /// <returns>The action result.</returns>
        [HttpPut]
        public async Task<IActionResult> UpdateDigiTicketServiceAccountCredentials(CredentialsUpdate credentialsUpdate)
        {
            _logger.LogInformation("C# HTTP trigger function {FunctionName} processed a request.", nameof(UpdateDigiTicketServiceAccountCredentials));

            // Checks run in order and the first failing one decides the 400 message. CurrentId and
            // CurrentPassword are required even when an account will be created, although that
            // path never compares them.
            if (credentialsUpdate == null)
            {
                _logger.LogError("Request param is null");
                return new BadRequestObjectResult("Request param cannot be null");
            }
            if (string.IsNullOrWhiteSpace(credentialsUpdate.EntityName) || credentialsUpdate.EntityName.Contains(' '))
            {
                _logger.LogError("{EntityName} must not be empty and must not contain spaces", nameof(credentialsUpdate.EntityName));
                return new BadRequestObjectResult("EntityName must not be empty and must not contain spaces");
            }
            if (string.IsNullOrWhiteSpace(credentialsUpdate.CurrentId) || credentialsUpdate.CurrentId.Contains(' '))
            {
                _logger.LogError("{CurrentId} must not be empty and must not contain spaces", nameof(credentialsUpdate.CurrentId));
                return new BadRequestObjectResult("CurrentId must not be empty and must not contain spaces");
            }
            // Passwords are only required to be non-blank; unlike the name and id, spaces inside
            // them are accepted.
            if (string.IsNullOrWhiteSpace(credentialsUpdate.CurrentPassword))
            {
                _logger.LogError("{CurrentPassword} must not be empty", nameof(credentialsUpdate.CurrentPassword));
                return new BadRequestObjectResult("CurrentPassword must not be empty");
            }
            if (string.IsNullOrWhiteSpace(credentialsUpdate.NewPassword))
            {
                _logger.LogError("{NewPassword} must not be empty", nameof(credentialsUpdate.NewPassword));
                return new BadRequestObjectResult("NewPassword must not be empty");
            }

            // Every required variable must be set and non-empty or UndefinedSettingException is
            // thrown. The four count and delay values go through int.Parse, so a value such as
            // "10a" raises FormatException. ConnectToBca alone may be missing and then falls back
            // to false. Specific catches come before the general one so each case keeps its own
            // message.
            Settings settings;
            try
            {
                settings = new Settings();
            }
            catch (System.Security.SecurityException secEx)
            {
                _logger.LogCritical(secEx, "An Azure security exception occurred while attempting to retrieve environment variables. Cannot continue.");
                return new BadRequestObjectResult("An Azure security exception occurred while attempting to retrieve environment variables.");
            }
            catch (UndefinedSettingException setEx)
            {
                _logger.LogCritical("The required environment variable {variableName} is not defined or is empty. Cannot continue.", setEx.Message);
                return new BadRequestObjectResult("One or more environment variables is not defined or is empty. Cannot continue.");
            }
            catch (FormatException formatEx)
            {
                _logger.LogCritical(formatEx, "One or more integer environment variables is not in the correct format.");
                return new BadRequestObjectResult("One or more integer environment variables is not in the correct format. Cannot continue.");
            }
            catch (Exception ex)
            {

                _logger.LogCritical(ex, "An unexpected exception occurred while attempting to retrieve environment variables. Cannot continue.");
                return new BadRequestObjectResult("An unexpected exception occurred while attempting to retrieve environment variables. Cannot continue.");
            }

            SceManagementDatabase sceManagementDatabase;
            try
            {
                 // Any exception from constructing the database wrapper ends the request, before
                 // the vault or entity is touched.
                 sceManagementDatabase = new SceManagementDatabase(settings.DbConnectionSceManagement);

            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Sce Management database version could not be determined. Cannot continue.");
                return new BadRequestObjectResult("Could not establish connection to SCE Management Database");
            }


            // Create the SecretProvider instance with the appropriate constructor
            SecretProvider secretProvider;
            try
            {
                // DefaultAzureCredential tries its chain of credential sources when a token is
                // first requested, so an authentication problem shows up at the first vault call
                // rather than here.
                secretProvider = new SecretProvider(settings.AzureKeyVaultUri, new DefaultAzureCredential());
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "An exception occurred while creating the SecretProvider. Cannot continue.");
                return new BadRequestObjectResult("Could not create SecretProvider.");
            }


            Entity entity;

            try
            {
                // The name is passed to the lookup as received; newlines are removed only from the
                // logged copy so one value cannot span several log lines.
                entity = sceManagementDatabase.GetEntityByName(credentialsUpdate.EntityName);

            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "An exception occurred while trying to select {entityName} from SCE Management database. Cannot continue.", credentialsUpdate.EntityName.Replace(Environment.NewLine, ""));
                return new BadRequestObjectResult($"Could not find {credentialsUpdate.EntityName} due to an error with the database.");
            }

            if (entity == null)
            {
                _logger.LogWarning("Entity {entityName} not found", credentialsUpdate.EntityName.Replace(Environment.NewLine, ""));
                return new BadRequestObjectResult($"Entity {credentialsUpdate.EntityName} not found.");
            }

            // An account counts as absent when either the navigation object is null or its id is
            // 0. In that case NewId is mandatory and becomes the username.
            if (entity.DigiTicketServiceAccount == null || entity.DigiTicketServiceAccountId == 0)
            {
                if (string.IsNullOrEmpty(credentialsUpdate.NewId))
                {
                    _logger.LogWarning("Entity {entityName} does not have a digiTICKET Service Account, and no value was provided for NewId.", entity.Name.Replace(Environment.NewLine, ""));
                    return new BadRequestObjectResult("Entity does not have a digiTICKET Service Account, and no value was provided for NewId.");
                }
                DigiTicketServiceAccount digiTicketServiceAccount = new DigiTicketServiceAccount { 
                    Username = credentialsUpdate.NewId
                };
                try
                {
                    // The secret is named from the entity name, e.g. entity "CityA" gives
                    // "CityA-DigiTicketServiceAccountPassword". The returned value is kept in the
                    // Password field, and the update path later passes that field to
                    // GetSecretValueAsync and UpdateSecretValueAsync as the secret to read or
                    // write. Any failure returns 400 before the entity object is changed.
                    digiTicketServiceAccount.Password = await _SecretService.CreateSecretWithRollbackAsync(secretProvider, $"{credentialsUpdate.EntityName}-DigiTicketServiceAccountPassword", credentialsUpdate.NewPassword, "digiTICKET Password");
                }
                catch (Exception)
                {
                    return new BadRequestObjectResult("Could not securely store credentials, aborting.");
                }
                entity.DigiTicketServiceAccount = digiTicketServiceAccount;
                try
                {
                    // The account is attached to the entity just above so this insert writes it
                    // together with the entity reference.
                    sceManagementDatabase.InsertDigiTicketServiceAccountOnEntity(entity);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "An exception occurred while inserting DigiTicketServiceAccount for {entityName}.", entity.Name);
                    return new BadRequestObjectResult($"Could not insert DigiTicketServiceAccount for {entity.Name} due to an unexpected error.");
                }
                return new OkObjectResult($"DigiTicketService Account created for {entity.Name}.");
            }
            //existed in database verify info is correct
            try
            {
                // The username match ignores case (ordinal), while the password match below is
                // exact and case-sensitive. A mismatch of either, and any exception while reading
                // the stored secret, falls into the same catch and yields one 401 message, so the
                // caller cannot tell which part failed.
                if (!credentialsUpdate.CurrentId.Equals(entity.DigiTicketServiceAccount.Username, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogWarning("Invalid Username for {entityName} DigiTICKET Service Account", credentialsUpdate.EntityName);
                    throw new UnauthorizedAccessException("Invalid Username.");
                }
                string currentPassword = credentialsUpdate.CurrentPassword;
                string storedPassword = await secretProvider.GetSecretValueAsync(entity.DigiTicketServiceAccount.Password);

                if (!currentPassword.Equals(storedPassword, StringComparison.Ordinal))
                {
                    _logger.LogWarning("Invalid Password for {entityName} DigiTICKET Service Account", entity.Name);
                    throw new UnauthorizedAccessException("Invalid Password.");
                }
            }
            catch (Exception)
            {
                _logger.LogError("Could not authenticate with the credentials provided");
                return new UnauthorizedObjectResult("Could not authenticate with the credentials provided.");
            }

            // On an existing account NewId is optional: null or empty keeps the current username.
            bool shouldUpdateUsername = !string.IsNullOrEmpty(credentialsUpdate.NewId);

            bool usernameUpdated = false;
            // The username is written before the password. If the secret update then fails, the
            // username change stays in the database, which is why the error message below reports
            // it separately.
            try
            {
                if (shouldUpdateUsername)
                {
                    sceManagementDatabase.UpdateDigiTicketServiceAccountUsername(entity.DigiTicketServiceAccount, credentialsUpdate.NewId);
                    // Set only after the database call returns, so a throwing update leaves it
                    // false.
                    usernameUpdated = true;
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An exception occurred while updating Username for {entityName} DigiTICKET Service Account.", entity.Name);
                return new BadRequestObjectResult($"Could not update Username and Password for {entity.Name} DigiTICKET Service Account due to an unexpected error.");
            }

            // Only the secret's value changes; the reference stored in the account row stays the
            // same, so no database write follows.
            try
            {
                //no rollback needed here, if it fails the old password will still be in the system until you try to use the new one
                await secretProvider.UpdateSecretValueAsync(entity.DigiTicketServiceAccount.Password, credentialsUpdate.NewPassword);

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An exception occurred while updating SubmittingSystemPassword for {entityName}.", entity.Name);
                // usernameUpdated can only be true when shouldUpdateUsername is, so this picks the
                // message that tells the caller the username was already changed. Responses here
                // use the SubmittingSystemId and SubmittingSystemPassword wording for this
                // account's username and password.
                if (shouldUpdateUsername && usernameUpdated)
                {
                    return new BadRequestObjectResult($"SubmittingSystemId was updated, but SubmittingSystemPassword could not be updated for {entity.Name} due to an unexpected error.");
                }
                return new BadRequestObjectResult($"Could not update SubmittingSystemPassword for {entity.Name} due to an unexpected error.");
            }

            // The success message states whether the username was changed along with the password.
            if (shouldUpdateUsername && usernameUpdated)
                return new OkObjectResult($"SubmittingSystemId and SubmittingSystemPassword updated for {entity.Name}.");

            return new OkObjectResult($"SubmittingSystemPassword updated for {entity.Name}.");
        }






    }
}
