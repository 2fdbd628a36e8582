/*
 * Maps database rows onto entity classes and describes their columns by reflection. Each entity
 * derives from this base with itself as T, so the static helpers can inspect the concrete type's
 * public properties. Construction checks that exactly one property carries the identity attribute,
 * and CreateFromReader relies on that. Rows are loaded by creating an instance and letting the
 * subclass read the current reader row. GetDatabaseColumns filters columns by the schema version
 * stored on each column attribute.
 */
using Microsoft.Data.SqlClient;
using System.Collections.Concurrent;
using System.Data;
using System.Reflection;

namespace Vellalor.SecureCitationExportAPI.Models.Database
{
    public abstract class DatabaseObject<T>
            where T : DatabaseObject<T>, new() // enforce constructor with no parameters
    {
        protected abstract void InitializeFromReader(SqlDataReader reader, Version schemaVersion);
        public const string MINIMUM_VERSION = "1.0";
        protected DatabaseObject()
        {
            // Runs for every instance, including the one made in CreateFromReader, so a type
            // without exactly one identity property can never be instantiated.
            EnsureSingleIdentityColumnExists();
        }
        /// <summary>
        /// Only public instance properties of T are compared, using object.Equals, and the modified
        /// values are returned by property name. For example, an original Title "A" against a
        /// modified Title "B" yields {"Title": "B"}, and two nulls count as equal.
        /// </summary>
        public Dictionary<string, object?> GetDifferences(T modified)
        {
            var differences = new Dictionary<string, object?>();

            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var property in properties)
            {
                var originalValue = property.GetValue(this);
                var modifiedValue = property.GetValue(modified);

                // Compare values, handling null values as well
                if (!Equals(originalValue, modifiedValue))
                {
                    differences.Add(property.Name, modifiedValue);
                }
            }

            return differences;
        }
        public string? GetIdentityColumnName()
        {
            var identityProperty = typeof(T)
                .GetProperties()
                .FirstOrDefault(prop => Attribute.IsDefined(prop, typeof(DatabaseIdentityColumnAttribute)));

            return identityProperty?.Name;
        }
        public object? GetIdentityValue()
        {
            var identityProperty = typeof(T)
                .GetProperties()
                .FirstOrDefault(prop => Attribute.IsDefined(prop, typeof(DatabaseIdentityColumnAttribute)));

            return identityProperty?.GetValue(this);
        }
        /// <summary>
        /// MemberwiseClone copies field values, so reference-type properties stay shared with the
        /// original.
        /// </summary>
        public T ShallowClone()
        {
            return (T)this.MemberwiseClone();
        }
        public static T CreateFromReader(SqlDataReader reader, Version schemaVersion)
        {
            T result = new T();
            // The subclass reads only the row the reader is currently positioned on and may vary
            // its columns by schemaVersion.
            result.InitializeFromReader(reader, schemaVersion);
            return result;
        }
        private static void EnsureSingleIdentityColumnExists()
        {
            var identityProperties = typeof(T).GetProperties()
                .Where(prop => Attribute.IsDefined(prop, typeof(DatabaseIdentityColumnAttribute)))
                .ToList();

            if (identityProperties.Count != 1)
            {
                throw new InvalidOperationException($"The class {typeof(T).Name} must have exactly one property with the DatabaseIdentityColumnAttribute.");
            }
        }
        public static List<string> GetDatabaseColumns()
        {
            return GetDatabaseColumns(new Version(MINIMUM_VERSION));
        }
        /// <summary>
        /// A property is kept when its column attribute's Version is at or below targetVersion. For
        /// example, a column tagged 1.2 is left out for target 1.0 and included for target 2.0.
        /// </summary>
        public static List<string> GetDatabaseColumns(Version targetVersion)
        {
            IEnumerable<PropertyInfo> properties = typeof(T)
                .GetProperties()
                .Where(prop => Attribute.IsDefined(prop, typeof(DatabaseColumnAttribute)));
            List<string> result = new List<string>();

            if (properties.Any())
            {
                result = properties
                    .Where(prop => 
                    {
                        DatabaseColumnAttribute? attr = (DatabaseColumnAttribute?) Attribute.GetCustomAttribute(prop, typeof(DatabaseColumnAttribute));
                        return attr?.Version <= targetVersion;
                    })
                    .Select(prop => prop.Name)
                    .ToList();
            }
            return result;
        }
    }
}
