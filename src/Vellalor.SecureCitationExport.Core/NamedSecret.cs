using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Vellalor.SecureCitationExport.Core;

/// <summary>
/// Represents a secret that is identified by its name.
/// The secret value is retrieved asynchronously via a <see cref="INamedSecretProvider"/>.
/// </summary>
[JsonConverter(typeof(NamedSecretJsonConverter))]
public class NamedSecret(string secretName, INamedSecretProvider namedSecretProvider)
{
    /// <summary>
    /// The name of the secret identifying its location in the secret store.
    /// </summary>
    public string SecretName { get; } = secretName;

    /// <summary>
    /// Retrieves the secret value from the underlying secret provider, asynchronously.
    /// </summary>
    public async Task<string> GetSecretValue() => await namedSecretProvider.GetSecretValueAsync(SecretName);
}

/// <summary>
/// JSON converter for <see cref="NamedSecret"/> that serializes only the secret name
/// and reconstructs the object using a <see cref="INamedSecretProvider"/> on deserialization.
/// </summary>
public class NamedSecretJsonConverter(INamedSecretProvider namedSecretProvider) : JsonConverter<NamedSecret>
{
    /// <summary>
    /// The converter needs a provider because every deserialized NamedSecret keeps it to look up
    /// its value later; a null provider fails at construction rather than at first read.
    /// </summary>
    private readonly INamedSecretProvider _namedSecretProvider = namedSecretProvider ?? throw new ArgumentNullException(nameof(namedSecretProvider));

    public override NamedSecret Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A secret must appear in JSON as a bare string holding its name; an object, number or
        // JSON null is rejected.
        if (reader.TokenType != JsonTokenType.String)
            throw new JsonException("Expected a string value for NamedSecret.");

        var secretName = reader.GetString();

        // An empty name would resolve to no secret, so it fails during deserialization rather than
        // when the value is first requested.
        if (string.IsNullOrEmpty(secretName))
            throw new JsonException("SecretName cannot be null or empty.");

        return new NamedSecret(secretName, _namedSecretProvider);
    }

    public override void Write(Utf8JsonWriter writer, NamedSecret value, JsonSerializerOptions options)
    {
        if (value == null)
            throw new ArgumentNullException(nameof(value));

        // Only the name is written, so serialized settings never contain the secret value itself.
        writer.WriteStringValue(value.SecretName);
    }
}
