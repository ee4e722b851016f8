// The main app's shared state: the user, the platform settings (set by the start from the settings file), the current room and scene, the avatars in the room.
using System.Collections.Generic;
using com.ootii.Messages;
using LitJson;
using MELTAVIA.Caches;
using MELTAVIA.Net;
using UnityEngine;

public class mStaticThings : MonoBehaviour
{
    public static mStaticThings I;

    // Server and account (the start sets serverhttp, apiversion, userversion; login sets the rest).
    public static string serverhttp = "http://";
    public static string apiversion = "";
    public static string userversion = "";
    public static string apikey = "";
    public static string apitoken = "";
    public static string urltokenfix = "";
    public static JsonData userdata;

    // Avatars in the room (kept by the room layer): ids in join order, their frames, the ones active now.
    public static List<string> AllStaticAvatarList = new List<string>();
    public static Dictionary<string, WsAvatarFrame> AllStaticAvatarsDic = new Dictionary<string, WsAvatarFrame>();
    public static List<string> AllActiveAvatarList = new List<string>();

    // Settings.
    public string now_ServerURL = "";
    public string now_ScenePrefix = "";
    public string nowdevicename = "";
    public string DeviceSNnumber = "";
    public bool ismobile;
    public bool isVRApp;
    public Dictionary<string, string> AppVersionSettings = new Dictionary<string, string>();

    // Scene objects (the start sets them).
    public Transform MainVRROOT;
    public Transform Maincamera;
    public Transform PCCamra;
    public Camera[] VRCameras = new Camera[0];

    // User.
    public string mAvatarID = "";
    public string mNickName = "";
    public int msex;
    public string aid = "-1";
    public string startaid = "-1";
    public bool islogedin;
    public bool AutoLogin;
    public bool isAdmin;
    public bool sadmin;
    public bool SendAvatar = true;
    public bool enhide;
    public string now_groupid = "";
    public string GrouplinkedroomID = "";
    public bool FirstLoadGroupRoom = true;
    public string ThisKODfileUrl = "";
    public string NowSelectedAvararid = "";

    // The language chosen on the language page (0 English, 1 Chinese), as LoginPanel stores it.
    public int NowLanguageType
    {
        get { return PlayerPrefs.GetInt("NowLanguageType", 0); }
        set { PlayerPrefs.SetInt("NowLanguageType", value); }
    }

    // Current room.
    public string nowRoomID = "";
    public string nowRoomServerUrl = "";
    public string nowRoomServerGetUrl = "";
    public bool localroomserver;
    public string nowRoomChID = "";
    public string nowRoomStartChID = "";
    public string nowRoomPass = "";
    public string nowroomtoken = "";
    public int nowRoomMaxCount;
    public int nowRoomAeMaxCount;
    public string nowRoomVoiceType = "";
    public string nowRoomGMEappID = "";
    public string nowRoomGMEappKey = "";
    public string nowRoomGMEroomID = "";
    public string nowRoomGMEroomExID = "";
    public int nowRoomGMEroomTeamID;
    public bool nowRoomGMETxtEnabled;
    public string nowRoomVoiceAPI = "";
    public string nowRoomActionAPI = "";
    public string nowRoomTBPAPI = "";
    public string nowRoomAdminCMD = "";
    public string nowRoomExEnabled = "";
    public int nowRoomEnable3dSound;
    public int nowRoomVoiceRange;
    public bool nowRoomVoiceUpEnabled;
    public bool nowRoomMediaEnabled;
    public Dictionary<string, string> nowRoomSettings = new Dictionary<string, string>();
    public WsSceneInfo nowRoomLinkScene = new WsSceneInfo();
    public List<VRRootChanelRoom> LastIDLinkChanelRoomList = new List<VRRootChanelRoom>();
    public bool WsAvatarIsReady;
    public bool IsSelfJoinScene;

    // Scene.
    public WsSceneInfo mScene = new WsSceneInfo();
    public string nowSceneLoadIcon;
    public string nowSceneLoadName = "";
    public bool IsUpdateDone;
    public bool IsAvatarVisibleOnLoading;

    // Avatars, voice and display.
    public int MaxAvatarMeshNumber = 100;
    public float MaxHideDistance = -1;
    public float MaxAvatarMeshHideDistance = -1;
    public bool GMEconected;
    public bool MicEnabled;
    public int nowMicVol;
    public List<string> VoiceBlackList = new List<string>();
    public bool shownamepanel = true;
    public bool showvol = true;
    public bool SelectorEnabled;
    public bool isfpsmoving;
    public bool[] movingmarklist = new bool[4];

    // The avatar's place in the room's join order (0 = first, who keeps the room's shared state); -1 when not in the room.
    public int GetSortNumber(string id)
    {
        return AllStaticAvatarList.IndexOf(id);
    }

    void Awake()
    {
        I = this;
        // The main app's cache service: a GetCache request (LocalCacheFile with the file's url and sign) is answered with GetCacheFile (local path, same sign).
        MessageDispatcher.AddListener(VrDispMessageType.GetCache.ToString(), delegate (IMessage msg)
        {
            LocalCacheFile cf = msg.Data as LocalCacheFile;
            LocalFileCache.GetLocalPath(cf.path, cf.sign, VRUtils.GetMD5(cf.sign), delegate (WebResponse res)
            {
                if (res.Error == null)
                {
                    LocalCacheFile local = new LocalCacheFile() { path = res.localpath, sign = cf.sign, isURLSign = cf.isURLSign, hasPrefix = cf.hasPrefix, isKOD = cf.isKOD };
                    MessageDispatcher.SendMessage(this, VrDispMessageType.GetCacheFile.ToString(), local, 0);
                }
            });
        });
    }
}
