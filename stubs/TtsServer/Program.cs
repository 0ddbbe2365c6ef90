// Stand-in for the TTS service that the plug-in's TtsUrl names, which can't be had: POST /tts
// speaks the form field text with Debian's espeak-ng and answers the WAV. Every voice speaks
// with espeak-ng's own voice; voice_url is only required, as the service requires it.
using System.Diagnostics;

var app = WebApplication.CreateBuilder(args).Build();

app.MapPost("/tts", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    string? text = form["text"], voice = form["voice_url"];
    if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(voice))
    {
        return Results.BadRequest("text and voice_url are required");
    }

    // The text goes in on standard input, so text that starts with '-' is not read as an option;
    // the WAV goes to a file, where espeak-ng writes its true sizes, not to a pipe.
    var file = Path.GetTempFileName();
    try
    {
        using var espeak = Process.Start(new ProcessStartInfo("espeak-ng", ["-w", file])
        {
            RedirectStandardInput = true
        })!;
        await espeak.StandardInput.WriteAsync(text);
        espeak.StandardInput.Close();
        await espeak.WaitForExitAsync();
        return espeak.ExitCode == 0
            ? Results.File(await File.ReadAllBytesAsync(file), "audio/wav")
            : Results.Problem("espeak-ng failed");
    }
    finally
    {
        File.Delete(file);
    }
});

app.Run();
