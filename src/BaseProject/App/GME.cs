// The main app's voice front (GameManager.GMEController, GME.I): mic/speaker state and marks, and the voice messages of the room's voice type ("2" Agora, "4" GMESecondController, "1" Tencent GME here).
using System;
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using TencentMobileGaming;

public class GME : MonoBehaviour
{
    public static GME I
    {
        get
        {
            return GameManager.Instance.GMEController;
        }
    }

    /// <summary>
    /// Awake fills these marks by child name only when micon is unassigned, so a prefab that sets
    /// micon must also set every other mark and text.
    /// </summary>
    public GameObject micon;
    public GameObject micoff;
    public GameObject UIMicOn;
    public GameObject UIMicOff;
    public GameObject speakon;
    public GameObject speakoff;
    public Text mictxt;
    public Text speaktxt;

    public bool isMicon;        // the user's own mic switch
    public bool MicEnabled;     // the mic is sending now
    public bool SpeakEnabled;
    /// <summary>
    /// SetMarks shows half of each volume. With integer division, 100 shows "50" and 75 shows "37".
    /// </summary>
    public int nowMicVolume = 100;
    public int nowSpeakerVolume = 100;
    bool micallowed = true;     // false while an admin forces mute
    /// <summary>
    /// Set only after a successful Init for voice type "1". It gates Poll, the direct ExitRoom, and
    /// the one-time subscription to the enter-room event.
    /// </summary>
    bool gmeinited;

    void Awake()
    {
        if (micon == null)
        {
            micon = GameManager.Child(transform, "micon");
            micoff = GameManager.Child(transform, "micoff");
            UIMicOn = GameManager.Child(transform, "UIMicOn");
            UIMicOff = GameManager.Child(transform, "UIMicOff");
            speakon = GameManager.Child(transform, "speakon");
            speakoff = GameManager.Child(transform, "speakoff");
            // The texts are added as new Text components on the found children, so the children
            // must not already carry a Text or another Graphic.
            mictxt = GameManager.Child(transform, "mictxt").AddComponent<Text>();
            speaktxt = GameManager.Child(transform, "speaktxt").AddComponent<Text>();
        }
        MessageDispatcher.AddListener(VrDispMessageType.VrRoomVoiceStatus.ToString(), VoiceConnected);
        // OnEnterRoomComplete sends SocketInit itself after a successful Tencent entry. This
        // second route into VoiceConnected is how type "1" also announces VrGMEconnected.
        MessageDispatcher.AddListener(VrDispMessageType.SocketInit.ToString(), VoiceConnected);
        MessageDispatcher.AddListener(VrDispMessageType.SocketConnect.ToString(), VoiceDisconnected);
        MessageDispatcher.AddListener(VoiceDispMessageType.V_SWITCH_ROOM.ToString(), SwitchRoom);
        MessageDispatcher.AddListener(VoiceDispMessageType.Voice_VoiceModel_MSG_ConnectVoice.ToString(), SwitchRoom);
    }

    void OnDestroy()
    {
        MessageDispatcher.RemoveListener(VrDispMessageType.VrRoomVoiceStatus.ToString(), VoiceConnected);
        MessageDispatcher.RemoveListener(VrDispMessageType.SocketInit.ToString(), VoiceConnected);
        MessageDispatcher.RemoveListener(VrDispMessageType.SocketConnect.ToString(), VoiceDisconnected);
        MessageDispatcher.RemoveListener(VoiceDispMessageType.V_SWITCH_ROOM.ToString(), SwitchRoom);
        MessageDispatcher.RemoveListener(VoiceDispMessageType.Voice_VoiceModel_MSG_ConnectVoice.ToString(), SwitchRoom);
        // The GME context outlives this component, so its event must drop the handler here;
        // otherwise the next room entry would call into a destroyed object.
        ITMGContext.GetInstance().OnEnterRoomCompleteEvent -= OnEnterRoomComplete;
    }

    // the voice (re)joins the sub-room given (a share's reconnect, a broadcaster back from the broadcast channel)
    void SwitchRoom(IMessage msg)
    {
        // msg.Data must be the sub-room id string. ReEnterRoom appends it to the stored room id
        // for Tencent and type "4", or forwards it for Agora.
        ReEnterRoom((string)msg.Data);
    }

