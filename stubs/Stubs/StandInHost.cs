// Builds the one process that hosts the stand-ins, each on its own loopback port from the
// settings (command-line options, see README).
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Stubs;

public static class StandInHost
{
    public static WebApplication Create(string[] args)
    {
        var options = new Dictionary<string, List<string>>();
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            var name = args[i].TrimStart('-');
            options.TryAdd(name, []);
            options[name].Add(args[i + 1]);
        }
        string Option(string name) => options.TryGetValue(name, out var values) ? values[^1] : throw new ArgumentException($"--{name} is required");
        List<string> Options(string name) => options.GetValueOrDefault(name) ?? [];
        (string, string) Pair(string value, char separator) => (value.Split(separator, 2)[0], value.Split(separator, 2)[1]);

        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var ports = new List<Action<WebApplication>>();

        if (options.ContainsKey("sql-port"))
        {
            var sqlServer = new SqlServerStandIn(Option("data-dir"));
            builder.Services.AddSingleton(sqlServer);
            foreach (var (name, script) in Options("database").Select(d => Pair(d, '=')))
            {
                sqlServer.CreateDatabase(name, script);
            }
            ports.Add(_ => { var listening = sqlServer.ListenAsync(int.Parse(Option("sql-port"))); });
        }

        if (options.ContainsKey("vault-port"))
        {
            var port = int.Parse(Option("vault-port"));
            var certificate = X509Certificate2.CreateFromPemFile(Option("tls-cert"), Option("tls-key"));
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(certificate)));
            var vault = new KeyVaultStandIn(Option("identity-header"), Options("vault-key"));
            ports.Add(app => vault.Map(app, $"*:{port}"));
        }

        if (options.ContainsKey("bca-port"))
        {
            var port = int.Parse(Option("bca-port"));
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            var bca = new BcaStandIn(Options("bca-submitting-system").Select(s => Pair(s, ':')).ToDictionary(p => p.Item1, p => p.Item2));
            builder.Services.AddSingleton(bca);
            ports.Add(app => bca.Map(app, $"*:{port}"));
        }

        if (options.ContainsKey("digiticket-port"))
        {
            var port = int.Parse(Option("digiticket-port"));
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            var (username, password) = Pair(Option("digiticket-account"), ':');
            var digiTicket = new DigiTicketStandIn(Option("digiticket-data"), username, password);
            builder.Services.AddSingleton(digiTicket);
            ports.Add(app => digiTicket.Map(app, $"*:{port}"));
        }

        if (!options.ContainsKey("vault-port") && !options.ContainsKey("bca-port") && !options.ContainsKey("digiticket-port"))
        {
            // Kestrel needs an endpoint; without an HTTP stand-in it listens on a free port only.
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0));
        }

        var app = builder.Build();
        // DigiTicketService appends its paths to the base URL's "/", so its requests arrive as
        // "//api/..."; like the web servers in front of the real services, repeated slashes are
        // read as one.
        app.Use((context, next) =>
        {
            context.Request.Path = new PathString(System.Text.RegularExpressions.Regex.Replace(context.Request.Path.Value ?? "", "/{2,}", "/"));
            return next(context);
        });
        app.UseRouting();
        ports.ForEach(map => map(app));
        return app;
    }
}
