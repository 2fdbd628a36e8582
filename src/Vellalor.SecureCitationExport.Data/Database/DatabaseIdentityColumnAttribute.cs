/*
 * Marker for the one property DatabaseObject treats as the identity column.
 */
namespace Vellalor.SecureCitationExport.Data.Database
{
	[AttributeUsage(AttributeTargets.Property)]
	public class DatabaseIdentityColumnAttribute : Attribute
	{
	}
}
