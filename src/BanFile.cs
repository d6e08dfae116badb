using System.Text.Json.Serialization;

namespace RconHubBans;

public class BanFile
{
    [JsonPropertyName("message")] public string? Message { get; set; }
    [JsonPropertyName("bans")] public List<BanEntry> Bans { get; set; } = new();
}

public class BanEntry
{
    // A string: JSON writers do not keep a SteamID64 exact as a number.
    [JsonPropertyName("steam")] public string Steam { get; set; } = "";
    [JsonPropertyName("reason")] public string? Reason { get; set; }
    [JsonPropertyName("until")] public long? Until { get; set; }
}
