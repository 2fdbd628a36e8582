namespace Stubs;

/// <summary>Starts the stand-ins for the outside systems this machine lacks (see StandInHost and README).</summary>
internal static class Program
{
    private static async Task Main(string[] args)
    {
        var app = StandInHost.Create(args);
        await app.StartAsync();
        Console.WriteLine("Stand-ins ready.");
        await app.WaitForShutdownAsync();
    }
}
