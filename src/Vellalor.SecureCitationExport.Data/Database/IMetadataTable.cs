/*
 * Contract for a name/value metadata row with an id, an active flag and a modified date.
 */
namespace Vellalor.SecureCitationExport.Data.Database
{
    public interface IMetadataTable
    {
        bool Active { get; set; }

        int MetadataId { get; set; }

        DateTime ModifiedDate { get; set; }

        string Name { get; set; }

        string Value { get; set; }
    }
}
