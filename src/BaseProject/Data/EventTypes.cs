// The main app's message and value enums, declared once; MainAllEventType is imported project-wide.
global using MainAllEventType;

namespace MainAllEventType
{
    // 46, 47, 52 and 104 are fixed: LoginPanel casts them; aliases share one value so ToString() is the same message.
    public enum VrDispMessageType
    {
        /// <summary>
        /// The members up to vrLeaveChannel run without a gap from 0 to 83. A new member needs a
        /// value that is not yet taken, because two names on one value become aliases of each
        /// other.
        /// </summary>
        AgoraScreenDisconnect = 0,
        AvatarListChange = 1,
        AvatarLoaded = 2,
        BigScreenPlayVideo = 3,
        BigScreenPrepareVideo = 4,
        BigScreenRecieveRTSP = 5,
        BigScreenShowImage = 6,
        BigScreenStopVideo = 7,
        CheckAavatarSex = 8,
        ConnectAvatars = 9,
        DisConncetNode = 10,
        EditObjectDialog_OnClickSaveButton = 11,
        EnterRoom = 12,
        GetCache = 13,
        GetCacheFile = 14,
        GetRemoteSceneBundle = 15,
        HFAsyncPhotonSetRoomProperty = 16,
        HFSceneChanged = 17,
        HideVRKeyboard = 18,
        KODGetOnePDF = 19,
        KODGetPath = 20,
        LoadingSceneEndImage = 21,
        LoadingSceneStartImage = 22,
        LoginToRoom = 23,
        MainDisConnet = 24,
        OnLoadAvatar = 25,
        OnLoadGroupRoomInfo = 26,
        OnLoadPublicRoomInfo = 27,
        OnLoadSelfRoomInfo = 28,
        OnReconnected = 29,
        QuitRoom = 30,
        RemoveAllProfiles = 31,
        ResetWSRoom = 32,
        RunLogin = 33,
        SceneLoadingProgress = 34,
        SelectorEnable = 35,
        SelfPlayceTo = 36,
        SendVoiceToHFMessage = 37,
        SetUncontrollableOnline = 38,
        Setnoderoomdata = 39,
        ShowAvatars = 40,
        SocketConnect = 41,
        SocketInit = 42,
        SpeakStatusChange = 43,
        SystemMenuEnable = 44,
        TELEPORT_TO_MESH = 45,
        VrUserLogin = 46,
        VrUserLoginFaild = 47,
        TelePortAvatarFromMobil = 48,
        TeleportConEnable = 49,
        UnLoadLoadingProgressValue = 50,
        UpdateLoadingProgressValue = 51,
        VrUserLogout = 52,
        UpdateLocalKOD = 53,
        UpdateSceneNetwork = 54,
        UpdateShareMedia = 55,
        UseDef = 56,
        UserLeaveChannel = 57,
        UserMouseDwonEmoji = 58,
        VRPublicVoiceSucceed = 59,
        VoiceWaveShowToggle = 60,
        VrBigScreenCollider = 61,
        VrConnectWSRoomException = 62,
        VrDestoryLightScreen = 63,
        VrGMEconnected = 64,
        VrGMEdisconnected = 65,
        VrHFConnectNewChanelOK = 66,
        VrNameplateShowToggle = 67,
        VrQualityDisable = 68,
        VrQualityEnable = 69,
        VrReConnectWSRoom = 70,
        VrRefreshGroupListGUI = 71,
        VrRefreshWhiteScreenShare = 72,
        VrRoomPublicString = 73,
        VrRoomPublicStringStop = 74,
        VrRoomVoiceExit = 75,
        VrRoomVoiceStatus = 76,
        VrSavePlayerPosition = 77,
        VrScenePrefabLoadEnd = 78,
        VrSerialOrder = 79,
        VrSynInitScreenShare = 80,
        VrUrlChange = 81,
        YouTubePlayEvent = 82,
        vrLeaveChannel = 83,
        /// <summary>
        /// The values 84 to 103 are left unassigned, so 104 stands apart from the run above it.
        /// </summary>
        VrUserLoginFaildNotice = 104,
        /// <summary>
        /// Each alias takes the value of the member it names. GetGroupRooms and refreshGroupRoom
        /// are both 26, so Enum.Parse of either name gives 26. A switch cannot have cases for both
        /// names, because that would be a duplicate case label.
        /// </summary>
        GetGroupRooms = OnLoadGroupRoomInfo,
        refreshGroupRoom = OnLoadGroupRoomInfo,
        GetSelfRooms = OnLoadSelfRoomInfo,
        refreshSelfcreateRoom = OnLoadSelfRoomInfo,
        GetPublicRooms = OnLoadPublicRoomInfo,
        refreshPublicRoom = OnLoadPublicRoomInfo,
        /// <summary>
        /// SendSocketIoAvatars is 25 and logOut is 52, which are the values of OnLoadAvatar and
        /// VrUserLogout.
        /// </summary>
        SendSocketIoAvatars = OnLoadAvatar,
        logOut = VrUserLogout
    }

