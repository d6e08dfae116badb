// Stand-in for the CounterStrikeSharp.API package and the CS2 server behind it, kept in memory.
using CounterStrikeSharp.API.Core;
using CounterStrikeSharp.API.Modules.Commands;

namespace CounterStrikeSharp.API;

public static class Server
{
    internal static readonly Dictionary<string, CommandInfo.CommandCallback> Commands = new();
    internal static readonly List<Delegate> Handlers = new();
    internal static readonly List<GameTimer> Timers = new();
    internal static readonly CCSPlayerController?[] Slots = new CCSPlayerController?[64];

    public static float CurrentTime { get; private set; }

    public static void PrintToConsole(string message) => Console.WriteLine(message);

    public static void ExecuteCommand(string command)
    {
        // A kickid without a reason falls through to Unknown command here, though the game's
        // kickid takes the reason as optional.
        var words = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words is []) return;
        if (Commands.TryGetValue(words[0], out var callback)) callback(null, new());
        else if (words is ["kickid", var userId, var reason])
        {
            if (Slots.FirstOrDefault(p => p?.UserId.ToString() == userId) is not { } player) return;
            Slots[Array.IndexOf(Slots, player)] = null;
            player.IsValid = false;
            PrintToConsole($"{player.PlayerName} was kicked: {reason.Trim('"')}");
        }
        // The host's own command, by which a player connects.
        else if (words is ["join", var id, var name] && ulong.TryParse(id, out var steam64))
        {
            var slot = Array.IndexOf(Slots, null);
            // User ids equal the slot here, while the game hands out a new, rising user id on each
            // connection.
            Slots[slot] = new() { SteamID = steam64, PlayerName = name, UserId = slot };
            PrintToConsole($"{name} connected");
            foreach (var handler in Handlers.OfType<Listeners.OnClientAuthorized>()) handler(slot, new(steam64));
        }
        else PrintToConsole($"Unknown command: {command}");
    }

    // Runs each timer that falls due, a repeating one once for every interval passed.
    public static void Advance(float seconds)
    {
        CurrentTime += seconds;
        foreach (var timer in Timers.ToList())
            for (; timer.Due <= CurrentTime; timer.Due += timer.Interval)
            {
                timer.Callback();
                if (!timer.Repeat) { Timers.Remove(timer); break; }
            }
    }

    public static void Reset()
    {
        Commands.Clear();
        Handlers.Clear();
        Timers.Clear();
        Array.Clear(Slots);
    }
}

internal sealed record GameTimer(float Interval, Action Callback, bool Repeat)
{
    public float Due = Server.CurrentTime + Interval;
}

public static class Utilities
{
    public static CCSPlayerController? GetPlayerFromSlot(int slot) => Server.Slots[slot];

    public static List<CCSPlayerController> GetPlayers() => Server.Slots.OfType<CCSPlayerController>().ToList();
}
