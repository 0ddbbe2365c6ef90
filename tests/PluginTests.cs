/*
 * Checks the plug-in's side of the host contract: the result codes that the lifecycle calls
 * answer, its single capability, and how ListVoices filters its voice list by language.
 */
using Dorravel.Workspace.Abstractions.Core;
using Dorravel.Workspace.Abstractions.Providers.Speech;

namespace Dorravel.Workspace.Plugin.Speech.Dorravel.Tests;

public class PluginTests
{
    private readonly ComponentContext _context = new(new HttpClient());

    [Fact]
    public async Task Lifecycle_AnswersTheHostsCodes()
    {
        // A null context is refused with InvalidOperationException while the plug-in is being
        // built.
        Assert.Throws<InvalidOperationException>(() => new DorravelSpeechPlugin(null!));
        var plugin = new DorravelSpeechPlugin(_context);

        plugin.Load();

        // Load returns nothing, so its outcome is read from Status.
        Assert.Equal("COMPONENT_LOADED", plugin.Status!.Code);
        var installed = await plugin.Install(HWSInstallationPhase.Install, _context, new());
        Assert.Equal("COMPONENT_INSTALLED", installed.Code);
        var configured = plugin.SaveConfiguration(new() { ["key"] = "value" });
        Assert.Equal("CONFIGURATION_SET_SUCCESSFULLY", configured.Code);
        var removed = await plugin.UnInstall(HWSUnInstallationPhase.UnInstall, _context);
        Assert.Equal("COMPONENT_UNINSTALLED", removed.Code);
    }

    [Fact]
    public async Task Capabilities_SynthesizeWithAPrefixThatEveryVoiceIdCarries()
    {
        var plugin = new DorravelSpeechPlugin(_context);

        Assert.Equal([SpeechCapability.Synthesize], plugin.GetCapabilities());
        var voices = (List<SpeechVoiceModel>)(await plugin.ListVoices(new())).Data!;
        Assert.All(voices, v => Assert.StartsWith(plugin.GetVoicePrefix() + ":", v.Id));
    }

    /// <summary>
    /// Of the 26 voices, 5 carry no language and survive every filter, and the other 21 all start
    /// with "en". So "EN" or "e" keeps all 26, "fr" keeps only those 5, and a blank language
    /// filters nothing.
    /// </summary>
    [Theory]
    [InlineData("EN", 26)]
    [InlineData("e", 26)]
    [InlineData("fr", 5)]
    [InlineData(" ", 26)]
    public async Task ListVoices_KeepsLanguagePrefixInAnyCaseAndVoicesWithNoLanguage(
        string language, int count)
    {
        var result = await new DorravelSpeechPlugin(_context).ListVoices(
            new SpeechVoicesRequestModel { Language = language });

        Assert.Equal("VOICES_LOADED", result.Code);
        var voices = (List<SpeechVoiceModel>)result.Data!;
        Assert.Equal(count, voices.Count);
        Assert.Equal(5, voices.Count(v => v.Language == null));
        // Bill Boerst, tagged "en", is present exactly when the whole list comes back.
        Assert.Equal(count == 26, voices.Any(v =>
            v.Id == "DORRAVEL:bill_boerst" && v.Name == "Bill Boerst" && v.Language == "en"));
    }
}
