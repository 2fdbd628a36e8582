// Starts the stand-ins for the outside systems this machine lacks (see StandInHost and README).
var app = Stubs.StandInHost.Create(args);
await app.StartAsync();
Console.WriteLine("Stand-ins ready.");
await app.WaitForShutdownAsync();
