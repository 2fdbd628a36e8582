namespace Vellalor.SecureCitationExport.Core;

/// <summary>
/// Represents an EntityManager configuration settings for a SceManager.
/// </summary>
public class EntityManagerSettings
{
    /// <summary>
    /// SqlServer connection string to the SceManager management database.
    /// </summary>
    public string SceManagerDatabaseConnectionString => _sceManagerDatabaseConnectionString;

    /// <summary>
    /// SqlServer connection string template for SceCustomer databases.
    /// </summary>
    public string SceCustomerDatabaseConnectionStringTemplate => _sceCustomerDatabaseConnectionStringTemplate;

    /// <summary>
    /// Delay in minutes before synchronizing and submitting entities.
    /// </summary>
    public int EntitySyncAndSubmitDelayMinutes => _entitySyncAndSubmitDelayMinutes;

    /// <summary>
    /// No validation is done here, so null or empty connection strings and a zero or negative delay
    /// pass through unchanged; SceManagerBase rejects a blank management connection string.
    /// </summary>
    public EntityManagerSettings(
        string entityManagerDatabaseConnectionString,
        string sceCustomerDatabaseConnectionStringTemplate,
        int entitySyncAndSubmitDelayMinutes)
    {
        // The parameter name says entity manager, but the value is stored and exposed as the
        // SceManager management database connection string.
        _sceManagerDatabaseConnectionString = entityManagerDatabaseConnectionString;
        _sceCustomerDatabaseConnectionStringTemplate = sceCustomerDatabaseConnectionStringTemplate;
        _entitySyncAndSubmitDelayMinutes = entitySyncAndSubmitDelayMinutes;
    }

    private readonly string _sceManagerDatabaseConnectionString;
    private readonly string _sceCustomerDatabaseConnectionStringTemplate;
    private readonly int _entitySyncAndSubmitDelayMinutes;
}
