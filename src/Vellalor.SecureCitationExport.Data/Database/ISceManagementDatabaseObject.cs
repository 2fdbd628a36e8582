namespace Vellalor.SecureCitationExport.Data.Database
{
    /// <summary>
    /// A management database row stamped with the time of its last change.
    /// </summary>
    public interface ISceManagementDatabaseObject
    {
        const string ModifiedDateColumnName = nameof(ModifiedDate);

        DateTime ModifiedDate { get; set; }
    }
}
