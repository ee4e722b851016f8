// Stand-in for the Unity engine: Application, Screen, Resources, Debug (to the console), PlayerPrefs (kept in a JSON file) and Random.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static class Application
    {
        /// <summary>
        /// Here the platform can be set and defaults to LinuxPlayer. In Unity it is read-only and
        /// reports where the player actually runs.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor { get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor; } }
        public static string productName { get; set; } = "";
        public static string persistentDataPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "userdata");
        public static bool runInBackground { get; set; }

        /// <summary>
        /// Quit only sets FrameRunner.QuitRequested. Unity instead shuts the player down.
        /// </summary>
        public static void Quit()
        {
            FrameRunner.QuitRequested = true;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are fixed, settable values here. Unity reports the real window size and
        /// does not allow setting them.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    // Nothing is drawn on this engine: a quality level changes nothing.
    public static class QualitySettings
    {
        public static void SetQualityLevel(int index)
        {
        }
    }

    // Nothing is drawn on this engine: the shot is a blank 1x1 PNG.
    public static class ScreenCapture
    {
        static readonly byte[] blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGNgYGBgAAAABQABpfZFQAAAAABJRU5ErkJggg==");

        public static void CaptureScreenshot(string filename)
        {
            // The file is written at once and its folder is created if missing. Unity writes the
            // shot only after the frame has rendered.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
            File.WriteAllBytes(filename, blank);
        }
    }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { done = true };
        }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public class Logger
    {
        public ILogHandler logHandler { get; set; } = new ConsoleLogHandler();
    }

    sealed class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            // The log type is dropped, so warnings and errors print exactly like plain logs.
            Console.WriteLine(string.Format(format, args));
        }

        public void LogException(Exception exception, Object context)
        {
            Console.WriteLine(exception);
        }
    }

    // Every message goes through unityLogger.logHandler, by default to the console.
    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();

        static void Send(LogType type, object message)
        {
            unityLogger.logHandler.LogFormat(type, null, "{0}", message is null ? "Null" : message.ToString());
        }

        public static void Log(object message)
        {
            Send(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Send(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Send(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            unityLogger.logHandler.LogException(exception, null);
        }
    }

    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
        }

        static Store store;
        static string loadedFrom;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
        }

        static Store Data
        {
            get
            {
                string file = FilePath;
                if (store is null || loadedFrom != file)
                {
                    store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) ?? new Store() : new Store();
                    loadedFrom = file;
                }
                return store;
            }
        }

        static void Remove(string key)
        {
            Data.strings.Remove(key);
            Data.ints.Remove(key);
        }

        public static void SetString(string key, string value)
        {
            Remove(key);
            Data.strings[key] = value;
            // Every Set writes the whole file at once. Unity keeps changes in memory until Save or
            // a normal quit.
            Save();
        }

        public static void SetInt(string key, int value)
        {
            Remove(key);
            Data.ints[key] = value;
            Save();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Data.strings.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Data.strings.ContainsKey(key) || Data.ints.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Remove(key);
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
        }
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
        }
    }
}
