/*
 * Builds an admin panel that lists the other avatars in the room as buttons, 20 per page, and
 * sends per-avatar commands to whichever avatars are selected. Init binds the scene widgets from
 * BaseMono slots, Start hooks their click handlers, and Update turns the command buttons on or off
 * each frame according to the shared selection list in the avatar manager. Paging and name search
 * both rebuild the button list under avatarspanel, keeping its first child and marking buttons
 * whose avatar is selected. A share section asks the room server to open or close sharing with a
 * random 6-character token, and a 2-second cooldown blocks further share or close requests while
 * it runs.
 */
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using LitJson;
using UnityEngine.Networking;

namespace Main_UI
{
    public class AvatorPanel : HFGenerateBase
    {
        /// <summary>
        /// Number of avatar buttons per page, used both to build a page's index range and to
        /// compute the page count.
        /// </summary>
        private int pagecountnum = 20;

        #region Butotn
        /// <summary>
        /// The buttons bound in Init come in on/off pairs: clicking one sends a command, hides
        /// itself and shows its partner, and the partner reverses this.
        /// </summary>
        public UnderMenuPanel underMenuPanel;
        public Button ShareButton;
        public Text ShareText;
        Button SearchButton;
        Button GetAllAvatorButton;
        InputField SearchUserName;
        Button LocationButton;
        Button MoveButton;
        Button CloseMoveButton;//关闭强制就座
        Button LaserPenButton;
        Button CloseLaserPenButton;//关闭激光笔
        Button BrushButton;
        Button CloseBrushButton;//关闭笔刷
        Button MicrophoneButton;
        Button CloseMicrophoneButton;//关闭麦克风开关
        Button MuteButton;
        Button CloseMuteButton;//关闭
        Button HeightAddButton;
        Button HeightReduceButton;
        Button KickOutButton;
        public RectTransform avatarspanel;
        public Transform pageGrid;
        public Toggle AllSelelcttoggle;
        public GameObject UIAvatorButton;
        #endregion

        /// <summary>
        /// Zero-based page index shown by GotoPage. It is kept between calls, so reloading the list
        /// returns to the last page, clamped if it has grown too large.
        /// </summary>
        int nowpage = 0;
        public RoomButtonMark NowRoomButton { get { return GUIManager.NowRoomButton; } }
        /// <summary>
        /// Alphabet of 29 characters from which GenerateRandomString draws share tokens.
        /// </summary>
        char[] constant =
         {
            '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', 'k', 'm', 'n', 'p', 'r', 's', 't', 'w', 'x', 'y'
        };

