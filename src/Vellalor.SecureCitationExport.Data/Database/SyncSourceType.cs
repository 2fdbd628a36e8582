namespace Vellalor.SecureCitationExport.Data.Database
{
    /// <summary>
    /// Source kinds: Development is 0, and DigiTicket is implicitly 1.
    /// </summary>
    public enum SyncSourceType
    {
        Development = 0,
        DigiTicket
    }
}