    void VoiceConnected(IMessage msg)
    {
        if (mStaticThings.I.nowRoomVoiceType == "4")
        {
            // GMESecondController entered with the speaker on, sending as the user's mic switch says
            MicEnabled = isMicon;
            SpeakEnabled = true;
            SetMarks();
        }
        // Sent for every voice type, with the type string as data, so listeners can tell which
        // voice module connected.
        MessageDispatcher.SendMessage(this, VrDispMessageType.VrGMEconnected.ToString(), mStaticThings.I.nowRoomVoiceType, 0f);
    }

    // GMESecondController left the room (or could not enter): the marks follow the state it set
    void VoiceDisconnected(IMessage msg)
    {
        SetMarks();
    }

    void Update()
    {
        if (mStaticThings.I.nowRoomVoiceType == "1" && gmeinited)
        {
            // Poll has to run while type "1" is active, because the GME context raises its
            // callbacks, such as OnEnterRoomCompleteEvent, from inside Poll. Without it,
            // OnEnterRoomComplete never runs.
            ITMGContext.GetInstance().Poll();
        }
    }

    /// <summary>
    /// Type "2" and type "4" only receive the config by message and connect on their own. Type "1"
    /// is driven here. Any other type does nothing.
    /// </summary>
    public void InitGME(string appid, string roomid, string appkey, bool txtenabled)
    {
        VRVoiceInitConfig config = new VRVoiceInitConfig() { appid = appid, appkey = appkey, userid = mStaticThings.I.mAvatarID, roomid = roomid };
        if (mStaticThings.I.nowRoomVoiceType == "2")
        {
            MessageDispatcher.SendMessage(this, VRVoiceModelEventType.VRVoiceInitEvent.ToString(), config, 0f);
        }
        else if (mStaticThings.I.nowRoomVoiceType == "4")
        {
            MessageDispatcher.SendMessage(this, VRVoiceModelEventType.SetVoiceInitConfig.ToString(), config, 0f);
        }
        else if (mStaticThings.I.nowRoomVoiceType == "1")
        {
            ITMGContext ctx = ITMGContext.GetInstance();
            if (!gmeinited)
            {
                // Removing before adding keeps exactly one handler attached, even when an earlier
                // call subscribed but its Init failed and left gmeinited false.
                ctx.OnEnterRoomCompleteEvent -= OnEnterRoomComplete;
                ctx.OnEnterRoomCompleteEvent += OnEnterRoomComplete;
            }
            // On a failed Init, gmeinited stays false: no room is entered, and Update does not
            // poll.
            if (ctx.Init(appid, config.userid) != QAVError.OK)
            {
                return;
            }
            gmeinited = true;
            // The app key arrives as base64 and is decoded to raw bytes. A string that is not
            // valid base64 throws FormatException here.
            ctx.EnterRoom(roomid, ITMGRoomType.ITMG_ROOM_TYPE_HIGHQUALITY, Convert.FromBase64String(appkey));
        }
    }

    void OnEnterRoomComplete(int result, string errorInfo)
    {
        // The voice type may have changed while the entry was pending; a late completion for
        // another type is ignored.
        if (mStaticThings.I.nowRoomVoiceType != "1")
        {
            return;
        }
        if (result == QAVError.OK)
        {
            ITMGContext.GetInstance().GetAudioCtrl().EnableMic(true);
            ITMGContext.GetInstance().GetAudioCtrl().EnableSpeaker(true);
            // The mic device is opened but audio is sent only if the user's switch is on. Later
            // mutes therefore toggle sending rather than the device.
            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(isMicon);
            mStaticThings.I.GMEconected = true;
            MicEnabled = isMicon;
            SpeakEnabled = true;
            SetMarks();
            // Re-enters VoiceConnected through the SocketInit listener, which then broadcasts
            // VrGMEconnected with "1".
            MessageDispatcher.SendMessage(this, VrDispMessageType.SocketInit.ToString(), "123", 0f);
        }
        else
        {
            mStaticThings.I.GMEconected = false;
            // On failure the SDK's error text is shown in red for 5 seconds, and GMEconected is
            // left false.
            GameManager.Instance.infoController.InfoLog(errorInfo, InfoColor.red, 5f);
        }
    }