        /// <summary>
        /// Fills the widget fields from fixed slots in BaseMono.ExtralDatas and the button prefab
        /// from ExtralDataObjs[0]. The slot numbers have to match how BaseMono is set up, and this
        /// must run before Start, which attaches listeners to these fields.
        /// </summary>
        public override void Init()
        {
            ShareButton = BaseMono.ExtralDatas[12].Target.GetComponent<Button>();
            ShareText = BaseMono.ExtralDatas[13].Target.GetComponent<Text>();
            SearchUserName = BaseMono.ExtralDatas[14].Target.GetComponent<InputField>();
            SearchButton = BaseMono.ExtralDatas[15].Target.GetComponent<Button>();
            GetAllAvatorButton = BaseMono.ExtralDatas[16].Target.GetComponent<Button>();
            LocationButton = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
            MoveButton = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();
            CloseMoveButton = BaseMono.ExtralDatas[17].Target.GetComponent<Button>();
            LaserPenButton = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
            CloseLaserPenButton = BaseMono.ExtralDatas[18].Target.GetComponent<Button>();
            BrushButton = BaseMono.ExtralDatas[3].Target.GetComponent<Button>();
            CloseBrushButton = BaseMono.ExtralDatas[19].Target.GetComponent<Button>();
            MicrophoneButton = BaseMono.ExtralDatas[4].Target.GetComponent<Button>();
            CloseMicrophoneButton = BaseMono.ExtralDatas[20].Target.GetComponent<Button>();
            MuteButton = BaseMono.ExtralDatas[5].Target.GetComponent<Button>();
            CloseMuteButton = BaseMono.ExtralDatas[21].Target.GetComponent<Button>();
            HeightAddButton = BaseMono.ExtralDatas[6].Target.GetComponent<Button>();
            HeightReduceButton = BaseMono.ExtralDatas[7].Target.GetComponent<Button>();
            KickOutButton = BaseMono.ExtralDatas[8].Target.GetComponent<Button>();
            avatarspanel = BaseMono.ExtralDatas[9].Target.GetComponent<RectTransform>();

            pageGrid = BaseMono.ExtralDatas[10].Target;

            AllSelelcttoggle = BaseMono.ExtralDatas[11].Target.GetComponent<Toggle>();
            UIAvatorButton = BaseMono.ExtralDataObjs[0].Target as GameObject;
        }
        /// <summary>
        /// Results of the last name search, which SameName and GotoPageName page through in place
        /// of the full avatar list.
        /// </summary>
        List<WsAvatarFrame> SameAvatarList = new List<WsAvatarFrame>();
        public override void Awake()
        {
        }
        public override void Start()
        {
            ShareButton.onClick.AddListener(ShareClick);
            SearchButton.onClick.AddListener(SearchUserClick);
            GetAllAvatorButton.onClick.AddListener(GetAllAvatars);

            LocationButton.onClick.AddListener(LocationClick);
            // Each lambda passes false from the first button of a pair and true from its close
            // partner; MoveClick(false) sends VRFixed_off and MoveClick(true) sends VRFixed_on.
            MoveButton.onClick.AddListener(() =>
            {
                MoveClick(false);
                MoveButton.gameObject.SetActive(false);
                CloseMoveButton.gameObject.SetActive(true);
            });
            CloseMoveButton.onClick.AddListener(() =>
            {
                MoveClick(true);
                MoveButton.gameObject.SetActive(true);
                CloseMoveButton.gameObject.SetActive(false);
            });
            LaserPenButton.onClick.AddListener(() =>
            {
                LaserPenClick(false);
                LaserPenButton.gameObject.SetActive(false);
                CloseLaserPenButton.gameObject.SetActive(true);
            });
            CloseLaserPenButton.onClick.AddListener(() =>
            {
                LaserPenClick(true);
                LaserPenButton.gameObject.SetActive(true);
                CloseLaserPenButton.gameObject.SetActive(false);
            });

            // The brush pair uses AdminsetOtherEnable: BrushButton sends VrRoomPenOff and
            // CloseBrushButton sends VrRoompenOn.
            BrushButton.onClick.AddListener(() =>
            {
                AdminsetOtherEnable(false);
                BrushButton.gameObject.SetActive(false);
                CloseBrushButton.gameObject.SetActive(true);

            });
            CloseBrushButton.onClick.AddListener(() =>
            {
                AdminsetOtherEnable(true);
                BrushButton.gameObject.SetActive(true);
                CloseBrushButton.gameObject.SetActive(false);

            });
            // MicrophoneButton leads to SetMicrophoneOff and CloseMicrophoneButton to
            // SetMicrophoneOn, through MicrophoneClick.
            MicrophoneButton.onClick.AddListener(() =>
            {
                MicrophoneClick(false);
                MicrophoneButton.gameObject.SetActive(false);
                CloseMicrophoneButton.gameObject.SetActive(true);
            });
            CloseMicrophoneButton.onClick.AddListener(() =>
            {
                MicrophoneClick(true);
                MicrophoneButton.gameObject.SetActive(true);
                CloseMicrophoneButton.gameObject.SetActive(false);

            });

            // MuteButton leads to SetForceMutedOff and CloseMuteButton to SetForceMutedOn, through
            // SpeakClick.
            MuteButton.onClick.AddListener(() =>
            {
                SpeakClick(false);
                MuteButton.gameObject.SetActive(false);
                CloseMuteButton.gameObject.SetActive(true);
            });
            CloseMuteButton.onClick.AddListener(() =>
            {
                SpeakClick(true);
                MuteButton.gameObject.SetActive(true);
                CloseMuteButton.gameObject.SetActive(false);

            });

            HeightAddButton.onClick.AddListener(StatureUpClick);
            HeightReduceButton.onClick.AddListener(StatureDownClick);
            KickOutButton.onClick.AddListener(LoginOutClick);

            AllSelelcttoggle.onValueChanged.AddListener(AllSelectAvatorClick);
        }

