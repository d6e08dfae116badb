// Stand-in for the CounterStrikeSharp.API package.
using CounterStrikeSharp.API.Modules.Commands;
using CounterStrikeSharp.API.Modules.Entities;
using CounterStrikeSharp.API.Modules.Timers;

namespace CounterStrikeSharp.API.Core;

public abstract class BasePlugin
{
    public abstract string ModuleName { get; }
    public abstract string ModuleVersion { get; }
    public abstract string ModuleAuthor { get; }
    public abstract string ModuleDescription { get; }
    public string ModuleDirectory { get; set; } = "";

    public abstract void Load(bool hotReload);

    public void RegisterListener<T>(T handler) where T : Delegate => Server.Handlers.Add(handler);

    /// <summary>
    /// The description is ignored here.
    /// </summary>
    public void AddCommand(string name, string description, CommandInfo.CommandCallback handler) =>
        Server.Commands[name] = handler;

    /// <summary>
    /// Returns nothing here; CounterStrikeSharp returns a Timer that can be killed.
    /// </summary>
    public void AddTimer(float interval, Action callback, TimerFlags flags = 0) =>
        Server.Timers.Add(new(interval, callback, flags.HasFlag(TimerFlags.REPEAT)));
}

public static class Listeners
{
    public delegate void OnClientAuthorized(int playerSlot, SteamID steamId);
}

public class CCSPlayerController
{
    public bool IsValid { get; internal set; } = true;
    public bool IsBot { get; init; }
    public bool IsHLTV { get; init; }
    public ulong SteamID { get; init; }
    public int? UserId { get; init; }
    public string PlayerName { get; init; } = "";
}
