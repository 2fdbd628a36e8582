/*
 * Marks a property as a column and sets the highest target version that still leaves it out of
 * GetDatabaseColumns.
 */
namespace Vellalor.SecureCitationExport.Data.Database
{
	[AttributeUsage(AttributeTargets.Property)]
	public class DatabaseColumnAttribute : Attribute
	{
		public DatabaseColumnAttribute(string version)
		{
			Version = new Version(version);
		}

		public Version Version { get; }
	}
}
