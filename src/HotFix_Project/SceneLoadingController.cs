/*
 * Loads scenes at startup and whenever the server pushes a scene change, and runs a login path
 * driven by the device serial number on one device and app combination. At start it either loads
 * the default start scene or posts the device serial number to a web API. That reply supplies the
 * account, room and a scene bundle, which is downloaded through LocalFileCache and handed on as
 * message 709. The later login steps are chained through MessageDispatcher listeners, gated by the
 * isSNAPILogin, issended, isloaded and sendedadmin flags. Server scene changes pick the platform
 * build, skip duplicates, cancel any running download and start IE_GotoLoadingServerScene.
 */
using System;
using System.Collections;
using com.ootii.Messages;
using LitJson;
using MELTAVIA;
using MELTAVIA.Caches;
using MELTAVIA.Net;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using FrameWork;
using GameDataManager;

namespace HotFix_Project
{

    /// <summary>
    /// Hot-fix controller whose Awake registers the camera culling listeners and whose Start
    /// chooses the startup path and registers the login and scene-change listeners.
    /// </summary>
    public class SceneLoadingController : HFGenerateBase
    {

        GameObject PCUIObject;
        /// <summary>
        /// Id of the scene whose bundle is being downloaded; an empty string means no download is
        /// running. UpdateSceneNetwork uses it to skip repeats, and StopDownloadScene only acts
        /// while it is non-empty.
        /// </summary>
        string loadingSceneId = "";
        string nowloadingurl = "";
        /// <summary>
        /// Handle of the running IE_GotoLoadingServerScene coroutine, kept so StopDownloadScene can
        /// stop it.
        /// </summary>
        private Coroutine cacheDownloadCt;
        /// <summary>
        /// Request returned by LocalFileCache.GetLocalPath for the current server scene;
        /// StopDownloadScene cancels it.
        /// </summary>
        private WebRequest uwr;

        /// <summary>
        /// The temp* fields, nickname, aid and sex are filled from the serial-number API reply in
        /// PostUrl and read later by the login listeners.
        /// </summary>
        string tempname = "";

        string temppass = "";

        string tempadmin = "";

        string temproomid = "";

        string tempvoiceid = "";

        string nickname = "";

