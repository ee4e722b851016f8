// The main app's small helpers: VRUtils (md5, random strings, room server's HTTP address), GeneralTools (permissions, log handler, dictionaries) and InfoColor.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public enum InfoColor
{
    red,
    green,
    yellow,
    white,
    cyan,
    magenta,
    normal,
    message,
    warning,
    blue,
}

public static class VRUtils
{
    static char[] constant = { '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', 'k', 'm', 'n', 'p', 'r', 's', 't', 'w', 'x', 'y' };

    // Lower-case hex md5 of the UTF-8 text.
    public static string GetMD5(string str)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(str));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public static string GenerateRandomString(int length)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < length; i++)
        {
            sb.Append(constant[RandomNumberGenerator.GetInt32(constant.Length)]);
        }
        return sb.ToString();
    }

    // The room server's HTTP address from its socket address: ws:// → http://, wss:// → https://, bare host → http://, '@' → the server address.
    public static string getrealRoomGetServer(string socketioserver)
    {
        string server = socketioserver;
        if (server.Contains("@"))
        {
            string[] ss = server.Split('@');
            server = ss[0] + mStaticThings.I.now_ServerURL + ss[1];
        }
        if (server.StartsWith("ws://"))
        {
            return "http://" + server.Substring(5);
        }
        if (server.StartsWith("wss://"))
        {
            return "https://" + server.Substring(6);
        }
        if (server.StartsWith("http://") || server.StartsWith("https://"))
        {
            return server;
        }
        return "http://" + server;
    }
}

public static class GeneralTools
{
    // Permissions granted so far; only Android asks, other platforms have them all.
    static HashSet<string> granted = new HashSet<string>();

    public static bool CheckAndroidPermission(string permission)
    {
        return Application.platform != RuntimePlatform.Android || granted.Contains(permission);
    }

    // The permission request; the stand-in device grants it.
    public static void DealAndroidPermission(string permission)
    {
        granted.Add(permission);
    }

    public static void SetUnityLogHandler(ILogHandler handler)
    {
        Debug.unityLogger.logHandler = handler;
    }

    public static void RemoveDic<TKey, TValue>(Dictionary<TKey, TValue> dic, TKey key)
    {
        if (dic.ContainsKey(key))
        {
            dic.Remove(key);
        }
    }
}
