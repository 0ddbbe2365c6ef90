/*
 * Runs Synthesize against a fake HTTP handler and runs WavHeader.Read on WAV bytes built by hand.
 * Each Synthesize call wraps a new plug-in around an HttpClient over Service, which records the
 * request and its form fields into this instance. Service replies with whatever _answer gives at
 * that moment, so a test sets _answer before calling. The cases expect every request to be checked
 * before anything is sent, and every kind of service failure to come back as REQUEST_FAILED.
 */
using System.Net;
using Dorravel.Workspace.Abstractions.Core;
using Dorravel.Workspace.Abstractions.Providers.Speech;
using Dorravel.Workspace.Plugin.Speech.Dorravel.Constants;
using Dorravel.Workspace.Plugin.Speech.Dorravel.Helpers;

namespace Dorravel.Workspace.Plugin.Speech.Dorravel.Tests;

public class SynthesizeTests
{
    /// <summary>
    /// The exact length, not rounded, that WavHeader.Read must give for the default 54321 data
    /// bytes.
    /// </summary>
    private const double Seconds = 54321 / 44100.0;
    private readonly List<HttpRequestMessage> _sent = [];
    private Dictionary<string, string> _form = [];
    private Func<HttpResponseMessage> _answer = () => Answer(Wav());

    /// <summary>
    /// The first case expects the text trimmed, the voice lowered to alba and WAV accepted in any
    /// case. The second expects a blank voice to fall back to alba, a null format to mean wav, and
    /// a zero sample rate to be reported as null.
    /// </summary>
    [Theory]
    [InlineData("  Hello there  ", "ALBA", "WAV", 22050, "Hello there", "alba", 22050)]
    [InlineData("hi", " ", null, 0, "hi", "alba", null)]
    public async Task Synthesize_PostsTheTextAndVoice_AndAnswersTheWav(string text, string voice,
        string? format, int rate, string sentText, string sentVoice, int? sampleRate)
    {
        var wav = Wav(rate: rate);
        _answer = () => Answer(wav);

        var result = await Synthesize(text, voice, format);

        Assert.Equal("SPEECH_SYNTHESIZED", result.Code);
        Assert.Equal(DorravelSpeechPluginConstants.TtsUrl, _sent.Single().RequestUri!.ToString());
        Assert.Equal(sentText, _form["text"]);
        // The form carries the bare voice name, while the result names the voice with the
        // DORRAVEL: prefix.
        Assert.Equal(sentVoice, _form["voice_url"]);
        var model = (SpeechSynthesisResultModel)result.Data!;
        Assert.Equal("HWS_PLUGIN_SPEECH_DORRAVEL", model.Plugin);
        Assert.Equal("DORRAVEL:" + sentVoice, model.Voice);
        Assert.Equal(wav, model.Audio);
        Assert.Equal(("wav", "audio/wav"), (model.Format, model.MimeType));
        Assert.Equal(sampleRate, model.SampleRate);
        // The result is rounded to three places. It is the same in both cases because Wav fixes
        // the byte rate at 44100 whatever the sample rate.
        Assert.Equal(1.232, model.DurationSeconds);
    }

    /// <summary>
    /// The length limit applies after trimming: 2001 letters fail, but 2000 letters padded with
    /// spaces pass.
    /// </summary>
    public static TheoryData<string?, string?, string?, string> Requests => new()
    {
        { "", null, null, "TEXT_IS_EMPTY" },
        { null, null, null, "TEXT_IS_EMPTY" },
        { new string('a', 2001), null, null, "TEXT_TOO_LONG" },
        { " " + new string('a', 2000) + " ", null, null, "SPEECH_SYNTHESIZED" },
        { "hi", null, "mp3", "FORMAT_NOT_SUPPORTED" },
        { "hi", "nobody", "wav", "VOICE_NOT_FOUND" },
    };