    /// <summary>
    /// No member has an explicit value, so the members are numbered 0 to 16 in declared order.
    /// Adding or moving a member shifts the number of every member after it, which matters wherever
    /// these values are stored or cast to int.
    /// </summary>
    public enum WsMessageType
    {
        DownloadFileProgress,
        MultiPlayer_GetAgentData,
        MultiPlayer_GetAgentRes,
        MultiPlayer_SaveAgentData,
        OnChangeData,
        SceneChange,
        SceneInfoChange,
        Setroomdata,
        UpdateVRSaveRoom,
        VISPLAYER_C_CHANGEOBJ_INFO,
        VISWEB_C_CHANGEOBJ,
        VIS_GETCOMMONDATA,
        VRSaveRoomData,
        V_PushData_20004,
        WsChangeInfo,
        WsSendAllSelfInRoom,
        WsSendMsgType
    }

    /// <summary>
    /// The members are numbered 0 to 11 in declared order, so the same care applies when inserting
    /// a member.
    /// </summary>
    public enum VRVoiceModelEventType
    {
        ClearVoiceConfig,
        MENU_LIFEMODE,
        MENU_LOCAL,
        SetVoiceInitConfig,
        SetVoiceMicOrSpeak,
        SetVoiceVolum,
        VRVoiceExitEvent,
        VRVoiceInitEvent,
        VRVoiceModifySpekVolEvent,
        VRVoiceModifyVolEvent,
        VRVoiceMuteMicEvent,
        VRVoiceMuteSpkEvent
    }

    /// <summary>
    /// The values are explicit, so reordering these lines still keeps Screen at 0, Camera at 1 and
    /// Game at 2.
    /// </summary>
    public enum AgoraShareType
    {
        Screen = 0,
        Camera = 1,
        Game = 2
    }
}

/// <summary>
/// This enum is declared outside the MainAllEventType namespace, so it and every enum below it sit
/// in the global namespace and need no using.
/// </summary>
public enum CommonVREventType
{
    BackSkyBoxButtonClick,
    CameraButtonClick,
    HFAvatarTeleportTrigger,
    LinePointTrigger,
    MenuDown,
    MenuUp,
    PlaycePortTrigger,
    RTCSpeakerDown,
    RTCSpeakerUp,
    ReturnToMainButtonClick,
    SelectorPointClick,
    SelectorTrigger,
    SystemMenuClick,
    TeleAllportTrigger
}

public enum VoiceDispMessageType
{
    VRVoicechangeroomevent,
    V_SWITCH_ROOM,
    Voice_VoiceModel_MSG_ConnectVoice
}

public enum VRPointObjEventType
{
    VRPointClick
}

/// <summary>
/// The members are numbered 0 to 7 in declared order.
/// </summary>
public enum VRAudioMixingEventType
{
    VRAudioStartMixing,
    VRAudioPauseMixing,
    VRAudioResumeMixing,
    VRAudioStopMxing,
    VRAudioAdjustMixingVol,
    VRAudioSetMixingPosition,
    VRAudioVoiceReverb,
    VRAudioSetDualMonoMode
}

public enum CloudRenderMessageType
{
    onVideoStartEncoded
}

/// <summary>
/// The on and off variants are separate members with their own values, 0 to 12 in declared order,
/// and are not flags to combine.
/// </summary>
public enum VROrderName
{
    KickOut,
    SetForceMutedOff,
    SetForceMutedOn,
    SetMicrophoneOff,
    SetMicrophoneOn,
    VRFixed_off,
    VRFixed_on,
    VrRoomLaserPointerOff,
    VrRoomLaserPointerOn,
    VrRoomPenOff,
    VrRoompenOn,
    setHeightOff,
    setHeightOn
}

public enum HotFixMessageKey
{
    SyncSelfFrameDataToServer
}

public enum WsTeleportKind
{
    WSTELEPOT_SELF,
    WSTELEPOT_SINGLE,
    WSTELEPOT_ALL
}
