// Runs the program as a person would (commands piped in, the console read back) against the servers' stand-in, started once.
using System;
using System.Collections.Generic;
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
        // Walks up from the test binaries to the folder holding VRInteractive.slnx. If no folder
        // has it, the walk stops at the filesystem root and returns that.
        while (dir.Parent != null && !File.Exists(Path.Combine(dir.FullName, "VRInteractive.slnx")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }

    // The program beside the tests in an artifacts build (--artifacts-path), else in the project's own bin folder.
    static string Dll(string project, string name)
    {
        // For "Server.dll" this is <base>/../../Server/debug/Server.dll.
        string artifacts = Path.Combine(AppContext.BaseDirectory, "..", "..", Path.GetFileNameWithoutExtension(name), "debug", name);
        return File.Exists(artifacts) ? artifacts : Path.Combine(root, project, "bin", "Debug", "net10.0", name);
    }

    static void EnsureServer()
    {
        // Started once per test run. The lock keeps a second caller from starting another process.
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
                // Polls for up to 100 tries, 0.1 s apart (about 10 s). Any HTTP answer ends the
                // wait, even an error status; only a failed connection retries. After the last try
                // the method returns without throwing.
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
    // "wait click <path>" waits for the page: the button is clicked as soon as it can be (see Session.ClickWhenReady).
    public static string Run(string dataDir, string commands, params string[] settings)
    {
        Session s = new Session(dataDir, settings);
        using (s)
        {
            // CRs are dropped so CRLF scripts split into the same commands.
            foreach (string line in commands.Replace("\r", "").Split('\n'))
            {
                if (line.StartsWith("wait click "))
                {
                    s.ClickWhenReady(line.Substring("wait click ".Length));
                }
                else
                {
                    s.Send(line);
                }
            }
        }
        // Read after Dispose: the program has exited and its output has been read to the end.
        return s.Output;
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

// A program run typed line by line, its console read as it comes.
public sealed class Session : IDisposable
{
    readonly Process p;
    readonly List<string> lines = new List<string>();

    public Session(string dataDir, params string[] settings)
    {
        p = AppRun.Start(dataDir, settings);
        // Lines arrive on another thread, so every use of lines takes the lock.
        p.OutputDataReceived += (o, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        p.BeginOutputReadLine();
    }

    public string Output
    {
        // The trailing "\n" ends the last line too, which line-based patterns such as
        // InRoomTests.Blocks rely on.
        get { lock (lines) return string.Join("\n", lines) + "\n"; }
    }

    // (a program that has quit takes nothing more)
    public void Send(string commands)
    {
        if (!p.HasExited)
        {
            p.StandardInput.Write(commands + "\n");
            p.StandardInput.Flush();
        }
    }

    // The output once it holds the text.
    public string WaitFor(string text)
    {
        return Until(() => Output.Contains(text) ? Output : null, text);
    }

    public static string Until(Func<string> get, string what)
    {
        // 300 tries, 50 ms apart: about 15 s before TimeoutException("no " + what).
        for (int i = 0; i < 300; i++)
        {
            string v = get();
            if (v != null)
            {
                return v;
            }
            Thread.Sleep(50);
        }
        throw new TimeoutException("no " + what);
    }

    // Clicks the button once it can be clicked, trying every 0.1 s for up to 30 s. A click of a missing object after
    // each try marks that the try has run; the marks and the tries that could not click are left out of the output.
    public void ClickWhenReady(string path)
    {
        // What the program prints for a click on the missing object ~clicked~.
        const string mark = "! no object ~clicked~";
        // After 300 failed tries the method returns without an error, and the next command runs
        // anyway.
        for (int tries = 0; tries < 300; tries++)
        {
            int from, at = -1;
            // Only lines after this count belong to this try.
            lock (lines) from = lines.Count;
            // Both clicks go in one write, so the mark comes after whatever the button's click
            // printed.
            Send("click " + path + "\nclick ~clicked~");
            // If the program quits first, at stays -1 and the method returns below.
            while (at < 0 && !p.HasExited)
            {
                Thread.Sleep(10);
                lock (lines) at = lines.IndexOf(mark, from);
            }
            lock (lines)
            {
                if (at < 0)
                {
                    return;
                }
                lines.RemoveAt(at);
                // Only a failure line between the try's start and its mark means the button was
                // not yet clickable. Anything else counts as a click.
                int failed = lines.FindIndex(from, at - from, l => l == "! " + path + " is not clickable" || l == "! no object " + path);
                if (failed < 0)
                {
                    return;
                }
                // Removed so the output keeps only the try that clicked.
                lines.RemoveAt(failed);
            }
            Thread.Sleep(100);
        }
    }

    // Quits the program and waits for its end.
    public void Dispose()
    {
        Send("quit");
        // Closing input lets the program see the end of its input even when "quit" was not sent
        // because it had already exited.
        p.StandardInput.Close();
        // There is no timeout: a program that never ends holds up the test.
        p.WaitForExit();
        p.Dispose();
    }
}
