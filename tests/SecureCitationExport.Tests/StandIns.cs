using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging.Abstractions;
using Stubs;
using Vellalor.Utilities;

namespace SecureCitationExport.Tests;

/// <summary>
/// Starts the stand-ins in this test process on free loopback ports, with fresh databases made from
/// the scripts that ship with the data layer.
/// </summary>
public sealed class StandIns
{
    private static readonly string Root = FindRoot();

    public StandIns()
    {
        ApplicationLogging.SetLoggerFactory(NullLoggerFactory.Instance);
        var dataDirectory = Directory.CreateTempSubdirectory("sce-tests").FullName;
        SqlServer = new SqlServerStandIn(dataDirectory);
        CreateDatabase("SceManagement", "SceManagement.sql");
        SqlPort = FreePort();
        _ = SqlServer.ListenAsync(SqlPort);
    }

    public SqlServerStandIn SqlServer { get; }

    public int SqlPort { get; }

    public string ConnectionString(string database) =>
        $"Server=tcp:127.0.0.1,{SqlPort};Database={database};User Id=sce;Password=sce;Encrypt=False;Connect Timeout=30";

    /// <summary>Creates a database from SceManagement.sql or SceCustomer.sql and returns its connection string.</summary>
    public string CreateDatabase(string database, string script)
    {
        SqlServer.CreateDatabase(database, Path.Combine(Root, "003_VellalorSecureCitationExportData", "sql", script));
        return ConnectionString(database);
    }

    public static int FreePort()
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
}

[CollectionDefinition(nameof(StandIns))]
public sealed class StandInsCollection : ICollectionFixture<StandIns>;
