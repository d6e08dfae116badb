// Stand-in for the CounterStrikeSharp.API package.
using CounterStrikeSharp.API.Core;

namespace CounterStrikeSharp.API.Modules.Commands;

public class CommandInfo
{
    public delegate void CommandCallback(CCSPlayerController? player, CommandInfo commandInfo);

    /// <summary>
    /// Prints to the server console even for a calling player, unlike CounterStrikeSharp.
    /// </summary>
    public void ReplyToCommand(string message) => Server.PrintToConsole(message);
}
