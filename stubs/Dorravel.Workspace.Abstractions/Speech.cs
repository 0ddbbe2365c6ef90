// Stand-in for the speech part of the host's abstractions package, which can't be had: only the
// types and members that the plug-in calls.
using Dorravel.Workspace.Abstractions.Core;

namespace Dorravel.Workspace.Abstractions.Providers.Speech;

public enum SpeechCapability { Synthesize }

public interface ISpeechProviderPlugin
{
    string GetVoicePrefix();
    IEnumerable<SpeechCapability> GetCapabilities();
    Task<APIResult> Synthesize(SpeechSynthesizeRequestModel request);
    Task<APIResult> ListVoices(SpeechVoicesRequestModel request);
}

public class SpeechSynthesizeRequestModel
{
    public string? Text { get; set; }
    public string? Voice { get; set; }
    public string? Format { get; set; }
}

public class SpeechSynthesisResultModel
{
    public string Plugin { get; set; } = "";
    public string Voice { get; set; } = "";
    public byte[] Audio { get; set; } = [];
    public string Format { get; set; } = "";
    public string MimeType { get; set; } = "";
    public int? SampleRate { get; set; }
    public double DurationSeconds { get; set; }
}

public class SpeechVoicesRequestModel
{
    public string? Language { get; set; }
}

public class SpeechVoiceModel
{
    public string Id { get; set; } = "";
    public string Plugin { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Language { get; set; }
}
