/*
 * Marks a property as a database column and records a version parsed from the given text.
 */
namespace Vellalor.SecureCitationExportAPI.Models.Database;

[AttributeUsage(AttributeTargets.Property)]
public class DatabaseColumnAttribute : Attribute
{
	public DatabaseColumnAttribute(String version)
	{
		Version = new(version);
	}

	public Version Version { get; }
}
