// Does the host's part and no more: creates the component context and the plug-in, loads it and
// runs one command.
using Dorravel.Workspace.Abstractions.Core;
using Dorravel.Workspace.Abstractions.Providers.Speech;
using Dorravel.Workspace.Plugin.Speech.Dorravel;

// Takes the context's origin from the DORRAVEL_HTTP_ORIGIN variable, then loads the plug-in and
// prints its status and identity before any command runs. The first argument then picks one
// plug-in call, the Data of its result picks what gets printed, and IsSuccess picks the exit code.
var context = new ComponentContext(new HttpClient(), Environment.GetEnvironmentVariable("DORRAVEL_HTTP_ORIGIN"));
var plugin = new DorravelSpeechPlugin(context);
plugin.Load();
Console.WriteLine(plugin.Status!.Code);
Console.WriteLine($"{plugin.GetCode()} {plugin.GetProvider()} {plugin.GetVoicePrefix()} " +
                  string.Join(",", plugin.GetCapabilities()));

// Missing positions give null, so `say hi` passes a null voice and format, and an empty command
// line reaches the default arm.
string? Arg(int index) => index < args.Length ? args[index] : null;
var result = Arg(0) switch
{
    "install" => await plugin.Install(HWSInstallationPhase.Install, context, new()),
    "uninstall" => await plugin.UnInstall(HWSUnInstallationPhase.UnInstall, context),
    "configure" => plugin.SaveConfiguration(args.Skip(1)
        .Select(pair => pair.Split('=', 2))
        .ToDictionary(pair => pair[0], pair => (object)(pair.Length > 1 ? pair[1] : ""))),
    "voices" => await plugin.ListVoices(new SpeechVoicesRequestModel { Language = Arg(1) }),
    "say" => await plugin.Synthesize(
        new SpeechSynthesizeRequestModel { Text = Arg(1), Voice = Arg(2), Format = Arg(3) }),
    _ => null
};
if (result == null)
{
    Console.Error.WriteLine("usage: install | uninstall | configure key=value ... | voices [language] | " +
                            "say TEXT [voice] [format] [file]");
    return 1;
}

switch (result.Data)
{
    case List<SpeechVoiceModel> voices:
        foreach (var voice in voices)
        {
            Console.WriteLine($"{voice.Id}  {voice.Name}  {voice.Language}");
        }
        break;
    case SpeechSynthesisResultModel speech:
        // The file name is the fifth argument, after the command, text, voice and format.
        var file = Arg(4) ?? "out.wav";
        File.WriteAllBytes(file, speech.Audio);
        Console.WriteLine($"{file}: {speech.Voice}, {speech.SampleRate} Hz, {speech.DurationSeconds} s");
        break;
}

Console.WriteLine(result.IsSuccess ? result.Code : $"{result.Code}: {result.Data}");
return result.IsSuccess ? 0 : 1;
