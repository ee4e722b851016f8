// The start program (the host's part): the settings, the main app's objects and the Start scene, the frame loop and the commands read from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using com.ootii.Messages;
using FrameWork;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Drives the app without a screen. StartApp builds the scene, and Main interleaves commands from
/// standard input with frames. Run, ParseData, Find and Show make up the command set.
/// </summary>
public static class Program
{
    /// <summary>
    /// Filled by LoadSettings. StartApp reads keys with the indexer, so a key missing from
    /// settings.json throws KeyNotFoundException before the scene is built.
    /// </summary>
    public static Dictionary<string, string> Settings = new Dictionary<string, string>();
    /// <summary>
    /// Set by the pause command. While it is true, Main skips FrameRunner.Tick but still takes
    /// commands, so a later 'pause false' line resumes frames.
    /// </summary>
    static bool paused;

    public static int Main(string[] args)
    {
        StartApp();
        // One frame runs before the first command is looked at.
        FrameRunner.Tick();
        BlockingCollection<string> lines = new BlockingCollection<string>();
        // Console.ReadLine blocks, so input is read on its own thread and handed over through the
        // BlockingCollection. The main loop only uses the non-blocking TryTake, so frames keep
        // running while no input arrives. At end of input, CompleteAdding marks the collection
        // finished.
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        // A background thread does not keep the process alive, so returning from Main ends it even
        // while ReadLine is still blocked.
        reader.IsBackground = true;
        reader.Start();
        // No command is taken before this time; MinValue means no wait. For example, 'wait 2' sets
        // it two seconds ahead, and frames keep ticking meanwhile.
        DateTime waitUntil = DateTime.MinValue;
        while (!FrameRunner.QuitRequested)
        {
            string line;
            // A command is taken only once any wait has passed. A failing command prints '! ' with
            // its message, and the loop goes on with waitUntil unchanged, which is already in the
            // past.
            if (DateTime.Now >= waitUntil && lines.TryTake(out line))
            {
                try
                {
                    waitUntil = Run(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.Message);
                }
            }
            else if (DateTime.Now >= waitUntil && lines.IsCompleted)
            {
                // Input has ended and nothing is queued. The loop stops only after a pending wait
                // has run out, so a trailing wait still lets frames run.
                break;
            }
            // a paused app runs no frames until it is resumed
            if (!paused)
            {
                FrameRunner.Tick();
            }
            // About 10 ms per pass paces both frames and command intake. Waits are measured by the
            // wall clock, not by frame count.
            Thread.Sleep(10);
        }
        // Whether the app asked to quit or input ended, the quit notification is sent and one last
        // frame runs.
        FrameRunner.SendApplicationQuit();
        FrameRunner.Tick();
        return 0;
    }

    // Settings from settings.json beside the program, each overridable by the environment variable VR_<NAME>.
    public static void LoadSettings()
    {
        // settings.json must hold a JSON object, and each value becomes text through ToString. A
        // set environment variable replaces a value: key 'server' is read from VR_SERVER. Only
        // keys present in the file are looked up.
        JsonData file = JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")));
        foreach (string key in file.Keys)
        {
            Settings[key] = Environment.GetEnvironmentVariable("VR_" + key.ToUpperInvariant()) ?? file[key].ToString();
        }
    }

