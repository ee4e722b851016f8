// Stand-in for the Unity engine: Application, Screen, Resources, Debug (to the console), PlayerPrefs (kept in a JSON file) and Random.
using System;
using System.Collections.Generic;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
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
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor { get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor; } }
        public static string productName { get; set; } = "";
        public static string version { get; set; } = "";
        public static string persistentDataPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "userdata");
        public static bool runInBackground { get; set; }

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
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool fullScreen { get; set; }
    }

    public static class QualitySettings
    {
        internal static int level;

        public static void SetQualityLevel(int index)
        {
            level = index;
        }
    }

    // Nothing is drawn on this engine: the shot is a blank PNG of the screen's size.
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            int w = Screen.width, h = Screen.height;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + w * 4];
                for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
            BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
            ihdr[8] = 8;
            ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            string dir = Path.GetDirectoryName(Path.GetFullPath(filename));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(filename, png.ToArray());
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head);
            s.Write(data);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in head.AsSpan(4).ToArray().Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(tail, ~crc);
            s.Write(tail);
        }
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        // Parent of loaded prefabs: inactive and outside the scene, so their scripts do not run until instantiated.
        internal static readonly GameObject holder = new GameObject("Resources", false) { activeFlag = false };

        // A blank placeholder of the asked type, the same one for the same path.
        public static T Load<T>(string path) where T : Object
        {
            if (loaded.TryGetValue((path, typeof(T)), out Object o) && o) return (T)o;
            string n = Path.GetFileName(path);
            Object asset;
            if (typeof(T) == typeof(GameObject) || typeof(Component).IsAssignableFrom(typeof(T)))
            {
                var go = new GameObject(n, false);
                go.tf.SetParentInternal(holder.tf, false, false);
                asset = typeof(T) == typeof(GameObject) ? go : go.AddComponent(typeof(T));
            }
            else
            {
                asset = typeof(T) == typeof(Texture2D) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(typeof(T), true);
                asset.name = n;
            }
            loaded[(path, typeof(T))] = asset;
            return (T)asset;
        }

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

        public static void LogFormat(string format, params object[] args)
        {
            unityLogger.logHandler.LogFormat(LogType.Log, null, format, args);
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
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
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
            Data.floats.Remove(key);
        }

        public static void SetString(string key, string value)
        {
            Remove(key);
            Data.strings[key] = value;
            Save();
        }

        public static void SetInt(string key, int value)
        {
            Remove(key);
            Data.ints[key] = value;
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            Remove(key);
            Data.floats[key] = value;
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

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Data.floats.TryGetValue(key, out float v) ? v : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Data.strings.ContainsKey(key) || Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key);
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

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
        }
    }
}
