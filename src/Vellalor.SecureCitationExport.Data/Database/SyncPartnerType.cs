namespace Vellalor.SecureCitationExport.Data.Database
{
    /// <summary>
    /// Partner kinds numbered from zero: Development 0 through Hjip 4.
    /// </summary>
    public enum SyncPartnerType
    {
        Development = 0,
        BcaECharging,
        AopcJnet,
        Oleis,
        Hjip
    }
}
