using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

/// <summary>
/// Runs the stand-in server (stubs/Server) once for the whole test run on a free port of 127.0.0.1,
/// with a fresh state, and points the SDK settings (FENREREN_SETTINGS) at it.
/// </summary>
public static class StandInServer
{
    private static Process process;
    private static string url;

    public static string Url { get { Start(); return url; } }

    /// <summary>The repository's root, where the game's data (CDN files, Resources) lies.</summary>
    public static readonly string Root = typeof(StandInServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
        .First(a => a.Key == "RepoRoot").Value;

    public static void Start()
    {
        if (process != null) return;
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "Server.exe") + "\" " + port
            + " --seed \"" + Path.Combine(dir, "seed.json") + "\" --cdn \"" + Path.Combine(Root, "LORVINOR", "cdn") + "\" --stdin")
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
        process = Process.Start(info);
        process.OutputDataReceived += (s, e) => { };
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.Error.WriteLine("server: " + e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        // The server ends when this process ends and its standard input closes (--stdin).
        url = "http://127.0.0.1:" + port + "/";
        for (int i = 0; i < 200; i++)
        {
            try { using (new WebClient().OpenRead(url + "ping")) break; }
            catch (WebException) { Thread.Sleep(100); }
        }
        string settings = Path.Combine(Path.GetTempPath(), "fenreren-settings-" + port + ".json");
        File.WriteAllText(settings, File.ReadAllText(Path.Combine(dir, "settings.json")).Replace("http://127.0.0.1:8080/", url));
        Environment.SetEnvironmentVariable("FENREREN_SETTINGS", settings);
        Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", Path.Combine(Root, "LORVINOR", "Resources"));
    }
}
