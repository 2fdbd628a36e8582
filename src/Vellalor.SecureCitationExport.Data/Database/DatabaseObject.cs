/*
 * Base class for row types that map to a table. T is the subclass itself, so the static helpers
 * and reflection work on the concrete type. Each construction checks that T has exactly one
 * property tagged with DatabaseIdentityColumnAttribute. CreateFromReader builds a T and lets the
 * subclass fill itself from the current reader row. The column helpers select properties by their
 * DatabaseColumnAttribute version.
 */
using Microsoft.Data.SqlClient;
using Vellalor.Utilities;
using System.Reflection;

namespace Vellalor.SecureCitationExport.Data.Database;

public abstract class DatabaseObject<T> where T : DatabaseObject<T>, new()
{
    public const string MINIMUM_VERSION = "1.0";

    /// <summary>
    /// Runs the identity check on every new instance, including the ones made by new T() in
    /// CreateFromReader, so a badly tagged type fails on first use.
    /// </summary>
    protected DatabaseObject()
    {
        EnsureSingleIdentityColumnExists();
    }

    /// <summary>
    /// Compares every public instance property, tagged or not, using object.Equals, and returns the
    /// modified value of each one that differs. For example, Name "A" here and "B" in modified
    /// gives {Name: "B"}, and equal objects give an empty map.
    /// </summary>
    public Dictionary<string, object?> GetDifferences(T modified)
    {
        Dictionary<string, object?> differingProperties = new Dictionary<string, object?>();

        PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

        foreach (PropertyInfo property in properties)
        {
            var originalValue = property.GetValue(this);
            var modifiedValue = property.GetValue(modified);

            if (!Equals(originalValue, modifiedValue))
            {
                differingProperties.Add(property.Name, modifiedValue);
            }
        }

        return differingProperties;
    }

    public string? GetIdentityColumnName()
    {
        return typeof(T).GetProperties()
            .FirstOrDefault(prop => Attribute.IsDefined(prop, typeof(DatabaseIdentityColumnAttribute)))?.Name;
    }

    public object? GetIdentityValue()
    {
        return typeof(T).GetProperties()
            .FirstOrDefault(prop => Attribute.IsDefined(prop, typeof(DatabaseIdentityColumnAttribute)))
            ?.GetValue(this);
    }

    /// <summary>
    /// MemberwiseClone runs no constructor and copies references, so reference-typed properties
    /// stay shared with the original.
    /// </summary>
    public T ShallowClone()
    {
        return (T)MemberwiseClone();
    }

    public static T CreateFromReader(SqlDataReader reader, Version schemaVersion)
    {
        T result = new T();
        result.InitializeFromReader(reader, schemaVersion);
        return result;
    }

    protected abstract void InitializeFromReader(SqlDataReader reader, Version schemaVersion);

    private static void EnsureSingleIdentityColumnExists()
    {
        var identityColumns = typeof(T).GetProperties()
            .Where(prop => Attribute.IsDefined(prop, typeof(DatabaseIdentityColumnAttribute))).ToList();

        if (identityColumns.Count != 1)
        {
            throw new InvalidOperationException($"The class {typeof(T).Name} must have exactly one property with the {nameof(DatabaseIdentityColumnAttribute)}.");
        }
    }

    public static List<string> GetDatabaseColumns()
    {
        return GetDatabaseColumns(new Version(MINIMUM_VERSION));
    }

    /// <summary>
    /// Keeps the tagged properties whose version is at most targetVersion. A column tagged "1.2" is
    /// returned for 1.2 or 2.0 but not for 1.0, and "1.0.0" sorts above "1.0", so it is left out of
    /// the default list.
    /// </summary>
    public static List<string> GetDatabaseColumns(Version targetVersion)
    {
        var filteredProperties = typeof(T).GetProperties()
            .Where(prop => Attribute.IsDefined(prop, typeof(DatabaseColumnAttribute)));

        List<string> propertyNames = new List<string>();

        if (filteredProperties.Any())
        {
            propertyNames = filteredProperties
                .Where(prop => ((DatabaseColumnAttribute)Attribute.GetCustomAttribute(prop, typeof(DatabaseColumnAttribute))).Version <= targetVersion)
                .Select(prop => prop.Name)
                .ToList();
        }

        return propertyNames;
    }
}
