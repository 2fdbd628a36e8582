namespace Vellalor.SecureCitationExport.Data.Database
{
    /// <summary>
    /// Settings for an entity, stored with a version and active flag.
    /// </summary>
    public interface IEntitySetting
    {
        string Version { get; set; }

        string Values { get; set; }

        string NamedSecrets { get; set; }

        DateTime ModifiedDate { get; set; }

        bool Active { get; set; }
    }
}
