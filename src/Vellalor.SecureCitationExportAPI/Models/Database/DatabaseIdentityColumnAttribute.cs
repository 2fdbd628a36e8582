/*
 * Marker attribute that flags a property as a database identity column and carries no data.
 */
namespace Vellalor.SecureCitationExportAPI.Models.Database;

[AttributeUsage(AttributeTargets.Property)]
public class DatabaseIdentityColumnAttribute : Attribute
{
}
