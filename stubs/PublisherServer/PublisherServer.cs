// Stand-in for the game publisher's servers, which can't be had here: its client API, the version
// manifest and the CDN. An HttpListener on 127.0.0.1 answers from its own options, its clock and a
// folder:
//   GET /api/client/v1/appInfo          the app info, cdnAddress = this server's address + /cdn
//   GET /api/client/v1/countryCode      {"iso": "<country>"}
//   GET /api/client/v1/appInfo/version  <folder>/version.json
//   GET /cdn/<path>                     <folder>/<path>
// Anything else, or a file that isn't there, is 404.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace Stubs;

public sealed class PublisherServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _folder;
    private readonly bool _maintenance;
    private readonly string _country;
    private readonly TimeProvider _clock;

    /// <summary>
    /// Scheme, host and port, e.g. http://127.0.0.1:5080: the value for LAUNCHER_API_ADDRESS.
    /// </summary>
    public string Address { get; }

    /// <summary>
    /// Port 0 takes a free one.
    /// </summary>
    public PublisherServer(string folder, int port = 0, bool maintenance = false, string country = "kr", TimeProvider? clock = null)
    {
        _folder = Path.GetFullPath(folder);
        _maintenance = maintenance;
        _country = country;
        _clock = clock ?? TimeProvider.System;

        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }

        Address = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Address + "/");
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public void Dispose()
    {
        _listener.Close();
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        string path = context.Request.Url!.AbsolutePath;
        byte[]? body = path switch
        {
            "/api/client/v1/appInfo" => JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
            {
                ["serverAddress"] = Address,
                ["cdnAddress"] = Address + "/cdn",
                ["hotfixCdnAddress"] = Address + "/cdn",
                ["isMaintenance"] = _maintenance,
                ["isWhitelist"] = false,
                ["updateState"] = string.Empty,
                ["updateUrl"] = string.Empty,
                ["currentTime"] = _clock.GetUtcNow().UtcDateTime.ToString("o"),
            }),
            "/api/client/v1/countryCode" => JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, string> { ["iso"] = _country }),
            "/api/client/v1/appInfo/version" => ReadFile("version.json"),
            _ when path.StartsWith("/cdn/") => ReadFile(Uri.UnescapeDataString(path["/cdn/".Length..])),
            _ => null,
        };

        using HttpListenerResponse response = context.Response;
        response.StatusCode = body == null ? 404 : 200;
        if (body != null)
        {
            response.ContentType = path.EndsWith(".json") || path.StartsWith("/api/") ? "application/json" : "application/octet-stream";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body);
        }
    }

    /// <summary>
    /// Null for a missing file or a path that leaves the folder.
    /// </summary>
    private byte[]? ReadFile(string relativePath)
    {
        string fullPath = Path.GetFullPath(Path.Combine(_folder, relativePath));
        return fullPath.StartsWith(_folder + Path.DirectorySeparatorChar) && File.Exists(fullPath) ? File.ReadAllBytes(fullPath) : null;
    }
}
