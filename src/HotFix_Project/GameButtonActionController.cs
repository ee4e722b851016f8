/*
 * Routes VR input events to the system menu, the selector laser, teleport modes and microphone
 * control. Start registers the listeners, most of them with a trailing true argument. For
 * SelectorTrigger, the Bclick counter and a 0.4 second reset coroutine turn two presses into a
 * menu toggle through DubbleBcheck. SystemMemuEnable shows or hides UICanvasMain and announces the
 * change. Teleport state is read from and written to the trigger fields of playceporterController.
 * Escape cancels teleporting, and on mobile without VR, pause and focus report the headset as
 * unmounted or mounted.
 */
using UnityEngine;
using System.Collections;
using com.ootii.Messages;
using UnityEngine.SceneManagement;



namespace HotFix_Project
{
    public class GameButtonActionController : HFGenerateBase
    {
        private GameObject underpanel;
        bool vrmenuenabled = true;

        /// <summary>
        /// Counts selector presses in a room; it is reset to 0 0.4 seconds after each press and
        /// when a double press is handled.
        /// </summary>
        int Bclick = 0;
    
        public override void Init()
        {
            // The under panel comes from the first extra data entry. SystemMemuEnable(true) in VR
            // needs Init to have run first.
            underpanel =  BaseMono.ExtralDatas[0].Target.gameObject;
        }

        public override void Awake()
        { 

        }

