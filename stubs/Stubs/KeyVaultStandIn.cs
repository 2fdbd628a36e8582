// Stand-in for Azure Key Vault. Served over HTTPS (the Azure SDK sends bearer tokens only over
// https) with the challenge-then-token flow: a request without a token it issued gets 401 and a
// Bearer challenge naming this host as the resource, and the token comes from the managed-identity
// endpoint /msi/token that DefaultAzureCredential finds through IDENTITY_ENDPOINT and
// IDENTITY_HEADER. Secrets (versions, content types, enabled flag) and RSA keys (versions,
// RSA-OAEP-256 encrypt and decrypt) are kept in memory for the life of the process.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Stubs;

public sealed class KeyVaultStandIn
{
    private interface IVersion
    {
        string Version { get; }
    }

    private sealed class SecretVersion : IVersion
    {
        public required string Version { get; init; }
        public required string Value { get; init; }
        public string? ContentType { get; set; }
        public bool Enabled { get; set; } = true;
        public long Created { get; init; } = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        public long Updated { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    private readonly object _lock = new();
    private readonly Dictionary<string, List<SecretVersion>> _secrets = new(StringComparer.OrdinalIgnoreCase);
    private sealed record KeyVersion(string Version, RSA Key, long Created) : IVersion;

    private readonly Dictionary<string, List<KeyVersion>> _keys = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _tokens = [];
    private readonly string _identityHeader;

    public KeyVaultStandIn(string identityHeader, IEnumerable<string> keyNames)
    {
        _identityHeader = identityHeader;
        foreach (var keyName in keyNames)
        {
            CreateKeyVersion(keyName);
        }
    }

    public void Map(IEndpointRouteBuilder routes, string host)
    {
        // Any caller with the identity header gets a token, whatever resource it asks for, and the
        // token is accepted for the life of the process; expires_on is only reported, while a real
        // managed-identity token is tied to its resource and expires.
        routes.MapGet("/msi/token", (HttpRequest request) =>
        {
            if (request.Headers["X-IDENTITY-HEADER"] != _identityHeader)
            {
                return Results.Json(new { error = "invalid_request", error_description = "X-IDENTITY-HEADER is missing or wrong" }, statusCode: 400);
            }
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            lock (_lock)
            {
                _tokens.Add(token);
            }
            return Results.Json(new
            {
                access_token = token,
                expires_on = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds().ToString(),
                resource = request.Query["resource"].ToString(),
                token_type = "Bearer",
            });
        }).RequireHost(host);

        // The api-version query parameter is never read here, whereas Key Vault rejects requests
        // without it.
        var vault = routes.MapGroup("").RequireHost(host).AddEndpointFilter(async (context, next) =>
        {
            var authorization = context.HttpContext.Request.Headers.Authorization.ToString();
            bool known;
            lock (_lock)
            {
                known = authorization.StartsWith("Bearer ") && _tokens.Contains(authorization["Bearer ".Length..]);
            }
            if (!known)
            {
                // The SDK takes the challenge only when the vault's host lies below the resource's
                // domain, so the resource is the host's parent domain (kv.localhost -> localhost).
                var vaultHost = context.HttpContext.Request.Host.Host;
                var domain = vaultHost.Contains('.') ? vaultHost[(vaultHost.IndexOf('.') + 1)..] : vaultHost;
                context.HttpContext.Response.Headers.WWWAuthenticate =
                    $"Bearer authorization=\"https://{domain}/stand-in-tenant\", resource=\"https://{domain}\"";
                return Results.Json(Error("Unauthorized", "AKV10000: Request is missing a Bearer or PoP token."), statusCode: 401);
            }
            return await next(context);
        });

        // Tags and the expiry and not-before attributes in the body are ignored, so bundles always
        // show no tags, unlike Key Vault, which stores and returns them.
        vault.MapPut("/secrets/{name}", async (HttpRequest request, string name) =>
        {
            var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync())!;
            var secret = new SecretVersion
            {
                Version = Guid.NewGuid().ToString("N"),
                Value = (string)body["value"]!,
                ContentType = (string?)body["contentType"],
                Enabled = (bool?)body["attributes"]?["enabled"] ?? true,
            };
            AddVersion(_secrets, name, secret);
            return Results.Json(SecretBundle(request, name, secret, true));
        });

        vault.MapGet("/secrets/{name}/{version?}", (HttpRequest request, string name, string? version) =>
        {
            var secret = FindVersion(_secrets, name, version);
            if (secret is null)
            {
                return Results.Json(Error("SecretNotFound", $"A secret with (name/id) {name} was not found in this key vault."), statusCode: 404);
            }
            if (!secret.Enabled)
            {
                return Results.Json(Error("Forbidden", "Operation get is not allowed on a disabled secret."), statusCode: 403);
            }
            return Results.Json(SecretBundle(request, name, secret, true));
        });

        vault.MapMethods("/secrets/{name}/{version}", ["PATCH"], async (HttpRequest request, string name, string version) =>
        {
            var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync())!;
            var secret = FindVersion(_secrets, name, version);
            if (secret is null)
            {
                return Results.Json(Error("SecretNotFound", $"A secret with (name/id) {name}/{version} was not found in this key vault."), statusCode: 404);
            }
            lock (_lock)
            {
                secret.ContentType = body["contentType"] is { } contentType ? (string?)contentType : secret.ContentType;
                secret.Enabled = (bool?)body["attributes"]?["enabled"] ?? secret.Enabled;
                secret.Updated = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
            return Results.Json(SecretBundle(request, name, secret, false));
        });

        // Every version goes at once and the recovery fields are only reported, so the name can be
        // set again straight away; Key Vault with soft delete keeps the secret recoverable and
        // refuses that name until it is purged or recovered.
        vault.MapDelete("/secrets/{name}", (HttpRequest request, string name) =>
        {
            SecretVersion? latest;
            lock (_lock)
            {
                latest = _secrets.Remove(name, out var versions) ? versions[^1] : null;
            }
            if (latest is null)
            {
                return Results.Json(Error("SecretNotFound", $"A secret with (name/id) {name} was not found in this key vault."), statusCode: 404);
            }
            var bundle = SecretBundle(request, name, latest, false);
            bundle["recoveryId"] = $"{Base(request)}/deletedsecrets/{name}";
            bundle["deletedDate"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            bundle["scheduledPurgeDate"] = DateTimeOffset.UtcNow.AddDays(90).ToUnixTimeSeconds();
            return Results.Json(bundle);
        });

        // The body is ignored and each call makes a 2048-bit RSA key, whereas Key Vault takes the
        // key type, size and operations from the body.
        vault.MapPost("/keys/{name}/create", (HttpRequest request, string name) =>
            Results.Json(KeyBundle(request, name, CreateKeyVersion(name))));

        vault.MapGet("/keys/{name}/{version?}", (HttpRequest request, string name, string? version) =>
            FindVersion(_keys, name, version) is { } key
                ? Results.Json(KeyBundle(request, name, key))
                : Results.Json(Error("KeyNotFound", $"A key with (name/id) {name} was not found in this key vault."), statusCode: 404));

        vault.MapPost("/keys/{name}/{version}/{operation}", async (HttpRequest request, string name, string version, string operation) =>
        {
            var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync())!;
            if (FindVersion(_keys, name, version) is not { } key)
            {
                return Results.Json(Error("KeyNotFound", $"A key with (name/id) {name}/{version} was not found in this key vault."), statusCode: 404);
            }
            // Only RSA-OAEP-256 encrypt and decrypt are served; Key Vault also accepts RSA1_5 and
            // RSA-OAEP and offers sign, verify, wrapKey and unwrapKey.
            if ((string?)body["alg"] != "RSA-OAEP-256")
            {
                return Results.Json(Error("BadParameter", "Only RSA-OAEP-256 is supported."), statusCode: 400);
            }
            var value = Base64Url.DecodeFromChars((string)body["value"]!);
            byte[] result;
            try
            {
                result = operation switch
                {
                    "encrypt" => key.Key.Encrypt(value, RSAEncryptionPadding.OaepSHA256),
                    "decrypt" => key.Key.Decrypt(value, RSAEncryptionPadding.OaepSHA256),
                    _ => throw new NotSupportedException(),
                };
            }
            catch (Exception ex) when (ex is CryptographicException or NotSupportedException)
            {
                return Results.Json(Error("BadParameter", $"The {operation} operation failed."), statusCode: 400);
            }
            return Results.Json(new { kid = $"{Base(request)}/keys/{name}/{key.Version}", value = Base64Url.EncodeToString(result) });
        });
    }

