/*
 * Settings record contract that adds version, values and named-secret strings to two base
 * interfaces.
 */
namespace Vellalor.SecureCitationExport.Data.Database
{
    public interface IEntitySetting : ISceManagementDatabaseObject, IDataActiveCheck
    {
        string Version { get; set; }

        string Values { get; set; }

        string NamedSecrets { get; set; }
    }
}
