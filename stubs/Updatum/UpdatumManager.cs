// Stand-in for the Updatum package, which is not served here. Written from UpdateService's calls:
// it asks GitHub for the repository's latest release, downloads that release's first asset and
// starts it. HttpClient does the work.
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Updatum;

public class UpdatumManager
{
    private readonly HttpClient _http = new() { BaseAddress = new Uri("https://api.github.com/") };
    private readonly string _owner;
    private readonly string _repository;
    private Release? _latest;

    public UpdatumManager(string owner, string repository)
    {
        _owner = owner;
        _repository = repository;
        _http.DefaultRequestHeaders.UserAgent.ParseAdd(repository);
    }

    /// <summary>
    /// True when the latest release's tag ("v1.2.0" or "1.2.0") is newer than the running version.
    /// </summary>
    public async Task<bool> CheckForUpdatesAsync()
    {
        _latest = await _http.GetFromJsonAsync<Release>($"repos/{_owner}/{_repository}/releases/latest");
        var current = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
        return _latest != null && Version.TryParse(_latest.TagName.TrimStart('v', 'V'), out var latest) && latest > current;
    }

    /// <summary>
    /// Downloads the latest release's first asset into the temporary folder; null on failure.
    /// </summary>
    public async Task<UpdatumDownloadedAsset?> DownloadUpdateAsync()
    {
        try
        {
            var asset = _latest?.Assets.FirstOrDefault();
            if (asset == null)
                return null;

            var filePath = Path.Combine(Path.GetTempPath(), asset.Name);
            await File.WriteAllBytesAsync(filePath, await _http.GetByteArrayAsync(asset.BrowserDownloadUrl));
            return new UpdatumDownloadedAsset(filePath);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Starts the downloaded installer.
    /// </summary>
    public Task InstallUpdateAsync(UpdatumDownloadedAsset asset)
    {
        Process.Start(new ProcessStartInfo { FileName = asset.FilePath, UseShellExecute = true });
        return Task.CompletedTask;
    }

    private record Release(
        [property: JsonPropertyName("tag_name")] string TagName,
        [property: JsonPropertyName("assets")] List<ReleaseAsset> Assets);

    private record ReleaseAsset(
        [property: JsonPropertyName("name")] string Name,
        [property: JsonPropertyName("browser_download_url")] string BrowserDownloadUrl);
}

public record UpdatumDownloadedAsset(string FilePath);
