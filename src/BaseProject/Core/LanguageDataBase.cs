// The language strings: language.json (beside the program, else src/BaseProject/ found upwards from it or from the working folder) holds per section and key one text per language, in mStaticThings.I.NowLanguageType order.
using System;
using System.IO;
using System.Text.Json;

public static class LanguageDataBase
{
    static JsonElement texts;
    static bool loaded;

    static string FindFile()
    {
        string path = Path.Combine(AppContext.BaseDirectory, "language.json");
        foreach (string start in new string[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
        {
            for (DirectoryInfo dir = new DirectoryInfo(start); !File.Exists(path) && dir != null; dir = dir.Parent)
            {
                path = Path.Combine(dir.FullName, "src", "BaseProject", "language.json");
            }
        }
        return path;
    }

    // The text for (section, key) in the chosen language (English when it has none); the key itself when the file lacks it.
    public static string GetLanguageString(string section, string key)
    {
        if (!loaded)
        {
            texts = JsonDocument.Parse(File.ReadAllText(FindFile())).RootElement.GetProperty("texts");
            loaded = true;
        }
        JsonElement sec, entry;
        if (!texts.TryGetProperty(section, out sec) || !sec.TryGetProperty(key, out entry))
        {
            return key;
        }
        int lang = mStaticThings.I != null ? mStaticThings.I.NowLanguageType : 0;
        if (lang < 0 || lang >= entry.GetArrayLength())
        {
            lang = 0;
        }
        return entry[lang].GetString();
    }
}
