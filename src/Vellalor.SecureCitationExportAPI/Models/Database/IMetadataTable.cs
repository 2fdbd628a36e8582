/*
 * Internal contract for a metadata row: id, name, value, active flag and modification time.
 */
namespace Vellalor.SecureCitationExportAPI.Models.Database;

interface IMetadataTable
{
    bool Active { get; set; }
    int MetadataId { get; set; }
    DateTime ModifiedDate { get; set; }
    string Name { get; set; }
    string Value { get; set; }
}