        /// <summary>
        /// Avatar id used if the reply never arrives; PostUrl overwrites it with the reply's
        /// avatarid.
        /// </summary>
        string aid = "01";
        /// <summary>
        /// One-shot flags: issended is set once LoginToRoom has been handled, isloaded once
        /// Login(false) has been called, and sendedadmin once the teacher code order has been
        /// committed.
        /// </summary>
        bool issended = false;
        bool isloaded = false;
        bool sendedadmin = false;
        int sex = 0;
        /// <summary>
        /// Set only after the serial-number scene download succeeds; every serial-number listener
        /// checks it first, so those listeners do nothing on the normal startup path.
        /// </summary>
        bool isSNAPILogin = false;
        /// <summary>
        /// Scene, media file, key and kind from the serial-number download, kept so UpdateLocalKOD
        /// and LoginToRoom can resend or re-apply them later.
        /// </summary>
        WsMediaFile nowkod = null;
        WsRemoteScene nowscene = null;
        int nowkind = 0;
        string nowkey = "";
        string nowurl = "";
        public override void Awake()
        {
            // Hides layers 0 and 5 on all cameras while a loading image shows. Layer 0 is hidden
            // only when avatars should not be visible during loading; layer 5 is hidden only when
            // the sender casts to true, as it does in IE_GotoLoadingServerScene.
            MessageDispatcher.AddListener(VrDispMessageType.LoadingSceneStartImage.ToString(), delegate (IMessage msg)
            {
                if (!mStaticThings.I.IsAvatarVisibleOnLoading)
                {
                    // Clearing bit n of cullingMask stops that camera from rendering layer n; 1 <<
                    // 0 is layer 0.
                    mStaticThings.I.Maincamera.GetComponent<Camera>().cullingMask &= ~(1 << 0);
                    mStaticThings.I.PCCamra.GetComponent<Camera>().cullingMask &= ~(1 << 0);
                    for (int i = 0; i < mStaticThings.I.VRCameras.Length; i++)
                    {
                        mStaticThings.I.VRCameras[i].cullingMask &= ~(1 << 0);
                    }
                }
                // msg.Sender must be a boxed bool here; the cast throws for any other sender type.
                if ((bool)msg.Sender)
                {
                    mStaticThings.I.Maincamera.GetComponent<Camera>().cullingMask &= ~(1 << 5);
                    mStaticThings.I.PCCamra.GetComponent<Camera>().cullingMask &= ~(1 << 5);
                    for (int i = 0; i < mStaticThings.I.VRCameras.Length; i++)
                    {
                        mStaticThings.I.VRCameras[i].cullingMask &= ~(1 << 5);
                    }
                }

            });

            // Undoes the start-image listener: it re-enables layers 0 and 5 on the main, PC and VR
            // cameras and clears the scene loader's loading flag. It turns both layers back on
            // even if only one was hidden.
            MessageDispatcher.AddListener(VrDispMessageType.LoadingSceneEndImage.ToString(), delegate (IMessage msg)
            {
                GameManager.Instance.sceneLoader.isSceneLoading = false;
                mStaticThings.I.Maincamera.GetComponent<Camera>().cullingMask |= 1 << 0;
                mStaticThings.I.Maincamera.GetComponent<Camera>().cullingMask |= 1 << 5;
                for (int i = 0; i < mStaticThings.I.VRCameras.Length; i++)
                {
                    mStaticThings.I.VRCameras[i].cullingMask |= 1 << 0;
                    mStaticThings.I.VRCameras[i].cullingMask |= 1 << 5;
                }
                mStaticThings.I.PCCamra.GetComponent<Camera>().cullingMask |= 1 << 0;
                mStaticThings.I.PCCamra.GetComponent<Camera>().cullingMask |= 1 << 5;
            });
        }
        public override void Start()
        {
            // Marks the update step as done before the version check runs.
            mStaticThings.I.IsUpdateDone = true;
            ChckAppUpdateController.I.CheckVersion();
            PCUIObject = GameObject.Find("PCUI_sys").transform.Find("LoginUICanvas").gameObject;
            // Only a PICO device with this app name takes the serial-number login path. For one
            // other app name neither path runs here, and all other builds load the default start
            // scene.
            if (VRPublishSettingController.I.PublishDeviceType == PublishVRDevice.PICO && VRSetVersionController.I.appnameset == "helloclass")
            {
                // UI stays disabled until VrHFConnectNewChanelOK or LoginToRoom turns it back on.
                SetUIEnabled(false);
                string sn = mStaticThings.I.DeviceSNnumber;
                // The request body is JSON built by string concatenation holding the serial
                // number, a version and the app name; PostUrl sends it and handles the reply.
                mStaticThings.I.StartCoroutine(PostUrl("https://vr-api.example/api/open/sn/getSnInfo", "{\"sn\":\"" + sn + "\",\"version\":\"1.7.7\",\"appname\":\"helloclass\"}"));
            }
            else if (VRSetVersionController.I.appnameset != "vallery")
            {
                LoadDefaltStartScene();
            }
            // Handled at most once, after a serial-number login. It re-enables the UI and hides
            // the system menu. When fewer than two avatars are present, it puts the downloaded
            // media file, with the remote scene URL, into the current scene and broadcasts
            // SceneInfoChange so others follow. The stored preference marks the start scene as
            // loaded by this path.
            MessageDispatcher.AddListener(VrDispMessageType.LoginToRoom.ToString(), delegate (IMessage msg)
            {
                if (isSNAPILogin && !issended)
                {
                    SetUIEnabled(true);

                    GUIManager.Instance.SystemMemuEnable(false, false);
                    if (mStaticThings.AllStaticAvatarList.Count < 2)
                    {
                        mStaticThings.I.mScene.kod = nowkod;
                        mStaticThings.I.mScene.kod.url = nowurl;
                        MessageDispatcher.SendMessage(this, WsMessageType.SceneInfoChange.ToString(), mStaticThings.I.mScene.kod, 0);
                    }
                    issended = true;
                    PlayerPrefs.SetString("DefaultLoadStartScene", "sceneload");
                }

            });


            // Re-sends the downloaded scene as message 709 when no kod is loaded or its fileMd5
            // differs from the stored one. It also broadcasts SceneInfoChange when this avatar
            // sorts first or is admin. nowkod must already be set, or the md5 comparison throws.
            MessageDispatcher.AddListener(VrDispMessageType.UpdateLocalKOD.ToString(), delegate (IMessage msg)
            {
                if (!mStaticThings.I.mScene.iskod || mStaticThings.I.mScene.kod.fileMd5 != nowkod.fileMd5)
                {
                    FiveParamMsg.AutoAllocate(709, nowscene, true, nowkod, nowkey, nowkind);
                    mStaticThings.I.IsSelfJoinScene = true;
                    LoadAssetsData.LoadFromeSDK = true;
                }
                if (mStaticThings.I.GetSortNumber(mStaticThings.I.mAvatarID) == 0 || mStaticThings.I.isAdmin)
                {
                    MessageDispatcher.SendMessage(this, WsMessageType.SceneInfoChange.ToString(), nowkod, 0);
                }
                GME.I.ReInitGME();
            });


            // After LoginToRoom has run, waits for an avatar list that contains this avatar, then
            // commits the teacher code order once. An empty or null teacher code is skipped, but
            // sendedadmin is still set.
            MessageDispatcher.AddListener(VrDispMessageType.AvatarListChange.ToString(), delegate (IMessage msg)
            {
                if (isSNAPILogin && !sendedadmin && issended)
                {
                    WsAvatarFrameList avatarlist = msg.Data as WsAvatarFrameList;
                    for (int i = 0; i < avatarlist.alist.Count; i++)
                    {
                        if (avatarlist.alist[i].id == mStaticThings.I.mAvatarID)
                        {
                            if (tempadmin != "" && tempadmin != null)
                            {
                                GameManager.Instance.orderController.DoCommitOrder(tempadmin);
                            }
                            sendedadmin = true;
                        }
                    }
                }
            });

            // When the room property is set during a serial-number login, copies the reply's
            // nickname, avatar id and gender into the shared state. It saves the avatar id per
            // avatar in PlayerPrefs and joins the room and voice channel from the reply.
            MessageDispatcher.AddListener(VrDispMessageType.HFAsyncPhotonSetRoomProperty.ToString(), delegate (IMessage msg)
            {
                if (isSNAPILogin)
                {
                    PlayerPrefs.SetString("UserStartAid" + mStaticThings.I.mAvatarID, aid);
                    mStaticThings.I.mNickName = nickname;
                    mStaticThings.I.aid = aid;
                    mStaticThings.I.startaid = aid;
                    mStaticThings.I.msex = sex;
                    GameManager.Instance.userLoginController.ConnectNewChanel(temproomid, tempvoiceid);
                }
            });

            MessageDispatcher.AddListener(VrDispMessageType.VrHFConnectNewChanelOK.ToString(), delegate (IMessage msg)
            {
                SetUIEnabled(true);

            });

            // Second listener for the end-image message, alongside the one in Awake. It starts
            // Login(false) once for the serial-number path and always clears loadingSceneId so a
            // later change to the same scene is not skipped.
            MessageDispatcher.AddListener(VrDispMessageType.LoadingSceneEndImage.ToString(), delegate (IMessage msg)
            {
                if (!isloaded && isSNAPILogin)
                {
                    GameManager.Instance.userLoginController.Login(false);
                    isloaded = true;
                }
                loadingSceneId = "";
            });

            // When the data is "psn", shows the device serial number in the info log for 10
            // seconds.
            MessageDispatcher.AddListener(VrDispMessageType.SetUncontrollableOnline.ToString(), delegate (IMessage msg)
            {
                if (msg.Data.ToString() == "psn")

                {
                    GameManager.Instance.infoController.InfoLog("SN  :  " + mStaticThings.I.DeviceSNnumber, InfoColor.cyan, 10f);
                }
            });

            // Handles a server scene record in JSON. Sender is a bool flag passed to the coroutine
            // as update; when true, the bundle is only downloaded and cached, not loaded. The
            // record's vr_scenes_urls field is itself a JSON string listing one build per
            // platform.
            MessageDispatcher.AddListener(VrDispMessageType.UpdateSceneNetwork.ToString(), delegate (IMessage msg)
            {
                JsonData jmsg = msg.Data as JsonData;
                string nsceneid = jmsg["vr_scenes_id"].ToString();
                bool inserver = (bool)msg.Sender;

                string nsceneln = jmsg["vr_scenes_name"].ToString();
                string nsceneicon = jmsg["vr_scenes_loadicon"].ToString();

                // Uses the load icon when it is an http(s) URL, otherwise falls back to the normal
                // icon field.
                string nsceneisc = nsceneicon.StartsWith("http") ? nsceneicon : jmsg["vr_scenes_icon"].ToString();

                string nsceneurl = "";
                string nsceneversion = "";

                string scrypt = jmsg["vr_scenes_crypt"].ToString();

                string platform = jmsg["vr_scenes_urls"].ToString();

                // int.Parse throws on a non-numeric ckind, which aborts the handler.
                int ckind = int.Parse(jmsg["vr_scenes_ckind"].ToString());

                string scenesign = "";

                // Maps the one-letter scene prefix to the platform type name used in the URL list;
                // for example, prefix "w" selects the entry whose type is "windows".
                if (mStaticThings.I.now_ScenePrefix == "a")
                {
                    scenesign = "android";

                }
                else if (mStaticThings.I.now_ScenePrefix == "w")
                {
                    scenesign = "windows";
                }
                else if (mStaticThings.I.now_ScenePrefix == "i")
                {
                    scenesign = "ios";
                }
                else if (mStaticThings.I.now_ScenePrefix == "m")
                {
                    scenesign = "macos";
                }
                else if (mStaticThings.I.now_ScenePrefix == "b")
                {
                    scenesign = "android_typeb";
                }
                // If several entries share the type, the last one wins; if none match, the version
                // stays empty.
                foreach (JsonData ja in JsonMapper.ToObject(platform))
                {
                    if (ja["type"].ToString() == scenesign)
                    {
                        nsceneversion = ja["version"].ToString();
                        nsceneurl = ja["fileUrl"].ToString();
                    }
                }
                // No build for this platform: logs a failure for 3 seconds and ignores the change.
                if (nsceneversion == "")
                {
                    GameManager.Instance.infoController.InfoLog("Load Scene Type  " + scenesign + " Faild", InfoColor.red, 3f);
                    return;
                }

                // The same scene id at the same version is already loaded, so nothing is done.
                if (mStaticThings.I.mScene.scene == nsceneid && mStaticThings.I.mScene.version == nsceneversion)
                {
                    return;
                }
                // This scene id is already downloading; a repeated push must not restart it.
                if (loadingSceneId == nsceneid)
                {
                    return;
                }
                WsRemoteScene scene = new WsRemoteScene
                {
                    id = nsceneid,
                    name = nsceneln,
                    path = "",
                    version = nsceneversion,
                    intro = "",
                    icon = nsceneisc,
                    bundle = ""
                };
                // When online and alone in the room, this client also broadcasts the change as a
                // remote, non-kod scene so the server records it.
                if (GameDataManager.socketIOData.isonline && mStaticThings.AllStaticAvatarsDic.Count == 1)
                {
                    WsSceneInfo sceneInfo = new WsSceneInfo();

                    sceneInfo.id = mStaticThings.I.mAvatarID;
                    sceneInfo.scene = nsceneid;


                    sceneInfo.name = nsceneln;
                    sceneInfo.version = nsceneversion;
                    sceneInfo.isremote = true;
                    sceneInfo.isupdate = false;
                    sceneInfo.iskod = false;
                    sceneInfo.ckind = ckind;
                    sceneInfo.cryptAPI = scrypt;
                    MessageDispatcher.SendMessage(this, WsMessageType.SceneChange.ToString(), sceneInfo, 0);
                }
                // In both reachable branches, any running download is stopped and a new one
                // started, keeping its handle for later cancellation.
                if (loadingSceneId != "")
                {

                    if (scene.id != loadingSceneId)
                    {
                        StopDownloadScene();
                        cacheDownloadCt = BaseMono.StartCoroutine(IE_GotoLoadingServerScene(scene, nsceneurl, nsceneversion, scrypt, ckind, inserver, nsceneln));
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    StopDownloadScene();
                    cacheDownloadCt = BaseMono.StartCoroutine(IE_GotoLoadingServerScene(scene, nsceneurl, nsceneversion, scrypt, ckind, inserver, nsceneln));
                }
            });
        }
        /// <summary>
        /// Cancels the in-flight scene download, but only while loadingSceneId is set. The finally
        /// block clears the id even if Cancel throws, so the next scene change is never blocked by
        /// a stale id.
        /// </summary>
        void StopDownloadScene()
        {
            if (loadingSceneId != "")
            {
                if (cacheDownloadCt != null)
                {
                    BaseMono.StopCoroutine(cacheDownloadCt);
                    cacheDownloadCt = null;
                }
                try
                {
                    if (uwr != null)
                    {
                        uwr.Cancel();
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError(ILGameObjectTool.ExtractAllStackTrace(e, null, 1));
                }
                finally
                {
                    loadingSceneId = "";
                }
            }
        }
        /// <summary>
        /// Adds the Loading scene on top of the current scenes; used by the serial-number path
        /// before its download starts.
        /// </summary>
        IEnumerator IE_GotoLoadingScene()
        {
            AsyncOperation finishcoon = SceneManager.LoadSceneAsync("Loading", LoadSceneMode.Additive);
            yield return finishcoon;

        }
        /// <summary>
        /// Downloads a server scene bundle and, unless update is true, shows the Loading scene and
        /// then loads the bundle. The order matters: the previous scene is unloaded and Loading
        /// added before the start-image message, so the camera listeners act on the loading view.
        /// </summary>
        IEnumerator IE_GotoLoadingServerScene(WsRemoteScene rscene, string url, string sign, string crypt, int ckind, bool update, string mname)
        {

            if (!update)
            {
                // Set only on a full load, so UpdateSceneNetwork can skip repeats of this id.
                loadingSceneId = rscene.id;
                if (rscene.icon != null)
                {
                    mStaticThings.I.nowSceneLoadIcon = rscene.icon;
                }
                if (rscene.name != null)
                {
                    mStaticThings.I.nowSceneLoadName = rscene.name;
                }
                // Unloads the active scene unless it is already Loading or is the persistent Start
                // scene.
                if (SceneManager.GetActiveScene().name != "Loading")
                {

                    if (SceneManager.GetActiveScene().name != "Start")
                    {
                        AsyncOperation finishcoon = SceneManager.UnloadSceneAsync(SceneManager.GetSceneByName(SceneManager.GetActiveScene().name));
                        yield return finishcoon;

                    }
                }

                // Waits a frame so the active scene has changed before it is checked again.
                yield return new WaitForEndOfFrame();
                if (SceneManager.GetActiveScene().name != "Loading")
                {
                    AsyncOperation finishcoon = SceneManager.LoadSceneAsync("Loading", LoadSceneMode.Additive);
                    yield return finishcoon;

                }
                else
                {
                    // Loading is already active, so its progress controller is reset instead of
                    // loading a second copy.
                    if (UnityEngine.Object.FindObjectOfType<VRSceneLoadingProgressController>())
                    {
                        VRSceneLoadingProgressController progress = UnityEngine.Object.FindObjectOfType<VRSceneLoadingProgressController>();
                        if (progress != null)
                        {
                            progress.Reinit();
                        }
                    }
                }

                // Sender true makes the start-image listener also hide layer 5.
                MessageDispatcher.SendMessage(true, VrDispMessageType.LoadingSceneStartImage.ToString(), rscene, 0);
            }
            nowloadingurl = url;
            // Waits a frame after the start image before requesting the bundle.
            yield return new WaitForEndOfFrame();

            if (nowloadingurl != "")
            {
                MessageDispatcher.SendMessage((object)url, VrDispMessageType.GetRemoteSceneBundle.ToString(), false, 0);
            }
            // The scene version is passed as both cache signatures, so a new version misses the
            // cache. The first delegate runs on completion, the second on each progress step.
            uwr = LocalFileCache.GetLocalPath(url, sign, sign, delegate (WebResponse ares)
            {
                // Tells the loading UI this scene's progress is done and clears the download
                // state, whether the request succeeded or failed.
                MessageDispatcher.SendMessage(this, VrDispMessageType.UnLoadLoadingProgressValue.ToString() + rscene.id, rscene, 0);
                rscene.localpath = ares.localpath;
                nowloadingurl = "";
                loadingSceneId = "";
                if (ares.Error == null)
                {
                    if (!update)
                    {
                        // The bundle is cached locally, so it is loaded from disk with the scene's
                        // crypt value and ckind.
                        GameManager.Instance.sceneAssetManager.LoadLoacalScene(rscene, false, null, crypt, ckind, true);
                        return;
                    }
                    GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("LoadAssetBundles", "VRLoadAssetsController_6"), mname), InfoColor.cyan, 3f);
                    return;
                }
                if (!update)
                {
                    // A failed full load is reported under the literal message name
                    // VRLoadSceneFaild; failed update-only downloads are reported nowhere.
                    MessageDispatcher.SendMessage(this, "VRLoadSceneFaild", rscene, 0);
                }
            }, delegate (WebResponse pres)
            {
                // Progress is sent per scene id and broadcast over the socket at full scale.
                MessageDispatcher.SendMessage(this, VrDispMessageType.UpdateLoadingProgressValue.ToString() + rscene.id, pres.DownloadProgress, 0);
                WsProgressInfo myp11 = new WsProgressInfo
                {
                    wsid = mStaticThings.I.mAvatarID,
                    name = rscene.name,
                    progress = pres.DownloadProgress,
                    sign = rscene.id,
                    issceneload = true
                };
                MessageDispatcher.SendMessage(null, WsMessageType.DownloadFileProgress.ToString(), myp11, 0f);
                WsProgressInfo myp1 = new WsProgressInfo
                {
                    wsid = mStaticThings.I.mAvatarID,
                    name = rscene.name,
                    progress = !update ? pres.DownloadProgress * 0.4f : pres.DownloadProgress,
                    sign = rscene.id,
                    issceneload = true
                };
                MessageDispatcher.SendMessage(this, VrDispMessageType.SceneLoadingProgress.ToString(), myp1, 0f);
                GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("LoadAssetBundles", "VRLoadAssetsController_5"), rscene.name) + (pres.DownloadProgress * 100f).ToString("F0") + "%", InfoColor.cyan, 1f);
            }, true, false, false, true, 0);
        }


        void SetUIEnabled(bool en)
        {
            GUIManager.Instance.SetUIEnable(en);
        }


        /// <summary>
        /// Fallback used whenever the serial-number path fails. It enables the UI, loads the start
        /// scene and resets the DefaultLoadStartScene preference that LoginToRoom sets.
        /// </summary>
        void LoadDefaltStartScene()
        {
            SetUIEnabled(true);
            GameManager.Instance.sceneLoader.LoadStartScene();
            PlayerPrefs.SetString("DefaultLoadStartScene", "");
        }
        /// <summary>
        /// Posts JSON to the serial-number API and, on status 0, downloads the scene and stores the
        /// account data. A network error, a non-zero status or any exception while parsing or
        /// reading the reply falls back to the default start scene.
        /// </summary>
        IEnumerator PostUrl(string url, string postData)
        {
            UnityWebRequest webRequest = new UnityWebRequest(url, "POST");
            byte[] body = System.Text.Encoding.UTF8.GetBytes(postData);
            webRequest.uploadHandler = new UploadHandlerRaw(body);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");
            yield return webRequest.SendWebRequest();
            if (webRequest.isNetworkError)
            {
                LoadDefaltStartScene();
                Debug.LogError(webRequest.error);
                // The else branch disposes through its finally; this branch has no finally, so it
                // disposes here.
                webRequest.Dispose();
            }
            else
            {
                try
                {
                    SNAllData data = JsonMapper.ToObject<SNAllData>(webRequest.downloadHandler.text);
                    if (data.status == 0)
                    {
                        string remoteurl = data.data.scene.url;
                        // Splits the URL at its last '/' and replaces the file name's first
                        // character with this platform's prefix. For example, prefix "a" with
                        // ".../x/wRoom" gives ".../x/aRoom". A URL without '/' yields the whole
                        // string as the file name and an empty path.
                        string fileName = remoteurl.Substring(remoteurl.LastIndexOf('/') + 1);
                        string userpath = remoteurl.Substring(0, remoteurl.LastIndexOf('/') + 1);
                        string scenename = mStaticThings.I.now_ScenePrefix + fileName.Substring(1, fileName.Length - 1);
                        string scenePath = userpath + scenename;
                        // The md5 serves as the cache signature and also fills several version
                        // fields of the scene built below.
                        string md5sign = data.data.scene.md5;
                        string scneicon = data.data.scene.iconwait;
                        tempname = data.data.user.username;
                        temppass = data.data.user.password;
                        tempadmin = data.data.user.teachercode;
                        nickname = data.data.user.nickname;
                        temproomid = data.data.user.roomid;
                        tempvoiceid = data.data.user.voiceid;
                        aid = data.data.user.avatarid;
                        sex = data.data.user.gender;


                        nowurl = scenePath;
                        int ecryption = data.data.scene.encryption;
                        string key = data.data.scene.key;
                        mStaticThings.I.nowSceneLoadIcon = scneicon;
                        mStaticThings.I.nowSceneLoadName = "";
                        // Shows the Loading scene while the bundle downloads.
                        mStaticThings.I.StartCoroutine(IE_GotoLoadingScene());
                        LocalFileCache.GetLocalPath(scenePath, md5sign, md5sign, delegate (WebResponse res)
                        {
                            // Download failure: enables the UI and loads the start scene directly,
                            // without resetting the stored preference.
                            if (res.Error != null)
                            {
                                SetUIEnabled(true);
                                GameManager.Instance.sceneLoader.LoadStartScene();
                                return;
                            }
                            WsRemoteScene scene = new WsRemoteScene
                            {
                                id = remoteurl.Substring(remoteurl.LastIndexOf('/') + 1),
                                name = "",
                                path = res.localpath,
                                version = md5sign,
                                intro = md5sign,
                                icon = scneicon,
                                bundle = md5sign,
                                localpath = res.localpath
                            };
                            WsMediaFile wsMediaFile = new WsMediaFile
                            {
                                roomurl = mStaticThings.I.nowRoomServerUrl,
                                preurl = mStaticThings.I.ThisKODfileUrl,
                                url = res.localpath,
                                name = remoteurl.Substring(remoteurl.LastIndexOf('/') + 1),
                                size = "11111",
                                ext = remoteurl.Substring(remoteurl.LastIndexOf('.') + 1),
                                mtime = md5sign,
                                isupdate = false,
                                fileMd5 = md5sign,
                            };
                            // Stored so UpdateLocalKOD can resend the same scene and LoginToRoom
                            // can publish it.
                            nowkod = wsMediaFile;
                            nowscene = scene;
                            nowkey = key;
                            nowkind = ecryption;
                            // Clears the room's linked scene so it does not override the one just
                            // downloaded.
                            mStaticThings.I.nowRoomLinkScene.id = "";
                            mStaticThings.I.nowRoomLinkScene.scene = "";
                            mStaticThings.I.nowRoomLinkScene.name = "";
                            mStaticThings.I.IsSelfJoinScene = true;
                            // Marks the download phase as done by setting progress to exactly 0.4.
                            WsProgressInfo myp1 = new WsProgressInfo
                            {
                                wsid = mStaticThings.I.mAvatarID,
                                name = "",
                                progress = 0.4f,
                                sign = "",
                                issceneload = true
                            };
                            MessageDispatcher.SendMessage(this, VrDispMessageType.SceneLoadingProgress.ToString(), myp1, 0f);
                            // Message 709 carries the scene, the media file, the key and the
                            // encryption kind on to the scene loader.
                            FiveParamMsg.AutoAllocate(709, scene, true, wsMediaFile, key, ecryption);
                            // From here on the serial-number listeners act, and the login
                            // controller uses the reply's credentials.
                            isSNAPILogin = true;
                            GameManager.Instance.userLoginController.now_pass = temppass;
                            GameManager.Instance.userLoginController.now_phone = tempname;
                            return;
                        }, delegate (WebResponse res)
                        {
                            WsProgressInfo myp1 = new WsProgressInfo
                            {
                                wsid = mStaticThings.I.mAvatarID,
                                name = "",
                                progress = res.DownloadProgress * 0.4f,
                                sign = "",
                                issceneload = true
                            };
                            MessageDispatcher.SendMessage(this, VrDispMessageType.SceneLoadingProgress.ToString(), myp1, 0f);
                            return;

                        }, false, false, false, false, 0);
                        // Ends the coroutine on success; the finally block still runs and disposes
                        // the request.
                        yield break;
                    }
                    LoadDefaltStartScene();
                }
                catch
                {
                    LoadDefaltStartScene();
                }
                finally
                {
                    webRequest.Dispose();
                }



            }
        }
    }

    /// <summary>
    /// Shape of the serial-number API reply, filled by JsonMapper, so field names must match the
    /// JSON keys. A status of 0 is treated as success.
    /// </summary>
    public class SNAllData
    {

        /// <summary>
        /// Only 0 starts the scene download; any other value falls back to the default start scene.
        /// </summary>
        public int status;

        public string info;

        public SNData data;

    }

    public class SNData
    {
        public SNScene scene;
        public SNUser user;
    }

    public class SNScene
    {
        /// <summary>
        /// Bundle URL whose file name's first character is replaced by the platform prefix before
        /// download.
        /// </summary>
        public string url;

        /// <summary>
        /// Passed with key as the last arguments of message 709 and stored for UpdateLocalKOD.
        /// </summary>
        public int encryption;

        public string iconwait;

        public string key;

        /// <summary>
        /// Serves as the cache signature and as the version, intro and bundle of the downloaded
        /// scene.
        /// </summary>
        public string md5;
    }

    /// <summary>
    /// Account data copied into the controller's fields and later into the login controller and
    /// shared state.
    /// </summary>
    public class SNUser
    {
        public int gender;

        public string roomid;

        public string password;

        public string voiceid;

        public string avatarid;

        public string nickname;

        /// <summary>
        /// Committed as an order once this avatar appears in the avatar list; empty or null skips
        /// the order.
        /// </summary>
        public string teachercode;

        public string username;
    }


}
