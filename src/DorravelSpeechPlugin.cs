/*
 * Exposes a text-to-speech provider that advertises synthesis only, backed by one HTTP endpoint
 * and a fixed voice catalogue. Synthesize checks text, format and voice in turn, posts a multipart
 * form through the component context's HTTP client, and accepts the reply only if WavHeader.Read
 * finds a data chunk with a positive duration. ListVoices filters the same catalogue by language.
 * Both report voices as prefix-qualified ids built by Qualify, and outside the constructor every
 * outcome, failures included, comes back as an APIResult rather than an exception.
 */
using Dorravel.Workspace.Abstractions.Core;
using Dorravel.Workspace.Abstractions.Providers.Speech;
using Dorravel.Workspace.Plugin.Speech.Dorravel.Constants;
using Dorravel.Workspace.Plugin.Speech.Dorravel.Helpers;

namespace Dorravel.Workspace.Plugin.Speech.Dorravel;

public class DorravelSpeechPlugin : DorravelWorkspacePluginBase, ISpeechProviderPlugin
{
    /// <summary>
    /// Supplies the HTTP client that Synthesize posts through; the constructor rejects null, so
    /// later calls use it without checks.
    /// </summary>
    private readonly IComponentContext _componentContext;

    public override string GetCode() => "HWS_PLUGIN_SPEECH_DORRAVEL";

    public override string GetProvider() => "HWS_PROVIDER_SPEECH";

    public override void Load()
    {
        Status = SuccessCodes.Get().DorravelWorkspace().COMPONENT_LOADED.GetAPIResult();
    }

    /// <summary>
    /// Accepts and ignores any configuration: nothing is stored, and success is reported whatever
    /// the dictionary holds.
    /// </summary>
    public override APIResult SaveConfiguration(Dictionary<string, object> configs)
    {
        return SuccessCodes.Get().Core().CONFIGURATION_SET_SUCCESSFULLY.GetAPIResult();
    }

    public override async Task<APIResult> Install(
        HWSInstallationPhase phase,
        IComponentContext componentContext,
        Dictionary<string, object> user)
    {
        try
        {
            return SuccessCodes.Get().DorravelWorkspace().COMPONENT_INSTALLED.GetAPIResult();
        }
        catch (Exception ex)
        {
            return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(ex.Message);
        }
    }

    public override async Task<APIResult> UnInstall(
        HWSUnInstallationPhase phase,
        IComponentContext componentContext)
    {
        try
        {
            return SuccessCodes.Get().DorravelWorkspace().COMPONENT_UNINSTALLED.GetAPIResult();
        }
        catch (Exception ex)
        {
            return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(ex.Message);
        }
    }

    public DorravelSpeechPlugin(IComponentContext componentContext)
    {
        _componentContext = componentContext ?? throw new InvalidOperationException(
            "ComponentContext must be provided via factory in DorravelSpeechPlugin");
    }

    // Speech capabilities
    public string GetVoicePrefix() => DorravelSpeechPluginConstants.VoicePrefix;

    public IEnumerable<SpeechCapability> GetCapabilities()
    {
        return new[]
        {
            SpeechCapability.Synthesize
        };
    }

