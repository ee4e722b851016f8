// The main app's plain data passed in messages and through the room (public fields, mapped by LitJson's JsonMapper).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One avatar in the room and the value type of mStaticThings.AllStaticAvatarsDic. The admin
/// panel's button names its object by id and shows name. Selections are matched by id alone, so two
/// frames with one id count as a single selection.
/// </summary>
public class WsAvatarFrame
{
    public string id;
    public string aid;
    public string name;
    public bool vr;
    public bool ae;
    public float vol;
}

public class WsAvatarFrameJian
{
    public string id;
    public int lp;
    public Vector3 wp;
    public Quaternion wr;
    public Vector3 ws;
}

public class WsAvatarFrameList
{
    /// <summary>
    /// The list starts empty rather than null, so a new list can be iterated at once.
    /// </summary>
    public List<WsAvatarFrame> alist = new List<WsAvatarFrame>();
}

public class WsChangeInfo
{
    public string id;
    public string name;
    public string kind;
    public string changenum;
    public string a;
    public string b;
    public string c;
    public string d;
    public string e;
}

public class WsCChangeInfo
{
    public string a;
    public string b;
    public string c;
    public string d;
}

public class WsMediaFile
{
    public string roomurl;
    public string preurl;
    public string url;
    public string name;
    public string size;
    public string ext;
    public string mtime;
    public bool isupdate;
    public string fileMd5;
}

public class WsRemoteScene
{
    public string id;
    public string name;
    public string path;
    public string version;
    public string intro;
    public string icon;
    public string bundle;
    public string localpath;
}

/// <summary>
/// The scene record held in mStaticThings.mScene and nowRoomLinkScene. Both are created empty
/// there, so every field is null, false or zero until something sets it.
/// </summary>
public class WsSceneInfo
{
    public string id;
    public string scene;
    public string name;
    public string version;
    public bool isremote;
    public bool isupdate;
    public bool iskod;
    public int ckind;
    public string cryptAPI;
    /// <summary>
    /// A plain WsMediaFile, with its url, name, size and md5 fields.
    /// </summary>
    public WsMediaFile kod;
}

public class WsProgressInfo
{
    public string wsid;
    public string name;
    public float progress;
    public string sign;
    public bool issceneload;
}

public class WsMp3File
{
    public string filePath;
    public bool loopBack;
    public bool replace;
    public int cycle;
    public int startPos;
}

public class WsBigScreen
{
    public bool enabled;
}

// What joining a room delivers: chdata is the room's saved key/values.
public class ConnectAvatars
{
    public Dictionary<string, string> chdata;
}

public class VRSaveRoomData
{
    public bool sall;
    public string key;
    public string value;
    public bool isclear;
}

/// <summary>
/// The cache service in mStaticThings.Awake uses this both ways. In a GetCache request, path is the
/// file's url; in the GetCacheFile reply, it is the local path. sign is the same in both, and its
/// md5 is passed to the cache lookup. isURLSign, hasPrefix and isKOD are copied from the request
/// into the reply.
/// </summary>
public class LocalCacheFile
{
    public string path;
    public bool isURLSign;
    public string sign;
    public bool hasPrefix;
    public bool isKOD;
}

/// <summary>
/// The entry type of mStaticThings.LastIDLinkChanelRoomList, pairing a room id with a voice id.
/// </summary>
public class VRRootChanelRoom
{
    public string roomid;
    public string voiceid;
}

public class VRVoiceInitConfig
{
    public string appid;
    public string appkey;
    public string userid;
    public string roomid;
}

// The local paths of files already loaded by the asset loader, by the md5 of their url.
public class VRLoadAssetsData
{
    public static Dictionary<string, string> CachedFileDic = new Dictionary<string, string>();
}

namespace GameDataManager
{
    public class LoadAssetsData
    {
        public static bool LoadFromeSDK;
    }
}
