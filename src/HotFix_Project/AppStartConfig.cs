/*
 * Boots the hot-fix side of the app and wires how it behaves at runtime. Init runs first: it
 * stores the static instance, destroys the VR rigs of devices not in use and fills empty
 * hand-model slots with a hidden placeholder. Start then applies avatar, loading and sleep
 * settings and registers MessageDispatcher listeners for room connection, scene loading, voice and
 * big-screen messages. Those listeners share the screen and scene flags held in fields here, so
 * one message often prepares state that another reads later. Update polls the voice controllers
 * each frame, and JoinRoomByExid joins Agora sub-channels with tokens cached per channel or
 * fetched over HTTP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.ootii.Messages;
using FrameWork;
using LitJson;
using ProtoBuf;
using MELTAVIA.Caches;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;



namespace HotFix_Project
{
    public class AppStartConfig : HFGenerateBase
    {
        /// <summary>
        /// Whiteboard screen object, taken in Start from ExtralDatas slot 7, so it stays null until
        /// Start has run.
        /// </summary>
        public GameObject ScreenWhiteBoad;

        /// <summary>
        /// Backing field for mRtcEngine; assign through the property so the PC screen-share
        /// controller receives the same engine.
        /// </summary>
        private agora_gaming_rtc.IRtcEngine agoraEngineIns;   //Agora 引擎实例....

        public agora_gaming_rtc.IRtcEngine mRtcEngine       //Agora 引擎实例....
        {
            set
            {
                // On PC the capture manager is cleared before the engine is passed on to the share
                // controller; assigning null, as OnApplicationQuit does, passes null on as well.
                agoraEngineIns = value;
                if (AgoraSharePCScreenController.IsApplicationRunInPC()) { AgoraScreenShareControllerForPC.Instance.screenCaptureMgr = null; }
                AgoraScreenShareControllerForPC.Instance.AgoraEngine = value;
            }
            get { return agoraEngineIns; }
        }

        //app启动入口  只能启动一次   改场景不会再调用
        string chanel;
        string screenid;
        string appid;
        string token;
        /// <summary>
        /// Toggled by the gcon and gcoff serial orders; while true, Update shows a memory readout.
        /// </summary>
        bool isgcon;
        /// <summary>
        /// Set by the VrScenePrefabLoadEnd listener when room data carries a BigScreenIsShow value;
        /// the SceneAssetLoadEnd listener reads it to decide whether to reapply isNowScreenEnabled.
        /// </summary>
        bool IsNowSceneHasSeeting;
        /// <summary>
        /// Desired big-screen visibility, written by the VrScenePrefabLoadEnd and
        /// WsSendAllSelfInRoom listeners and applied after a short delay by IEWaitSetScreenEnabled.
        /// </summary>
        bool isNowScreenEnabled;
        int scrennvol = 90;
        /// <summary>
        /// Scene id captured in VrReConnectWSRoom before the new channel connects;
        /// SendNewAvatarSelfToServer compares it with the linked scene to start voice at once when
        /// the scene stays the same.
        /// </summary>
        string lastsceneid = "";

        static AppStartConfig instance;
        public static AppStartConfig I {
            get
            {
                return instance;
            }
        }

        
        /// <summary>
        /// Removes the VR rigs of devices this build does not drive, frees their assets, then
        /// patches the hand-model slots in VRTipController.
        /// </summary>
        public override void Init()
        {
            instance = this;
            //cear vr actor
            if (VRPublishSettingController.I.PublishDeviceType != PublishVRDevice.UnityDevice)
            {
                for (int i = 0; i < CommonVRActorController.I.actors.Count; i++)
                {
                    if (CommonVRActorController.I.nowDevice.name != CommonVRActorController.I.actors[i].name)
                    {
                        if (CommonVRActorController.I.actors[i].actor != null && CommonVRActorController.I.actors[i].actor.MainVRROOT != null)
                        {
                            GameObject.Destroy(CommonVRActorController.I.actors[i].actor.MainVRROOT.gameObject);
                        }
                    }
                }
            }
            else
            {
                // In Unity-device builds, both the HTC VIVE and LiteFreeDragon rigs are kept,
                // whatever nowDevice is.
                for (int i = 0; i < CommonVRActorController.I.actors.Count; i++)
                {
                    if (CommonVRActorController.I.actors[i].name != CustomVRDevice.HTCVIVE
                        && CommonVRActorController.I.actors[i].name != CustomVRDevice.LiteFreeDragon)
                    {
                        if (CommonVRActorController.I.actors[i].actor != null && CommonVRActorController.I.actors[i].actor.MainVRROOT != null)
                        {
                            GameObject.Destroy(CommonVRActorController.I.actors[i].actor.MainVRROOT.gameObject);
                        }
                    }
                }
            }
            // Asks Unity to free assets no longer referenced, such as those of the rigs destroyed
            // above.
            Resources.UnloadUnusedAssets();

            CleanVRTipController();
        }

        /// <summary>
        /// Fills every null hand-model slot in VRTipController with one hidden placeholder, so the
        /// arrays hold no null entries. Each call creates a new placeholder, so running it from
        /// both Init and the Start timer leaves two of them under VRTipController.
        /// </summary>
        void CleanVRTipController()
        {
            GameObject placeholder = new GameObject("ctl");
            placeholder.transform.parent = VRTipController.I.transform;
            placeholder.SetActive(false);
            // The placeholder is inactive and moved far below the scene, so it is never seen.
            placeholder.transform.position = new Vector3(0, -1000, 0);
            for (int i = 0; i < VRTipController.I.leftHandModel.Length; i++)
            {
                if (VRTipController.I.leftHandModel[i] == null)
                {
                    VRTipController.I.leftHandModel[i] = placeholder;
                }
            }
            for (int i = 0; i < VRTipController.I.rightHandModel.Length; i++)
            {
                if (VRTipController.I.rightHandModel[i] == null)
                {
                    VRTipController.I.rightHandModel[i] = placeholder;
                }
            }

            // Requires actors to have at least two entries. When actor 1 has no root, the
            // placeholder stands in and its new CharacterController is handed to the teleporter
            // controller.
            if (CommonVRActorController.I.actors[1].actor.MainVRROOT == null)
            {
                CommonVRActorController.I.actors[1].actor.MainVRROOT = placeholder.transform;
                GameManager.Instance.playceporterController.cc = placeholder.AddComponent<CharacterController>();

            }
        }

        /// <summary>
        /// Replaces the current scene with Loading. The room-entry listeners start it after
        /// clearing the load icon and name.
        /// </summary>
        IEnumerator IE_GotoLoadingScene()
        {
            yield return SceneManager.LoadSceneAsync("Loading");
        }



        //WS 提示断开连接
        void GMEdisconnected(IMessage msg)
        {
            // The offline warning shows only when the mic button is enabled and the socket is
            // offline. The kick-out notice is independent and clears its trigger, so it shows once
            // per kick.
            if (!GUIManager.Instance.bDisableMicBtn && !GameDataManager.socketIOData.isonline)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "LoginUIController_5"), InfoColor.yellow, 2f);
            }
            if (GameManager.Instance.userLoginController.kickouttrigger)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "LoginUIController_6"), InfoColor.red, 4f);
                GameManager.Instance.userLoginController.kickouttrigger = false;
            }
        }

        //连接声音服务器  弹出连接声音服务器提示
        void GMEconnected(IMessage msg)
        {
            // With the mic button disabled, no voice notice is shown. Otherwise the text depends
            // on whether a sub-room id is set and whether 3D sound equals 1, which gives four
            // possible messages.
            if (GUIManager.Instance.bDisableMicBtn)
            {
                return;
            }
            if (mStaticThings.I.nowRoomGMEroomExID == "")
            {
                if (mStaticThings.I.nowRoomEnable3dSound != 1)
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "LoginUIController_4"), InfoColor.blue, 2f);
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_8"), InfoColor.blue, 2f);
                }
            }
            else
            {
                if (mStaticThings.I.nowRoomEnable3dSound != 1)
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_6"), InfoColor.blue, 2f);
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_7"), InfoColor.blue, 2f);
                }
            }

        }


        void SetAvatarSetting()
        {
            // Fixed tuning for avatar sync and input: send intervals, avatar manager timers and
            // mount wait, plus FixedUpdate handling for the jump button and every on-screen
            // joystick.
            GameManager.Instance.ovrAvatarWSSender.nowframesend = 5f;
            GameManager.Instance.ovrAvatarWSSender.nowphoneframesend = 5f;
            GameManager.Instance.ovrAvatarWSSender.phoneframe = 100;
            GameManager.Instance.ovrAvatarWSSender.drawframe = 2.5f;
            CommonVREventController.I.IsmountEnabled = true; //控制骑行
            GameManager.Instance.userLoginController.moutwaittime = 200000;

            GameManager.Instance.sendavatarWaitTime = 2f;
            GameManager.Instance.avatarManager.SetAvatarManagerTimer(5, 60);

            SelfEyeCameraController.I.jumpmanager.GetComponent<ETCButton>().useFixedUpdate = true;
            ETCJoystick[] etcjoy = SelfEyeCameraController.I.ScreenGamepad.GetComponentsInChildren<ETCJoystick>();
            foreach (ETCJoystick e in etcjoy)
            {
                e.useFixedUpdate = true;
            }
        }

        void SetSceneLoadingSetting()
        {
            // The VrReConnectWSRoom listener sets this back to true when it switches channel.
            GameManager.Instance.sceneLoader.isLinkedSceneCheckFirst = false; //开启场景预加载

        }

        void SetSseepTimeOutNeverSleep()
        {
            // The final value is NeverSleep. Listeners reapply it after scene and avatar loads,
            // and the WS-room exception handler switches back to the system setting.
            Screen.sleepTimeout = 0;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
        void SetSleepTimeOutsystem()
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }

        void SetDefaultScreenTexture()
        {
            // Hides the big screen and drops its texture reference; used when leaving a room after
            // a connection failure.
            GameManager.Instance.bigScreenController.ScreenRoot.SetActive(false);
            GameManager.Instance.bigScreenController.screenimg.texture = null;
        }

        /// <summary>
        /// Applies fixed settings and logging first, then registers every message listener this
        /// class reacts to.
        /// </summary>
        public override void Start()
        {
            // settings
            SetAvatarSetting();
            SetSceneLoadingSetting();
            SetSseepTimeOutNeverSleep();

            // Any app name containing test, for example one ending in _test, gets the development
            // log handler.
            bool isDev = false;
            if (VRSetVersionController.I.appnameset.Contains("test"))
            {
                isDev = true;
            }
            GeneralTools.SetUnityLogHandler(new LogHandler(isDev));

            // Mobile devices that are not VR drop to quality level 1.
            if (mStaticThings.I.ismobile && !mStaticThings.I.isVRApp)
            {
                GameManager.Instance.qualitySettingController.SetQuality(1);
            }

            // Repeats the placeholder fill after a timerManager delay of 1000, catching hand slots
            // that were still empty during Init.
            GameManager.Instance.timerManager.doOnce(1000, CleanVRTipController);





            Application.runInBackground = true;

            //修改视频播放地址
            MessageDispatcher.AddListener(VrDispMessageType.VrUrlChange.ToString(), delegate (IMessage msg)
            {
                // The Contains check keeps the parameter from being appended twice; for example,
                // urltokenfix gains &prefix=w only on the first change.
                if (!mStaticThings.urltokenfix.Contains("prefix"))
                {
                    mStaticThings.urltokenfix += "&prefix=" + mStaticThings.I.now_ScenePrefix;
                }
            });

            MessageDispatcher.AddListener(VrDispMessageType.VrSerialOrder.ToString(), delegate (IMessage msg)
            {
                // Data must be a string command; commands that match no branch are ignored.
                string ordertype = (string)msg.Data;


                if (ordertype == "gcon")
                {
                    isgcon = true;
                }
                else if (ordertype == "gcoff")
                {
                    isgcon = false;
                }
                else if (ordertype == "logout")
                {
                    GUIManager.Instance.ExitRoom(true);
                    GameManager.Instance.avatarManager.ClearAvatars();
                }
                else if (ordertype == "fullscreenon")
                {
                    if (!mStaticThings.I.ismobile)
                    {
                        // Walks two parents up from the camera to find the PC full-screen
                        // controller; mobile builds skip this.
                        SelfEyeCameraController.I.transform.parent.parent.Find("PC/FullScreenController").GetComponent<PCFullScreenController>().ToFullScreen();
                    }
                }
                else if (ordertype == "fullscreenoff")
                {
                    if (!mStaticThings.I.ismobile)
                    {
                        SelfEyeCameraController.I.transform.parent.parent.Find("PC/FullScreenController").GetComponent<PCFullScreenController>().ToWindowScreen();
                    }
                }
            });

            MessageDispatcher.AddListener(VrDispMessageType.VrGMEconnected.ToString(), GMEconnected, true);
            MessageDispatcher.AddListener(VrDispMessageType.VrGMEdisconnected.ToString(), GMEdisconnected, true);

            //avatar加载失败
            MessageDispatcher.AddListener("AvatarLoadFaild", delegate (IMessage msg)
            {
                // For a failed avatar, the mesh is destroyed and its cached file deleted, so the
                // cache no longer holds that avatar id.
                GameObject avatarObject = msg.Data as GameObject;
                if (avatarObject != null && avatarObject.GetComponent<CustomAvatarDriver>())
                {
                    string aid = avatarObject.GetComponent<CustomAvatarDriver>().GetAvatarAid();
                    MessageDispatcher.SendMessage(avatarObject.GetComponent<CustomAvatarDriver>(), "DestroyAvatarMesh", avatarObject, 0);
                    LocalFileCache.DeleteAvatar(aid);
                }
            });


            //babel拖动
            GameManager.Instance.bigScreenController.GetComponent<Collider>().enabled = false;

            // The big-screen collider follows the message's bool. It starts disabled above and is
            // disabled again when a room connection fails.
            MessageDispatcher.AddListener(VrDispMessageType.VrBigScreenCollider.ToString(), delegate (IMessage msg)
            {
                if ((bool)msg.Data)
                {
                    GameManager.Instance.bigScreenController.GetComponent<Collider>().enabled = true;
                }
                else
                {
                    GameManager.Instance.bigScreenController.GetComponent<Collider>().enabled = false;
                }
            });

            if (mStaticThings.I.ismobile && !mStaticThings.I.isVRApp)
            {
                // On mobile builds that are not VR, the curved big-screen canvas neither takes
                // input nor blocks raycasts.
                GameManager.Instance.bigScreenController.BigscreenCanvas.GetComponent<CurvedUI.CurvedUISettings>().Interactable = false;
                GameManager.Instance.bigScreenController.BigscreenCanvas.GetComponent<CurvedUI.CurvedUISettings>().BlocksRaycasts = false;
            }
            //LoadSceneFaild
            MessageDispatcher.AddListener(VrDispMessageType.VrConnectWSRoomException.ToString(), delegate (IMessage msg)
            {
                // Room connection failure locks scene loading, clears avatars, disconnects without
                // a notice, stops scene download and loading, and saves the player position. It
                // then returns to the start scene and restores mic, sleep, teleport, screen and
                // send rate to their out-of-room state.
                CommonVREventController.I.nowpose = 2002;
                DllMain.LoadsceneLocked = true;
                //断开连接
                GameManager.Instance.avatarManager.ClearAvatars();
                //显示断开连接
                GameManager.Instance.userLoginController.DisConnectWSRoom(false); //false 不show提示
                GameManager.Instance.sceneAssetManager.StopDownloadScene();
                GameManager.Instance.sceneAssetManager.StopLoading();
                MessageDispatcher.SendMessage("", VrDispMessageType.VrSavePlayerPosition.ToString(), true, 0);

                //goto start scene
                GameManager.Instance.sceneLoader.LoadStartScene();

                GameManager.Instance.bigScreenController.GetComponent<Collider>().enabled = false;

                GameManager.Instance.GMEController.SetMICEnabled(true);
                SetSleepTimeOutsystem();
                GameManager.Instance.playceporterController.EnablePlacePort(true);
                SetDefaultScreenTexture();
                GameManager.Instance.ovrAvatarWSSender.SetBackFrameSend();
            });


            MessageDispatcher.AddListener("VRLoadSceneFaild", delegate (IMessage msg)
            {
                CommonVREventController.I.nowpose = 2002;
                // Failures while online leave the room; failures while offline reload the start
                // scene.
                if (GameDataManager.socketIOData.isonline) { 
                GUIManager.Instance.ExitRoom(true);
                GameManager.Instance.avatarManager.ClearAvatars();
            }
                else { GameManager.Instance.sceneLoader.LoadStartScene(); }
            });

            //SceneAssetLoadEnd
            MessageDispatcher.AddListener("SceneAssetLoadEnd", delegate (IMessage msg)
            {
                Debug.Log("SceneAssetLoadEnd, " + GameManager.Instance.ConnectSpaceVoice.ToString() + ", scene:" + mStaticThings.I.nowRoomLinkScene.scene + " ,auth:" + GameManager.Instance.isAuthFaild);
                // Voice starts only when space voice is on, auth succeeded and the server is not
                // 127.0.0.1. With a linked scene, voice starts after a delay of 400. Without one,
                // any sub-room id is cleared and the base room re-entered unless loading came from
                // the SDK, and multi-mic is muted if the mic is on.
                if (GameManager.Instance.ConnectSpaceVoice && !GameManager.Instance.isAuthFaild && !mStaticThings.I.nowRoomServerUrl.Contains("127.0.0.1"))
                {
                    if (mStaticThings.I.nowRoomLinkScene != null && !string.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene))
                    {
                        Debug.Log("SceneAssetLoadEnd Init Voice");
                        GameManager.Instance.timerManager.doOnce(400, InitGME);
                    }
                    else
                    {
                        if (mStaticThings.I.nowRoomGMEroomExID != "" && !GameDataManager.LoadAssetsData.LoadFromeSDK)
                        {
                            mStaticThings.I.nowRoomGMEroomExID = "";
                            AgoraVoiceController.lastGMERoomExId = "";
                            GameManager.Instance.GMEController.ReEnterRoom("");
                        }
                        if (GameManager.Instance.GMEController.isMicon) { GameManager.Instance.GMEController.MultMicTemp(false); }
                    }
                }
                else if (mStaticThings.I.nowRoomServerUrl.Contains("127.0.0.1"))
                {
                    if (mStaticThings.I.nowRoomSettings.ContainsKey("vr_screenshare"))
                    {
                        Debug.Log("SceneAssetLoadEnd,  offline Chanel InitWiteboard");
                        AgoraVoiceController.InitWhiteScreen(mStaticThings.I.nowRoomSettings["vr_screenshare"], null, true, false);
                    }
                    GameManager.Instance.timerManager.doOnce(1200, InitGME);
                }
                // Reapplies the big-screen state from room data 0.2 s later, through
                // IEWaitSetScreenEnabled.
                if (IsNowSceneHasSeeting)
                {
                    BaseMono.StartCoroutine(IEWaitSetScreenEnabled(isNowScreenEnabled));
                }
                SetSseepTimeOutNeverSleep();
            });

            MessageDispatcher.AddListener(WsMessageType.WsSendAllSelfInRoom.ToString(), delegate (IMessage msg)
            {
                // Data must be a WsBigScreen. The listener only records the state;
                // SceneAssetLoadEnd applies it later.
                WsBigScreen wss = msg.Data as WsBigScreen;
                isNowScreenEnabled = wss.enabled;
                Debug.Log("Recieve BigScreen :" + wss.enabled.ToString());
            });

            MessageDispatcher.AddListener(VrDispMessageType.VrScenePrefabLoadEnd.ToString(), delegate (IMessage msg)
            {
                // Clears the reconnect flag and asks for a group list refresh unless auth failed.
                GameDataManager.socketIOData.isReconect = false;

                if (!GameManager.Instance.isAuthFaild)
                {
                    MessageDispatcher.SendMessage(this, VrDispMessageType.VrRefreshGroupListGUI.ToString(), mStaticThings.I.nowRoomServerUrl, 0);
                }
                
                SetSseepTimeOutNeverSleep();

                ConnectAvatars asw = msg.Data as ConnectAvatars;
                // Reset on each prefab load, so an earlier room's setting is not reused. Only a
                // non-empty BigScreenIsShow sets it, and only "1" means show, so "0" or "true"
                // both hide the screen. Data must be a ConnectAvatars.
                IsNowSceneHasSeeting = false;
                if (asw.chdata != null)
                {
                    if (asw.chdata.ContainsKey("BigScreenIsShow"))
                    {
                        if (asw.chdata["BigScreenIsShow"] != null && asw.chdata["BigScreenIsShow"] != "")
                        {
                            bool isshowbigscreen = (asw.chdata["BigScreenIsShow"].ToString() == "1");
                            GameManager.Instance.bigScreenController.ScreenRoot.SetActive(isshowbigscreen);
                            IsNowSceneHasSeeting = true;
                            isNowScreenEnabled = isshowbigscreen;
                        }
                    }
                }
            });

            //初始化GME 连接服务器了  改场景换房间都会执行
            MessageDispatcher.AddListener("SendNewAvatarSelfToServer", delegate (IMessage msg)
            {
                // Three cases. With no linked scene, voice starts in the base room with the
                // sub-room id cleared. A linked scene equal to lastsceneid, meaning a reconnect
                // into the same scene, starts voice with the current sub-room id. Any other linked
                // scene waits for SceneAssetLoadEnd to start voice.
                if (mStaticThings.I.nowRoomLinkScene == null || string.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene))
                {
                    mStaticThings.I.nowRoomGMEroomExID = "";
                    AgoraVoiceController.lastGMERoomExId = "";
                    GameManager.Instance.GMEController.InitGME(mStaticThings.I.nowRoomGMEappID, mStaticThings.I.nowRoomGMEroomID + mStaticThings.I.nowRoomGMEroomExID, mStaticThings.I.nowRoomGMEappKey, mStaticThings.I.nowRoomGMETxtEnabled);
                }
                else if (mStaticThings.I.nowRoomLinkScene.scene != null && !string.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene) && lastsceneid == mStaticThings.I.nowRoomLinkScene.scene)
                {
                    GameManager.Instance.GMEController.InitGME(mStaticThings.I.nowRoomGMEappID, mStaticThings.I.nowRoomGMEroomID + mStaticThings.I.nowRoomGMEroomExID, mStaticThings.I.nowRoomGMEappKey, mStaticThings.I.nowRoomGMETxtEnabled);
                }
                SetSseepTimeOutNeverSleep();
            });

            MessageDispatcher.AddListener("ConnectWSRoomByMenu", delegate (IMessage msg)
            {
            });

            //更换房間進入
            MessageDispatcher.AddListener("MenuConnectWSRoom", delegate (IMessage msg)
            {
                // Unlocks the loading that VrConnectWSRoomException locked and resets the mic to
                // an off state. Then, when the room links a scene, it clears the load icon and
                // name and goes to the Loading scene.
                DllMain.LoadsceneLocked = false;

                CommonVREventController.I.nowpose = 2002;
                GameManager.Instance.GMEController.MicEnabled = false;
                GameManager.Instance.GMEController.SetMICEnabled(true);
                GameManager.Instance.GMEController.MultMic(true);
                GameManager.Instance.GMEController.isMicon = false;
                Debug.Log("MenuConnectWSRoom : " + mStaticThings.I.nowRoomLinkScene.scene + " " + string.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene));
                if (mStaticThings.I.nowRoomLinkScene != null && !string.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene))
                {
                    mStaticThings.I.nowSceneLoadIcon = null;
                    mStaticThings.I.nowSceneLoadName = "";
                    mStaticThings.I.StartCoroutine(IE_GotoLoadingScene());
                }
            });

            MessageDispatcher.AddListener("MenuConnectWSRoomFaild", delegate (IMessage msg)
            {
                GUIManager.Instance.ExitRoom(true);
                GameManager.Instance.avatarManager.ClearAvatars();
            });

            MessageDispatcher.AddListener("ConnectNewChannelFaild", delegate (IMessage msg)
            {
                GUIManager.Instance.ExitRoom(true);
                GameManager.Instance.avatarManager.ClearAvatars();
            });

            //sdk 进入房间
            MessageDispatcher.AddListener("ConnectWSRoomBySDK", delegate (IMessage msg)
            {
                // Goes to Loading only when the linked scene differs from the current mScene, so
                // re-entering the same scene from the SDK keeps it loaded.
                if (mStaticThings.I.nowRoomLinkScene != null && !string.IsNullOrEmpty(mStaticThings.I.nowRoomLinkScene.scene) && mStaticThings.I.nowRoomLinkScene.scene != mStaticThings.I.mScene.scene)
                {
                    mStaticThings.I.nowSceneLoadIcon = null;
                    mStaticThings.I.nowSceneLoadName = "";
                    mStaticThings.I.StartCoroutine(IE_GotoLoadingScene());
                }
                CommonVREventController.I.nowpose = 2002;
                MessageDispatcher.SendMessage("", VrDispMessageType.VrDestoryLightScreen.ToString(), "cadmin", 0);

                // This is the same message OnApplicationPause sends on resume.
                FrameWork.OneParamMsg.AutoAllocate((int)MsgEnum_Root.StartServerProcDone, true);

                // Local server: whiteboard and voice start here directly, with the sub-room id
                // cleared.
                if (mStaticThings.I.nowRoomServerUrl.Contains("127.0.0.1"))
                {
                    if (mStaticThings.I.nowRoomSettings.ContainsKey("vr_screenshare"))
                    {
                        AgoraVoiceController.InitWhiteScreen(mStaticThings.I.nowRoomSettings["vr_screenshare"], null, true, false);
                    }
                    mStaticThings.I.nowRoomGMEroomExID = "";
                    AgoraVoiceController.lastGMERoomExId = "";
                    GameManager.Instance.GMEController.InitGME(mStaticThings.I.nowRoomGMEappID, mStaticThings.I.nowRoomGMEroomID + mStaticThings.I.nowRoomGMEroomExID, mStaticThings.I.nowRoomGMEappKey, mStaticThings.I.nowRoomGMETxtEnabled);
                }


            });

            MessageDispatcher.AddListener(VrDispMessageType.VrReConnectWSRoom.ToString(), delegate (IMessage msg)
            {
                DllMain.LoadsceneLocked = false;

                // Stores the current scene before switching, so SendNewAvatarSelfToServer can
                // recognise a same-scene reconnect.
                lastsceneid = mStaticThings.I.mScene.scene;

                // This is the same 810 message OnApplicationPause sends when the app is paused
                // while online.
                FrameWork.OneParamMsg.AutoAllocate(810, true);

                //断开连接
                GameManager.Instance.avatarManager.ClearAvatars();

                // Marks the client offline and resets the mic and voice room before connecting.
                // Data must be a VRRootChanelRoom, which supplies the room and voice ids.
                GameDataManager.socketIOData.isonline = false;
                mStaticThings.I.WsAvatarIsReady = false;
                GameManager.Instance.GMEController.MicEnabled = false;
                GameManager.Instance.GMEController.SetMICEnabled(true);
                GameManager.Instance.GMEController.MultMic(true);
                GameManager.Instance.GMEController.ExitRoom();

                VRRootChanelRoom vrc = msg.Data as VRRootChanelRoom;
                GameManager.Instance.userLoginController.ConnectNewChanel(vrc.roomid, vrc.voiceid);
                // Re-enables the linked-scene checking that SetSceneLoadingSetting turned off.
                GameManager.Instance.sceneLoader.isLinkedSceneCheckFirst = true;
            });

            // Outside VR, the main UI canvas and all its child colliders are disabled.
            if (!mStaticThings.I.isVRApp)
            {
                GUIManager.Instance.UICanvasMain.GetComponent<Collider>().enabled = false;
                Collider[] cols = GUIManager.Instance.UICanvasMain.GetComponentsInChildren<Collider>();
                foreach (Collider c in cols)
                {
                    c.enabled = false;
                }
            }

            // Cache timeouts are 60 for images and 600 for files, in LocalFileCache's own units.
            LocalFileCache.ImgTimeOutSetting = 60;
            LocalFileCache.FileTimeOutSetting = 120 * 5;

            // ExtralDatas slot 6 must hold a Button; clicking it shows a notice and quits the app.
            BaseMono.ExtralDatas[6].Target.GetComponent<Button>().onClick.AddListener(delegate
            {
                GameManager.Instance.infoController.InfoLog("QuitAPP", InfoColor.white, 3);
                Application.Quit();
            });

            //恢复视频到输入状态
            MessageDispatcher.AddListener(WsMessageType.WsChangeInfo.ToString(), delegate (IMessage msg)
            {
                // Data must be a WsChangeInfo; only swsvideoStop stops the stream player.
                if ((msg.Data as WsChangeInfo).a == "swsvideoStop")
                {
                    VRStreamPlayerInstanceController.I.univideoPlayer.Stop();
                }
            });

            // Both quality toggles clear caches and collect garbage.
            MessageDispatcher.AddListener(VrDispMessageType.VrQualityEnable.ToString(), delegate (IMessage msg)
            {
                GameManager.Instance.sceneLoader.CleanCachesAndGC();
            });
            MessageDispatcher.AddListener(VrDispMessageType.VrQualityDisable.ToString(), delegate (IMessage msg)
            {
                GameManager.Instance.sceneLoader.CleanCachesAndGC();
            });

            ScreenWhiteBoad = BaseMono.ExtralDatas[7].Target.gameObject;

            // These helper controllers start after ScreenWhiteBoad has been assigned above.
            AvatarShowAndHideController.ScriptStart();
            AgoraWhightBoardController.ScriptStart();
            AgoraBroadcastController.AddEventListener();
            AgoraVoiceController.ScriptStart();
            GMESecondController.ScriptStart();



            // Chooses MaxAvatarMeshNumber. A setting for the current prefix wins, then the generic
            // maxmeshavatar, then per-prefix defaults. For example, prefix w with maxmeshavatar_w
            // = 120 gives 120; prefix w with no setting gives 200; an unknown prefix with no
            // setting gives 100.
            MessageDispatcher.AddListener(VrDispMessageType.VrScenePrefabLoadEnd.ToString(), delegate (IMessage msg)
            {
                if (mStaticThings.I.nowRoomSettings.ContainsKey("maxmeshavatar_a") && mStaticThings.I.now_ScenePrefix == "a")
                {
                    string vs = mStaticThings.I.nowRoomSettings["maxmeshavatar_a"];
                    int tmpnumber = 20;
                    int.TryParse(vs, out tmpnumber);

                    // VR apps are held at 20 for prefix a, whatever the setting says.
                    if (mStaticThings.I.isVRApp) { mStaticThings.I.MaxAvatarMeshNumber = 20; }
                    else { mStaticThings.I.MaxAvatarMeshNumber = tmpnumber; }
                }
                else if (mStaticThings.I.nowRoomSettings.ContainsKey("maxmeshavatar_w") && mStaticThings.I.now_ScenePrefix == "w")
                {
                    string vs = mStaticThings.I.nowRoomSettings["maxmeshavatar_w"];
                    int tmpnumber = 20;
                    int.TryParse(vs, out tmpnumber);
                    mStaticThings.I.MaxAvatarMeshNumber = tmpnumber;
                }
                else if (mStaticThings.I.nowRoomSettings.ContainsKey("maxmeshavatar_i") && mStaticThings.I.now_ScenePrefix == "i")
                {
                    string vs = mStaticThings.I.nowRoomSettings["maxmeshavatar_i"];
                    int tmpnumber = 20;
                    int.TryParse(vs, out tmpnumber);
                    mStaticThings.I.MaxAvatarMeshNumber = tmpnumber;
                }
                else if (mStaticThings.I.nowRoomSettings.ContainsKey("maxmeshavatar_m") && mStaticThings.I.now_ScenePrefix == "m")
                {
                    string vs = mStaticThings.I.nowRoomSettings["maxmeshavatar_m"];
                    int tmpnumber = 20;
                    int.TryParse(vs, out tmpnumber);
                    mStaticThings.I.MaxAvatarMeshNumber = tmpnumber;
                }
                else if (mStaticThings.I.nowRoomSettings.ContainsKey("maxmeshavatar"))
                {
                    string vs = mStaticThings.I.nowRoomSettings["maxmeshavatar"];
                    int tmpnumber = 20;
                    int.TryParse(vs, out tmpnumber);
                    mStaticThings.I.MaxAvatarMeshNumber = tmpnumber;
                }
                else
                {  //default
                    if (mStaticThings.I.now_ScenePrefix == "i") { mStaticThings.I.MaxAvatarMeshNumber = 70; }
                    else if (mStaticThings.I.now_ScenePrefix == "a") {
                        if (mStaticThings.I.isVRApp) { mStaticThings.I.MaxAvatarMeshNumber = 20; }
                        else { mStaticThings.I.MaxAvatarMeshNumber = 50; }
                    }
                    else if (mStaticThings.I.now_ScenePrefix == "w") { mStaticThings.I.MaxAvatarMeshNumber = 200; }
                    else if (mStaticThings.I.now_ScenePrefix == "m") { mStaticThings.I.MaxAvatarMeshNumber = 150; }
                    else { mStaticThings.I.MaxAvatarMeshNumber = 100; }
                }
            });

            MessageDispatcher.AddListener("VRResetVoice", delegate (IMessage msg)
            {

                // Voice type 1 or 4 reinitialises GME and type 2 reinitialises Agora; other values
                // do nothing.
                if (mStaticThings.I.nowRoomVoiceType == "1" || mStaticThings.I.nowRoomVoiceType == "4")
                {
                    GME.I.ReInitGME();
                }
                else if (mStaticThings.I.nowRoomVoiceType == "2")
                {
                    AgoraVoiceController.ReinitAgora();
                }
            });
            VRFirstPersonGroundDetectController.I.SetETCSpeed = true;

            MessageDispatcher.AddListener("VRLoadSceneFaild", delegate (IMessage msg)
            {
                CommonVREventController.I.nowpose = 2002;
                GameManager.Instance.sceneLoader.LoadStartScene();
            });

            MessageDispatcher.AddListener("SetSelfVisibleAlltime", delegate (IMessage msg)
            {
                // Data must be a bool: true sets pose 1002, false sets 2002.
                if ((bool)msg.Data)
                {
                    CommonVREventController.I.nowpose = 1002;
                }
                else
                {
                    CommonVREventController.I.nowpose = 2002;
                }
            });

            MessageDispatcher.AddListener(VrDispMessageType.VrNameplateShowToggle.ToString(), delegate (IMessage msg)
            {
                mStaticThings.I.shownamepanel = (bool)msg.Data;
            });

            MessageDispatcher.AddListener(VrDispMessageType.VoiceWaveShowToggle.ToString(), delegate (IMessage msg)
            {
                mStaticThings.I.showvol = (bool)msg.Data;
            });

            MessageDispatcher.AddListener("ChangeAvatarWsSendFrame", delegate (IMessage msg)
            {
                // Data must be a boxed float; a boxed int or double throws on unboxing.
                float frames = (float)msg.Data;
                // Slot 1 of movingmarklist stays true while the temporary send rate is active;
                // SetBackAvatarWsSendFrame clears it.
                mStaticThings.I.movingmarklist[1] = true;
                GameManager.Instance.ovrAvatarWSSender.SetTempFrameSend(frames);
            });
            MessageDispatcher.AddListener("SetBackAvatarWsSendFrame", delegate (IMessage msg)
            {
                mStaticThings.I.movingmarklist[1] = false;
                GameManager.Instance.ovrAvatarWSSender.SetBackFrameSend();
            });

            MessageDispatcher.AddListener(HotFixMessageKey.SyncSelfFrameDataToServer.ToString(), delegate (IMessage msg)
            {
                // Sends the frame data from GetCurrentAvatarFrameJian under the SyncAllData_Jian
                // command.
                FrameWork.OneParamMsg.AutoAllocate((int)MBMsgCmd.SyncAllData_Jian, GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
            });
        }

        /// <summary>
        /// Joins the base room: the sub-room id is cleared first, so the room id passed is
        /// nowRoomGMEroomID alone.
        /// </summary>
        void InitGME()
        {
            mStaticThings.I.nowRoomGMEroomExID = "";
            AgoraVoiceController.lastGMERoomExId = "";
            GameManager.Instance.GMEController.InitGME(mStaticThings.I.nowRoomGMEappID, mStaticThings.I.nowRoomGMEroomID + mStaticThings.I.nowRoomGMEroomExID, mStaticThings.I.nowRoomGMEappKey, mStaticThings.I.nowRoomGMETxtEnabled);
        }
        /// <summary>
        /// Sets the big screen after 0.2 s. Users who are neither admin nor sadmin also lose the
        /// grab handle.
        /// </summary>
        IEnumerator IEWaitSetScreenEnabled(bool en)
        {
            yield return new WaitForSeconds(0.2f);
            GameManager.Instance.bigScreenController.ScreenRoot.SetActive(en);
            if (!mStaticThings.I.isAdmin && !mStaticThings.I.sadmin)
            {
                GameManager.Instance.bigScreenController.grabhandel.enabled = false;
            }
        }

        public override void Update()
        {
            // The voice controllers are polled every frame.
            AgoraVoiceController.ScriptUpdate();
            GMESecondController.ScriptUpdate();
            // On every 30th frame while isgcon is set, shows managed memory divided by 100000; for
            // example, 250,000,000 bytes shows as 2500.
            if (isgcon && Time.frameCount % 30 == 0)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("VRController", "VROrderController_8") + (System.GC.GetTotalMemory(false) / 100000).ToString(), InfoColor.white, 1);
            }
        }


        /// <summary>
        /// Set when the app is paused while online, so the resume branch sends its message only
        /// after such a pause.
        /// </summary>
        bool ReConnecttrigger;
        public override void OnApplicationPause(bool paused)
        {
            Debug.Log("OnApplicationPause paused = " + paused.ToString());
            AgoraVoiceController.ScriptPause(paused);
            // VR apps and desktop builds only forward the pause to Agora.
            if (mStaticThings.I.isVRApp || !mStaticThings.I.ismobile)
            {
                return;
            }
            if (paused)
            {
                if (GameDataManager.socketIOData.isonline)
                {
                    FrameWork.SingleMsg.AutoAllocate(810);
                    ReConnecttrigger = true;
                }
            }
            else
            {
                if (ReConnecttrigger)
                {
                    ReConnecttrigger = false;
                    FrameWork.OneParamMsg.AutoAllocate((int)MsgEnum_Root.StartServerProcDone, true);
                }
            }

        }

        public override void OnApplicationQuit()
        {
            // Destroys the Agora engine and clears the property, which also passes null to the PC
            // share controller, before leaving the room.
            if (mRtcEngine != null)
            {
                agora_gaming_rtc.IRtcEngine.Destroy();
                mRtcEngine = null;
            }

            GUIManager.Instance.ExitRoom(true);
            GameManager.Instance.avatarManager.ClearAvatars();
        }



        /// <summary>
        /// Seconds a cached token stays valid, compared with Time.realtimeSinceStartup.
        /// </summary>
        public float TokenExpirTime = 3000;
        /// <summary>
        /// Both dictionaries are keyed by app id + room id + sub-room id; for example, app A, room
        /// R and sub-room 2 give AR2. One holds the token, the other the time it was stored.
        /// </summary>
        public Dictionary<string, string> roomTokenDic = new Dictionary<string, string>();
        public Dictionary<string, float> tokenTimeDic = new Dictionary<string, float>();
        public void JoinRoomByExid(string RoomExID)
        {
            // mAvatarID must parse as a uint, or uint.Parse throws before any join.
            agora_gaming_rtc.ChannelMediaOptions cmo = new agora_gaming_rtc.ChannelMediaOptions(false, false, false, false);
            // A cache hit needs the key to exist and be younger than TokenExpirTime. For example,
            // a token stored at 100 s and checked at 3000 s gives 2900 < 3000, so the cached token
            // is used; at 3200 s it is fetched again.
            if (roomTokenDic.ContainsKey(mStaticThings.I.nowRoomGMEappID + mStaticThings.I.nowRoomGMEroomID + RoomExID) &&
                Time.realtimeSinceStartup - tokenTimeDic[mStaticThings.I.nowRoomGMEappID + mStaticThings.I.nowRoomGMEroomID + RoomExID] < TokenExpirTime)
            {//从缓存读取
                mStaticThings.I.nowRoomGMEroomExID = RoomExID;
                AgoraVoiceController.lastGMERoomExId = RoomExID;
                mStaticThings.I.nowRoomGMEappKey = roomTokenDic[mStaticThings.I.nowRoomGMEappID + mStaticThings.I.nowRoomGMEroomID + RoomExID];
                mRtcEngine.JoinChannel(mStaticThings.I.nowRoomGMEappKey, mStaticThings.I.nowRoomGMEroomID + RoomExID, null, uint.Parse(mStaticThings.I.mAvatarID), cmo);
                Debug.Log("Joinchannel by CacheToken");
            }
            else
            { //从网络读取
                // A fetched token is cached only after JoinChannel returns 0, so a failed join
                // leaves the cache unchanged. If the request fails the callback never runs, so no
                // join happens.
                GetRoomToken(mStaticThings.I.nowRoomGMEroomID + RoomExID, delegate (string rtk)
                {
                    mStaticThings.I.nowRoomGMEroomExID = RoomExID;
                    AgoraVoiceController.lastGMERoomExId = RoomExID;
                    mStaticThings.I.nowRoomGMEappKey = rtk;
                    string tmpchannel = mStaticThings.I.nowRoomGMEroomID + mStaticThings.I.nowRoomGMEroomExID;
                    Debug.Log("Joinchannel :" + tmpchannel);
                    if (mRtcEngine.JoinChannel(mStaticThings.I.nowRoomGMEappKey, tmpchannel, null, uint.Parse(mStaticThings.I.mAvatarID), cmo) == 0)
                    {
                        // When the key already exists, both the time and the token are refreshed,
                        // restarting the expiry window.
                        if (!roomTokenDic.ContainsKey(mStaticThings.I.nowRoomGMEappID + tmpchannel))
                        {
                            tokenTimeDic.Add(mStaticThings.I.nowRoomGMEappID + tmpchannel, Time.realtimeSinceStartup);
                            roomTokenDic.Add(mStaticThings.I.nowRoomGMEappID + tmpchannel, mStaticThings.I.nowRoomGMEappKey);
                        }
                        else
                        {
                            tokenTimeDic[mStaticThings.I.nowRoomGMEappID + tmpchannel] = Time.realtimeSinceStartup;
                            roomTokenDic[mStaticThings.I.nowRoomGMEappID + tmpchannel] = mStaticThings.I.nowRoomGMEappKey;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Runs on GameManager's coroutine host; the callback fires only for a successful response.
        /// </summary>
        public void GetRoomToken(string fullroomid, Action<string> callback)
        {
            GameManager.Instance.StartCoroutine(IE_GetRoomToken(fullroomid, callback));
        }

        IEnumerator IE_GetRoomToken(string fullroomid, Action<string> callback)
        {
            // The request carries the user id, the room id and the full room id (room plus
            // sub-room), followed by the shared urltokenfix suffix.
            string serverURL = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getsingleroomkey?userid=" + mStaticThings.I.mAvatarID + "&roomid=" + mStaticThings.I.nowRoomID + "&fullroomind=" + fullroomid;
            serverURL += mStaticThings.urltokenfix;
            UnityWebRequest uwr = UnityWebRequest.Get(serverURL);
            yield return uwr.SendWebRequest();
            if (uwr.error == null)
            {
                JsonData jdd = JsonMapper.ToObject(uwr.downloadHandler.text);
                // Only this info value counts as success, and the token is the data field read as
                // a string.
                if (jdd["info"].ToString() == "sucess")
                {
                    callback(jdd["data"].ToString());
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_0"), InfoColor.red, 5);
                }
            }
            else
            {
                Debug.LogWarning(uwr.error);
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_0"), InfoColor.red, 5);
            }
            // The request is disposed on every path once the response has been handled.
            uwr.Dispose();
        }

    }
}
