/*
 * Reads a named string property from a JSON element, turning each failure into an exception whose
 * message names the property.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;


namespace Vellalor.Utilities;


public static class Json
{
    public static string GetStringProperty(JsonElement element, string propertyName)
    {
        JsonElement property;
        try
        {
            property = element.GetProperty(propertyName);
        }
        catch (KeyNotFoundException)
        {
            throw new KeyNotFoundException($"{propertyName} is missing");
        }
        catch (Exception)
        {
            throw new InvalidOperationException($"{propertyName} could not be parsed");
        }

        // A JSON null, number or object is rejected here, so GetString below yields a non-null
        // string.
        if (property.ValueKind != JsonValueKind.String)
        {
            throw new InvalidCastException($"{propertyName} must be of type string");
        }

        try
        {
            return property.GetString()!;
        }
        catch (Exception)
        {
            throw new InvalidCastException($"{propertyName} could not be parsed as a string");
        }
    }
}