    // The main app's objects with the settings applied, then the Start scene with its hot-fix hosts.
    public static void StartApp()
    {
        LoadSettings();
        Application.persistentDataPath = Path.GetFullPath(Settings["datadir"]);
        // Enum.Parse is case-sensitive and throws for a name RuntimePlatform lacks. The chosen
        // platform decides GeneralTools.CheckAndroidPermission, where only Android is gated.
        Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), Settings["platform"]);
        Application.productName = Settings["appname"];
        // hostmap is a comma-separated list of host=target pairs, so 'a=b,c=d' gives two HostMap
        // entries. Empty items are skipped. An item without '=' throws IndexOutOfRangeException,
        // and a repeated host keeps the last target.
        foreach (string pair in Settings["hostmap"].Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] kv = pair.Split('=');
            UnityWebRequest.HostMap[kv[0]] = kv[1];
        }
        mStaticThings.serverhttp = Settings["serverhttp"];
        mStaticThings.apiversion = Settings["apiversion"];
        mStaticThings.userversion = Settings["userversion"];
        VRSetVersionController.nowAppname = Settings["appname"];
        VRSetVersionController.nowVersion = Settings["appversion"];

        SceneManager.LoadScene("Start");
        Transform root = SceneBuilder.Node(null, "Start");
        Transform app = SceneBuilder.Node(root, "MainApp");
        mStaticThings st = app.gameObject.AddComponent<mStaticThings>();
        st.now_ServerURL = Settings["server"];
        st.now_ScenePrefix = Settings["sceneprefix"];
        st.nowdevicename = Settings["devicename"];
        st.DeviceSNnumber = Settings["sn"];
        // Only the exact lower-case text 'true' turns these flags on; 'True' counts as false.
        st.ismobile = Settings["ismobile"] == "true";
        st.isVRApp = Settings["isVRApp"] == "true";
        st.AppVersionSettings["guestlogin"] = Settings["guestlogin"];
        st.MainVRROOT = SceneBuilder.Node(app, "MainVRROOT");
        st.Maincamera = SceneBuilder.Node(st.MainVRROOT, "MainCamera", typeof(Camera));
        st.PCCamra = SceneBuilder.Node(st.MainVRROOT, "PCCamera", typeof(Camera));
        st.VRCameras = new Camera[] { st.Maincamera.GetComponent<Camera>(), st.PCCamra.GetComponent<Camera>() };
        VRSetVersionController.I.appnameset = Settings["appname"];
        VRPublishSettingController.I.PublishDeviceType = (PublishVRDevice)Enum.Parse(typeof(PublishVRDevice), Settings["devicetype"]);
        VRPublishSettingController.I.publishNetworkState = (NetworkState)Enum.Parse(typeof(NetworkState), Settings["networkstate"]);

        GameManager gm = GameManager.Instance;
        gm.transform.SetParent(app);
        Transform bigScreen = SceneBuilder.Node(app, "BigScreen");
        HFExtralData screenData = gm.gameObject.AddComponent<HFExtralData>();
        // These entries are read by index, so their order matters. The first two are filler nodes
        // that keep the big screen image at index 2 and the Scrollbar named VideoProgress at index
        // 3.
        screenData.ExtralDatas = new ExtralData[]
        {
            new ExtralData { Target = SceneBuilder.Node(bigScreen, "Unused0") },
            new ExtralData { Target = SceneBuilder.Node(bigScreen, "Unused1") },
            new ExtralData { Target = gm.bigScreenController.screenimg.transform },
            new ExtralData { Target = SceneBuilder.Node(bigScreen, "VideoProgress", typeof(Scrollbar)) }
        };

        StartScene.Build(root);
        // GUIManager's fields are looked up by path in the scene StartScene.Build has just built.
        // Find throws ArgumentException for an absent path, so a renamed node stops the start.
        GUIManager gui = SceneBuilder.Node(app, "GUIManager").gameObject.AddComponent<GUIManager>();
        Transform login = Find("LoginUICanvas");
        gui.UICanvasMain = login.GetComponent<Canvas>();
        gui.MenuRoot = login;
        gui.LoginPanelbg = Find("LoginUICanvas/LoginBg").gameObject;
        gui.languageDropdowns = new Dropdown[] { Find("LanguagePanel/Language").GetComponent<Dropdown>() };
        gui.LoginPage = Find("LoginUICanvas/Login").gameObject;
        gui.RegisterPage = Find("LoginUICanvas/RegisterPanel").gameObject;
        gui.RoomSelectPage = Find("LoginUICanvas/ChannelPanel").gameObject;
        SceneBuilder.ActivateHosts();
        // Registers AgoraEvent below, so a command such as 'send AgoraEvent "user,room1,42,true"'
        // reaches it.
        MessageDispatcher.AddListener("AgoraEvent", AgoraEvent, true);
    }

    // what the Agora service or the device does on its own (the stand-in's hooks): send AgoraEvent
    // "user,<channel>,<uid>,true|false" (another device joins or leaves), "expire" (tokens about to expire), "error,<code>"
    // or "route,<n>" (the device moves the sound to route n: 1 earpiece, 3 speakerphone)
    static void AgoraEvent(IMessage m)
    {
        // The message data must be a string. Fields are split on commas without checks: a missing
        // field throws IndexOutOfRangeException and a bad number throws FormatException, both
        // printed by Main. An unknown first word is ignored. For 'user,room1,42,true', the channel
        // is room1, the uid is 42 and joined is true.
        string[] a = ((string)m.Data).Split(',');
        switch (a[0])
        {
            case "user":
                agora_gaming_rtc.IRtcEngine.SetRemoteUser(a[1], uint.Parse(a[2]), a[3] == "true");
                break;
            case "expire":
                agora_gaming_rtc.IRtcEngine.TokenWillExpire();
                break;
            case "error":
                agora_gaming_rtc.IRtcEngine.RaiseError(int.Parse(a[1]));
                break;
            case "route":
                agora_gaming_rtc.IRtcEngine.RouteChanged((agora_gaming_rtc.AUDIO_ROUTE)int.Parse(a[1]));
                break;
        }
    }

    // The object whose path ends with the given path ("a/b/c"), inactive ones included.
    public static Transform Find(string path)
    {
        // Matching runs from the leaf upwards. For 'LoginUICanvas/Login', a Transform named Login
        // matches when its parent is named LoginUICanvas; higher ancestors are not checked. When
        // several objects share the tail, the first one found wins.
        string[] want = path.Split('/');
        foreach (GameObject go in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
            {
                Transform p = t;
                int i = want.Length - 1;
                while (i >= 0 && p != null && p.name == want[i])
                {
                    p = p.parent;
                    i--;
                }
                // i below zero means every part of the path matched.
                if (i < 0)
                {
                    return t;
                }
            }
        }
        throw new ArgumentException("no object " + path);
    }

    // Runs one command; returns the time until which the next command waits.
    public static DateTime Run(string line)
    {
        // At most three words are kept: the command, a target and the rest of the line whole. So
        // 'type Login/Name John Smith' types 'John Smith'. Blank lines and lines starting with #
        // do nothing.
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return DateTime.MinValue;
        }
        // Everything after the command word, for commands whose only argument may contain spaces,
        // such as 'show LoginUICanvas' or 'wait 1.5'.
        string rest = line.Trim().Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "show":
                // An empty rest shows every root.
                Console.Write(Show(rest == "" ? null : Find(rest), 0));
                break;
            case "type":
                // Without a third word, the field is cleared.
                Find(words[1]).GetComponent<InputField>().text = words.Length > 2 ? words[2] : "";
                break;
            case "click":
                Button button = Find(words[1]).GetComponent<Button>();
                // IsActive also reports false when a parent object is inactive. Such a click
                // prints an error and the listeners are not invoked.
                if (!button.IsActive() || !button.interactable)
                {
                    Console.WriteLine("! " + words[1] + " is not clickable");
                    break;
                }
                button.onClick.Invoke();
                break;
            case "toggle":
                // Anything other than 'on' switches the toggle off. A missing third word throws.
                Find(words[1]).GetComponent<Toggle>().isOn = words[2] == "on";
                break;
            case "select":
                Find(words[1]).GetComponent<Dropdown>().value = int.Parse(words[2]);
                break;
            case "key":
                // Keys are joined with '+' and must be KeyCode names. 'key LeftControl+S' passes
                // both keys in one call.
                Input.PressKeys(rest.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k)).ToArray());
                break;
            case "send":
                // Type@sender gives the message a sender (true/false, a number or "text"), as some senders in the app do
                string[] typeAndSender = words[1].Split('@');
                // Without '@', the sender is an empty string. 'send Foo@1 "x"' sends type Foo with
                // data "x" from sender int 1.
                MessageDispatcher.SendMessage(typeAndSender.Length > 1 ? ParseData(typeAndSender[1]) : "", typeAndSender[0], words.Length > 2 ? ParseData(words[2]) : null, 0);
                break;
            case "msg":
                // With data, the id goes out as a OneParamMsg; otherwise as a SingleMsg. 'msg 100
                // true' shows the login page through GUIManager.HandleMsg.
                if (words.Length > 2)
                {
                    OneParamMsg.AutoAllocate(int.Parse(words[1]), ParseData(words[2]));
                }
                else
                {
                    SingleMsg.AutoAllocate(int.Parse(words[1]));
                }
                break;
            case "pause":
                // as on a device: focus is lost before the pause and comes back after the resume
                paused = rest == "true";
                if (paused) FrameRunner.SendApplicationFocus(false);
                FrameRunner.SendApplicationPause(paused);
                if (!paused) FrameRunner.SendApplicationFocus(true);
                break;
            case "wait":
                // Main holds the next command back until this time while frames continue.
                // double.Parse uses the current culture and throws FormatException for a
                // non-number.
                return DateTime.Now.AddSeconds(double.Parse(rest));
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("! unknown command " + words[0]);
                break;
        }
        return DateTime.MinValue;
    }

    // true/false, a number, "text", ["a","b"] (a list of strings), or TypeName{json} (JsonData{json} for a LitJson object).
    public static object ParseData(string text)
    {
        double number;
        if (text == "true" || text == "false")
        {
            return text == "true";
        }
        // Quoted text only loses its quotes. A lone '"' fails the length check and falls through
        // to the later checks.
        if (text.StartsWith("\"") && text.EndsWith("\"") && text.Length > 1)
        {
            return text.Substring(1, text.Length - 2);
        }
        if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
        {
            // '3' gives int 3 and '3.0' gives float 3. '1e2' gives int 100, because it is whole
            // and has no dot. '2.5' gives float 2.5.
            return number == Math.Floor(number) && !text.Contains('.') ? (object)(int)number : (float)number;
        }
        if (text.StartsWith("["))
        {
            // A list must be a JSON array of strings.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(text);
        }
        int brace = text.IndexOf('{');
        // brace > 0 needs a type name before '{', so a bare '{...}' falls through as plain text.
        // The type is the first loaded type whose short Name matches, and First throws when none
        // does.
        if (brace > 0)
        {
            string typeName = text.Substring(0, brace);
            string json = text.Substring(brace);
            if (typeName == "JsonData")
            {
                return JsonMapper.ToObject(json);
            }
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).First(t => t.Name == typeName);
            return Newtonsoft.Json.JsonConvert.DeserializeObject(json, type);
        }
        // Anything else comes back as the text unchanged, such as an unquoted word.
        return text;
    }

    // The tree under t (all roots when null) with active flags, texts, input fields, toggles, scrollbar sizes and dropdowns.
    public static string Show(Transform t, int depth)
    {
        StringBuilder sb = new StringBuilder();
        if (t == null)
        {
            foreach (GameObject go in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                sb.Append(Show(go.transform, 0));
            }
            return sb.ToString();
        }
        // Each line is an indent of two spaces per depth, then '+' or '-', then the name, then
        // markers for the components present. activeSelf is used, so a child of a hidden parent
        // still shows '+'.
        sb.Append(new string(' ', depth * 2)).Append(t.gameObject.activeSelf ? "+ " : "- ").Append(t.name);
        Text text = t.GetComponent<Text>();
        InputField field = t.GetComponent<InputField>();
        Toggle toggle = t.GetComponent<Toggle>();
        Dropdown dropdown = t.GetComponent<Dropdown>();
        Button button = t.GetComponent<Button>();
        Scrollbar bar = t.GetComponent<Scrollbar>();
        if (text != null) sb.Append(" \"").Append(text.text).Append('"');
        if (field != null) sb.Append(" [").Append(field.text).Append(']');
        if (toggle != null) sb.Append(toggle.isOn ? " (on)" : " (off)");
        if (bar != null) sb.Append(" =").Append(bar.size);
        if (dropdown != null) sb.Append(" <").Append(dropdown.value).Append(": ").Append(string.Join(" | ", dropdown.options.Select(o => o.text))).Append('>');
        // A button is marked (disabled) when the component is off or not interactable. An inactive
        // object shows '-' instead.
        if (button != null && (!button.enabled || !button.interactable)) sb.Append(" (disabled)");
        if (t.localPosition != Vector3.zero) sb.Append(" @").Append(t.localPosition);
        Animator animator = t.GetComponent<Animator>();
        RawImage image = t.GetComponent<RawImage>();
        if (image != null && image.texture != null) sb.Append(" <").Append(image.texture.width).Append('x').Append(image.texture.height).Append('>');
        // PlayParam is cast to AvatarActionState, so a known value prints by member name and any
        // other integer prints as a number. A missing controller prints an empty name.
        if (animator != null) sb.Append(" {").Append(animator.runtimeAnimatorController?.name).Append(' ').Append((AvatarActionController.AvatarActionState)animator.GetInteger("PlayParam")).Append('}');
        sb.Append('\n');
        for (int i = 0; i < t.childCount; i++)
        {
            sb.Append(Show(t.GetChild(i), depth + 1));
        }
        return sb.ToString();
    }
}
