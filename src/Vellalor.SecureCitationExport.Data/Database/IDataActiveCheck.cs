namespace Vellalor.SecureCitationExport.Data.Database
{
    /// <summary>
    /// A row that can be switched off without being deleted.
    /// </summary>
    public interface IDataActiveCheck
    {
        bool Active { get; set; }
    }
}