    private KeyVersion CreateKeyVersion(string name)
    {
        var key = new KeyVersion(Guid.NewGuid().ToString("N"), RSA.Create(2048), DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        AddVersion(_keys, name, key);
        return key;
    }

    private void AddVersion<T>(Dictionary<string, List<T>> store, string name, T version)
    {
        lock (_lock)
        {
            if (!store.TryGetValue(name, out var versions))
            {
                store[name] = versions = [];
            }
            versions.Add(version);
        }
    }

    /// <summary>The named version, or the newest one when no version is given.</summary>
    private T? FindVersion<T>(Dictionary<string, List<T>> store, string name, string? version) where T : class, IVersion
    {
        lock (_lock)
        {
            return store.TryGetValue(name, out var versions)
                ? string.IsNullOrEmpty(version) ? versions[^1] : versions.FirstOrDefault(v => v.Version == version)
                : null;
        }
    }

    private static string Base(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    private static object Error(string code, string message) => new { error = new { code, message } };

    private static Dictionary<string, object?> SecretBundle(HttpRequest request, string name, SecretVersion secret, bool withValue)
    {
        var bundle = new Dictionary<string, object?>
        {
            ["id"] = $"{Base(request)}/secrets/{name}/{secret.Version}",
            ["contentType"] = secret.ContentType,
            ["attributes"] = new { enabled = secret.Enabled, created = secret.Created, updated = secret.Updated, recoveryLevel = "Recoverable+Purgeable" },
            ["tags"] = new Dictionary<string, string>(),
        };
        if (withValue)
        {
            bundle["value"] = secret.Value;
        }
        return bundle;
    }

    private static object KeyBundle(HttpRequest request, string name, KeyVersion key)
    {
        var parameters = key.Key.ExportParameters(false);
        return new
        {
            key = new
            {
                kid = $"{Base(request)}/keys/{name}/{key.Version}",
                kty = "RSA",
                key_ops = new[] { "encrypt", "decrypt" },
                n = Base64Url.EncodeToString(parameters.Modulus),
                e = Base64Url.EncodeToString(parameters.Exponent),
            },
            attributes = new { enabled = true, created = key.Created, updated = key.Created, recoveryLevel = "Recoverable+Purgeable" },
        };
    }
}
