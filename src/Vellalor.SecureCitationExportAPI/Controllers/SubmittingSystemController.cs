/*
 * Rotates the submitting-system credentials stored in Key Vault for one named entity through a PUT
 * call. The request is validated, settings and the SCE Management database are loaded, and the
 * entity is found by name. The caller must prove the current id and password, which are compared
 * against the Key Vault secrets named on the entity. Only then is the id replaced, if a new one is
 * supplied, followed by the password, which is replaced on every request that passes that check.
 * The responses distinguish a full update, a password-only update and a failure after the id was
 * already written.
 */
using Microsoft.AspNetCore.Mvc;
using Vellalor.AzureKeyVault;
using Vellalor.SecureCitationExportAPI.Models;
using Vellalor.SecureCitationExportAPI.Models.Json;
using Vellalor.SecureCitationExportAPI.Models.Database;
using Vellalor.SecureCitationExportAPI.Services.Interfaces;
using Vellalor.Utilities;
using Azure.Identity;
using System.Security;

namespace Vellalor.SecureCitationExportAPI.Controllers;

[ApiController]
[Route("api/[controller]")]
public class SubmittingSystemController : ControllerBase
{
    private readonly ILogger<SubmittingSystemController> _logger;
    private readonly ISecretService _SecretService;

    public SubmittingSystemController(ILoggerFactory loggerFactory, ISecretService secretService)
    {
        _SecretService = secretService;
        // As in the citation controller, the logger comes from ApplicationLogging.Factory after
        // the injected factory is handed over.
        ApplicationLogging.SetLoggerFactory(loggerFactory);
        this._logger = ApplicationLogging.Factory.CreateLogger<SubmittingSystemController>();
    }
    [HttpPut]
    public async Task<IActionResult> UpdateSubmittingSystemCredentials(CredentialsUpdate credentialsUpdate)
    {
        _logger.LogInformation("C# HTTP trigger function {FunctionName} processed a request.", "UpdateSubmittingSystemCredentials");
        // Returns 400 for a missing body before any settings or database work.
        if (credentialsUpdate is null)
        {
            this._logger.LogError("Request param is null");
            return new BadRequestObjectResult("Request param cannot be null");
        }

        // Unlike the other checks this one throws instead of returning a result; for example an
        // empty name or "North County" is rejected.
        if (string.IsNullOrWhiteSpace(credentialsUpdate.EntityName) || credentialsUpdate.EntityName.Contains(' '))
        {
            throw new System.ArgumentException("EntityName must not be empty and must not contain spaces");
        }

        Settings settings;
        try
        {
            settings = new();
        }
        catch (SecurityException ex)
        {
            this._logger.LogCritical(ex, "An Azure security exception occurred while attempting to retrieve environment variables. Cannot continue.");
            return new BadRequestObjectResult("An Azure security exception occurred while attempting to retrieve environment variables.");
        }
        catch (UndefinedSettingException ex)
        {
            this._logger.LogCritical("The required environment variable {variableName} is not defined or is empty. Cannot continue.", ex.Message);
            return new BadRequestObjectResult("One or more environment variables is not defined or is empty. Cannot continue.");
        }
        catch (FormatException ex)
        {
            this._logger.LogCritical(ex, "One or more integer environment variables is not in the correct format.");
            return new BadRequestObjectResult("One or more integer environment variables is not in the correct format. Cannot continue.");
        }
        catch (Exception ex)
        {
            this._logger.LogCritical(ex, "An unexpected exception occurred while attempting to retrieve environment variables. Cannot continue.");
            return new BadRequestObjectResult("An unexpected exception occurred while attempting to retrieve environment variables. Cannot continue.");
        }

        SceManagementDatabase sceManagementDatabase;
        try
        {
            sceManagementDatabase = new(settings.DbConnectionSceManagement);
        }
        catch (Exception)
        {
            this._logger.LogCritical("Sce Management database version could not be determined. Cannot continue.");
            return new BadRequestObjectResult("Could not establish connection to SCE Management Database");
        }

        SecretProvider secretProvider;
        try
        {
            secretProvider = new(settings.AzureKeyVaultUri, new DefaultAzureCredential(false));
        }
        catch (Exception ex)
        {
            this._logger.LogCritical(ex, "An exception occurred while creating the SecretProvider. Cannot continue.");
            return new BadRequestObjectResult("Could not create SecretProvider.");
        }

        Models.Database.SceManagement.Entity? entity;
        try
        {
            entity = sceManagementDatabase.GetEntityByName(credentialsUpdate.EntityName);
        }
        catch (Exception e)
        {
            // Environment.NewLine sequences are removed from the caller-supplied name before
            // logging, so one value cannot span several log lines.
            this._logger.LogCritical(e, "An exception occurred while trying to select {entityName} from SCE Management database. Cannot continue.", credentialsUpdate.EntityName.Replace(Environment.NewLine, ""));
            return new BadRequestObjectResult($"Could not find {credentialsUpdate.EntityName} due to an error connecting to the database.");
        }
        if (entity is null)
        {
            this._logger.LogWarning("Entity {entityName} not found", credentialsUpdate.EntityName.Replace(Environment.NewLine, ""));
            return new BadRequestObjectResult($"Entity {credentialsUpdate.EntityName} not found.");
        }

        // One catch covers mismatches and Key Vault read errors alike, so every failure gives the
        // same 401 text; a null CurrentId or CurrentPassword also lands here because calling
        // Equals on it throws.
        try
        {
            var currentId = await secretProvider.GetSecretValueAsync(entity.SubmittingSystemId);
            // Ordinal comparison is exact and case-sensitive, so "Abc" does not match "abc"; the
            // password secret is not read unless the id matches.
            if (!credentialsUpdate.CurrentId.Equals(currentId, StringComparison.Ordinal))
            {
                this._logger.LogWarning("Invalid SubmittingSystemId for {entityName}", credentialsUpdate.EntityName.Replace(Environment.NewLine, ""));
                throw new UnauthorizedAccessException("Invalid SubmittingSystemId.");
            }
            var currentPassword = await secretProvider.GetSecretValueAsync(entity.SubmittingSystemPassword);
            if (!credentialsUpdate.CurrentPassword.Equals(currentPassword, StringComparison.Ordinal))
            {
                this._logger.LogWarning("Invalid SubmittingSystemPassword for {entityName}", entity.Name.Replace(Environment.NewLine, ""));
                throw new UnauthorizedAccessException("Invalid SubmittingSystemPassword.");
            }
        }
        catch (Exception)
        {
            this._logger.LogError("Could not authenticate with the credentials provided");
            return new UnauthorizedObjectResult("Could not authenticate with the credentials provided.");
        }

        // A null or empty NewId leaves the id secret as it is; NewPassword has no such check and
        // is always written.
        bool shouldUpdateSubmittingSystemId = !string.IsNullOrEmpty(credentialsUpdate.NewId);
        // Set only after the id write returns, so it tells the password step below whether the id
        // has already changed.
        bool submittingSystemIdUpdated = false;
        try
        {
            if (shouldUpdateSubmittingSystemId)
            {
                await secretProvider.UpdateSecretValueAsync(entity.SubmittingSystemId, credentialsUpdate.NewId);
                submittingSystemIdUpdated = true;
            }
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "An exception occurred while updating SubmittingSystemId for {entityName}.", entity.Name);
            // Returning here means the password write below is never attempted.
            return new BadRequestObjectResult($"Could not update SubmittingSystemId and SubmittingSystemPassword for {entity.Name} due to an unexpected error.");
        }

        try
        {
            await secretProvider.UpdateSecretValueAsync(entity.SubmittingSystemPassword, credentialsUpdate.NewPassword);
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "An exception occurred while updating SubmittingSystemPassword for {entityName}.", entity.Name);
            // An id already written is left in place; this response reports that split state, so
            // the caller knows the new id is live while the password is not.
            if (shouldUpdateSubmittingSystemId && submittingSystemIdUpdated)
            {
                return new BadRequestObjectResult($"SubmittingSystemId was updated, but SubmittingSystemPassword could not be updated for {entity.Name} due to an unexpected error.");
            }
            else
            {
                return new BadRequestObjectResult($"Could not update SubmittingSystemPassword for {entity.Name} due to an unexpected error.");
            }
        }

        // submittingSystemIdUpdated is true only when an id was supplied, so this picks between
        // reporting both secrets or the password alone.
        if (shouldUpdateSubmittingSystemId && submittingSystemIdUpdated)
        {
            return new OkObjectResult($"SubmittingSystemId and SubmittingSystemPassword updated for {entity.Name}.");
        }
        else
        {
            return new OkObjectResult($"SubmittingSystemPassword updated for {entity.Name}.");
        }
    }
}
