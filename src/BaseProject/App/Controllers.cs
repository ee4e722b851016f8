// The main app's small GameManager controllers: info line, orders to members, timers, big screen, own frame sender, quality, photo, draw line.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;

/// <summary>
/// Writes each info message to the console as one line tagged with its color; for example,
/// InfoLog("hi") prints "[INFO white] hi", whatever time is given.
/// </summary>
public class InfoController : MonoBehaviour
{
    public void InfoLog(string text, InfoColor color = InfoColor.white, float time = 2f)
    {
        Console.WriteLine("[INFO " + color + "] " + text);
    }
}

// An admin order goes to its member (or to all) through the room as a WsChangeInfo; the member it names carries it out.
public class OrderController : MonoBehaviour
{
    /// <summary>
    /// Set as field a of every order this class sends, so RecieveOrder can tell orders apart from
    /// any other WsChangeInfo arriving as OnChangeData.
    /// </summary>
    const string OrderMark = "VROrder";

    void Awake()
    {
        // Orders come back through the room as OnChangeData, which the room client raises for each
        // relayed WsChangeInfo, including the ones this member sent.
        MessageDispatcher.AddListener(WsMessageType.OnChangeData.ToString(), RecieveOrder);
    }

    void OnDestroy()
    {
        MessageDispatcher.RemoveListener(WsMessageType.OnChangeData.ToString(), RecieveOrder);
    }

    public void CommitWsEnumOrder(VROrderName order, bool toall, bool toself)
    {
        // An empty c means every member, otherwise the selected avatar's id; d "1" lets the sender
        // also carry out an order it sent to all. It leaves as WsSendMsgType, which the room
        // client relays to the members.
        WsChangeInfo info = new WsChangeInfo()
        {
            id = mStaticThings.I.mAvatarID,
            a = OrderMark,
            b = order.ToString(),
            c = toall ? "" : mStaticThings.I.NowSelectedAvararid,
            d = toself ? "1" : "0"
        };
        MessageDispatcher.SendMessage(this, WsMessageType.WsSendMsgType.ToString(), info, 0f);
    }

    // a typed order: the room's admin command makes this member admin, anything else is a serial order
    public void DoCommitOrder(string order)
    {
        // An empty admin command never matches, so when none is set every typed text goes on as a
        // serial order.
        if (!string.IsNullOrEmpty(mStaticThings.I.nowRoomAdminCMD) && order == mStaticThings.I.nowRoomAdminCMD)
        {
            mStaticThings.I.isAdmin = true;
            return;
        }
        MessageDispatcher.SendMessage(this, VrDispMessageType.VrSerialOrder.ToString(), order, 0f);
    }

    void RecieveOrder(IMessage msg)
    {
        WsChangeInfo info = msg.Data as WsChangeInfo;
        if (info == null || info.a != OrderMark)
        {
            return;
        }
        bool isself = info.id == mStaticThings.I.mAvatarID;
        // Two cases drop the order: it names another member, or it is for all, comes from this
        // member and was sent with d "0". Example: admin A sends KickOut to all with toself false,
        // so A drops it and B runs it; with toself true both run it.
        if ((info.c != "" && info.c != mStaticThings.I.mAvatarID) || (info.c == "" && isself && info.d != "1"))
        {
            return;
        }
        // The order travels by its enum name, so sender and receiver need the same VROrderName
        // names.
        VROrderName order = (VROrderName)Enum.Parse(typeof(VROrderName), info.b);
        GameManager gm = GameManager.Instance;
        switch (order)
        {
            case VROrderName.KickOut:
                // The kick flag is set on the login controller before the logout serial order goes
                // out and the voice room is left.
                gm.userLoginController.kickouttrigger = true;
                MessageDispatcher.SendMessage(this, VrDispMessageType.VrSerialOrder.ToString(), "logout", 0f);
                gm.GMEController.ExitRoom();
                break;
            case VROrderName.SetMicrophoneOn:
            case VROrderName.SetMicrophoneOff:
                // Each On/Off pair maps to one call with a bool: MultMic gets true for Off,
                // SetMICEnabled true for ForceMutedOff, EnablePlacePort true for Fixed_off, and
                // the laser true for On.
                gm.GMEController.MultMic(order == VROrderName.SetMicrophoneOff);
                break;
            case VROrderName.SetForceMutedOn:
            case VROrderName.SetForceMutedOff:
                gm.GMEController.SetMICEnabled(order == VROrderName.SetForceMutedOff);
                break;
            case VROrderName.VRFixed_on:
            case VROrderName.VRFixed_off:
                gm.playceporterController.EnablePlacePort(order == VROrderName.VRFixed_off);
                break;
            case VROrderName.VrRoomLaserPointerOn:
            case VROrderName.VrRoomLaserPointerOff:
                gm.selectorController.DubbleClickOpenLaser(order == VROrderName.VrRoomLaserPointerOn);
                break;
            case VROrderName.setHeightOn:
            case VROrderName.setHeightOff:
                Transform root = CommonVRActorController.I.nowDevice.actor.MainVRROOT;
                if (root != null)
                {
                    // Each order moves the VR root 0.1 units up or down in local space, so three
                    // setHeightOn orders raise it by 0.3; with no root nothing moves.
                    root.localPosition += new Vector3(0, order == VROrderName.setHeightOn ? 0.1f : -0.1f, 0);
                }
                break;
        }
    }
}

public class TimerManager : MonoBehaviour
{
    /// <summary>
    /// A pending callback with its due time in real seconds since start, which keeps advancing
    /// while Time.timeScale is zero.
    /// </summary>
    class Timer
    {
        public float at;
        public Action action;
    }