    public void ExitRoom()
    {
        // Both exit messages go out for every voice type, so the Agora and type "4" modules clear
        // their own state.
        MessageDispatcher.SendMessage(this, VRVoiceModelEventType.VRVoiceExitEvent.ToString(), true, 0f);
        MessageDispatcher.SendMessage(this, VRVoiceModelEventType.ClearVoiceConfig.ToString(), true, 0f);
        if (mStaticThings.I.nowRoomVoiceType == "1" && gmeinited)
        {
            // Only the Tencent room is left directly, and only after an Init succeeded. gmeinited
            // stays true, so a later InitGME does not subscribe again.
            ITMGContext.GetInstance().ExitRoom();
            mStaticThings.I.GMEconected = false;
            MicEnabled = false;
            SpeakEnabled = false;
            SetMarks();
        }
        MessageDispatcher.SendMessage(this, VrDispMessageType.VrGMEdisconnected.ToString(), mStaticThings.I.nowRoomVoiceType, 0f);
    }

    public void ReEnterRoom(string exid)
    {
        // Stored first so that ReInitGME rejoins the same sub-room. For example, room id "1001"
        // with exid "a" enters "1001a".
        mStaticThings.I.nowRoomGMEroomExID = exid;
        if (mStaticThings.I.nowRoomVoiceType == "2")
        {
            MessageDispatcher.SendMessage(this, VoiceDispMessageType.VRVoicechangeroomevent.ToString(), exid, 0f);
        }
        else
        {
            ITMGContext.GetInstance().ExitRoom();
            // The room id is the stored base id with the sub-room id appended.
            InitGME(mStaticThings.I.nowRoomGMEappID, mStaticThings.I.nowRoomGMEroomID + exid, mStaticThings.I.nowRoomGMEappKey, mStaticThings.I.nowRoomGMETxtEnabled);
        }
    }

    public void ReInitGME()
    {
        // ExitRoom first, so listeners see VrGMEdisconnected before the fresh InitGME connects.
        ExitRoom();
        InitGME(mStaticThings.I.nowRoomGMEappID, mStaticThings.I.nowRoomGMEroomID + mStaticThings.I.nowRoomGMEroomExID, mStaticThings.I.nowRoomGMEappKey, mStaticThings.I.nowRoomGMETxtEnabled);
    }

    // false: an admin forces this member's mic off until allowed again
    public void SetMICEnabled(bool en)
    {
        // Forcing off goes through MultMic, which also clears the user's switch. Allowing again
        // therefore does not reopen the mic; the user must turn it on.
        micallowed = en;
        if (!en)
        {
            MultMic(true);
        }
    }

    // the user's mic switch
    public void MultMic(bool mute)
    {
        // While an admin mute holds, only opening is refused; muting always passes.
        if (!mute && !micallowed)
        {
            return;
        }
        // The switch is recorded before sending, because entry handlers read isMicon to decide
        // whether to send.
        isMicon = !mute;
        MultMicTemp(mute);
    }

    // mutes or opens the mic without changing the user's switch (push-to-talk, video sound)
    public void MultMicTemp(bool mute)
    {
        if (!mute && !micallowed)
        {
            return;
        }
        MicEnabled = !mute;
        // Both mute messages carry the same flag: true means muted.
        MessageDispatcher.SendMessage(this, VRVoiceModelEventType.VRVoiceMuteMicEvent.ToString(), mute, 0f);
        MessageDispatcher.SendMessage(this, VRVoiceModelEventType.SetVoiceMicOrSpeak.ToString(), mute, 0f);
        SetMarks();
    }

    // push-to-talk released
    public void ExitPTT()
    {
        // Closes the mic only when push-to-talk opened it over a switch that is off. With the
        // switch on, releasing leaves the mic open.
        if (!isMicon && MicEnabled)
        {
            MultMicTemp(true);
        }
    }

    void SetMarks()
    {
        // Published to mStaticThings so code outside this class can read the current sending
        // state.
        mStaticThings.I.MicEnabled = MicEnabled;
        micon.SetActive(MicEnabled);
        micoff.SetActive(!MicEnabled);
        UIMicOn.SetActive(MicEnabled);
        UIMicOff.SetActive(!MicEnabled);
        speakon.SetActive(SpeakEnabled);
        speakoff.SetActive(!SpeakEnabled);
        mictxt.text = (nowMicVolume / 2).ToString();
        speaktxt.text = (nowSpeakerVolume / 2).ToString();
    }
}
