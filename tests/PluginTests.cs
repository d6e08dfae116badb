using CounterStrikeSharp.API;
using Xunit;

namespace RconHubBans.Tests;

// One class, since the stand-in server's state is shared.
public class PluginTests : IDisposable
{
    private const string JoinAlice = "join 76561198000000001 alice", BanAlice = """{"bans":[{"steam":"76561198000000001"}]}""";
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private readonly StringWriter _console = new();
    private int _writes;

    /// <summary>
    /// ModuleDirectory is _dir/plugins/RconHubBans, so the plugin is expected to look two levels
    /// up, then under configs.
    /// </summary>
    private string BansJson => Path.Combine(_dir, "configs/plugins/RconHubBans/bans.json");

    public PluginTests()
    {
        // xUnit makes a new instance per test, but Server's collections are static, so commands,
        // listeners and timers from earlier tests are cleared first.
        Server.Reset();
        Console.SetOut(_console);
        Directory.CreateDirectory(Path.GetDirectoryName(BansJson)!);
    }

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// The first call stamps the file at epoch plus 1 s and the next at plus 2 s, so back-to-back
    /// writes get different mtimes.
    /// </summary>
    private void Write(string json)
    {
        File.WriteAllText(BansJson, json);
        // The plugin rereads only on a new mtime.
        File.SetLastWriteTimeUtc(BansJson, DateTime.UnixEpoch.AddSeconds(++_writes));
    }

    private void Start(string json)
    {
        Write(json);
        new RconHubBansPlugin { ModuleDirectory = Path.Combine(_dir, "plugins/RconHubBans") }.Load(false);
    }

    private string Run(string command)
    {
        _console.GetStringBuilder().Clear();
        Server.ExecuteCommand(command);
        return _console.ToString();
    }

    [Fact]
    public void JoinKicksBannedPlayersWithReasonOrMessage()
    {
        Start("""{"message":"Go away","bans":[{"steam":"76561198000000001","reason":"cheating"},{"steam":"76561198000000002"}]}""");
        Assert.Contains("alice was kicked: Banned: cheating", Run(JoinAlice));
        Assert.Contains("bob was kicked: Go away", Run("join 76561198000000002 bob"));
        Assert.DoesNotContain("kicked", Run("join 76561198000000003 carol"));
    }

    [Fact]
    public void SweepKicksWhenRewrittenFileBansConnectedPlayer()
    {
        Start("{}");
        Run(JoinAlice);
        Write(BanAlice);
        // Moves the clock 5 s so a periodic sweep of up to that interval runs; the kick is read
        // from the whole buffer, since no Run wraps it.
        Server.Advance(5);
        Assert.Contains("alice was kicked", _console.ToString());
    }

    [Fact]
    public void StatusCountsLiveBansAndTellsFileState()
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Not counted: a lapsed ban, a non-number, the individual-account base.
        Start($$"""
            {"bans":[{"steam":"76561198000000001"},{"steam":"76561198000000002","until":{{now + 600}}},
            {"steam":"76561198000000003","until":{{now}}},{"steam":"x"},{"steam":"76561197960265728"}]}
            """);
        // Of the five entries only the first two count, giving 2.
        Assert.Equal("RconHubBans 1.0.0: 2 bans (file ok)\n", Run("rconhub_bans"));
        Write("{");
        // After a broken write the count stays at 2, and the status names the exception type.
        Assert.Contains("2 bans (file error: JsonException)", Run("rconhub_bans"));
        File.Delete(BansJson);
        Assert.Contains("0 bans (file missing)", Run("rconhub_bans"));
    }

    [Fact]
    public void ReloadKicksAtOnceAndRepliesWithStatus()
    {
        Start("{}");
        Run(JoinAlice);
        Write(BanAlice);
        var reply = Run("rconhub_bans_reload");
        Assert.Contains("alice was kicked", reply);
        Assert.Contains("RconHubBans 1.0.0: 1 bans (file ok)", reply);
    }

    [Fact]
    public void KickReasonIsMadeSafeAndCutAndLapsedBanLetsIn()
    {
        Start($$"""
            {"bans":[{"steam":"76561198000000001","reason":"a\"b;{{new string('x', 200)}}"},
            {"steam":"76561198000000002","until":{{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}}}]}
            """);
        // a"b; becomes a'b, after the Banned: prefix, and the first 120 characters are kept: 12
        // before 108 x's.
        Assert.Contains($"kicked: {("Banned: a'b," + new string('x', 200))[..120]}\n", Run(JoinAlice));
        // An until equal to now already counts as lapsed.
        Assert.DoesNotContain("kicked", Run("join 76561198000000002 bob"));
    }
}
