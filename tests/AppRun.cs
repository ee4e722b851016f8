// Runs the program as a person would (commands piped in, the console read back) against the servers' stand-in, started once.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;

// The tests share one server stand-in and its rooms: they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class AppRun
{
    public static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("VR_TEST_PORT") ?? "5091");
    static Process server;
    // the servers' stand-in's console lines (register image and SMS codes)
    public static readonly System.Collections.Concurrent.ConcurrentQueue<string> ServerLines = new System.Collections.Concurrent.ConcurrentQueue<string>();
    static readonly string root = FindRoot();

    static string FindRoot()
    {
        DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir.Parent != null && !File.Exists(Path.Combine(dir.FullName, "VRInteractive.slnx")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }

    // The program beside the tests in an artifacts build (--artifacts-path), else in the project's own bin folder.
    static string Dll(string project, string name)
    {
        string artifacts = Path.Combine(AppContext.BaseDirectory, "..", "..", Path.GetFileNameWithoutExtension(name), "debug", name);
        return File.Exists(artifacts) ? artifacts : Path.Combine(root, project, "bin", "Debug", "net10.0", name);
    }

    static void EnsureServer()
    {
        lock (typeof(AppRun))
        {
            if (server != null)
            {
                return;
            }
            ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + Dll("stubs/Server", "Server.dll") + "\"") { RedirectStandardOutput = true, RedirectStandardError = true };
            psi.Environment["VR_SERVER_PORT"] = Port.ToString();
            server = Process.Start(psi);
            server.OutputDataReceived += (s, e) => { if (e.Data != null) ServerLines.Enqueue(e.Data); };
            server.BeginOutputReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill();
            using (HttpClient client = new HttpClient())
            {
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        client.GetAsync("http://localhost:" + Port + "/files/avatar.png").Wait();
                        return;
                    }
                    catch (AggregateException)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
        }
    }

    // A fresh user data folder (a first start).
    public static string NewDataDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "vrtest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // Runs the program with the commands (one per line) and settings overrides ("name=value"); returns its console output.
    public static string Run(string dataDir, string commands, params string[] settings)
    {
        using (Process p = Start(dataDir, settings))
        {
            p.StandardInput.Write(commands.Replace("\r", "") + "\nquit\n");
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEndAsync().Result;
            p.WaitForExit(60000);
            return output;
        }
    }

    // Starts the program with the settings overrides; commands can then be written to its input one by one.
    public static Process Start(string dataDir, params string[] settings)
    {
        EnsureServer();
        ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + Dll("src", "VRInteractive.dll") + "\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        psi.Environment["VR_SERVER"] = "localhost:" + Port;
        psi.Environment["VR_HOSTMAP"] = "files.example=http://localhost:" + Port + ",vr-api.example=http://localhost:" + Port;
        psi.Environment["VR_DATADIR"] = dataDir;
        foreach (string s in settings)
        {
            int eq = s.IndexOf('=');
            psi.Environment["VR_" + s.Substring(0, eq).ToUpperInvariant()] = s.Substring(eq + 1);
        }
        return Process.Start(psi);
    }
}
