// Stand-in for the host's component context: its Http posts for real through the HttpClient it
// is given.
namespace Dorravel.Workspace.Abstractions.Core;

public class ComponentContext(HttpClient client, string? origin = null) : IComponentContext, IHttpService
{
    public IHttpService Http => this;

    public async Task<HttpServiceResponse> PostAsync(string url, HttpContent content)
    {
        // The origin replaces scheme, host and port, so a fixed URL reaches a server on this machine.
        if (!string.IsNullOrEmpty(origin))
        {
            url = new Uri(new Uri(origin), new Uri(url).PathAndQuery).ToString();
        }

        using var response = await client.PostAsync(url, content);
        var bytes = await response.Content.ReadAsByteArrayAsync();
        return new HttpServiceResponse
        {
            IsSuccessStatusCode = response.IsSuccessStatusCode,
            StatusCode = response.StatusCode,
            Content = System.Text.Encoding.UTF8.GetString(bytes),
            ContentBytes = bytes
        };
    }
}
