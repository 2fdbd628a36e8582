/*
 * Runs one StandInHost inside the test process, with its SQL, Key Vault, BCA and DigiTicket
 * endpoints on free loopback ports, and points the API's settings at them through process
 * environment variables. The constructor writes the DigiTicket incident file and picks ports
 * before starting the host, then sets the variables, so clients later made by Api() read them.
 * xUnit builds one instance for the collection and disposes it afterwards, stopping the host.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Stubs;
using Vellalor.Utilities;

namespace SecureCitationExport.Tests;

/// <summary>
/// Starts the stand-ins in this test process on free loopback ports (databases made from the
/// scripts that ship with the data layer) and sets the API's settings to point at them. The Key
/// Vault stand-in's certificate comes from ./test, which makes it and has this process trust it.
/// </summary>
public sealed class StandIns : IDisposable
{
    /// <summary>
    /// Public values also passed to the host below, so any test reading them matches what the host
    /// was started with.
    /// </summary>
    public const string SUBMITTING_SYSTEM_ID = "SCE-SYSTEM-1";
    public const string SUBMITTING_SYSTEM_PASSWORD = "bca-password-1";
    public const string DIGITICKET_USERNAME = "sce-service";
    public const string DIGITICKET_PASSWORD = "digiticket-password-1";
    public const string VAULT_KEY = "sce-key";

    /// <summary>
    /// Found once per process by walking up from the test output directory.
    /// </summary>
    private static readonly string Root = FindRoot();
    private readonly WebApplication _host;

    public StandIns()
    {
        // Installs NullLoggerFactory, so log output from code using ApplicationLogging is
        // discarded.
        ApplicationLogging.SetLoggerFactory(NullLoggerFactory.Instance);
        var dataDirectory = Directory.CreateTempSubdirectory("sce-tests").FullName;
        var digiTicketData = Path.Combine(dataDirectory, "digiticket.json");
        // Web defaults write camel-case property names. DigiTicketIncidents is static, so it is
        // filled before this instance constructor runs even though it is declared below.
        File.WriteAllText(digiTicketData, JsonSerializer.Serialize(DigiTicketIncidents, new JsonSerializerOptions(JsonSerializerDefaults.Web)));
        (SqlPort, VaultPort, BcaPort, DigiTicketPort) = (FreePort(), FreePort(), FreePort(), FreePort());
        // One random value per run, given both to the host and to IDENTITY_HEADER, so the host and
        // the API's identity requests agree on it.
        var identityHeader = Guid.NewGuid().ToString("N");
        // Both paths come from ./test; without SCE_TLS_CERT the constructor throws before starting
        // anything.
        var certificate = Environment.GetEnvironmentVariable("SCE_TLS_CERT") ?? throw new InvalidOperationException("Run the tests with ./test, which makes and trusts the Key Vault stand-in's certificate.");

        _host = StandInHost.Create([
            "--sql-port", $"{SqlPort}", "--data-dir", dataDirectory,
            "--database", $"SceManagement={Script("SceManagement.sql")}",
            "--vault-port", $"{VaultPort}", "--tls-cert", certificate, "--tls-key", Environment.GetEnvironmentVariable("SCE_TLS_KEY")!,
            "--identity-header", identityHeader, "--vault-key", VAULT_KEY,
            "--bca-port", $"{BcaPort}", "--bca-submitting-system", $"{SUBMITTING_SYSTEM_ID}:{SUBMITTING_SYSTEM_PASSWORD}",
            "--digiticket-port", $"{DigiTicketPort}", "--digiticket-data", digiTicketData, "--digiticket-account", $"{DIGITICKET_USERNAME}:{DIGITICKET_PASSWORD}",
        ]);
        // A constructor cannot await, so the start blocks until the host is listening.
        _host.StartAsync().GetAwaiter().GetResult();
        SqlServer = _host.Services.GetRequiredService<SqlServerStandIn>();

        VaultUri = $"https://{Environment.GetEnvironmentVariable("SCE_VAULT_HOST")}:{VaultPort}/";
        // Process-wide variables: every test in the process, and each API client built later, sees
        // them; they must be set before Api() is called.
        foreach (var (name, value) in new Dictionary<string, string>
        {
            ["AzureKeyVaultUri"] = VaultUri,
            ["IDENTITY_ENDPOINT"] = $"{VaultUri}msi/token",
            ["IDENTITY_HEADER"] = identityHeader,
            ["BcaApplicationGuid"] = "6f1c2a4e-0d7b-4c1e-9a51-3b2f8e7d9c10",
            ["BcaServiceEndpoint"] = $"http://127.0.0.1:{BcaPort}/eCharging",
            ["ConnectToBca"] = "true",
            ["DeviceIpAddress"] = "127.0.0.1",
            ["BcaGetStatusBatchIncidentCount"] = "50",
            ["DigiTicketAutoExportTicketCount"] = "10",
            ["DigiTicketUpdateStatusTicketCount"] = "50",
            ["EntitySyncAndSubmitDelayMinutes"] = "0",
            ["DbConnection_sce-management"] = ConnectionString("SceManagement"),
        })
        {
            Environment.SetEnvironmentVariable(name, value);
        }
    }

    /// <summary>The incidents the digiTICKET stand-in serves; each test reads those of its own exporter.</summary>
    public static readonly DigiTicketStandIn.DataIncident[] DigiTicketIncidents =
    [
        new(5001, "j1", [new(90001, "J1-0001"), new(90002, "J1-0002")], Citation("2026-12-01")),
        new(5002, "j1", [new(90003, "J1-0003")], Citation("2026-12-02")),
        new(6001, "rejected", [new(91001, "RJ-0001")], Citation("2026-12-03")),
        new(7001, "fault", [new(92001, "FT-0001")], null),
        new(8001, "long", [new(93001, "LG-0001")], Citation(new string('x', 2100))),
        new(9001, "unstored", [new(94001, "US-0001"), new(94002, "US-0002")], Citation("2026-12-04")),
    ];

    /// <summary>
    /// The argument goes into IncidentDate as-is, which lets the long incident carry 2,100
    /// characters.
    /// </summary>
    public static string Citation(string incidentDate) =>
        $"<Citation xmlns=\"http://bca.xml.state.mn.us/Citation/1.0\"><Incident><IncidentDate xmlns=\"http://bca.xml.state.mn.us/MNJISEnterprise/1.0\">{incidentDate}</IncidentDate></Incident></Citation>";

    public SqlServerStandIn SqlServer { get; }

    public int SqlPort { get; }

    public int VaultPort { get; }

    public int BcaPort { get; }

    public int DigiTicketPort { get; }

    public string VaultUri { get; }

    /// <summary>
    /// Resolved from the host's services on each access.
    /// </summary>
    public BcaStandIn Bca => _host.Services.GetRequiredService<BcaStandIn>();

    public DigiTicketStandIn DigiTicket => _host.Services.GetRequiredService<DigiTicketStandIn>();

    /// <summary>
    /// Same login for every database; only the database name varies.
    /// </summary>
    public string ConnectionString(string database) =>
        $"Server=tcp:127.0.0.1,{SqlPort};Database={database};User Id=sce;Password=sce;Encrypt=False;Connect Timeout=30";

    /// <summary>Creates a database from SceManagement.sql or SceCustomer.sql and returns its connection string.</summary>
    public string CreateDatabase(string database, string script)
    {
        SqlServer.CreateDatabase(database, Script(script));
        return ConnectionString(database);
    }

    /// <summary>Lets a customer database hold one citation per incident, so that storing an incident's second ticket fails.</summary>
    public static void AllowOneCitationPerIncident(string connectionString)
    {
        // After this unique index exists, inserting a second Citation row with the same IncidentId
        // fails.
        using var connection = new SqlConnection(connectionString);
        connection.Open();
        new SqlCommand("CREATE UNIQUE INDEX [OneCitationPerIncident] ON [Citation] ([IncidentId])", connection).ExecuteNonQuery();
    }

    /// <summary>The API as its Program starts it, in this process, with the settings above.</summary>
    public HttpClient Api() => new WebApplicationFactory<Vellalor.SecureCitationExportAPI.Settings>().CreateClient();

    private static string Script(string name) => Path.Combine(Root, "src", "Vellalor.SecureCitationExport.Data", "sql", name);

    /// <summary>
    /// Port 0 asks the operating system for an unused port; the listener is stopped at once so the
    /// host can bind that port.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string FindRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory!.FullName, "SecureCitationExport.sln")))
        {
            directory = directory.Parent;
        }
        return directory.FullName;
    }

    /// <summary>
    /// Stops the host synchronously, since Dispose cannot await.
    /// </summary>
    public void Dispose() => _host.StopAsync().GetAwaiter().GetResult();
}

/// <summary>
/// Tests marked with this collection name share the single StandIns instance and, as xUnit runs one
/// collection's tests one after another, never run against it in parallel.
/// </summary>
[CollectionDefinition(nameof(StandIns))]
public sealed class StandInsCollection : ICollectionFixture<StandIns>;
