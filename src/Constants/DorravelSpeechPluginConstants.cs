namespace Dorravel.Workspace.Plugin.Speech.Dorravel.Constants;

public static class DorravelSpeechPluginConstants
{
    public const string TtsUrl = "https://pocket-tts.example/tts";
    /// <summary>
    /// Qualify in the plugin builds voice ids with this prefix.
    /// </summary>
    public const string VoicePrefix = "DORRAVEL";
    /// <summary>
    /// This must be a key in Voices, or every request without a voice fails with VOICE_NOT_FOUND.
    /// </summary>
    public const string DefaultVoice = "alba";
    /// <summary>
    /// Counted in characters of the trimmed text.
    /// </summary>
    public const int MaxTextLength = 2000;

    // The deployment's voice catalogue, name -> language. A voice with a null language
    // matches any language filter.
    public static readonly IReadOnlyDictionary<string, string?> Voices =
        new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase)
        {
            ["alba"] = "en",
            ["anna"] = "en",
            ["azelma"] = "en",
            ["bill_boerst"] = "en",
            ["caro_davy"] = "en",
            ["charles"] = "en",
            ["cosette"] = "en",
            ["eponine"] = "en",
            ["eve"] = "en",
            ["fantine"] = "en",
            ["george"] = "en",
            ["jane"] = "en",
            ["javert"] = "en",
            ["jean"] = "en",
            ["marius"] = "en",
            ["mary"] = "en",
            ["michael"] = "en",
            ["paul"] = "en",
            ["peter_yearsley"] = "en",
            ["stuart_bell"] = "en",
            ["vera"] = "en",
            ["giovanni"] = null,
            ["lola"] = null,
            ["juergen"] = null,
            ["rafael"] = null,
            ["estelle"] = null,
        };
}
