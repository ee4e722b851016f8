/*
 * Builds the channel and room selection UI and connects the user to a chosen room. Init looks up
 * the sub-panels by their index in BaseMono.ExtralDatas, fetches each panel's controller and gives
 * it this panel as getRoomSelectController, so Init must run before any handler that uses those
 * controllers. Room-list buttons under BtnRoot are switched on one at a time as the dispatcher
 * messages from Start arrive, and buttonstring records which ones are already set up.
 * MenuConnectWSRoom fetches one room's data, copies it into mStaticThings and derives the room
 * server URLs from it. It then calls ConnectWSRoom, which checks the room's current head count
 * against its limit before posting StartServerProcDone.
 */
using com.ootii.Messages;
using FrameWork;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
namespace Main_UI
{
    public class ChannelPanel : HFGenerateBaseMsg
    {
        /// <summary>
        /// The controller fields below are filled in Init from the panel objects, and each one is
        /// handed this panel through its getRoomSelectController field.
        /// </summary>
        public GetGroups getGroups;
        public RoomInfo roomInfoController;
        public VRSelectRoom vRSelectRoomController;
        public RoomShare roomShareController;
        public SelectAvatar selectAvatarController;
        public SelectGroup selectGroup;
        /// <summary>
        /// 选择群组界面
        /// </summary>
        public GameObject SeclectPanel;
        /// <summary>
        /// Any values set for these panel fields before Init are overwritten there from fixed
        /// ExtralDatas indices.
        /// </summary>
        public GameObject SelectRoomPanel;
        public GameObject JoinRoomPanel;
        public GameObject RoomListPanel;
        public GameObject RoomInfoPanel;
        public GameObject SAvatarsPanel;
        public Transform BtnRoot;
        public GameObject PanelMask;
        /// <summary>
        /// Set on each GetRoomInfo call and read later by IE_ConnectWSRoom. When true, vipNumber
        /// extra places are added to the room limit. The value stays until the next GetRoomInfo
        /// call.
        /// </summary>
        public bool IgnoreMaxNumberLimit;
        /// <summary>
        /// Parsed from vr_rooms_vip in MenuConnectWSRoom. It is kept on this panel rather than in
        /// mStaticThings and only matters when IgnoreMaxNumberLimit is set.
        /// </summary>
        public int vipNumber=0;
        /// <summary>
        /// Tags for the BtnRoot slots already set up: "0" join, "1" group rooms, "2" public rooms,
        /// "3" own rooms. The Get*Rooms handlers check it so a slot is set up, and gets a click
        /// listener, only once per ClearBtn cycle.
        /// </summary>
        public List<string> buttonstring = new List<string>();
        /// <summary>
        /// Only the panels in this dictionary are switched by OpenPanel. JoinRoomPanel and
        /// SeclectPanel are not in it, so OpenPanel leaves their state unchanged.
        /// </summary>
        public Dictionary<string, GameObject> listPanel = new Dictionary<string, GameObject>();
        /// <summary>
        /// The indices map as follows: 0 is the room select panel, and its Info[0] is the button
        /// root. 1 is join, 2 is room list, 3 is room info, 4 is the mask, 5 is avatars and 6 is
        /// group select. Dictionary.Add throws on a duplicate key, so a second Init call on the
        /// same instance fails when it reaches listPanel.
        /// </summary>
        public override void Init()
        {
            SelectRoomPanel = BaseMono.ExtralDatas[0].Target.gameObject;
            BtnRoot = BaseMono.ExtralDatas[0].Info[0].Target;
            JoinRoomPanel = BaseMono.ExtralDatas[1].Target.gameObject;
            RoomListPanel = BaseMono.ExtralDatas[2].Target.gameObject;
            RoomInfoPanel = BaseMono.ExtralDatas[3].Target.gameObject;
            PanelMask = BaseMono.ExtralDatas[4].Target.gameObject;
            SAvatarsPanel= BaseMono.ExtralDatas[5].Target.gameObject;
            SeclectPanel= BaseMono.ExtralDatas[6].Target.gameObject;
            listPanel.Add("SelectRoomPanel", SelectRoomPanel);
            listPanel.Add("RoomListPanel", RoomListPanel);
            listPanel.Add("RoomInfoPanel", RoomInfoPanel);
            listPanel.Add("SAvatarsPanel", SAvatarsPanel);
            getGroups = SelectRoomPanel.GetILComponent<GetGroups>();
            getGroups.getRoomSelectController = this;
            roomShareController = JoinRoomPanel.GetILComponent<RoomShare>();
            roomShareController.getRoomSelectController = this;
            vRSelectRoomController = RoomListPanel.GetILComponent<VRSelectRoom>();
            vRSelectRoomController.getRoomSelectController = this;
            roomInfoController = RoomInfoPanel.GetILComponent<RoomInfo>();
            roomInfoController.getRoomSelectController = this;
            selectAvatarController = SAvatarsPanel.GetILComponent<SelectAvatar>();
            selectAvatarController.getRoomSelectController = this;
            selectGroup=SeclectPanel.GetILComponent<SelectGroup>();
            selectGroup.getRoomSelectController = this;
        }
        /// <summary>
        /// Toggles this panel's own mask. The connect flow further down uses the loading panel on
        /// GameManager's userLoginController instead.
        /// </summary>
        public void SetLoadingPanelEnabled(bool en)
        {
            PanelMask.SetActive(en);
        }
        /// <summary>
        /// Hides every registered panel first and then shows the named one, so at most one of them
        /// is left visible. An unknown name leaves all four hidden. For example, "RoomListPanel"
        /// hides the select, info and avatar panels and shows the list.
        /// </summary>
        public void OpenPanel(string name)
        {
            foreach (KeyValuePair<string,GameObject> item in listPanel)
            {
                item.Value.SetActive(false);
            }
            if (listPanel.ContainsKey(name))
            {
                listPanel[name].SetActive(true);
            }
        }
        public override void Awake()
        {
        }
        /// <summary>
        /// Registers the four dispatcher handlers once on Start. The three room handlers all cast
        /// msg.Sender to bool, so senders of those messages must pass a boxed bool.
        /// </summary>
        public override void Start()
        {
            MessageDispatcher.AddListener(VrDispMessageType.SendSocketIoAvatars.ToString(), GetRemoteAvatars, true);
            MessageDispatcher.AddListener(VrDispMessageType.GetGroupRooms.ToString(), GetGroupRooms, true);
            MessageDispatcher.AddListener(VrDispMessageType.GetSelfRooms.ToString(), GetSelfRooms, true);
            MessageDispatcher.AddListener(VrDispMessageType.GetPublicRooms.ToString(), GetPublicRooms, true);
        }
        /// <summary>
        /// Registers every MsgEnum_ChannelUI value with BaseMono on each enable, so that HandleMsg
        /// receives those ids.
        /// </summary>
        public override void OnEnable()
        {
            BaseMono.InitMsg(Tools.EnumToList(typeof(MsgEnum_ChannelUI)));
        }
        /// <summary>
        /// GetGroups expects data to be a OneParamMsg whose data1 is JsonData, and it activates the
        /// group panel before filling it. SelectGroup is accepted but does nothing. SelectRoom only
        /// clears the search box.
        /// </summary>
        public override void HandleMsg(int msgId, object data)
        {
            switch (msgId)
            {
                case (int)FrameWork.MsgEnum_ChannelUI.GetGroups:
                    var msg = data as FrameWork.OneParamMsg;
                    selectGroup.BaseMono.gameObject.SetActive(true);
                    selectGroup.GetGroups((LitJson.JsonData)msg.data1);
                    break;
                case (int)FrameWork.MsgEnum_ChannelUI.GetRemoteAvatars:
                    selectAvatarController.Back();
                    break;
                case (int)FrameWork.MsgEnum_ChannelUI.SelectGroup:
                    break;
                case (int)FrameWork.MsgEnum_ChannelUI.SelectRoom:
                    LogoutResetUI();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Clears the room search text held by the RoomShare controller.
        /// </summary>
        public void LogoutResetUI()
        {
            roomShareController.searchroomtxt.text = "";
        }
        /// <summary>
        /// Shows the select panel and resets the buttons to just the join button. It then starts
        /// GetGroups' loading coroutine on BaseMono, so that coroutine's lifetime is tied to
        /// BaseMono's object.
        /// </summary>
        public void JoinGroup()
        {
            SetEnableSelectRoomPanel(true);
            ClearBtn();
            BaseMono.StartCoroutine(getGroups.IEwaitLoadRooms());
        }
        /// <summary>
        /// Listeners must be removed because each Init*Button method adds a new one. Without this,
        /// repeated JoinGroup calls would stack handlers and a single click would run several
        /// times. After the loop only slot 0 is tagged and shown, and slots 1 to 3 wait for their
        /// messages.
        /// </summary>
        public void ClearBtn()
        {
            buttonstring.Clear();
            for (int i = 0; i < BtnRoot.childCount; i++)
            {
                BtnRoot.GetChild(i).gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
                BtnRoot.GetChild(i).gameObject.SetActive(false);
            }
            buttonstring.Add("0");
            AddJoinButton();
        }
        public void SetEnableSelectRoomPanel(bool en)
        {
            SelectRoomPanel.SetActive(en);
        }
        public void SetEnablePanelJoinRoomPanel(bool en)
        {
            JoinRoomPanel.SetActive(en);
        }
        /// <summary>
        /// Slot 0 is always the join button. Its transform is reset and it is moved back to sibling
        /// index 0, so the slots keep their order 0 to 3 whatever order the messages arrive in.
        /// </summary>
        public void AddJoinButton()
        {
            var obj = BtnRoot.GetChild(0).gameObject;
            obj.SetActive(true);
            obj.name = "0";
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            obj.transform.localEulerAngles = Vector3.zero;
            obj.transform.GetChild(0).GetComponent<Text>().text = LanguageDataBase.GetLanguageString("UIController", "VRSelectRoomController_5");
            obj.transform.SetSiblingIndex(0);
            obj.GetComponent<Button>().onClick.AddListener(()=> {
                GotoJoinPanel();
            });
        }
        /// <summary>
        /// Switches the two panels directly instead of calling OpenPanel, because JoinRoomPanel is
        /// not in listPanel.
        /// </summary>
        void GotoJoinPanel()
        {
            JoinRoomPanel.SetActive(true);
            SelectRoomPanel.SetActive(false);
        }
        /// <summary>
        /// Returns early if slot "1" is already set up or the sender flag is true. The tag is added
        /// before the button is built, so a later message in the same cycle is ignored.
        /// </summary>
        private void GetGroupRooms(IMessage msg)
        {
            if (buttonstring.Contains("1")||(bool)msg.Sender)
            {
                return;
            }
            buttonstring.Add("1");
            InitGroupRoomsButton();
        }
        /// <summary>
        /// The click handler reads now_groupid when the button is clicked, not when it is set up,
        /// so it always requests the group that is current at click time. It then shows the room
        /// list.
        /// </summary>
        void InitGroupRoomsButton()
        {
            var obj = BtnRoot.GetChild(1).gameObject;
            obj.SetActive(true);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            obj.transform.localEulerAngles = Vector3.zero;
            obj.transform.SetSiblingIndex(1);
            obj.transform.GetChild(0).GetComponent<Text>().text = LanguageDataBase.GetLanguageString("UIController", "VRSelectRoomController_1");
            obj.GetComponent<Button>().onClick.AddListener(()=> {
                getGroups.GetGroupRooms(mStaticThings.I.now_groupid, true);
                OpenPanel("RoomListPanel");
                
            });
        }
        /// <summary>
        /// Works the same way as GetGroupRooms, but for slot "2".
        /// </summary>
        private void GetPublicRooms(IMessage msg)
        {
            if (buttonstring.Contains("2")||(bool)msg.Sender)
            {
                return;
            }
            buttonstring.Add("2");
            InitPublicRoomsButton();
        }
        /// <summary>
        /// Slot 2 requests the public room list, using the avatar id read at click time, and then
        /// shows the room list panel.
        /// </summary>
        void InitPublicRoomsButton()
        {
            var obj = BtnRoot.GetChild(2).gameObject;
            obj.SetActive(true);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            obj.transform.localEulerAngles = Vector3.zero;
            obj.transform.SetSiblingIndex(2);
            obj.transform.GetChild(0).GetComponent<Text>().text = LanguageDataBase.GetLanguageString("UIController", "VRSelectRoomController_0");
            obj.GetComponent<Button>().onClick.AddListener(() => {
                getGroups.GetPblicRooms(mStaticThings.I.mAvatarID, true);
                OpenPanel("RoomListPanel");
            });
        }
        /// <summary>
        /// Works the same way as GetGroupRooms, but for slot "3".
        /// </summary>
        private void GetSelfRooms(IMessage msg)
        {
            if (buttonstring.Contains("3") || (bool)msg.Sender)
            {
                return;
            }
            buttonstring.Add("3");
            InitSelfRoomButton();
        }
        /// <summary>
        /// Slot 3 requests the user's own rooms with mAvatarID and then shows the room list panel.
        /// </summary>
        void InitSelfRoomButton()
        {
            var obj = BtnRoot.GetChild(3).gameObject;
            obj.SetActive(true);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            obj.transform.localEulerAngles = Vector3.zero;
            obj.transform.SetSiblingIndex(3);
            obj.transform.GetChild(0).GetComponent<Text>().text = LanguageDataBase.GetLanguageString("UIController", "VRSelectRoomController_2");
            obj.GetComponent<Button>().onClick.AddListener(() => {
                getGroups.GetSelfRooms(mStaticThings.I.mAvatarID, true);
                OpenPanel("RoomListPanel");
            });
        }
        /// <summary>
        /// Stores ignoreMaxnum for the later capacity check in IE_ConnectWSRoom, then passes the
        /// rest of the arguments unchanged to the room info controller.
        /// </summary>
        public void GetRoomInfo(JsonData avatarinfo,JsonData roominfo,RoomButtonMark rbm=null,bool hasdata = true,bool ignoreMaxnum = false)
        {
            IgnoreMaxNumberLimit = ignoreMaxnum;
            roomInfoController.InitRoomInfoPanel(avatarinfo, roominfo, rbm, hasdata);
        }
        /// <summary>
        /// Fills the avatar list first and then hides the room info panel.
        /// </summary>
        public void InitAvatars()
        {
            selectAvatarController.InitAvatars();
            RoomInfoPanel.SetActive(false);
        }
        public void AvatarsBack()
        {
            selectAvatarController.Back();
        }
        /// <summary>
        /// Passes the raw dispatcher message unchanged to the avatar controller.
        /// </summary>
        private void GetRemoteAvatars(IMessage msg)
        {
            
                selectAvatarController.GetRemoteAvatars2(msg);
        }
        /// <summary>
        /// If the user's own id is already in avatarlist, it only shows a notice with the nickname,
        /// and no request is made. Otherwise it broadcasts MenuConnectWSRoom with avatarlist as the
        /// sender and asks getsingleroom for the room's data. Every failure branch in the callback
        /// sends MenuConnectWSRoomFaild, hides the loading panel and shows a notice.
        /// </summary>
        public void MenuConnectWSRoom(List<string> avatarlist,JsonData jsdinput)
        {
            if (avatarlist.Contains(mStaticThings.I.mAvatarID))
            {
                GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("UIController", "VRMenuController_0"), mStaticThings.I.mNickName), InfoColor.white, 8f);
            }
            else
            {
                MessageDispatcher.SendMessage(avatarlist, "MenuConnectWSRoom", jsdinput, 0);
                // The URL is serverhttp + now_ServerURL + "/" + apiversion + "/getsingleroom".
                string surl = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getsingleroom";
                Dictionary<string, object> Dic_Info = new Dictionary<string, object>();
                Dic_Info.Add("apikey", mStaticThings.apikey);
                Dic_Info.Add("apitoken", mStaticThings.apitoken);
                // jsdinput is indexed here, before the request and outside the callback's try
                // block, so it needs both vr_rooms_id and vr_rooms_gmeroomid.
                Dic_Info.Add("roomid", jsdinput["vr_rooms_id"].ToString());
                Dic_Info.Add("userid", mStaticThings.I.mAvatarID);
                Dic_Info.Add("gmeroomid", jsdinput["vr_rooms_gmeroomid"].ToString());
                GameManager.Instance.userLoginController.SetLoadingPanelEnabled(true);
                MELTAVIA.Net.WebRequest.GetTxt(surl, Dic_Info, (res) =>
                {
                    GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                    // A null Error means the transport succeeded. Any non-null Error is appended
                    // to the notice in the else branch.
                    if (res.Error == null)
                    {
                        try
                        {
                            // Any exception in this block goes to the catch, including bad JSON, a
                            // missing field or a failed int.Parse or float.Parse. Fields already
                            // copied into mStaticThings before the failure keep their new values.
                            var geta = JsonMapper.ToObject(res.txt);
                            if (!geta.IsObject)//检查返回类型是否正确
                            {
                                MessageDispatcher.SendMessage(avatarlist, "MenuConnectWSRoomFaild", jsdinput, 0);
                                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRMenuController_1"), InfoColor.white, 6f);
                                return;
                            }
                            // data[0] is read before info is checked. A reply without a data array
                            // therefore throws into the catch instead of reaching the else branch.
                            var get = geta["data"][0];//获取房间类实例
                            // Only the exact literal "sucess" counts as success. Any other value
                            // goes to the failure branch.
                            if (geta["info"].ToString() == "sucess")
                            {
                                var chgpserver = get["vr_rooms_socketioserver"].ToString();//重新连接房间IO
                                mStaticThings.I.nowRoomVoiceType = get["vr_rooms_vtype"].ToString();
                                mStaticThings.I.nowRoomGMEappID = get["vr_rooms_gmeappid"].ToString();//重新获取房间GMEAPPID
                                mStaticThings.I.nowRoomGMEappKey = get["vr_rooms_gmeappkey"].ToString();//重新获取房间GMEAPPKEY
                                mStaticThings.I.nowRoomGMEroomID = get["vr_rooms_gmeroomid"].ToString();//重新获取房间GMEID
                                mStaticThings.I.nowRoomGMETxtEnabled = get["vr_rooms_gmetxtenabled"].ToString() == "1";//重新获取房间是否支持文字
                                mStaticThings.I.nowRoomVoiceAPI = get["vr_rooms_voiceapi"].ToString();//重新获取房间语音识别&&翻译API
                                // vr_rooms_en3d, vr_rooms_firstteam, vr_rooms_max, vr_rooms_aemax
                                // and vr_rooms_vrange must be integer strings, or int.Parse throws
                                // into the catch.
                                mStaticThings.I.nowRoomEnable3dSound = int.Parse(get["vr_rooms_en3d"].ToString());          //获取房间3D语音模式是否开启
                                mStaticThings.I.nowRoomGMEroomTeamID = int.Parse(get["vr_rooms_firstteam"].ToString());          //获取房间语音团队ID
                                mStaticThings.I.nowRoomActionAPI = get["vr_rooms_actionapi"].ToString();//重新获取房间Action服务器地址
                                mStaticThings.I.nowRoomTBPAPI = get["vr_rooms_tbpapi"].ToString();//重新获取房间tbpapi服务器地址
                                mStaticThings.I.nowRoomAdminCMD = get["vr_rooms_admincmd"].ToString();//重新获取管理员命令
                                mStaticThings.I.nowRoomExEnabled = get["vr_rooms_exenable"].ToString();//重新获取房间外部连接
                                mStaticThings.I.nowRoomPass = get["vr_rooms_pass"].ToString();//重新获取房间密码
                                mStaticThings.I.nowRoomID = get["vr_rooms_id"].ToString();//重新获取房间ID
                                mStaticThings.I.nowRoomMaxCount = int.Parse(get["vr_rooms_max"].ToString());//重新获取房间最大人数
                                mStaticThings.I.nowRoomAeMaxCount = int.Parse(get["vr_rooms_aemax"].ToString());
                                // Both the channel id and the start channel come from
                                // vr_rooms_firstroom. IE_ConnectWSRoom later sends
                                // nowRoomStartChID as the room query parameter.
                                mStaticThings.I.nowRoomChID = get["vr_rooms_firstroom"].ToString();//重新获取默认频道
                                mStaticThings.I.nowRoomStartChID = get["vr_rooms_firstroom"].ToString();//开始频道
                                mStaticThings.I.nowRoomVoiceRange = int.Parse(get["vr_rooms_vrange"].ToString());//语音范围
                                mStaticThings.I.nowRoomMediaEnabled = get["vr_rooms_mediaen"].ToString() == "1";//重新获取媒体
                                // vr_rooms_settings holds a JSON object as a string, and it is
                                // parsed a second time into a string-to-string dictionary.
                                mStaticThings.I.nowRoomSettings = JsonMapper.ToObject<Dictionary<string, string>>(get["vr_rooms_settings"].ToString());//重新获取房间设置
                                mStaticThings.I.nowRoomVoiceUpEnabled = get["vr_rooms_ven"].ToString() == "1";//重新获取语音上传设置
                                // Both hide distances are parsed with float.Parse, so malformed
                                // text here also ends in the catch.
                                mStaticThings.I.MaxHideDistance = float.Parse(get["vr_rooms_maxhdis"].ToString());
                                mStaticThings.I.MaxAvatarMeshHideDistance = float.Parse(get["vr_rooms_adis"].ToString());
                                
                                
                                GameManager.Instance.sceneLoader.isLinkedSceneCheckFirst = get["vr_rooms_bind"].ToString() == "1";
                                vipNumber = int.Parse(get["vr_rooms_vip"].ToString());
                                if (chgpserver.Contains("@"))//如果是本地地址，域名加@地址写法
                                {
                                    mStaticThings.I.localroomserver = true;
                                    var ss = chgpserver.Split('@');
                                    if (chgpserver.StartsWith("ws://"))
                                    {
                                        mStaticThings.I.nowRoomServerUrl = ss[0] + mStaticThings.I.now_ServerURL + ss[1];
                                        mStaticThings.I.nowRoomServerGetUrl = "http://" + mStaticThings.I.now_ServerURL + ss[1];
                                    }
                                    else if (chgpserver.StartsWith("wss://"))
                                    {
                                        mStaticThings.I.nowRoomServerUrl = ss[0] + mStaticThings.I.now_ServerURL + ss[1];
                                        mStaticThings.I.nowRoomServerGetUrl = "https://" + mStaticThings.I.now_ServerURL + ss[1];
                                    }
                                    else
                                    {
                                        mStaticThings.I.nowRoomServerUrl = "ws://" + ss[0] + mStaticThings.I.now_ServerURL + ss[1];
                                        mStaticThings.I.nowRoomServerGetUrl = "http://" + mStaticThings.I.now_ServerURL + ss[1];
                                    }
                                }
                                else if (chgpserver.Contains("127.0.0.1"))
                                {
                                    mStaticThings.I.localroomserver = true;
                                    mStaticThings.I.nowRoomServerUrl = chgpserver;
                                    mStaticThings.I.nowRoomServerGetUrl = chgpserver;
                                }
                                else
                                {
                                    mStaticThings.I.localroomserver = false;
                                    if (chgpserver.StartsWith("ws://"))
                                    {
                                        mStaticThings.I.nowRoomServerGetUrl = "http://" + chgpserver.Substring(5, chgpserver.Length - 5);
                                        mStaticThings.I.nowRoomServerUrl = chgpserver;
                                    }
                                    else if (chgpserver.StartsWith("wss://"))
                                    {
                                        mStaticThings.I.nowRoomServerGetUrl = "https://" + chgpserver.Substring(6, chgpserver.Length - 6);
                                        mStaticThings.I.nowRoomServerUrl = chgpserver;
                                    }
                                    else
                                    {
                                        mStaticThings.I.nowRoomServerGetUrl = "http://" + chgpserver;
                                        mStaticThings.I.nowRoomServerUrl = "ws://" + chgpserver;
                                    }
                                }

                                // A scene id other than "0" or empty means the room is bound to a
                                // scene. Each such connect appends a new entry to
                                // LastIDLinkChanelRoomList. The scene is loaded here only for
                                // loopback servers, and only when its scene or version differs
                                // from the current mScene.
                                if (get["vr_scenes_id"].ToString() != "0" && get["vr_scenes_id"].ToString() != "")//有预制场景联动
                                {
                                    mStaticThings.I.nowRoomLinkScene = new WsSceneInfo() { iskod = false, isremote = true, isupdate = false, scene = get["vr_scenes_id"].ToString(), id = get["vr_scenes_id"].ToString() };
                                    GameDataManager.LoadAssetsData.LoadFromeSDK = false;
                                    VRRootChanelRoom vrcrm = new VRRootChanelRoom()
                                    {
                                        roomid = mStaticThings.I.nowRoomID,
                                        voiceid = mStaticThings.I.nowRoomGMEroomID
                                    };
                                    mStaticThings.I.LastIDLinkChanelRoomList.Add(vrcrm);
                                    if (chgpserver.Contains("127.0.0.1"))
                                    {
                                        if ((mStaticThings.I.nowRoomLinkScene.scene != mStaticThings.I.mScene.scene) || (mStaticThings.I.nowRoomLinkScene.scene == mStaticThings.I.mScene.scene && mStaticThings.I.nowRoomLinkScene.version != mStaticThings.I.mScene.version))
                                        {
                                            GameManager.Instance.sceneLoader.LoadNextScene(mStaticThings.I.nowRoomLinkScene, true);
                                        }
                                    }
                                }
                                else
                                {
                                    
                                    // With no bound scene, the existing nowRoomLinkScene object is
                                    // blanked in place rather than replaced.
                                    mStaticThings.I.nowRoomLinkScene.id = "";
                                    mStaticThings.I.nowRoomLinkScene.scene = "";
                                    mStaticThings.I.nowRoomLinkScene.name = "";
                                }
                                // The avatar is sent only if the list is below nowRoomAeMaxCount
                                // and the GUI flag allows it. For example, with aemax 10 and 10
                                // avatars in the list, SendAvatar is false.
                                if (avatarlist.Count < mStaticThings.I.nowRoomAeMaxCount)
                                {
                                    if (GUIManager.Instance.uisendavatar)
                                    {
                                        mStaticThings.I.SendAvatar = true;
                                    }
                                    else
                                    {
                                        mStaticThings.I.SendAvatar = false;
                                    }
                                }
                                else
                                {
                                    mStaticThings.I.SendAvatar = false;
                                }
                                
                                // The loading panel was hidden at the top of the callback and is
                                // shown again here. The connect steps that follow run
                                // asynchronously, and each of their failure branches hides it
                                // again.
                                MessageDispatcher.SendMessage("ConnectWSRoomByMenu", 0);
                                GameManager.Instance.userLoginController.SetLoadingPanelEnabled(true);
                                ConnectWSRoom(true);
                            }
                            else
                            {
                                MessageDispatcher.SendMessage(avatarlist, "MenuConnectWSRoomFaild", jsdinput, 0);
                                GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRMenuController_1"), InfoColor.white, 6f);
                            }

                        }
                        catch
                        {
                            MessageDispatcher.SendMessage(avatarlist, "MenuConnectWSRoomFaild", jsdinput, 0);
                            GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRMenuController_1"), InfoColor.white, 6f);
                        }
                    }
                    else
                    {
                        MessageDispatcher.SendMessage(avatarlist, "MenuConnectWSRoomFaild", jsdinput, 0);
                        GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRMenuController_2") + res.Error, InfoColor.white, 6f);
                    }
                }, (res) => { }, null, 6);
            }
        }
        /// <summary>
        /// The coroutine runs only for a loopback room or when a voice app id is present. Otherwise
        /// it hides loading, shows a notice and sends ResetWSRoom with the socket URL as data.
        /// resetex is passed through to the coroutine.
        /// </summary>
        public void ConnectWSRoom(bool resetex)
        {
             
            if (mStaticThings.I.nowRoomServerGetUrl.Contains("127.0.0.1"))
            {
                BaseMono.StartCoroutine(IE_ConnectWSRoom(resetex));
            }
            else if (mStaticThings.I.nowRoomGMEappID!= null && mStaticThings.I.nowRoomGMEappID!= "")
            {
                BaseMono.StartCoroutine(IE_ConnectWSRoom(resetex));
            }
            else
            {
                GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_0"), InfoColor.white, 6f);
                MessageDispatcher.SendMessage(this, VrDispMessageType.ResetWSRoom.ToString(), mStaticThings.I.nowRoomServerUrl, 0f);
            }
        }
        /// <summary>
        /// Loopback rooms skip the head-count request and post StartServerProcDone straight away.
        /// Other rooms are queried at /avatars for the start channel, with the API credentials and
        /// an 8 second timeout.
        /// </summary>
        IEnumerator IE_ConnectWSRoom(bool resetex)
        {
            if (mStaticThings.I.nowRoomServerGetUrl.Contains("127.0.0.1"))
            {
                OneParamMsg.AutoAllocate((int)MsgEnum_Root.StartServerProcDone, true);
                if (mStaticThings.I.isVRApp == false && mStaticThings.I.ismobile)
                {
                    CommonVREventController.I.SetOritPorton();
                }
            }
            else
            {
                string surl = mStaticThings.I.nowRoomServerGetUrl + "/avatars?" + "room=" + mStaticThings.I.nowRoomStartChID + "&apitoken=" + mStaticThings.apitoken + "&apikey=" + mStaticThings.apikey;
                UnityWebRequest request = UnityWebRequest.Get(surl);
                request.timeout = 8;
                yield return request.SendWebRequest();
                // On a network or HTTP error it sends ResetWSRoom, hides loading and disposes the
                // request before yield break.
                if (request.isNetworkError || request.isHttpError)
                {
                    Debug.LogWarning(request.error);
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_1"), InfoColor.white, 5f);
                    MessageDispatcher.SendMessage(this, VrDispMessageType.ResetWSRoom.ToString(), mStaticThings.I.nowRoomServerUrl, 0f);
                    GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                    request.Dispose();
                    yield break;
                }
                // The reply must hold an "alist" array, and its Count is taken as the current head
                // count.
                JsonData getdata = JsonMapper.ToObject(request.downloadHandler.text);
                request.Dispose();
                Debug.Log(getdata["alist"].Count.ToString()+"   "+ mStaticThings.I.nowRoomMaxCount.ToString()+" vip "+ vipNumber.ToString());
                // For example, with a max of 20, vipNumber 5 and the ignore flag set, the limit is
                // 25. A count of 24 passes and a count of 25 is refused.
                int limitnum = mStaticThings.I.nowRoomMaxCount;
                if (IgnoreMaxNumberLimit)
                {
                    limitnum = mStaticThings.I.nowRoomMaxCount+ vipNumber;
                }
                Debug.Log("limitnum :" + limitnum.ToString());
                if (getdata["alist"].Count < limitnum)
                {
                    // When resetex is true, both the ex room id in mStaticThings and the voice
                    // controller's static lastGMERoomExId are cleared before the start message is
                    // posted.
                    if (resetex)
                    {
                         mStaticThings.I.nowRoomGMEroomExID = "";
                         HotFix_Project.AgoraVoiceController.lastGMERoomExId="";
                    }
                    OneParamMsg.AutoAllocate((int)MsgEnum_Root.StartServerProcDone, true);
                    // The portrait call is made only in non-VR mobile builds, in this branch and
                    // in the loopback branch above.
                    if (mStaticThings.I.isVRApp == false && mStaticThings.I.ismobile)
                    {
                        CommonVREventController.I.SetOritPorton();
                    }
                }
                else
                {
                    // A full room shows nowRoomMaxCount in the notice, not limitnum, and then
                    // resets the room connection and hides loading.
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_2") + mStaticThings.I.nowRoomMaxCount.ToString(), InfoColor.white, 6f);
                    MessageDispatcher.SendMessage(this, VrDispMessageType.ResetWSRoom.ToString(), mStaticThings.I.nowRoomServerUrl, 0f);
                    GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                }
    

            }
        }
    }
}
