// Starts the stand-ins for the outside systems this machine lacks, each on a loopback port from
// its settings (see README): --sql-port with --data-dir and one --database NAME=SCRIPT per database.
using Stubs;

var options = new Dictionary<string, List<string>>();
for (var i = 0; i + 1 < args.Length; i += 2)
{
    options.TryAdd(args[i].TrimStart('-'), []);
    options[args[i].TrimStart('-')].Add(args[i + 1]);
}
string Option(string name) => options.TryGetValue(name, out var values) ? values[^1] : throw new ArgumentException($"--{name} is required");

var tasks = new List<Task>();
if (options.ContainsKey("sql-port"))
{
    var sqlServer = new SqlServerStandIn(Option("data-dir"));
    foreach (var database in options.GetValueOrDefault("database") ?? [])
    {
        var (name, script) = (database.Split('=', 2)[0], database.Split('=', 2)[1]);
        sqlServer.CreateDatabase(name, script);
    }
    tasks.Add(sqlServer.ListenAsync(int.Parse(Option("sql-port"))));
}
Console.WriteLine("Stand-ins ready.");
await Task.WhenAll(tasks);
