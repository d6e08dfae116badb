// Stand-in for the CounterStrikeSharp.API package.
namespace CounterStrikeSharp.API.Modules.Entities;

public record SteamID(ulong SteamId64);