    List<Timer> timers = new List<Timer>();

    public object doOnce(int ms, Action action)
    {
        // Example: ms 1500 at 10.0 s gives at 11.5; the returned Timer is the handle clearTimer
        // takes.
        Timer t = new Timer() { at = Time.realtimeSinceStartup + ms / 1000f, action = action };
        timers.Add(t);
        return t;
    }

    public void clearTimer(object id)
    {
        // A handle that is not a pending Timer, such as null or one that already ran, removes
        // nothing.
        timers.Remove(id as Timer);
    }

    void Update()
    {
        float now = Time.realtimeSinceStartup;
        // FindAll copies the due timers first, so actions may add or clear timers during the loop;
        // the Remove check skips a due timer an earlier action cleared, and a timer added by an
        // action waits for a later frame.
        foreach (Timer t in timers.FindAll(x => x.at <= now))
        {
            if (timers.Remove(t))
            {
                t.action();
            }
        }
    }
}

public class BigScreenController : MonoBehaviour
{
    public GameObject ScreenRoot;
    public GameObject BigscreenCanvas;
    public RawImage screenimg;
    public Collider grabhandel;

    void Awake()
    {
        // Without the start's ScreenRoot the parts are built here: root, curved canvas, image and
        // grab handle, plus a collider on this object if it has none.
        if (GetComponent<Collider>() == null)
        {
            gameObject.AddComponent<BoxCollider>();
        }
        if (ScreenRoot == null)
        {
            ScreenRoot = GameManager.Child(transform, "ScreenRoot");
            BigscreenCanvas = GameManager.Child(ScreenRoot.transform, "BigscreenCanvas");
            BigscreenCanvas.AddComponent<CurvedUI.CurvedUISettings>();
            screenimg = GameManager.Child(BigscreenCanvas.transform, "screenimg").AddComponent<RawImage>();
            grabhandel = GameManager.Child(ScreenRoot.transform, "grabhandel").AddComponent<BoxCollider>();
        }
        MessageDispatcher.AddListener(VrDispMessageType.BigScreenShowImage.ToString(), ShowScreen);
        MessageDispatcher.AddListener(VrDispMessageType.BigScreenPlayVideo.ToString(), ShowScreen);
    }

    void OnDestroy()
    {
        MessageDispatcher.RemoveListener(VrDispMessageType.BigScreenShowImage.ToString(), ShowScreen);
        MessageDispatcher.RemoveListener(VrDispMessageType.BigScreenPlayVideo.ToString(), ShowScreen);
    }

    void ShowScreen(IMessage msg)
    {
        // Both image and video messages only make the screen root visible; the message data is not
        // read here.
        ScreenRoot.SetActive(true);
    }

    // keeps the screen's height and sets its width by the picture's width / height
    public void SetBigscreenWidth(float ratio)
    {
        RectTransform rt = screenimg.GetComponent<RectTransform>();
        if (rt != null)
        {
            // Example: a sizeDelta of 0 x 100 with ratio 1.6 becomes 160 x 100.
            rt.sizeDelta = new Vector2(rt.sizeDelta.y * ratio, rt.sizeDelta.y);
        }
    }

    public void UnloadScreenTextrue()
    {
        screenimg.texture = null;
    }
}

// Sends the own avatar frame (807) every nowframesend frames (nowphoneframesend on mobile), or at a temporary rate.
public class OvrAvatarWSSender : MonoBehaviour
{
    /// <summary>
    /// Intervals are counted in frames, not seconds; fractional values spread the sends, see
    /// Update.
    /// </summary>
    public float nowframesend = 5f;
    public float nowphoneframesend = 5f;
    public float phoneframe = 100;
    public float drawframe = 2.5f;
    /// <summary>
    /// A value above zero overrides both rates until SetBackFrameSend sets it to zero again.
    /// </summary>
    float tempframesend;
    float framecount;

    public void SetTempFrameSend(float frames)
    {
        tempframesend = frames;
    }

    public void SetBackFrameSend()
    {
        tempframesend = 0;
    }

    void Update()
    {
        if (!GameDataManager.socketIOData.isonline || !mStaticThings.I.SendAvatar)
        {
            // Offline or not sending, the count restarts, so the first send after coming back
            // waits a full interval.
            framecount = 0;
            return;
        }
        float every = tempframesend > 0 ? tempframesend : (mStaticThings.I.ismobile ? nowphoneframesend : nowframesend);
        framecount += 1;
        if (framecount >= every)
        {
            // Subtracting keeps the remainder so a fractional interval averages out: with 2.5 the
            // count goes 1, 2, 3 (send, 0.5), 1.5, 2.5 (send, 0), that is every 3 then 2 frames.
            framecount -= every;
            FrameWork.OneParamMsg.AutoAllocate(807, GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
            // The same frame is also fed to the own avatar manager as if it had been received.
            GameManager.Instance.avatarManager.RecieveWsAvatar(GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
        }
    }
}

public class QualitySettingController : MonoBehaviour
{
    public void SetQuality(int level)
    {
        // level is an index into the project's list of quality levels.
        QualitySettings.SetQualityLevel(level);
    }
}

public class TakePhoeoController : MonoBehaviour
{
    public void Captrue()
    {
        // The file name is stamped to the second as photo_yyyyMMddHHmmss.png under the persistent
        // data path.
        ScreenCapture.CaptureScreenshot(Path.Combine(Application.persistentDataPath, "photo_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png"));
    }
}

public class SelfDrawLineController : MonoBehaviour
{
    public bool isLaserOnSystemMenu;
}
