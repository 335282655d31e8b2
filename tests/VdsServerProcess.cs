/*
 * Finds the server build through an assembly metadata entry named VdsServer, copies its sample
 * textures into a new data folder and picks a free loopback port. It then starts the server under
 * dotnet and blocks until the import page answers. When the test process exits, the server is
 * killed along with its child processes.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;

namespace Evleria.Galrolix.TextureGenerator.Tests;

/// <summary>
/// The stand-in server, started on a free loopback port over its own copy of the sample textures,
/// and stopped when the run ends.
/// </summary>
internal sealed class VdsServerProcess
{
    public readonly string BaseUrl;
    public readonly string DataFolder = Directory.CreateTempSubdirectory("galrolix-server").FullName;
    public readonly HttpClient Http = new();
    private readonly Process process;

    public VdsServerProcess()
    {
        string folder = typeof(VdsServerProcess).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "VdsServer").Value;
        foreach (var file in Directory.GetFiles(Path.Combine(folder, "textures"))) File.Copy(file, Path.Combine(DataFolder, Path.GetFileName(file)));
        // Port 0 lets the system choose a free port; stopping the listener frees it for the server
        // to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        process = Process.Start(new ProcessStartInfo("dotnet", new[] { Path.Combine(folder, "VdsServer.dll"), "--urls", BaseUrl, "--data", DataFolder })
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        });
        // Standard output is redirected and drained by an empty handler, so the server never
        // stalls on a full pipe.
        process.OutputDataReceived += (s, e) => { };
        process.BeginOutputReadLine();
        AppDomain.CurrentDomain.ProcessExit += (s, e) => process.Kill(true);
        // Polls every 200 ms for up to 30 seconds. After the deadline, or once the process has
        // exited, the filter no longer matches and the error leaves the constructor.
        for (var until = DateTime.Now.AddSeconds(30); ; Thread.Sleep(200))
        {
            try
            {
                Http.GetAsync(BaseUrl + "/pages/import.html").Result.EnsureSuccessStatusCode();
                return;
            }
            catch when (DateTime.Now < until && !process.HasExited) { }
        }
    }
}
