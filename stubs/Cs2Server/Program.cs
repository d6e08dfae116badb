// Stand-in for the CS2 server: loads the plugin from the given counterstrikesharp folder, then
// runs ten frames a second, moving the clock on and running the console lines read from stdin.
using System.Diagnostics;
using CounterStrikeSharp.API;
using RconHubBans;

var plugin = new RconHubBansPlugin { ModuleDirectory = Path.Combine(args.FirstOrDefault() ?? ".", "plugins", "RconHubBans") };
plugin.Load(false);
Server.PrintToConsole($"Loaded {plugin.ModuleName}");

var line = Task.Run(Console.ReadLine);
for (var clock = Stopwatch.StartNew(); ; Thread.Sleep(100))
{
    Server.Advance((float)clock.Elapsed.TotalSeconds - Server.CurrentTime);
    if (!line.IsCompleted) continue;
    if (line.Result == null) break;
    Server.ExecuteCommand(line.Result);
    line = Task.Run(Console.ReadLine);
}
