/*
 * Exposes HTTP endpoints that add, list and update entity records in the SCE Management database.
 * Each action builds its own Settings from environment variables and opens a SceManagementDatabase
 * from the management connection setting. Each failure is logged and returned as a 400 response.
 * Adding an entity first stores its three credentials as Azure Key Vault secrets through
 * ISecretService, then inserts a row that holds the secret names rather than the values, and
 * deletes those secrets if the insert fails. Listing returns a reduced view without credentials,
 * and updating merges the non-null request fields onto a copy of the stored row before handing
 * both versions to the database.
 */
using Azure.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Vellalor.AzureKeyVault;
using Vellalor.SecureCitationExport.Api;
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
    /// With the route template, all three actions share the path api/Entity and are told apart only
    /// by HTTP verb: POST adds, GET lists and PUT updates.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class EntityController : ControllerBase
    {
        /// <summary>
        /// Created from the factory in the constructor rather than injected directly.
        /// </summary>
        private readonly ILogger<EntityController> _logger;
        /// <summary>
        /// Injected service that writes each credential to Key Vault and returns the name under
        /// which it was stored.
        /// </summary>
        private readonly ISecretService _SecretService;

        /// <summary>
        /// Each controller instance, so each request, hands the injected factory to the static
        /// ApplicationLogging holder before creating its own logger. The factory must be set first
        /// because the logger is created from it.
        /// </summary>
        public EntityController(
            ILoggerFactory loggerFactory,
            ISecretService secretService
        )
        {
            _SecretService = secretService;
            ApplicationLogging.SetLoggerFactory(loggerFactory);
            _logger = ApplicationLogging.Factory.CreateLogger<EntityController>();
        }

        /// <summary>
        /// Adds an entity in a fixed order: validate, load settings, open the database, create the
        /// secret provider, store three secrets, then insert the row. A failure at any step returns
        /// 400 before the later steps run.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> AddNewEntity(NewEntity newEntity)
        {
            _logger.LogInformation("C# HTTP trigger function {FunctionName} processed a request.", nameof(AddNewEntity));

            if (newEntity == null)
            {
                _logger.LogError("Request param is null");
                return new BadRequestObjectResult("Request param cannot be null");
            }
            // The name becomes the prefix of every secret name and the stored entity name. For
            // example, "North County" is rejected, while "NorthCounty" yields the secret name
            // "NorthCounty-SubmittingSystemId".
            if (string.IsNullOrWhiteSpace(newEntity.EntityName) || newEntity.EntityName.Contains(" "))
            {
                _logger.LogError("{EntityName} must not be empty and must not contain spaces", nameof(newEntity.EntityName));
                return new BadRequestObjectResult("EntityName must not be empty and must not contain spaces");
            }

            Settings settings;
            try
            {
                // Settings reads environment variables when constructed. Each exception type below
                // gets its own log text, but every one ends the request with 400.
                settings = new Settings();
            }
            catch (System.Security.SecurityException ex)
            {
                _logger.LogCritical(ex, "An Azure security exception occurred while attempting to retrieve environment variables. Cannot continue.");
                return new BadRequestObjectResult("An Azure security exception occurred while attempting to retrieve environment variables.");
            }
            catch (UndefinedSettingException ex)
            {
                // The exception message is logged as the name of the missing variable.
                _logger.LogCritical("The required environment variable {variableName} is not defined or is empty. Cannot continue.", ex.Message);
                return new BadRequestObjectResult("One or more environment variables is not defined or is empty. Cannot continue.");
            }
            catch (FormatException ex)
            {
                _logger.LogCritical(ex, "One or more integer environment variables is not in the correct format.");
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
                // Any exception from the constructor is treated as the database being unreachable.
                sceManagementDatabase = new SceManagementDatabase(settings.DbConnectionSceManagement);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Sce Management database version could not be determined. Cannot continue.");
                return new BadRequestObjectResult("Could not establish connection to SCE Management Database");
            }

            SecretProvider secretProvider;
            try
            {
                // Passing false to DefaultAzureCredential leaves interactive browser sign-in out
                // of the credential chain, so authentication comes from the environment, managed
                // identity or developer tools.
                secretProvider = new SecretProvider(settings.AzureKeyVaultUri, new DefaultAzureCredential(false));
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "An exception occurred while creating the SecretProvider. Cannot continue.");
                return new BadRequestObjectResult("Could not create SecretProvider.");
            }

            string submittingSystemIdSecretName;
            string submittingSystemPasswordSecretName;
            string digiTicketServiceAccountPasswordSecretName;
            try
            {
                // The secrets are created one after another. Each later call also receives the
                // names of the secrets already created: the second gets the first, and the third
                // gets the first two. If any call throws, this block returns a single generic 400
                // and deletes nothing itself.
                submittingSystemIdSecretName = await _SecretService.CreateSecretWithRollbackAsync(secretProvider, newEntity.EntityName + "-SubmittingSystemId", newEntity.SubmittingSystemId, "BCA System ID");
                // The plaintext is blanked on the request object as soon as it has been stored, so
                // only the secret name travels further.
                newEntity.SubmittingSystemId = string.Empty;
                submittingSystemPasswordSecretName = await _SecretService.CreateSecretWithRollbackAsync(secretProvider, newEntity.EntityName + "-SubmittingSystemPassword", newEntity.SubmittingSystemPassword, "BCA System Password", submittingSystemIdSecretName);
                newEntity.SubmittingSystemPassword = string.Empty;
                digiTicketServiceAccountPasswordSecretName = await _SecretService.CreateSecretWithRollbackAsync(secretProvider, newEntity.EntityName + "-DigiTicketServiceAccountPassword", newEntity.DigiTicketServiceAccountPassword, "digiTICKET Password", submittingSystemIdSecretName, submittingSystemPasswordSecretName);
                newEntity.DigiTicketServiceAccountPassword = string.Empty;
            }
            catch (Exception)
            {
                return new BadRequestObjectResult("Could not securely store credentials, aborting.");
            }

            try
            {
                // The row stores the returned secret names in the credential fields, not the
                // credentials. Active is forced to false, so a new entity starts inactive until a
                // PUT sets Active to true.
                sceManagementDatabase.InsertEntity(new Entity()
                {
                    Name = newEntity.EntityName,
                    SubmittingAgencyName = newEntity.SubmittingAgencyName,
                    Ori = newEntity.Ori,
                    SubmittingSystemId = submittingSystemIdSecretName,
                    SubmittingSystemPassword = submittingSystemPasswordSecretName,
                    RequestUserId = newEntity.RequestUserId,
                    ConnectionStringSettingName = newEntity.ConnectionStringSettingName,
                    DigiTicketExporter = newEntity.DigiTicketExporter,
                    DigiTicketUrl = newEntity.DigiTicketUrl,
                    DigiTicketServiceAccount = new DigiTicketServiceAccount()
                    {
                        Username = newEntity.DigiTicketServiceAccountUsername,
                        Password = digiTicketServiceAccountPasswordSecretName
                    },
                    Active = false
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Attempt to insert Entity to SCE Management Database failed.");
                // The secrets were created before the insert, so a failed insert would otherwise
                // leave them in Key Vault with no row that references them.
                _logger.LogInformation("Attempting to delete secrets from Azure KeyVault to save space.");
                try
                {
                    // The deletes run in sequence. If one throws, the remaining secrets are not
                    // attempted and the warning below is logged instead.
                    await secretProvider.DeleteSecretAsync(submittingSystemIdSecretName);
                    await secretProvider.DeleteSecretAsync(submittingSystemPasswordSecretName);
                    await secretProvider.DeleteSecretAsync(digiTicketServiceAccountPasswordSecretName);
                }
                catch (Exception ex2)
                {
                    _logger.LogWarning(ex2, "Could not delete secrets from Azure KeyVault. They may need to be deleted manually.");
                }
                // The response is 400 whether or not the secret cleanup succeeded.
                return new BadRequestObjectResult("Could not insert new Entity to the SCE Management Database.");
            }

            return new OkObjectResult("New Entity named '" + newEntity.EntityName + "' added to SCE Management Database.");
        }

        /// <summary>
        /// Retrieves a list of all entities from the database
        /// </summary>
        [HttpGet]
        public IActionResult ListEntities()
        {
            // Uses the same per-request settings and database setup as the other actions, but
            // calls the BadRequest helper, which produces the same 400 result type.
            _logger.LogInformation("Processing ListEntities request.");

            Settings settings;
            try
            {
                settings = new Settings();
            }
            catch (System.Security.SecurityException ex)
            {
                _logger.LogCritical(ex, "Azure security exception occurred while retrieving environment variables.");
                return BadRequest("An Azure security exception occurred while attempting to retrieve environment variables.");
            }
            catch (UndefinedSettingException ex)
            {
                _logger.LogCritical("Required environment variable {variableName} is not defined or is empty.", ex.Message);
                return BadRequest("One or more environment variables are not defined or are empty.");
            }
            catch (FormatException ex)
            {
                _logger.LogCritical(ex, "One or more integer environment variables is not in the correct format.");
                return BadRequest("One or more integer environment variables are not in the correct format.");
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Unexpected exception occurred while retrieving environment variables.");
                return BadRequest("An unexpected exception occurred while attempting to retrieve environment variables.");
            }

            SceManagementDatabase sceManagementDatabase;
            try
            {
                sceManagementDatabase = new SceManagementDatabase(settings.DbConnectionSceManagement);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Could not establish connection to SCE Management Database.");
                return BadRequest("Could not establish connection to SCE Management Database.");
            }

            IList<Entity> entities;
            try
            {
                // Any exception from the query ends the request with 400. On success the list may
                // be empty, in which case an empty JSON array is returned.
                entities = sceManagementDatabase.GetEntities();
            }
            catch (Exception ex) 
            {
                _logger.LogCritical(ex, "Error retrieving entities from SCE Management database.");
                return BadRequest("Could not retrieve entities from SCE Management database.");
            }

            // Each row is copied into ExistingEntity field by field, leaving out the credential
            // secret names, the service account and the connection string setting name.
            var existingEntities = new List<ExistingEntity>();
            foreach (Entity entity in entities)
            {
                existingEntities.Add(new ExistingEntity()
                {
                    EntityName = entity.Name,
                    SubmittingAgencyName = entity.SubmittingAgencyName,
                    Ori = entity.Ori,
                    RequestUserId = entity.RequestUserId,
                    DigiTicketUrl = entity.DigiTicketUrl,
                    DigiTicketExporter = entity.DigiTicketExporter,
                    LastCheckedDate = entity.LastCheckedDate,
                    Active = entity.Active
                });
            }

            return Ok(existingEntities);
        }

        /// <summary>
        /// Performs a partial update keyed by EntityName. A request field that is null keeps the
        /// stored value, so this endpoint cannot clear a field to null or rename an entity.
        /// </summary>
        [HttpPut]
        public async Task<IActionResult> UpdateEntity(ExistingEntity entityUpdateRequest)
        {
            _logger.LogInformation("C# HTTP trigger function {FunctionName} processed a request.", nameof(UpdateEntity));

            if (entityUpdateRequest == null)
            {
                _logger.LogError("Request param is null");
                return new BadRequestObjectResult("Request param cannot be null");
            }

            // The same name rule as for adding applies, since the name is the lookup key.
            if (string.IsNullOrWhiteSpace(entityUpdateRequest.EntityName) || entityUpdateRequest.EntityName.Contains(" "))
            {
                _logger.LogError("{EntityName} must not be empty and must not contain spaces", nameof(entityUpdateRequest.EntityName));
                return new BadRequestObjectResult("EntityName must not be empty and must not contain spaces");
            }

            Settings settings;
            try
            {
                settings = new Settings();
            }
            catch (System.Security.SecurityException ex)
            {
                _logger.LogCritical(ex, "An Azure security exception occurred while attempting to retrieve environment variables. Cannot continue.");
                return new BadRequestObjectResult("An Azure security exception occurred while attempting to retrieve environment variables.");
            }
            catch (UndefinedSettingException ex)
            {
                _logger.LogCritical("The required environment variable {variableName} is not defined or is empty. Cannot continue.", ex.Message);
                return new BadRequestObjectResult("One or more environment variables is not defined or is empty. Cannot continue.");
            }
            catch (FormatException ex)
            {
                _logger.LogCritical(ex, "One or more integer environment variables is not in the correct format.");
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
                sceManagementDatabase = new SceManagementDatabase(settings.DbConnectionSceManagement);
            }
            catch (Exception)
            {
                // Unlike the other actions, this log call does not pass the exception, so its
                // details are not recorded.
                _logger.LogCritical("Sce Management database version could not be determined. Cannot continue.");
                return new BadRequestObjectResult("Could not establish connection to SCE Management Database");
            }

            Entity? originalEntity = null;
            try
            {
                // Lookup is by exact name. A null result means no match and is handled separately
                // from a query exception.
                originalEntity = sceManagementDatabase.GetEntityByName(entityUpdateRequest.EntityName);
            }
            catch (Exception ex)
            {
                // Environment.NewLine is stripped from the name before logging so that a request
                // value cannot split the log entry across lines. The response text still includes
                // the name unchanged.
                _logger.LogCritical(ex, "An exception occurred while trying to select {entityName} from SCE Management database. Cannot continue.", entityUpdateRequest.EntityName.Replace(Environment.NewLine, ""));
                return new BadRequestObjectResult("Could not find " + entityUpdateRequest.EntityName + " due to an error with the database.");
            }

            if (originalEntity == null)
            {
                _logger.LogError("Entity {entityName} not found in SCE Management database", entityUpdateRequest.EntityName.Replace(Environment.NewLine, ""));
                return new BadRequestObjectResult("Entity " + entityUpdateRequest.EntityName + " not found in SCE Management database");
            }

            // The stored entity is copied so the original stays untouched for UpdateEntity to
            // compare against. For example, a request carrying only Active = true changes only
            // Active on the copy, and every other field keeps its stored value.
            Entity newEntity = originalEntity.ShallowClone();
            if (entityUpdateRequest.SubmittingAgencyName != null)
            {
                newEntity.SubmittingAgencyName = entityUpdateRequest.SubmittingAgencyName;
            }
            if (entityUpdateRequest.Ori != null)
            {
                newEntity.Ori = entityUpdateRequest.Ori;
            }
            if (entityUpdateRequest.RequestUserId != null)
            {
                newEntity.RequestUserId = entityUpdateRequest.RequestUserId;
            }
            if (entityUpdateRequest.DigiTicketUrl != null)
            {
                newEntity.DigiTicketUrl = entityUpdateRequest.DigiTicketUrl;
            }
            if (entityUpdateRequest.DigiTicketExporter != null)
            {
                newEntity.DigiTicketExporter = entityUpdateRequest.DigiTicketExporter;
            }
            // LastCheckedDate and Active are nullable on the request, so .Value is read only after
            // the null check. A non-null value, including false, is applied.
            if (entityUpdateRequest.LastCheckedDate != null)
            {
                newEntity.LastCheckedDate = entityUpdateRequest.LastCheckedDate.Value;
            }
            if (entityUpdateRequest.Active != null)
            {
                newEntity.Active = entityUpdateRequest.Active.Value;
            }

            try
            {
                // Both versions are passed so the database layer can work out which columns
                // differ.
                sceManagementDatabase.UpdateEntity(originalEntity, newEntity);
            }
            catch (ArgumentOutOfRangeException)
            {
                _logger.LogInformation("No changes were made as all values were the same.");
                return new OkObjectResult("No changes were made as all values were the same.");
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Attempt to update Entity in SCE Management Database failed.");
                return new BadRequestObjectResult("Could not update Entity in the SCE Management Database.");
            }

            // Success echoes the request name, which matched the stored entity during the lookup.
            return new OkObjectResult($"Entity '{entityUpdateRequest.EntityName}' has been updated successfully.");
        }
    }
}
