/*
 * Loads a ban list from bans.json under configs/plugins two levels above the module directory, and
 * kicks banned players when a client is authorized and on a repeating five-second sweep. Each
 * entry point first calls ReadIfChanged, which re-reads the file only when its last-write time has
 * changed, so edits take effect without a restart. The dictionary keyed by SteamID64 is the shared
 * state, and Active checks expiry against the clock on every lookup. Two console commands report
 * the unexpired ban count and force a reload followed by a sweep.
 */
using System.Text.Json;
using CounterStrikeSharp.API;
using CounterStrikeSharp.API.Core;
using CounterStrikeSharp.API.Modules.Commands;
using CounterStrikeSharp.API.Modules.Entities;
using CounterStrikeSharp.API.Modules.Timers;

namespace RconHubBans;

public class RconHubBansPlugin : BasePlugin
{
    private const float CheckEverySeconds = 5f;

    private readonly Dictionary<ulong, BanEntry> _bans = new();
    private string _message = "Banned from this server";
    private string _file = "";
    private DateTime _fileTime = DateTime.MinValue;
    /// <summary>
    /// Holds "missing", "ok" or "error: " plus the exception type name; it appears in the status
    /// reply and lets ReadIfChanged clear the list only once when the file disappears.
    /// </summary>
    private string _fileState = "missing";

    public override string ModuleName => "RCON Hub Bans";
    public override string ModuleVersion => "1.0.0";
    public override string ModuleAuthor => "PeldaTro";
    public override string ModuleDescription => "CS2 Manager's bans, kept by the server";

    public override void Load(bool hotReload)
    {
        _file = Path.GetFullPath(Path.Combine(ModuleDirectory, "..", "..", "configs", "plugins",
            "RconHubBans", "bans.json"));

        // Forced, so the list is filled before the listener and timer below can ask for it.
        ReadIfChanged(force: true);

        RegisterListener<Listeners.OnClientAuthorized>(OnClientAuthorized);
        AddCommand("rconhub_bans", "RCON Hub Bans: how many bans are loaded", OnStatusCommand);
        AddCommand("rconhub_bans_reload", "RCON Hub Bans: read bans.json now and kick anyone banned", OnReloadCommand);

        // Sweep on a short timer: bans picked up mid-session, and temporary
        // bans lapsing while the player stays connected.
        AddTimer(CheckEverySeconds, Sweep, TimerFlags.REPEAT);
    }

    private void OnClientAuthorized(int slot, SteamID steamId)
    {
        ReadIfChanged();
        var ban = Active(steamId.SteamId64);
        if (ban == null) return;
        var player = Utilities.GetPlayerFromSlot(slot);
        if (player != null && player.IsValid) Kick(player, ban);
    }

    private void Sweep()
    {
        ReadIfChanged();
        if (_bans.Count == 0) return;
        foreach (var player in Utilities.GetPlayers())
        {
            // Bots and HLTV are skipped.
            if (!player.IsValid || player.IsBot || player.IsHLTV) continue;
            var ban = Active(player.SteamID);
            if (ban != null) Kick(player, ban);
        }
    }

    /// <summary>The ban if this SteamID64 is banned now, else null. An entry
    /// whose expiry has passed is ignored even if bans.json has not been
    /// rewritten yet, so a lapsed temporary ban cannot keep someone out.</summary>
    private BanEntry? Active(ulong steam64)
    {
        if (steam64 == 0 || !_bans.TryGetValue(steam64, out var ban)) return null;
        // Until is Unix seconds; a ban whose Until equals the current second already counts as
        // lapsed, and a null Until never lapses.
        if (ban.Until is long until && until <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
        return ban;
    }

    private void Kick(CCSPlayerController player, BanEntry ban)
    {
        var reason = string.IsNullOrWhiteSpace(ban.Reason) ? _message : $"Banned: {ban.Reason}";
        // The reason sits inside a quoted console command, so a double quote would end the
        // argument and a semicolon would start a new command.
        reason = reason.Replace("\"", "'").Replace(";", ",");
        if (reason.Length > 120) reason = reason[..120];
        Server.ExecuteCommand($"kickid {player.UserId} \"{reason}\"");
        Server.PrintToConsole($"[RconHubBans] kicked {player.PlayerName} ({player.SteamID}): banned");
    }

    /// <summary>Re-read bans.json when its mtime changes (or when forced).
    /// A file that fails to parse is left unread rather than standing in
    /// as an empty ban list.</summary>
    private void ReadIfChanged(bool force = false)
    {
        try
        {
            if (!File.Exists(_file))
            {
                // Runs only on the change to missing or when forced; after that a still-missing
                // file returns without work.
                if (_fileState != "missing" || force) { _bans.Clear(); _fileState = "missing"; _fileTime = DateTime.MinValue; }
                return;
            }
            var time = File.GetLastWriteTimeUtc(_file);
            if (!force && time == _fileTime) return;
            // A file containing JSON null becomes an empty BanFile and clears the list; a parse
            // exception skips everything below, so the old list and _fileTime stay and the next
            // call tries again.
            var file = JsonSerializer.Deserialize<BanFile>(File.ReadAllText(_file)) ?? new BanFile();
            _bans.Clear();
            foreach (var entry in file.Bans)
            {
                // Entries that do not parse or are not above the fixed lower bound are dropped; a
                // repeated SteamID keeps the later entry.
                if (ulong.TryParse(entry.Steam, out var steam) && steam > 76561197960265728) _bans[steam] = entry;
            }
            // A blank message keeps the previous one instead of restoring the default.
            if (!string.IsNullOrWhiteSpace(file.Message)) _message = file.Message;
            _fileTime = time;
            _fileState = "ok";
        }
        catch (Exception e)
        {
            _fileState = "error: " + e.GetType().Name;
        }
    }

    private void OnStatusCommand(CCSPlayerController? caller, CommandInfo info)
    {
        ReadIfChanged();
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var live = _bans.Values.Count(b => b.Until == null || b.Until.Value > now);
        info.ReplyToCommand($"RconHubBans {ModuleVersion}: {live} bans (file {_fileState})");
    }

    private void OnReloadCommand(CCSPlayerController? caller, CommandInfo info)
    {
        ReadIfChanged(force: true);
        // Sweeping right after the forced read kicks players already connected who were just added
        // to the file.
        Sweep();
        OnStatusCommand(caller, info);
    }
}