        /// <summary>
        /// Used by the get-all button to leave a search: rebuilds the full paged list and then
        /// refreshes the share widgets from the current room token.
        /// </summary>
        public void GetAllAvatars()
        {
            LoadAvatarButtonList();
            InitShareButton();
        }
        public override void OnEnable()
        {
            base.OnEnable();
            // Speak-status messages are listened for only while the panel is enabled, and
            // OnDisable removes the same handler, so no callbacks arrive while it is hidden.
            MessageDispatcher.AddListener(VrDispMessageType.SpeakStatusChange.ToString(), AvatarSpeakStatusChange);

        }
        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener(VrDispMessageType.SpeakStatusChange.ToString(), AvatarSpeakStatusChange);
        }
        /// <summary>
        /// Expects the message Sender to be an avatar id string and Data to be a bool. Every listed
        /// button whose avatar has that id gets its mic image set; ids not on the current page are
        /// ignored.
        /// </summary>
        private void AvatarSpeakStatusChange(IMessage msg)
        {

            string aid = (string)msg.Sender;
            // Starts at child 1, because child 0 of avatarspanel is never an avatar button; every
            // loop over this panel skips it in the same way.
            for (int i = 1; i < avatarspanel.transform.childCount; i++)
            {
                if (avatarspanel.transform.GetChild(i).GetComponent<UiAvatarButtonClick>().avatar.id.Equals(aid))
                {
                    avatarspanel.transform.GetChild(i).GetComponent<UiAvatarButtonClick>().SetMicImage((bool)msg.Data);
                }

            }
        }

