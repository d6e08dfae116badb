// Stand-in for the CounterStrikeSharp.API package.
namespace CounterStrikeSharp.API.Modules.Timers;

[Flags]
public enum TimerFlags { REPEAT = 1 }