    [Theory]
    [MemberData(nameof(Requests))]
    public async Task Synthesize_ChecksTheRequestBeforeSendingIt(
        string? text, string? voice, string? format, string code)
    {
        var result = await Synthesize(text, voice, format);

        Assert.Equal(code, result.Code);
        // A refused request sends nothing, and only a success reaches the service, exactly once.
        Assert.Equal(result.IsSuccess ? 1 : 0, _sent.Count);
    }

    [Theory]
    [InlineData(HttpStatusCode.InternalServerError, "wav")]
    [InlineData(HttpStatusCode.OK, "empty")]
    [InlineData(HttpStatusCode.OK, "text")]
    [InlineData(HttpStatusCode.OK, "no data")]
    [InlineData(HttpStatusCode.OK, "throws")]
    public async Task Synthesize_AnswersRequestFailedWhenTheServiceFails(HttpStatusCode status, string body)
    {
        // Each of these must give REQUEST_FAILED rather than an exception: an error status with a
        // good WAV, an empty body, bytes that are not a WAV, a WAV with no data bytes, and a
        // handler that throws.
        _answer = () => Answer(body switch
        {
            "empty" => [],
            "text" => "not a wav"u8.ToArray(),
            "no data" => Wav(data: 0),
            "throws" => throw new HttpRequestException("refused"),
            _ => Wav()
        }, status);

        var result = await Synthesize("hi", null, null);

        Assert.Equal("REQUEST_FAILED", result.Code);
    }

    public static TheoryData<byte[], double?> Wavs
    {
        get
        {
            // Offset 12 is the fmt chunk id, after RIFF, the size and WAVE, so this WAV has no fmt
            // chunk and Read gives null.
            var noFmt = Wav();
            "junk"u8.CopyTo(noFmt.AsSpan(12));
            // An unknown chunk of odd size 3 is followed by a pad byte that the reader must skip.
            // A declared data size past the end still gives the length of the bytes present. A
            // chunk size far past the end gives null.
            return new()
            {
                { Wav(before: [.. "LIST"u8, 3, 0, 0, 0, 1, 2, 3, 0]), Seconds },
                { Wav(dataSize: int.MaxValue), Seconds },
                { noFmt, null },
                { Wav(before: [.. "LIST"u8, 0xFE, 0xFF, 0xFF, 0xFF]), null },
            };
        }
    }

    [Theory]
    [MemberData(nameof(Wavs))]
    public void WavHeader_ReadsTheDataLengthOrGivesNull(byte[] bytes, double? seconds)
    {
        Assert.Equal(seconds, WavHeader.Read(bytes)?.Seconds);
    }

    private async Task<APIResult> Synthesize(string? text, string? voice, string? format)
    {
        var plugin = new DorravelSpeechPlugin(new ComponentContext(new HttpClient(new Service(this))));
        return await plugin.Synthesize(
            new SpeechSynthesizeRequestModel { Text = text, Voice = voice, Format = format });
    }

    private static HttpResponseMessage Answer(byte[] body, HttpStatusCode status = HttpStatusCode.OK) =>
        new(status) { Content = new ByteArrayContent(body) };

    // A mono 16-bit WAV at a byte rate of 44100, so 54321 data bytes last 1.2317... seconds.
    private static byte[] Wav(int data = 54321, int rate = 22050, int? dataSize = null, byte[]? before = null)
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        writer.Write("RIFF"u8);
        // The RIFF size stays 0, so Read must not depend on it.
        writer.Write(0);
        writer.Write("WAVEfmt "u8);
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(rate);
        writer.Write(44100);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write(before ?? []);
        writer.Write("data"u8);
        writer.Write(dataSize ?? data);
        writer.Write(new byte[data]);
        return stream.ToArray();
    }

    // Plays the TTS service: records the request and its form fields, then answers.
    private class Service(SynthesizeTests test) : HttpMessageHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, CancellationToken cancellationToken)
        {
            test._sent.Add(request);
            test._form = [];
            foreach (var part in (MultipartFormDataContent)request.Content!)
            {
                // Field names arrive quoted in the Content-Disposition header.
                test._form[part.Headers.ContentDisposition!.Name!.Trim('"')] = await part.ReadAsStringAsync();
            }

            return test._answer();
        }
    }
}