        /// <summary>
        /// Runs every frame while the panel object is active: a non-empty selection enables the
        /// command buttons, and an empty one disables them and clears the select-all toggle.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (!BaseMono.gameObject.activeSelf)
                return;
            if (GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count != 0)
            {
                ShowControlButtons(true);
            }
            else
            {
                ShowControlButtons(false);
                // Changing the toggle fires AllSelectAvatorClick(false) through its onValueChanged
                // listener, which then clears the selection lists unless CancelAllSelect is set.
                AllSelelcttoggle.isOn = false;
            }

        }
        /// <summary>
        /// Sets interactable on every child of the LocationButton's parent, LocationButton
        /// included, so each child there needs a Button component.
        /// </summary>
        private void ShowControlButtons(bool open)
        {
            for (int i = 0; i < LocationButton.transform.parent.childCount; i++)
            {
                LocationButton.transform.parent.GetChild(i).GetComponent<Button>().interactable = open;
            }
        }
        /// <summary>
        /// Rebuilt on every access: walks AllStaticAvatarList in order, skips the local avatar's
        /// own id and any id missing from AllStaticAvatarsDic, and pairs each remaining id with its
        /// frame. For example, ids [me, A, B] where B has no entry give [(A, frameA)].
        /// </summary>
        private List<KeyValuePair<string, WsAvatarFrame>> wsAvatarFrame
        {
            get
            {
                List<KeyValuePair<string, WsAvatarFrame>> otherAvatars = new List<KeyValuePair<string, WsAvatarFrame>>();

                for (int i = 0; i < mStaticThings.AllStaticAvatarList.Count; i++)
                {
                    if (mStaticThings.AllStaticAvatarList[i] != mStaticThings.I.mAvatarID)
                    {
                        if (mStaticThings.AllStaticAvatarsDic.ContainsKey(mStaticThings.AllStaticAvatarList[i]))
                        {
                            otherAvatars.Add(new KeyValuePair<string, WsAvatarFrame>(mStaticThings.AllStaticAvatarList[i], mStaticThings.AllStaticAvatarsDic[mStaticThings.AllStaticAvatarList[i]]));
                        }

                    }

                }
                return otherAvatars;
            }
        }
        
        /// <summary>
        /// Rebuilds the full list, but only for admins (isAdmin or sadmin) and only while the panel
        /// is active in the hierarchy; otherwise it does nothing.
        /// </summary>
        public void LoadAvatarButtonList()
        {
            if (!mStaticThings.I.isAdmin && !mStaticThings.I.sadmin)
                return;
            if (!BaseMono.gameObject.activeInHierarchy)
                return;
            // Clears the search box and hides the get-all button, since after this call the full
            // list is shown instead of search results.
            SearchUserName.text = null;
            GetAllAvatorButton.gameObject.SetActive(false);
            // Page count rounds up: 45 other avatars at 20 per page gives ceil(2.25) = 3 pages; 0
            // avatars gives 0.
            int maxPageNum = Mathf.CeilToInt(wsAvatarFrame.Count * 1f / pagecountnum);
            pageGrid.GetComponent<PageGrid>().maxPageIndex = maxPageNum;
            pageGrid.GetComponent<PageGrid>().UpadateUIPageFromHead();
            //关闭UI
            for (int i = 0; i < pageGrid.childCount; i++)
            { if (pageGrid.GetChild(i)) { pageGrid.GetChild(i).gameObject.SetActive(false); } }

            // The list is rebuilt before the page buttons are shown, so GotoPage has already
            // clamped nowpage by the time the page buttons are wired.
            GotoPage(nowpage);

            //点击页
            if (maxPageNum < 7)
            {
                for (int i = 0; i < maxPageNum; i++)
                {
                    if (pageGrid.GetChild(i))
                    {
                        pageGrid.GetChild(i).gameObject.SetActive(true);
                        pageGrid.GetChild(i).GetComponent<UIPage>().action = GotoPage;
                    }
                }
                pageGrid.GetComponent<PageGrid>().action = GotoPage;//highLight
            }
            else
            {
                for (int i = 0; i < 7; i++)
                {
                    if (pageGrid.GetChild(i))
                    {
                        pageGrid.GetChild(i).gameObject.SetActive(true);
                        pageGrid.GetChild(i).GetComponent<UIPage>().action = GotoPage;
                    }
                }
                pageGrid.GetComponent<PageGrid>().action = GotoPage;
            }
          
        }
        /// <summary>
        /// Clamps the requested page, destroys the current buttons, creates buttons for the slice
        /// [page*20, page*20+20) of wsAvatarFrame, and then restores the selection markers and mic
        /// icons.
        /// </summary>
        private void GotoPage(int setPage)
        {
            var clientAvatars = GameManager.Instance.avatarManager.GetAllAvatarDrivers();

            // The upper bound comes from integer division of the avatar-driver count: with 45
            // drivers, 45/20 = 2, so a request for page 5 becomes page 2 and covers indices 40 to
            // 59.
            if (setPage <= clientAvatars.Count / pagecountnum)
            {
                nowpage = setPage;
            }
            else
            {
                nowpage = clientAvatars.Count / pagecountnum;
            }

            for (int i = 1; i < avatarspanel.transform.childCount; i++)
            {
                // Destroy takes effect at the end of the frame, so the old children still count in
                // childCount later in this method. The marker loop below therefore also visits
                // buttons that are about to go.
                UnityEngine.Object.Destroy(avatarspanel.transform.GetChild(i).gameObject);
            }
            for (int ii = nowpage * pagecountnum; ii < (nowpage + 1) * pagecountnum; ii++)
            {
                // Indices past the list end are skipped, so the last page holds only the
                // remainder, for example 5 buttons at indices 40 to 44 out of 45.
                if (ii < wsAvatarFrame.Count)
                {
                    GameObject go = UnityEngine.Object.Instantiate(UIAvatorButton, avatarspanel.transform);
                    go.GetComponent<UiAvatarButtonClick>().avatar = wsAvatarFrame[ii].Value;
                    // If AvatarMicStatusDic has an entry for this avatar id, its value overrides
                    // the frame's vol; the sign of vol later picks the mic icon.
                    if (GameDataManager.avatarData.AvatarMicStatusDic.ContainsKey(wsAvatarFrame[ii].Key))
                    {
                        go.GetComponent<UiAvatarButtonClick>().avatar.vol = GameDataManager.avatarData.AvatarMicStatusDic[wsAvatarFrame[ii].Key];
                    }

                }
            }
            for (int i = 1; i < avatarspanel.transform.childCount; i++)
            {
                // Stops the whole pass at the first child without a UiAvatarButtonClick, so no
                // later child gets its marker or mic icon set.
                if (avatarspanel.transform.GetChild(i).GetComponent<UiAvatarButtonClick>() == null)
                    return;
                UiAvatarButtonClick buttonclick = avatarspanel.transform.GetChild(i).GetComponent<UiAvatarButtonClick>();
                for (int n = 0; n < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; n++)
                {
                    if (GameManager.Instance.avatarManager.SelectwsAvatarFrames[n].id == buttonclick.avatar.id)
                    {
                        // A button's second child is the selection marker and is turned on when
                        // the button's avatar id is in the shared selection list.
                        avatarspanel.transform.GetChild(i).transform.GetChild(1).gameObject.SetActive(true);

                    }
                }
                // A negative vol shows the mic as off; zero or positive shows it as on.
                if (buttonclick.avatar.vol < 0)
                {
                    buttonclick.SetMicImage(false);
                }
                else
                {
                    buttonclick.SetMicImage(true);
                }
            }

        }

        /// <summary>
        /// Handles the select-all toggle. Turning it on marks every visible button and replaces the
        /// selection with every other avatar in the room, including those on other pages. Nothing
        /// happens while the panel holds only its first child.
        /// </summary>
        private void AllSelectAvatorClick(bool isOn)
        {

            if (avatarspanel.childCount <= 1)
            {
                return;
            }
            if (isOn)
            {
                for (int i = 1; i < avatarspanel.childCount; i++)
                {
                    avatarspanel.GetChild(i).GetChild(1).gameObject.SetActive(true);
                }


                GameManager.Instance.avatarManager.SelectwsAvatarFrames.Clear();
                if (wsAvatarFrame != null)
                {
                    for (int i = 0; i < wsAvatarFrame.Count; i++)
                    {
                        GameManager.Instance.avatarManager.SelectwsAvatarFrames.Add(wsAvatarFrame[i].Value);
                    }
                }

            }
            else
            {

                // CancelAllSelect suppresses exactly one clear: when it is set, the off event
                // leaves both selection lists alone, and the flag is reset to false afterwards
                // either way.
                if (!GameManager.Instance.avatarManager.CancelAllSelect)
                {
                    for (int i = 1; i < avatarspanel.childCount; i++)
                    {
                        avatarspanel.GetChild(i).GetChild(1).gameObject.SetActive(false);
                    }
                    GameManager.Instance.avatarManager.SelectwsAvatarFrames.Clear();
                    GameManager.Instance.playceporterController.teleportSelectedAvatars.Clear();
                }
                GameManager.Instance.avatarManager.CancelAllSelect = false;
            }
        }




        /// <summary>
        /// Rebuilds the teleport target list from the selection, leaving out the local avatar. One
        /// target teleports singly through NowSelectedAvararid, two or more use TelePortAll, and an
        /// empty list does nothing.
        /// </summary>
        private void LocationClick()
        {
            GameManager.Instance.playceporterController.teleportSelectedAvatars.Clear();
            for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
            {
                if (!mStaticThings.I.mAvatarID.Equals(GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id))
                {
                    GameManager.Instance.playceporterController.teleportSelectedAvatars.Add(GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id);
                }
            }
            if (GameManager.Instance.playceporterController.teleportSelectedAvatars.Count == 1)
            {
                mStaticThings.I.NowSelectedAvararid = GameManager.Instance.playceporterController.teleportSelectedAvatars[0];
                GameManager.Instance.playceporterController.TelePortSingle();
            }
            else if (GameManager.Instance.playceporterController.teleportSelectedAvatars.Count > 1)
            {
                GameManager.Instance.playceporterController.TelePortAll();
            }
        }
        /// <summary>
        /// Like the other command handlers below, this sends one order per selected avatar. The
        /// avatar's id is written into mStaticThings.I.NowSelectedAvararid just before each
        /// CommitWsEnumOrder, because the commit call itself takes no id.
        /// </summary>
        private void MoveClick(bool placeon)
        {
            if (placeon)
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id;

                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.VRFixed_on, false, false);
                }
            }
            else
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id;

                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.VRFixed_off, false, false);
                }
            }
        }
        /// <summary>
        /// true sends VrRoomLaserPointerOn and false sends VrRoomLaserPointerOff to each selected
        /// avatar.
        /// </summary>
        private void LaserPenClick(bool laser)
        {
            if (laser)
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id;

                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.VrRoomLaserPointerOn, false, false);
                }
            }
            else
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id;

                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.VrRoomLaserPointerOff, false, false);
                }
            }

        }
        /// <summary>
        /// Public so it can be called from outside; true sends VrRoompenOn and false sends
        /// VrRoomPenOff to each selected avatar.
        /// </summary>
        public void AdminsetOtherEnable(bool openPen)
        {
            if (openPen)
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id;
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.VrRoompenOn, false, false);
                }
            }
            else
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id;
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.VrRoomPenOff, false, false);
                }
            }

        }

        private void MicrophoneClick(bool microphone)//麦克风开关
        {

            // Along with each order, the matching button's mic icon is set straight away: the On
            // order passes false to MicroAvatarShow and the Off order passes true.
            if (microphone)
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id;
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.SetMicrophoneOn, false, false);
                    MicroAvatarShow(GameManager.Instance.avatarManager.SelectwsAvatarFrames[i], false);
                }
            }
            else
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id;
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.SetMicrophoneOff, false, false);
                    MicroAvatarShow(GameManager.Instance.avatarManager.SelectwsAvatarFrames[i], true);
                }
            }
        }
        /// <summary>
        /// Finds the buttons whose avatar equals the given frame by Equals rather than by id, and
        /// sets their mic image to Open. Avatars not on the current page are left alone.
        /// </summary>
        private void MicroAvatarShow(WsAvatarFrame WAF, bool Open)
        {
            if (Open)
            {
                for (int i = 1; i < avatarspanel.transform.childCount; i++)
                {
                    if (avatarspanel.transform.GetChild(i).GetComponent<UiAvatarButtonClick>().avatar.Equals(WAF))
                    {

                        avatarspanel.transform.GetChild(i).GetComponent<UiAvatarButtonClick>().SetMicImage(true);
                    }

                }
            }
            else
            {
                for (int i = 1; i < avatarspanel.transform.childCount; i++)
                {
                    if (avatarspanel.transform.GetChild(i).GetComponent<UiAvatarButtonClick>().avatar.Equals(WAF))
                    {
                        avatarspanel.transform.GetChild(i).GetComponent<UiAvatarButtonClick>().SetMicImage(false);
                    }
                }
            }
        }
        /// <summary>
        /// true sends SetForceMutedOn and false sends SetForceMutedOff to each selected avatar.
        /// </summary>
        private void SpeakClick(bool speak)
        {
            if (speak)
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id;
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.SetForceMutedOn, false, false);
                }
            }
            else
            {
                for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
                {
                    mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id;
                    GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.SetForceMutedOff, false, false);
                }
            }

        }
        /// <summary>
        /// Sends setHeightOn to each selected avatar; StatureDownClick sends setHeightOff in the
        /// same way.
        /// </summary>
        private void StatureUpClick()
        {

            for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
            {
                mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id;
                GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.setHeightOn, false, false);
            }
        }

        private void StatureDownClick()
        {
            for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
            {
                mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id;
                GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.setHeightOff, false, false);
            }
        }


        /// <summary>
        /// Sends KickOut to each selected avatar and then empties the selection, so the next Update
        /// disables the command buttons.
        /// </summary>
        private void LoginOutClick()
        {
            for (int i = 0; i < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; i++)
            {
                mStaticThings.I.NowSelectedAvararid = GameManager.Instance.avatarManager.SelectwsAvatarFrames[i].id;
                GameManager.Instance.orderController.CommitWsEnumOrder(VROrderName.KickOut, false, false);
            }
            GameManager.Instance.avatarManager.SelectwsAvatarFrames.Clear();

        }

        #region share
        /// <summary>
        /// Chooses the action from the button's current label: if it reads the "16" string from the
        /// PC_RoomPanel table, sharing is requested and the label switches to "17" at once, before
        /// the server replies; any other label closes sharing.
        /// </summary>
        private void ShareClick()
        {
            if (ShareButton.transform.GetChild(0).GetComponent<Text>().text.Equals(LanguageDataBase.GetLanguageString("PC_RoomPanel", "16")))
            {
                ShareButton.transform.GetChild(0).GetComponent<Text>().text = LanguageDataBase.GetLanguageString("PC_RoomPanel", "17");
                ShareNowRoom();
            }
            else
            {
                CloseShareNowRoom();
            }
        }
        /// <summary>
        /// Syncs the share widgets with the room: a non-empty nowtoken on the current room button
        /// shows it as shared, while no room button or an empty token shows the closed state.
        /// </summary>
        public void InitShareButton()
        {
            if (NowRoomButton != null)
            {
                if (NowRoomButton.nowtoken != "")
                {
                    SetShareStatus();
                }
                else
                {
                    SetCloseStatus();
                }
            }
            else
            {
                SetCloseStatus();
            }
        }
        /// <summary>
        /// issharing works as a 2-second lock shared with CloseShareNowRoom. A second share or
        /// close click within that time only logs a yellow notice and sends no request.
        /// </summary>
        private void ShareNowRoom()
        {
            if (!issharing)
            {
                BaseMono.StartCoroutine(IE_ShareNowRoom());
                issharing = true;
                BaseMono.StopCoroutine(csharing());
                BaseMono.StartCoroutine(csharing());
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_0"), InfoColor.yellow, 3);
            }
        }

        /// <summary>
        /// Disables the share button for 2 seconds, then clears issharing and enables the button
        /// again, whether or not the request has finished.
        /// </summary>
        IEnumerator csharing()
        {
            ShareButton.interactable = false;
            yield return new WaitForSeconds(2);
            issharing = false;
            ShareButton.interactable = true;
        }
        /// <summary>
        /// The token is generated before the room check. Without a room button or its roominfo the
        /// widgets go to the closed state and no request is made.
        /// </summary>
        IEnumerator IE_ShareNowRoom()
        {
          string gentoken = GenerateRandomString(6);

            if (NowRoomButton == null||NowRoomButton.roominfo == null)
            {
                SetCloseStatus();
                yield break;
            }
            // The GET URL is built from serverhttp, the server address, the API version, the
            // sharerooms path with the room's vr_rooms_id and the new token, and then urltokenfix
            // is appended.
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/" + "sharerooms?roomid=" + NowRoomButton.roominfo["vr_rooms_id"].ToString() + "&token=" + gentoken;
            url += mStaticThings.urltokenfix;
            var request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            // On a transport error the error is logged in red, the request is disposed and the
            // widgets go back to the closed state.
            if (request.error != null)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_1") + request.error, InfoColor.red, 6);
                request.Dispose();
                SetCloseStatus();
                yield break;
            }
            JsonData jd = JsonMapper.ToObject(request.downloadHandler.text);
            request.Dispose();

            // Only an info field equal to "ok" counts as success; the token is then stored on the
            // room button so that InitShareButton and IESetShareStatus can read it. Any other info
            // value is shown in red and the panel returns to closed.
            if (jd["info"].ToString() == "ok")
            {
                if (NowRoomButton != null)
                {
                    NowRoomButton.nowtoken = gentoken;
                }

                SetShareStatus();
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_2"), InfoColor.green, 6);
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_3") + jd["info"].ToString(), InfoColor.red, 6);
                SetCloseStatus();

            }
        }

        /// <summary>
        /// Set by ShareNowRoom and CloseShareNowRoom and cleared only by csharing after 2 seconds.
        /// </summary>
        bool issharing = false;
        private void CloseShareNowRoom()
        {
            if (!issharing)
            {
                BaseMono.StartCoroutine(IE_CloseShareNowRoom());
                issharing = true;
                BaseMono.StopCoroutine(csharing());
                BaseMono.StartCoroutine(csharing());
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_4"), InfoColor.yellow, 3);
            }
        }
        /// <summary>
        /// Sends the closerooms request for the room's vr_rooms_id. On a transport error it logs
        /// and leaves both the label and the token unchanged.
        /// </summary>
        IEnumerator IE_CloseShareNowRoom()
        {
            if (NowRoomButton == null || NowRoomButton.roominfo == null)
            {
                yield break;
            }
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/" + "closerooms?roomid=" + NowRoomButton.roominfo["vr_rooms_id"].ToString();
            url += mStaticThings.urltokenfix;
            var request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            if (request.error != null)
            {
                Debug.LogWarning("Room Server get /userlogin error");
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_5") + request.error, InfoColor.red, 6);
                request.Dispose();
                yield break;
            }

            JsonData jd = JsonMapper.ToObject(request.downloadHandler.text);
            request.Dispose();

            // On "ok" the stored token is emptied and the widgets reset; a failure message is only
            // logged, so the panel still shows the room as shared.
            if (jd["info"].ToString() == "ok")
            {
                if (NowRoomButton != null)
                {
                    NowRoomButton.nowtoken = "";
                }
                SetCloseStatus();
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_6"), InfoColor.green, 4);

            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_7") + jd["info"].ToString(), InfoColor.red, 6);
            }
        }
        private void SetShareStatus()
        {
            BaseMono.StartCoroutine(IESetShareStatus());
        }
        /// <summary>
        /// Waits half a second before showing the token row with the room button's current nowtoken
        /// and setting the label to the "17" string.
        /// </summary>
        IEnumerator IESetShareStatus()
        {
            yield return new WaitForSeconds(.5f);
            ShareText.transform.parent.gameObject.SetActive(true);
            ShareText.text = NowRoomButton.nowtoken;
            ShareButton.transform.GetChild(0).GetComponent<Text>().text = LanguageDataBase.GetLanguageString("PC_RoomPanel", "17");
          
        }
        /// <summary>
        /// Empties and hides the token row and sets the label back to the "16" string, which
        /// ShareClick reads as "not shared".
        /// </summary>
        private void SetCloseStatus()
        {
            ShareText.text = "";
            ShareText.transform.parent.gameObject.SetActive(false);
            ShareButton.transform.GetChild(0).GetComponent<Text>().text = LanguageDataBase.GetLanguageString("PC_RoomPanel", "16");
        }

        /// <summary>
        /// Builds each character from 4 bytes of a cryptographic random generator, read as a uint
        /// and reduced modulo 29. For example, a value of 100 gives 100 % 29 = 13, which is 'e'.
        /// Six characters allow 29^6 = 594,823,321 tokens.
        /// </summary>
        public string GenerateRandomString(int length)
        {
            string result = string.Empty;
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < length; i++)
                {
                    random.GetBytes(buffer);
                    result += constant[BitConverter.ToUInt32(buffer, 0) % (uint)constant.Length];
                }
            }
            return result;
        }
        #endregion
        /// <summary>
        /// Collects the other avatars whose name contains the search text as a literal,
        /// case-sensitive substring; Regex.Escape keeps characters such as '.' from acting as
        /// patterns.
        /// </summary>
        private void SearchUserClick()
        {

            SameAvatarList.Clear();
            for (int i = 0; i < wsAvatarFrame.Count; i++)
            {
                if (Regex.IsMatch(wsAvatarFrame[i].Value.name, Regex.Escape(SearchUserName.text)))
                {
                    SameAvatarList.Add(wsAvatarFrame[i].Value);

                }
            }
            // An empty search restores the full list through LoadAvatarButtonList instead of
            // showing matches.
            if (SearchUserName.text == "")
            {
                LoadAvatarButtonList();
            }
            else
            {
                GetAllAvatorButton.gameObject.SetActive(true);
                if (SameAvatarList.Count != 0)
                {
                    SameName();
                }
                else
                {
                    // With no matches, all buttons after the first child are destroyed and every
                    // page button is hidden.
                    for (int i = 1; i < avatarspanel.transform.childCount; i++)
                    {
                        UnityEngine.Object.Destroy(avatarspanel.transform.GetChild(i).gameObject);
                    }
                    for (int i = 0; i < pageGrid.childCount; i++)
                    {
                        pageGrid.GetChild(i).gameObject.SetActive(false);
                    }
                }
            }
        }
        /// <summary>
        /// Pages through the search results the same way LoadAvatarButtonList pages the full list,
        /// but always starts at page 0 and wires the page buttons to GotoPageName.
        /// </summary>
        void SameName()
        {
            int maxPageNum = Mathf.CeilToInt(SameAvatarList.Count * 1f / pagecountnum);
            pageGrid.GetComponent<PageGrid>().maxPageIndex = maxPageNum;
            GotoPageName(0);
            //点击页
            if (maxPageNum < 7)
            {
                for (int i = 0; i < maxPageNum; i++)
                {
                    pageGrid.GetChild(i).gameObject.SetActive(true);
                    pageGrid.GetChild(i).GetComponent<UIPage>().action = GotoPageName;
                }
                pageGrid.GetComponent<PageGrid>().action = GotoPageName;//highLight
            }
            else
            {
                for (int i = 0; i < 7; i++)
                {
                    pageGrid.GetChild(i).gameObject.SetActive(true);
                    pageGrid.GetChild(i).GetComponent<UIPage>().action = GotoPageName;
                }
                pageGrid.GetComponent<PageGrid>().action = GotoPageName;
            }
        }
        /// <summary>
        /// Builds the given page of SameAvatarList without clamping the index; a page past the end
        /// yields no buttons. Mic status is looked up by the frame's own id here rather than by a
        /// list key.
        /// </summary>
        private void GotoPageName(int setPage)
        {

            //清除列表
            for (int i = 1; i < avatarspanel.transform.childCount; i++)
            {
                UnityEngine.Object.Destroy(avatarspanel.transform.GetChild(i).gameObject);
            }

            for (int ii = setPage * pagecountnum; ii < (setPage + 1) * pagecountnum; ii++)
            {
                if (ii < SameAvatarList.Count)
                {
                    GameObject go = UnityEngine.Object.Instantiate(UIAvatorButton, avatarspanel.transform);
                    go.GetComponent<UiAvatarButtonClick>().avatar = SameAvatarList[ii];
                    if (GameDataManager.avatarData.AvatarMicStatusDic.ContainsKey(SameAvatarList[ii].id))
                    {
                        go.GetComponent<UiAvatarButtonClick>().avatar.vol = GameDataManager.avatarData.AvatarMicStatusDic[SameAvatarList[ii].id];
                    }

                }
            }
            // Same restore pass as in GotoPage: it marks selected avatars, sets mic icons from the
            // sign of vol, and stops at the first child without a UiAvatarButtonClick.
            for (int i = 1; i < avatarspanel.transform.childCount; i++)
            {
                if (avatarspanel.transform.GetChild(i).GetComponent<UiAvatarButtonClick>() == null)
                    return;
                UiAvatarButtonClick buttonclick = avatarspanel.transform.GetChild(i).GetComponent<UiAvatarButtonClick>();
                for (int n = 0; n < GameManager.Instance.avatarManager.SelectwsAvatarFrames.Count; n++)
                {
                    if (GameManager.Instance.avatarManager.SelectwsAvatarFrames[n].id == buttonclick.avatar.id)
                    {
                        avatarspanel.transform.GetChild(i).transform.GetChild(1).gameObject.SetActive(true);

                    }
                }
                if (buttonclick.avatar.vol < 0)
                {
                    buttonclick.SetMicImage(false);
                }
                else
                {
                    buttonclick.SetMicImage(true);
                }
            }
        }
    }
}
