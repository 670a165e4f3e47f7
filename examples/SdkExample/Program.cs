/*
 * Main runs its steps strictly in order. Each SDK call goes through Wait, which drives frames
 * until the callback answers, so the next step can use the result. The server child process is
 * killed in finally whether the run completes or throws. All paths are relative to the working
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using FENREREN;
using FENREREN.Core;
using FENREREN.Core.Users;
using FENREREN.Currency;
using FENREREN.Gachas;
using UnityEngine.StandIn;

/// <summary>
/// Uses the SDK as a game does: starts the stand-in server on a free port of 127.0.0.1, points the SDK
/// settings at it, initialises the SDK, signs in (the cached player, else a new anonymous one), reads and
/// changes a balance, plays a gacha and prints what came back. Run it from the repository root.
/// </summary>
public static class Program
{
    public static int Main()
    {
        // Binding to port 0 lets the operating system choose a free port. The listener is stopped
        // so that port is released for the server.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        string url = "http://127.0.0.1:" + port + "/";
        probe.Stop();
        Directory.CreateDirectory("run/sdk-example");
        Process server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server.exe")
            + "\" " + port + " --state run/sdk-example/server-state.json --stdin")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true });
        // Output is read and discarded so the child cannot block on a full pipe.
        server.OutputDataReceived += (sender, line) => { };
        server.BeginOutputReadLine();
        try
        {
            File.WriteAllText("run/sdk-example/settings.json", File.ReadAllText("FENREREN/settings.json").Replace("http://127.0.0.1:8080/", url));
            Environment.SetEnvironmentVariable("FENREREN_SETTINGS", "run/sdk-example/settings.json");
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", "run/sdk-example/persistent");
            UnityEngine.Debug.writer = new StreamWriter("run/sdk-example/sdk.log") { AutoFlush = true };
            // Polls up to 100 times, 100 ms apart (about 10 seconds), and carries on even if the
            // server never answers.
            for (int i = 0; i < 100 && !Ping(url); i++) System.Threading.Thread.Sleep(100);

            Wait<object>(done => Platform.Init(error => done(null, error)));
            User user = User.Current ?? Wait<User>(done => User.CreateAnonymous(null, done));
            Console.WriteLine("signed in: user " + user.UserId + ", profile " + User.CurrentProfile.Id);

            CurrencyBank bank = User.CurrentProfile.CurrencyBank;
            Console.WriteLine("Coin: " + Wait<BankReceipt>(done => bank.GetBalance("Coin", done)).Balance);
            Console.WriteLine("Coin after a credit of 25: " + Wait<BankReceipt>(done => bank.Credit("Coin", 25, done)).Balance);

            // Takes the first enabled gacha and its first input. With no gacha enabled, gacha is
            // null and reading its ids throws NullReferenceException.
            Gacha gacha = Wait<List<Gacha>>(done => Gacha.GetAll(done)).Find(g => g.Enable);
            GachaInput input = Wait<List<GachaInput>>(done => GachaInput.GetAll(done)).Find(i => i.Id == gacha.GachaInputIds[0]);
            Console.WriteLine("playing gacha " + gacha.Name + " for " + input.Price.Count + " " + input.Price.Name);
            foreach (string id in Wait<List<string>>(done => User.CurrentProfile.Gacha.Play(gacha.Id, input.Id, done)))
            {
                // Each won entitlement is looked up in the SDK's cache by the id that Play
                // returned.
                Console.WriteLine("won: " + User.CurrentProfile.Entitlements.GetCached(id).AssetName + " (entitlement " + id + ")");
            }
            Console.WriteLine(input.Price.Name + " now: " + Wait<BankReceipt>(done => bank.GetBalance(input.Price.Name, done)).Balance);
            return 0;
        }
        finally
        {
            server.Kill();
        }
    }

    private static bool Ping(string url)
    {
        // Any WebException, such as a refused connection, counts as the server not being up yet.
        try { using (new WebClient().OpenRead(url + "ping")) return true; }
        catch (WebException) { return false; }
    }

    /// <summary>Runs the player loop until the SDK's callback has fired; an error stops the example.</summary>
    private static T Wait<T>(Action<Action<T, FENRERENError>> call)
    {
        T value = default(T);
        FENRERENError error = null;
        bool done = false;
        call((v, e) => { value = v; error = e; done = true; });
        // The limit of 30 is passed to Frames.RunUntil. If that call returns false, a
        // TimeoutException is raised.
        if (!Frames.RunUntil(() => done, 30)) throw new TimeoutException("no answer from the SDK");
        // An SDK error becomes a plain Exception with all its messages joined by commas.
        if (error != null) throw new Exception(string.Join(", ", error.Messages));
        return value;
    }
}