    public async Task<APIResult> Synthesize(SpeechSynthesizeRequestModel request)
    {
        // A null request is treated as an empty one, so it reaches the empty-text error below.
        request ??= new SpeechSynthesizeRequestModel();
        // Limits apply to the trimmed text, so surrounding whitespace neither counts toward the
        // 2000-character cap nor is sent.
        var text = request.Text?.Trim() ?? "";
        if (text.Length == 0)
        {
            return ErrorCodes.Get().Speech().TEXT_IS_EMPTY.GetAPIResult();
        }

        if (text.Length > DorravelSpeechPluginConstants.MaxTextLength)
        {
            return ErrorCodes.Get().Speech().TEXT_TOO_LONG.GetAPIResult(
                $"At most {DorravelSpeechPluginConstants.MaxTextLength} characters");
        }

        // A missing or blank format means wav; any other value, such as "mp3", is refused before
        // any request is made.
        if (!string.IsNullOrWhiteSpace(request.Format) &&
            !string.Equals(request.Format, "wav", StringComparison.OrdinalIgnoreCase))
        {
            return ErrorCodes.Get().Speech().FORMAT_NOT_SUPPORTED.GetAPIResult(
                "The Dorravel speech service only returns wav");
        }

        var voice = string.IsNullOrWhiteSpace(request.Voice)
            ? DorravelSpeechPluginConstants.DefaultVoice
            : request.Voice.Trim();
        // The catalogue ignores case, so "Alba " trims to "Alba", matches, and is then lowered to
        // "alba", the form sent to the service and returned as "DORRAVEL:alba".
        if (!DorravelSpeechPluginConstants.Voices.ContainsKey(voice))
        {
            return ErrorCodes.Get().Speech().VOICE_NOT_FOUND.GetAPIResult("Unknown voice: " + voice);
        }
        voice = voice.ToLowerInvariant();

        try
        {
            using var content = new MultipartFormDataContent();
            content.Add(new StringContent(text), "text");
            content.Add(new StringContent(voice), "voice_url");
            var response = await _componentContext.Http.PostAsync(
                DorravelSpeechPluginConstants.TtsUrl,
                content);
            if (!response.IsSuccessStatusCode)
            {
                return ErrorCodes.Get().Speech().REQUEST_FAILED.GetAPIResult(
                    $"{response.StatusCode}: {response.Content}");
            }

            var bytes = response.ContentBytes;
            // An empty body skips parsing; a body without a fmt chunk before its data chunk gives
            // null, and empty data gives zero seconds, so both are rejected.
            var wav = bytes.Length == 0 ? null : WavHeader.Read(bytes);
            if (wav == null || wav.Value.Seconds <= 0)
            {
                return ErrorCodes.Get().Speech().REQUEST_FAILED.GetAPIResult(
                    "The service did not return a WAV");
            }

            // Sample rate is left null when the header gave none, and duration is rounded to
            // milliseconds, so 1.23456 s is reported as 1.235.
            var synthesized = new SpeechSynthesisResultModel
            {
                Plugin = GetCode(),
                Voice = Qualify(voice),
                Audio = bytes,
                Format = "wav",
                MimeType = "audio/wav",
                SampleRate = wav.Value.SampleRate <= 0 ? null : wav.Value.SampleRate,
                DurationSeconds = Math.Round(wav.Value.Seconds, 3)
            };
            return SuccessCodes.Get().Speech().SPEECH_SYNTHESIZED.GetAPIResult(synthesized);
        }
        catch (Exception ex)
        {
            return ErrorCodes.Get().Speech().REQUEST_FAILED.GetAPIResult(ex.Message);
        }
    }

    /// <summary>
    /// Works only from the in-memory catalogue, so it completes synchronously and wraps the list in
    /// an already finished task.
    /// </summary>
    public Task<APIResult> ListVoices(SpeechVoicesRequestModel request)
    {
        request ??= new SpeechVoicesRequestModel();
        // Language is matched as a case-insensitive prefix, so "EN" or "e" keeps the "en" voices,
        // and null-language voices are always kept. "bill_boerst" becomes Name "Bill Boerst" and
        // Id "DORRAVEL:bill_boerst".
        var voices = DorravelSpeechPluginConstants.Voices
            .Where(v => string.IsNullOrWhiteSpace(request.Language)
                        || v.Value == null
                        || v.Value.StartsWith(request.Language, StringComparison.OrdinalIgnoreCase))
            .Select(v => new SpeechVoiceModel
            {
                Id = Qualify(v.Key),
                Plugin = GetCode(),
                Name = System.Globalization.CultureInfo.InvariantCulture.TextInfo
                    .ToTitleCase(v.Key.Replace('_', ' ')),
                Language = v.Value,
            })
            .ToList();
        return Task.FromResult(SuccessCodes.Get().Speech().VOICES_LOADED.GetAPIResult(voices));
    }

    /// <summary>
    /// Joins prefix and name with a colon; Synthesize passes the lower-cased name so ids match
    /// those from ListVoices.
    /// </summary>
    private static string Qualify(string voice) => DorravelSpeechPluginConstants.VoicePrefix + ":" + voice;
}