        public override void Start()
        {
            // Hides the keyboard. An open menu is closed only while in a room, and a closed menu
            // is opened in any case. After that, GUIManager.SetUIEnable runs.
            MessageDispatcher.AddListener(CommonVREventType.SystemMenuClick.ToString(), msg =>
            {
                VRKeyboardMenuController.I.VRKeyboard.SetActive(false);
                if (GUIManager.Instance.UICanvasMain.gameObject.activeSelf)
                {
                    if (GameDataManager.socketIOData.isinroom)
                    {
                        SystemMemuEnable(false);
                    }
                }
                else
                {
                    SystemMemuEnable(true);
                }

                GUIManager.Instance.SetUIEnable();
            },true);

            MessageDispatcher.AddListener(CommonVREventType.ReturnToMainButtonClick.ToString(), msg =>
            {
                VRKeyboardMenuController.I.VRKeyboard.SetActive(false);
            },true);

            MessageDispatcher.AddListener(CommonVREventType.CameraButtonClick.ToString(), msg =>
            {
                GameManager.Instance.takePhoeoController.Captrue();
                VRKeyboardMenuController.I.VRKeyboard.SetActive(false);
            });

            // Acts only when room voice-up is enabled and the mic is not on. Speaker-up calls
            // MultMicTemp(false) when MicEnabled is false.
            MessageDispatcher.AddListener(CommonVREventType.RTCSpeakerUp.ToString(), msg =>
            {
                if (mStaticThings.I.nowRoomVoiceUpEnabled)
                {
                    if (!GME.I.isMicon && !GME.I.MicEnabled)
                    {
                        GME.I.MultMicTemp(false);
                    }
                }
            },true);

            MessageDispatcher.AddListener(CommonVREventType.RTCSpeakerDown.ToString(), msg =>
            {
                // Speaker-down first cancels any active teleport mode. It then calls
                // MultMicTemp(true) when MicEnabled is true, under the same voice-up and mic-off
                // conditions.
                if (GameManager.Instance.playceporterController.PlaycePortTrigger != 0 || GameManager.Instance.playceporterController.teleAllTrigger != 0 || GameManager.Instance.playceporterController.teleSingleTrigger != 0)
                {
                    GameManager.Instance.playceporterController.CancelTeleporter();
                };

                if (mStaticThings.I.nowRoomVoiceUpEnabled)
                {
                    if (!GME.I.isMicon && GME.I.MicEnabled)
                    {
                        GME.I.MultMicTemp(true);
                    }
                }
            },true);

            MessageDispatcher.AddListener(CommonVREventType.SelectorTrigger.ToString(), msg =>
            {
                // Example: a press at t=0 sets Bclick to 1, and one at t=0.3 reaches 2, which
                // toggles the menu and resets the count. Each press starts its own reset, so a
                // reset from an earlier press can clear a newer count.
                if (GameDataManager.socketIOData.isinroom)
                {
                    Bclick++;
                    DubbleBcheck();
                    GUIManager.Instance.StartCoroutine(clearBclick());
                }

                // While the teleport display is showing, the laser is not toggled, and its current
                // state is just broadcast again.
                if (!GameManager.Instance.selectorController.isTeleshow)
                {
                    if (GameManager.Instance.selectorController.SelectorCtlEnabled)
                    {
                        GameManager.Instance.selectorController.selectorshow = !GameManager.Instance.selectorController.selectorshow;
                        GameManager.Instance.selectorController.GetComponent<VRSelector>().ToggleDisplay(GameManager.Instance.selectorController.selectorshow);
                        mStaticThings.I.SelectorEnabled = GameManager.Instance.selectorController.selectorshow;
                        MessageDispatcher.SendMessage(this, VrDispMessageType.SelectorEnable.ToString(), GameManager.Instance.selectorController.selectorshow, 0);

                        if (!GameManager.Instance.selectorController.selectorshow)
                        {
                            GameManager.Instance.SelfDrawLineController.isLaserOnSystemMenu = false;
                        }
                    }
                }
                else
                {
                    MessageDispatcher.SendMessage(this, VrDispMessageType.SelectorEnable.ToString(), GameManager.Instance.selectorController.selectorshow, 0);
                }
                
            },true);

            MessageDispatcher.AddListener(CommonVREventType.PlaycePortTrigger.ToString(), msg =>
            {
                // Toggles self-teleport: it starts when inactive and allowed, and any other case
                // cancels.
                if (GameManager.Instance.playceporterController.PlaycePortTrigger == 0 && GameManager.Instance.playceporterController.TelCtlEnabled)
                {
                    GameManager.Instance.playceporterController.PlaycePort();

                }
                else
                {
                    GameManager.Instance.playceporterController.CancelTeleporter();
                    
                }

            },true);


            MessageDispatcher.AddListener(CommonVREventType.TeleAllportTrigger.ToString(), msg =>
            {
                // Teleport-all needs another teleport mode already active, teleporting allowed,
                // admin or sadmin rights, and teleport-all not yet running.
                if ((GameManager.Instance.playceporterController.PlaycePortTrigger != 0 ||
                GameManager.Instance.playceporterController.teleSingleTrigger != 0) &&
                 GameManager.Instance.playceporterController.TelCtlEnabled)
                {
                    if (mStaticThings.I.isAdmin || mStaticThings.I.sadmin)
                    {
                        if (GameManager.Instance.playceporterController.teleAllTrigger == 0)
                        {

                            GameManager.Instance.playceporterController.TelePortAll();
                        }
                    }
                }

            },true);


            MessageDispatcher.AddListener(VrDispMessageType.TelePortAvatarFromMobil.ToString(), msg =>
            {
                if (mStaticThings.I.isVRApp)
                {
                    // The avatar id from the message is stored even without admin rights; only
                    // admins then teleport it.
                    mStaticThings.I.NowSelectedAvararid = msg.Data.ToString();
                    if (mStaticThings.I.isAdmin || mStaticThings.I.sadmin)
                    {
                        GameManager.Instance.playceporterController.TelePortSingle();
                    }
                }
            });


            MessageDispatcher.AddListener(CommonVREventType.HFAvatarTeleportTrigger.ToString(), msg =>
            {
                // While teleport-all is active, this cancels it and returns to self or single
                // teleport according to nowtelekind.
                if (GameManager.Instance.playceporterController.teleAllTrigger != 0 && GameManager.Instance.playceporterController.TelCtlEnabled)
                
                {
                    GameManager.Instance.playceporterController.CancelTeleporter();
                    if (GameManager.Instance.playceporterController.nowtelekind == WsTeleportKind.WSTELEPOT_SELF)
                    { 
                        GameManager.Instance.playceporterController.PlaycePort();
                    }
                    else
                    {
                        GameManager.Instance.playceporterController.TelePortSingle();
                    }
                }
            },true);


            MessageDispatcher.AddListener(CommonVREventType.BackSkyBoxButtonClick.ToString(), msg =>
            {
                VRKeyboardMenuController.I.VRKeyboard.SetActive(false);
            },true); 

            MessageDispatcher.AddListener(VrDispMessageType.HideVRKeyboard.ToString(), msg =>
            {
                VRKeyboardMenuController.I.VRKeyboard.SetActive(false);
            });

            MessageDispatcher.AddListener(CommonVREventType.SelectorPointClick.ToString(), msg =>
            {
                if (GameManager.Instance.selector.LastPointObj != null)
                {
                    // Objects marked as VR UI get a pointer click event. Every pointed object, UI
                    // or not, is also broadcast as VRPointClick, which AvatarSitChairController
                    // listens for.
                    if (GameManager.Instance.selector.LastPointObj.GetComponent<VRUISelectorMark>())
                    {
                        UnityEngine.EventSystems.ExecuteEvents.Execute(GameManager.Instance.selector.LastPointObj.gameObject,
                            GameManager.Instance.selector.pointer,
                            UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
                    }
                    
                    MessageDispatcher.SendMessage(null, VRPointObjEventType.VRPointClick.ToString(), GameManager.Instance.selector.LastPointObj, 0);
                }
            },true);

            MessageDispatcher.AddListener(CommonVREventType.LinePointTrigger.ToString(), msg =>
            {
                // Each mode flag equal to 1 performs that kind of teleport, hides the display,
                // broadcasts TeleportConEnable false and clears the flag. The checks run in the
                // order single, all, self.
                if (GameManager.Instance.playceporterController.teleSingleTrigger == 1)
                {
                    GameManager.Instance.playceporterController.GetComponent<VRPlayceporter>().Teleport(WsTeleportKind.WSTELEPOT_SINGLE);
                    GameManager.Instance.playceporterController.GetComponent<VRPlayceporter>().ToggleDisplay(false);

                    MessageDispatcher.SendMessage(this, VrDispMessageType.TeleportConEnable.ToString(), false, 0);
                    GameManager.Instance.playceporterController.teleSingleTrigger = 0;
                }
                if (GameManager.Instance.playceporterController.teleAllTrigger == 1)
                {
                    GameManager.Instance.playceporterController.GetComponent<VRPlayceporter>().Teleport(WsTeleportKind.WSTELEPOT_ALL);
                    GameManager.Instance.playceporterController.GetComponent<VRPlayceporter>().ToggleDisplay(false);

                    MessageDispatcher.SendMessage(this, VrDispMessageType.TeleportConEnable.ToString(), false, 0);
                    GameManager.Instance.playceporterController.teleAllTrigger = 0;
                }
                if (GameManager.Instance.playceporterController.PlaycePortTrigger == 1)
                {

                    GameManager.Instance.playceporterController.GetComponent<VRPlayceporter>().Teleport(WsTeleportKind.WSTELEPOT_SELF);
                    GameManager.Instance.playceporterController.GetComponent<VRPlayceporter>().ToggleDisplay(false);
 
                    MessageDispatcher.SendMessage(this, VrDispMessageType.TeleportConEnable.ToString(), false, 0);
                    GameManager.Instance.playceporterController.PlaycePortTrigger = 0;
                }

            },true);
        }

        void DubbleBcheck()
        {
            // At two presses, the menu is moved to the camera. In a room the menu is toggled and
            // the canvas forced enabled. The laser opens after 0.05 seconds and reads the menu's
            // active state at that time.
            if (Bclick >= 2)
            {
                SetMenuRoot();

                if (GameDataManager.socketIOData.isinroom)
                {
                    SystemMemuEnable(!GUIManager.Instance.UICanvasMain.gameObject.activeSelf);
                    GUIManager.Instance.UICanvasMain.enabled = true;
                    GUIManager.Instance.StartCoroutine(DubbleClickOpenLaser());
                }

                Bclick = 0;
            }
        }

        public void SetMenuRoot()
        {
            GUIManager.Instance.MenuRoot.position = mStaticThings.I.Maincamera.position;
            // Only the camera's yaw is copied, so the menu stays upright.
            GUIManager.Instance.MenuRoot.eulerAngles = new Vector3(0, mStaticThings.I.Maincamera.eulerAngles.y, 0);
        }

        IEnumerator DubbleClickOpenLaser()
        {
            yield return new WaitForSeconds(0.05f);
            GameManager.Instance.selectorController.DubbleClickOpenLaser(GUIManager.Instance.UICanvasMain.gameObject.activeSelf);
        }

        public void SystemMemuEnable(bool en, bool mask = false)
        {
            // In VR, showing also activates the under panel and the canvas collider, and mask=true
            // skips the SystemMenuEnable broadcast.
            if (mStaticThings.I.isVRApp)
            {
                vrmenuenabled = en;
                
                GUIManager.Instance.UICanvasMain.gameObject.SetActive(en);
                GUIManager.Instance.UICanvasMain.enabled = true;
                if(en)
                {
                    underpanel.SetActive(true);
                    GUIManager.Instance.UICanvasMain.GetComponent<Collider>().enabled = true; 
                }
                if (!mask)
                {
                    MessageDispatcher.SendMessage(this, VrDispMessageType.SystemMenuEnable.ToString(), en, 0);
                }
            }
            else
            {
                // Outside VR, only hiding is applied, and it is always broadcast whatever the
                // mask. A request to show does nothing.
                if (!en)
                {
                    GUIManager.Instance.UICanvasMain.gameObject.SetActive(en);
                    MessageDispatcher.SendMessage(this, VrDispMessageType.SystemMenuEnable.ToString(), en, 0);
                }
            }
        }

        IEnumerator clearBclick()
        {
            yield return new WaitForSeconds(0.4f);
            Bclick = 0;
        }

        public override void OnApplicationPause(bool pauseStatus)
        {
            if (!mStaticThings.I.isVRApp && mStaticThings.I.ismobile)
            {
                // Only mobile builds without VR report this: pausing marks the headset unmounted,
                // and gaining focus at 945 marks it mounted. The opposite transitions are ignored.
                if (pauseStatus)
                {
                    CommonVREventController.I.HMDUnmounted();
                }
            }
        }

        public override void OnApplicationFocus(bool focusStatus)
        {
            if (!mStaticThings.I.isVRApp && mStaticThings.I.ismobile)
            {
                if (focusStatus)
                {
                    CommonVREventController.I.HMDMounted();
                }
            }
        }

        public override void OnEnable()
        {

        }

        public override void OnDisable()
        {

        }

        public override void Update()
        {
            // Escape cancels teleporting when the key is released.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                GameManager.Instance.playceporterController.CancelTeleporter();
            }
        }
    }
}
