// Stand-in for the core part of the host's abstractions package, which can't be had: only the
// types and members that the plug-in calls.
using System.Net;
using System.Runtime.CompilerServices;

namespace Dorravel.Workspace.Abstractions.Core;

public class APIResult
{
    public string Code { get; init; } = "";
    public bool IsSuccess { get; init; }
    // The detail text or the payload handed to GetAPIResult.
    public object? Data { get; init; }
}

public class ResultCode(string name, bool isSuccess)
{
    public APIResult GetAPIResult(object? data = null) =>
        new() { Code = name, IsSuccess = isSuccess, Data = data };
}

public class SuccessCodes
{
    public static SuccessCodes Get() => new();
    public WorkspaceCodes DorravelWorkspace() => new();
    public CoreCodes Core() => new();
    public SpeechCodes Speech() => new();

    // Each code is named after the property that gives it.
    private static ResultCode Ok([CallerMemberName] string name = "") => new(name, true);

    public class WorkspaceCodes
    {
        public ResultCode COMPONENT_LOADED => Ok();
        public ResultCode COMPONENT_INSTALLED => Ok();
        public ResultCode COMPONENT_UNINSTALLED => Ok();
    }

    public class CoreCodes
    {
        public ResultCode CONFIGURATION_SET_SUCCESSFULLY => Ok();
    }

    public class SpeechCodes
    {
        public ResultCode SPEECH_SYNTHESIZED => Ok();
        public ResultCode VOICES_LOADED => Ok();
    }
}

public class ErrorCodes
{
    public static ErrorCodes Get() => new();
    public GenericCodes Generic() => new();
    public SpeechCodes Speech() => new();

    private static ResultCode Error([CallerMemberName] string name = "") => new(name, false);

    public class GenericCodes
    {
        public ResultCode GENERIC => Error();
    }

    public class SpeechCodes
    {
        public ResultCode TEXT_IS_EMPTY => Error();
        public ResultCode TEXT_TOO_LONG => Error();
        public ResultCode FORMAT_NOT_SUPPORTED => Error();
        public ResultCode VOICE_NOT_FOUND => Error();
        public ResultCode REQUEST_FAILED => Error();
    }
}

public enum HWSInstallationPhase { Install }

public enum HWSUnInstallationPhase { UnInstall }

public abstract class DorravelWorkspacePluginBase
{
    public APIResult? Status { get; protected set; }

    public abstract string GetCode();
    public abstract string GetProvider();
    public abstract void Load();
    public abstract APIResult SaveConfiguration(Dictionary<string, object> configs);

    public abstract Task<APIResult> Install(
        HWSInstallationPhase phase,
        IComponentContext componentContext,
        Dictionary<string, object> user);

    public abstract Task<APIResult> UnInstall(
        HWSUnInstallationPhase phase,
        IComponentContext componentContext);
}

public interface IComponentContext
{
    IHttpService Http { get; }
}

public interface IHttpService
{
    Task<HttpServiceResponse> PostAsync(string url, HttpContent content);
}

public class HttpServiceResponse
{
    public bool IsSuccessStatusCode { get; init; }
    public HttpStatusCode StatusCode { get; init; }
    public string Content { get; init; } = "";
    public byte[] ContentBytes { get; init; } = [];
}
