/*
 * Plays videos and streams through the shared UniversalMediaPlayer and shows the frames on the
 * big-screen RawImage that PDFControllPanel also uses. The panel buttons act through the room
 * socket: they send WsChangeInfo orders with the command in a, and RecieveChangeObj carries out
 * play, stop, volume and mic changes when OnChangeData delivers those commands. An RTSP message
 * starts playback at once through InitUniPlayer, while a prepared video, an image shown on the big
 * screen, a scene change or a disconnect stops it. Player events feed back in: each ready image
 * goes to SetTexture, preparation sets the screen aspect, and the position moves the progress
 * bars.
 */
using System;
using com.ootii.Messages;
using UMP;
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    /// <summary>
    /// 视频和流播放
    /// </summary>
    public class VideoStreamControlPanel : HFGenerateBaseMsg
    {

        /// <summary>
        /// Taken in Start from VRStreamPlayerInstanceController, so every listener below attaches
        /// to that shared player.
        /// </summary>
        UniversalMediaPlayer univideoPlayer;
        public RawImage screenimg;
        public Texture2D videoimgBlack;
        public Texture2D videoimgLoading;

        public GameObject BT_volon;
        public GameObject BT_voloff;
        public GameObject BT_gmeon;
        public GameObject BT_gmeoff;

        public GameObject[] videocontrols = new GameObject[1];
        public Scrollbar[] videoscrolls = new Scrollbar[2];
        public Text[] videonames = new Text[1];
        public Scrollbar[] videovolume = new Scrollbar[1];

        Button VMinusButton;
        Button VAddButton;
        Button Stop;
        Button Play;
        Button Pause;
        Text VolumeText;
        /// <summary>
        /// Volume on a 0 to 100 scale. The bars show it divided by 100 (90 gives 0.9) and the text
        /// shows 90%. It is kept while muted so that swsvideoVolon can restore it.
        /// </summary>
        float lastvol = 90; //上一个声音大小
        GameObject player;
        bool isloop = true; //是否循环

        /// <summary>
        /// Set by VideoStop so that the next ready image sends BigScreenStopVideo instead of
        /// BigScreenPlayVideo; SetTexture then clears it.
        /// </summary>
        bool stoptrigger;
        public override void Init()
        {

        }

        public override void Awake()
        {

        }

        public override void Start()
        {
            // Slot 2 of GameManager's HFExtralData is the big-screen RawImage; slot 3 supplies
            // both the second progress bar and the video controls that are shown and hidden.
            screenimg = GameManager.Instance.transform.GetComponent<HFExtralData>().ExtralDatas[2].Target.GetComponent<RawImage>();

            videoimgBlack = BaseMono.ExtralDataObjs[0].Target as Texture2D;
            videoimgLoading = BaseMono.ExtralDataObjs[1].Target as Texture2D;
            videocontrols[0] = GameManager.Instance.transform.GetComponent<HFExtralData>().ExtralDatas[3].Target.gameObject;
            // Slots of this panel: 0 progress bar, 1 name text, 2 to 5 the volume and mic toggle
            // buttons, 6 and 7 volume minus and plus, 8 stop, 9 play, 10 volume text, 11 volume
            // bar. ExtralDataObjs 0 and 1 hold the black and loading textures.
            videoscrolls[0] = BaseMono.ExtralDatas[0].Target.GetComponent<Scrollbar>();
            videoscrolls[1] = GameManager.Instance.transform.GetComponent<HFExtralData>().ExtralDatas[3].Target.GetComponent<Scrollbar>();
            videonames[0] = BaseMono.ExtralDatas[1].Target.GetComponent<Text>();
            videovolume[0] = BaseMono.ExtralDatas[11].Target.GetComponent<Scrollbar>();

            BT_volon = BaseMono.ExtralDatas[2].Target.gameObject;
            BT_voloff = BaseMono.ExtralDatas[3].Target.gameObject;
            BT_gmeon = BaseMono.ExtralDatas[4].Target.gameObject;
            BT_gmeoff = BaseMono.ExtralDatas[5].Target.gameObject;
            VMinusButton = BaseMono.ExtralDatas[6].Target.GetComponent<Button>();
            VAddButton = BaseMono.ExtralDatas[7].Target.GetComponent<Button>();
            Stop = BaseMono.ExtralDatas[8].Target.GetComponent<Button>();
            Play = BaseMono.ExtralDatas[9].Target.GetComponent<Button>();
            VolumeText = BaseMono.ExtralDatas[10].Target.GetComponent<Text>();

            for (int i = 0; i < videovolume.Length; i++)
            {
                videovolume[i].size = lastvol / 100;
                VolumeText.text = lastvol + "%";
            }

            univideoPlayer = VRStreamPlayerInstanceController.I.univideoPlayer as UniversalMediaPlayer;
            univideoPlayer.Volume = lastvol;
            univideoPlayer.Loop = isloop;

            // Ready frames go to SetTexture, the prepared video size goes to prepareCompleted, and
            // position changes go to VideoTimeChanged.
            univideoPlayer.EventManager.PlayerImageReadyListener += SetTexture;
            univideoPlayer.EventManager.PlayerPreparedListener += prepareCompleted;

            univideoPlayer.EventManager.PlayerPositionChangedListener += VideoTimeChanged;

            // Each toggle sends its order and swaps its pair of buttons straight away;
            // RecieveChangeObj sets the same buttons again when an order with that command
            // arrives.
            BT_volon.GetComponent<Button>().onClick.AddListener(() =>
            {
                WsVolon();
                this.BT_volon.SetActive(false);
                this.BT_voloff.SetActive(true);
            });
            BT_voloff.GetComponent<Button>().onClick.AddListener(() =>
            {
                WsVoloff();
                this.BT_volon.SetActive(true);
                this.BT_voloff.SetActive(false);
            });
            BT_gmeon.GetComponent<Button>().onClick.AddListener(() =>
            {
                WsResetSpeakerandMic();
                this.BT_gmeon.SetActive(false);
                this.BT_gmeoff.SetActive(true);
            });
            BT_gmeoff.GetComponent<Button>().onClick.AddListener(() =>
            {
                WsMultSpeakerandMic();
                this.BT_gmeon.SetActive(true);
                this.BT_gmeoff.SetActive(false);
            });
            VMinusButton.onClick.AddListener(WsVoldown);
            VAddButton.onClick.AddListener(WsVolup);
            Stop.onClick.AddListener(WsStop);
            Play.onClick.AddListener(WsPlay);
            MessageDispatcher.AddListener(VrDispMessageType.BigScreenPrepareVideo.ToString(), BigScreenPrepareVideo);
            MessageDispatcher.AddListener(VrDispMessageType.BigScreenRecieveRTSP.ToString(), BigScreenRecieveRTSP);
            MessageDispatcher.AddListener(VrDispMessageType.BigScreenShowImage.ToString(), BigScreenShowImage);
            MessageDispatcher.AddListener(WsMessageType.OnChangeData.ToString(), RecieveChangeObj);
            MessageDispatcher.AddListener(VrDispMessageType.MainDisConnet.ToString(), RoomDisConnected);
            MessageDispatcher.AddListener(VrDispMessageType.HFSceneChanged.ToString(), SceneChanged);
        }

        public override void OnEnable()
        {

        }
        public override void OnDisable()
        {

        }
        public override void Update()
        {

        }

        public override void HandleMsg(int msgId, object data)
        {

        }
        void InitUniPlayer(string path, UniplayerInitDone done)
        {
            // A playing video is stopped first. Path is then set and done is called synchronously,
            // so playback is started by the callback.
            if (univideoPlayer.IsPlaying)
            {
                VideoStop(false);
            }
            univideoPlayer.Path = path;
            done();
        }

        void SceneChanged(IMessage msg)
        {
            this.VideoStop();
        }

        void RoomDisConnected(IMessage msg)
        {
            this.VideoStop();
        }

        void ResetMic()
        {
            // Calls MultMicTemp(false) only when isMicon is set, and always shows the gmeoff
            // button; MultMickTemp is the counterpart, calling MultMicTemp(true).
            if (GameManager.Instance.GMEController.isMicon)
            {
                GameManager.Instance.GMEController.MultMicTemp(false);
            }
            BT_gmeon.SetActive(false);
            BT_gmeoff.SetActive(true);
        }
        void MultMickTemp()
        {
            GameManager.Instance.GMEController.MultMicTemp(true);
            BT_gmeon.SetActive(true);
            BT_gmeoff.SetActive(false);
        }
        void RecieveChangeObj(IMessage msg)
        {
            WsChangeInfo thewsobj = msg.Data as WsChangeInfo;

            // The mic commands form their own if chain, so they are tested separately from the
            // video commands below.
            if (thewsobj.a == "sWsResetSpeakerandMic")
            {
                ResetMic();
            }
            else if (thewsobj.a == "sWsMultSpeakerandMic")
            {
                MultMickTemp();
            }

            if (thewsobj.a == "swsvideoPlay")
            {
                // When the player is not ready, only Prepare is called and prepareCompleted later
                // sets the screen aspect. When it is ready, the aspect is set from the video size,
                // playback starts and MultMickTemp runs.
                if (!univideoPlayer.IsReady)
                {
                    univideoPlayer.Prepare();
                }
                else
                {
                    //大屏幕
                    GameManager.Instance.bigScreenController.SetBigscreenWidth((float)univideoPlayer.VideoWidth / univideoPlayer.VideoHeight);
                    //开启
                    univideoPlayer.Play();
                    MultMickTemp();
                }
            }
            else if (thewsobj.a == "swsvideoStop")
            {
                VideoStop();
            }
            else if (thewsobj.a == "swsvideoVolume")
            {
                // b carries the new volume as text from SendWsvol; it updates lastvol, the player
                // and the volume bars.
                lastvol = float.Parse(thewsobj.b);
                univideoPlayer.Volume = lastvol;
                for (int i = 0; i < videovolume.Length; i++)
                {
                    videovolume[i].size = lastvol / 100;
                    VolumeText.text = lastvol + "%";
                }
            }
            else if (thewsobj.a == "swsvideoVolon")
            {
                univideoPlayer.Volume = lastvol;
                BT_voloff.SetActive(true);
                BT_volon.SetActive(false);

                if (univideoPlayer.IsPlaying)
                {
                    MultMickTemp();
                }
            }
            else if (thewsobj.a == "swsvideoVoloff")
            {
                // Muting sets the player volume to 1 while lastvol keeps the level for
                // swsvideoVolon, which restores it and runs MultMickTemp only while playing.
                univideoPlayer.Volume = 1;
                BT_voloff.SetActive(false);
                BT_volon.SetActive(true);

                ResetMic();
            }
        }

        public void SetTexture(Texture2D tex)
        {
            screenimg.texture = tex;
            // After a stop, the next delivered image is sent once as BigScreenStopVideo; every
            // other image is sent as BigScreenPlayVideo.
            if (stoptrigger)
            {
                MessageDispatcher.SendMessage(this, VrDispMessageType.BigScreenStopVideo.ToString(), tex, 0f);//设置大屏播放黑色
                stoptrigger = false;
            }
            else
            {
                MessageDispatcher.SendMessage(this, VrDispMessageType.BigScreenPlayVideo.ToString(), tex, 0f);//设置大屏播放
            }
        }

        void SendWsOrder(string order)
        {
            // Sends a command with only id and a set; RecieveChangeObj matches commands on a.
            WsChangeInfo thewsobj = new WsChangeInfo()
            {
                id = mStaticThings.I.mAvatarID,
                a = order,
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendMsgType.ToString(), thewsobj, 0f);
        }

        void VideoTimeChanged(float position)
        {
            for (int i = 0; i < videoscrolls.Length; i++)
            {
                // Unity clamps Scrollbar.size to 0..1, so the bars show the position as a fraction
                // of that range.
                videoscrolls[i].size = position;
            }
        }
        public void prepareCompleted(int w, int h)
        {
            //大屏幕
            GameManager.Instance.bigScreenController.SetBigscreenWidth((float)w / h);
            GameManager.Instance.bigScreenController.UnloadScreenTextrue();
        }
        void VideoStop(bool resetloading = true)
        {

            // The UI and mic are reset even when no player exists; stoptrigger is set only when a
            // player is stopped.
            ResetAllUI();

            if (univideoPlayer == null)
            {
                return;
            }

            stoptrigger = true;
            univideoPlayer.Stop();
        }
        void ResetAllUI()
        {
            // Clears progress, hides the controls, empties the names and calls ResetMic.
            // InitVideoUI does the reverse, apart from the mic, and also shows the loading
            // texture.
            for (var i = 0; i < videoscrolls.Length; i++)
            {
                videoscrolls[i].size = 0;
            }
            for (int i = 0; i < videocontrols.Length; i++)
            {
                videocontrols[i].SetActive(false);
            }
            for (int i = 0; i < videonames.Length; i++)
            {
                videonames[i].text = "";
            }
            ResetMic();
        }
        void InitVideoUI(string name)
        {
            for (int i = 0; i < videonames.Length; i++)
            {
                videonames[i].text = name;
            }
            for (var i = 0; i < videoscrolls.Length; i++)
            {
                videoscrolls[i].size = 0;
            }
            for (int i = 0; i < videocontrols.Length; i++)
            {
                videocontrols[i].SetActive(true);
            }

            if (screenimg != null)
            {
                screenimg.texture = videoimgLoading;
            }
        }
        void BigScreenRecieveRTSP(IMessage msg)
        {
            // Passes 3 as the panel type before the stream is loaded.
            FrameWork.OneParamMsg.AutoAllocate((int)FrameWork.MsgEnum_ControlPanel.ShowPanelType, 3);

            string vurl = (string)msg.Data;
            InitUniPlayer(vurl, () =>
            {
                GameManager.Instance.bigScreenController.UnloadScreenTextrue();
                // The shown name is the text after the last '/': a/b/cam1 gives cam1. A path with
                // no '/' is shown whole, because LastIndexOf returns -1.
                InitVideoUI(vurl.Substring(vurl.LastIndexOf('/') + 1));
                univideoPlayer.Play();
            });

        }
        void BigScreenPrepareVideo(IMessage msg)
        {
            VideoStop();
        }
        void BigScreenShowImage(IMessage msg)
        {
            VideoStop();
        }

        public void WsPlay()
        {
            SendWsOrder("swsvideoPlay");
        }

        public void WsStop()
        {
            SendWsOrder("swsvideoStop");
        }

        public void WsPause()
        {
            // Sends the current player position as text in b with the command swsvideoPauseFrame.
            WsChangeInfo thewsobj = new WsChangeInfo()
            {
                id = mStaticThings.I.mAvatarID,
                a = "swsvideoPauseFrame",
                b = univideoPlayer.Position.ToString()
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendMsgType.ToString(), thewsobj, 0f);
        }

        void SendWsvol(string vol)
        {
            WsChangeInfo thewsobj = new WsChangeInfo()
            {
                id = mStaticThings.I.mAvatarID,
                a = "swsvideoVolume",
                b = vol
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendMsgType.ToString(), thewsobj, 0f);
        }

        public void WsVolup()
        {
            // Steps by 5 within 10..100: 90 becomes 95, 100 stays at 100, and WsVoldown stops at
            // 10. lastvol changes locally at once, while the player volume changes only when
            // swsvideoVolume arrives.
            float ntvol = Mathf.Clamp(lastvol + 5, 10, 100);
            lastvol = ntvol;
            SendWsvol(ntvol.ToString());
        }

        public void WsVoldown()
        {
            float ntvol = Mathf.Clamp(lastvol - 5, 10, 100);
            lastvol = ntvol;
            SendWsvol(ntvol.ToString());
        }
        public void WsVolon()
        {
            WsChangeInfo thewsobj = new WsChangeInfo()
            {
                id = mStaticThings.I.mAvatarID,
                a = "swsvideoVolon",
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendMsgType.ToString(), thewsobj, 0f);
        }

        public void WsVoloff()
        {
            WsChangeInfo thewsobj = new WsChangeInfo()
            {
                id = mStaticThings.I.mAvatarID,
                a = "swsvideoVoloff",
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendMsgType.ToString(), thewsobj, 0f);
        }

        public void WsResetSpeakerandMic()
        {
            WsChangeInfo thewsobj = new WsChangeInfo()
            {
                id = mStaticThings.I.mAvatarID,
                a = "sWsResetSpeakerandMic",
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendMsgType.ToString(), thewsobj, 0f);
        }

        public void WsMultSpeakerandMic()
        {
            WsChangeInfo thewsobj = new WsChangeInfo()
            {
                id = mStaticThings.I.mAvatarID,
                a = "sWsMultSpeakerandMic",
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendMsgType.ToString(), thewsobj, 0f);
        }

        /// <summary>
        /// Callback that InitUniPlayer runs after setting the player path.
        /// </summary>
        public delegate void UniplayerInitDone();
    }

}
