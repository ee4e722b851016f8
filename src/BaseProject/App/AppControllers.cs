// The main app's singleton controllers reached as X.I / X.Instance: publish and version settings, update check, loading progress, full screen, VR tips and keyboard, stream player, PC screen share; with their enums and the log handler.
using System;
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using UMP;

// X.I: the object the start placed, or a new one
public class AppSingleton<T> : MonoBehaviour where T : AppSingleton<T>
{
    static T instance;
    public static T I
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return instance;
        }
    }

    protected virtual void Awake()
    {
        instance = (T)this;
    }
}

public enum NetworkState
{
    Public,
    Next2Private,
    None,
    off
}

public enum CloudRenderPlatform
{
    None,
    Aliyun,
    Volcengine,
    PlaneCloudRender
}

public enum PublishVRDevice
{
    UnityDevice,
    PICO
}

public enum CustomVRDevice
{
    HTCVIVE,
    LiteFreeDragon
}

// set by the start from the settings (device type, cloud render, network)
public class VRPublishSettingController : AppSingleton<VRPublishSettingController>
{
    public static int nowMultiID;
    public PublishVRDevice PublishDeviceType = PublishVRDevice.UnityDevice;
    public CloudRenderPlatform cloudRender_Platform = CloudRenderPlatform.None;
    public NetworkState publishNetworkState = NetworkState.Public;
}

// set by the start from the settings (app name and version)
public class VRSetVersionController : AppSingleton<VRSetVersionController>
{
    public static string nowAppname = "";
    public static string nowVersion = "";
    public string appnameset = "";
}

public class ChckAppUpdateController : AppSingleton<ChckAppUpdateController>
{
    // the app version settings come with the start's settings file: nothing to fetch
    public void CheckVersion()
    {
    }
}

// The Loading scene's progress bar: this app's Loading scene has none, so SceneLoadingController finds none to reset.
public class VRSceneLoadingProgressController : MonoBehaviour
{
    public void Reinit()
    {
    }
}

// The program has no window: full screen or not changes nothing.
public class PCFullScreenController : MonoBehaviour
{
    public void ToFullScreen()
    {
    }

    public void ToWindowScreen()
    {
    }
}

public class VRTipController : AppSingleton<VRTipController>
{
    public GameObject[] leftHandModel = new GameObject[2];
    public GameObject[] rightHandModel = new GameObject[2];
}

public class VRKeyboardMenuController : AppSingleton<VRKeyboardMenuController>
{
    public GameObject VRKeyboard;

    protected override void Awake()
    {
        base.Awake();
        if (VRKeyboard == null)
        {
            VRKeyboard = GameManager.Child(transform, "VRKeyboard");
            VRKeyboard.SetActive(false);
        }
    }
}

// The one stream player of the big screen.
public class VRStreamPlayerInstanceController : AppSingleton<VRStreamPlayerInstanceController>
{
    public UniversalMediaPlayer univideoPlayer;

    protected override void Awake()
    {
        base.Awake();
        if (univideoPlayer == null)
        {
            univideoPlayer = gameObject.AddComponent<UniversalMediaPlayer>();
        }
    }
}

// Shares a PC screen or window through Agora: on Agora_StartShareScreen the default screen or the window chosen; asks the hot-fix (onStartShareScreen), then reports the capture's start (StartShareScreenSuccess).
public class AgoraScreenShareControllerForPC : MonoBehaviour
{
    static AgoraScreenShareControllerForPC instance;
    public static AgoraScreenShareControllerForPC Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("AgoraScreenShareControllerForPC").AddComponent<AgoraScreenShareControllerForPC>();
            }
            return instance;
        }
    }

    public int FrameRate;
    public int BitRate;
    public int ShareScreenWidth = 1920;
    public int ShareScreenHeight = 1080;
    public int DefaultShareScreenIndex = -1;
    public object screenCaptureMgr;
    public agora_gaming_rtc.IRtcEngine AgoraEngine;
    public Func<string, bool> onStartShareScreen;
    public Action<int> StartShareScreenSuccess;
    public Func<string, bool> checkWindowCanShare;
    public GameObject chooseScreenPanel;

    void Awake()
    {
        instance = this;
        MessageDispatcher.AddListener("Agora_StartShareScreen", StartShareScreen);
    }

    void OnDestroy()
    {
        MessageDispatcher.RemoveListener("Agora_StartShareScreen", StartShareScreen);
    }

    // the default screen, else the choose panel with the windows the hot-fix lets share
    void StartShareScreen(IMessage msg)
    {
        if (!HotFix_Project.AgoraSharePCScreenController.IsApplicationRunInPC() || AgoraEngine == null || onStartShareScreen == null)
        {
            return;
        }
        if (DefaultShareScreenIndex >= 0)
        {
            Share("Screen " + DefaultShareScreenIndex, () => AgoraEngine.StartScreenCaptureByDisplay((uint)DefaultShareScreenIndex));
            return;
        }
        foreach (Button window in chooseScreenPanel.transform.Find("Windows").GetComponentsInChildren<Button>(true))
        {
            window.gameObject.SetActive(checkWindowCanShare(window.name));
        }
        chooseScreenPanel.SetActive(true);
    }

    // a window of the choose panel clicked (named "<in the share list 0|1>,<window id>", captioned with its title)
    public void ShareWindow(Button window)
    {
        string title = window.GetComponentInChildren<Text>().text;
        chooseScreenPanel.SetActive(false);
        Share(title, () => AgoraEngine.StartScreenCaptureByWindowId(int.Parse(window.name.Split(',')[1])));
    }

    // the hot-fix prepares (true: it shares the game screen itself), then the capture starts and its result is reported
    void Share(string title, Func<int> capture)
    {
        if (!onStartShareScreen(title))
        {
            StartShareScreenSuccess(capture());
        }
    }
}

// The log handler AppStartConfig hands to GeneralTools.SetUnityLogHandler: Debug output to the console, exceptions with their stack in development builds (app name with "test").
public class LogHandler : ILogHandler
{
    bool isDev;

    public LogHandler(bool isDev)
    {
        this.isDev = isDev;
    }

    public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
    {
        string text = args != null && args.Length > 0 ? string.Format(format, args) : format;
        Console.WriteLine(logType == LogType.Log ? text : "[" + logType + "] " + text);
    }

    public void LogException(Exception exception, UnityEngine.Object context)
    {
        Console.WriteLine("[Exception] " + (isDev ? exception.ToString() : exception.Message));
    }
}
