/*
 * Lists rooms in a paged room-selection panel. Public, group and self-created room lists arrive as
 * JsonData through message listeners. PhaseRoomPages splits each list into pages of roomnumb
 * entries and may connect straight to a remembered room. InitRoomButton rebuilds one page of
 * buttons from the RoomButtonPrefab, and the page buttons or a fast horizontal swipe move between
 * pages. Clicking a room opens the room info panel through the ChannelPanel. For rooms on a remote
 * server, it also requests that server's avatar list before passing it to GetRoomInfo.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using UnityEngine.UI;
using com.ootii.Messages;
using FrameWork;
using MELTAVIA.Net;

namespace Main_UI
{
    public class VRSelectRoom : HFGenerateBase
    {
        /// <summary>
        /// Awake uses this reference to find the panel, so it must be set before Awake runs.
        /// </summary>
        public ChannelPanel getRoomSelectController;
        private SelectRoomPanelMark selectroomPanel;
        private Texture2D defaulttexture;
        /// <summary>
        /// A float, so the page count divides as a float: 9 rooms / 4 = 2.25, which rounds up to 3
        /// pages.
        /// </summary>
        public float roomnumb = 4;
        private GameObject RoomButtonPrefab;
        /// <summary>
        /// Set by the handler that last filled the list: false for public rooms, true for group and
        /// self-created rooms. It decides whether room buttons show share state.
        /// </summary>
        private bool isshareon=false;
        /// <summary>
        /// One inner list per page of room JsonData, rebuilt from scratch on every new room list.
        /// </summary>
        private List<List<JsonData>> RoomPages = new List<List<JsonData>>();
        public int nowpage = 0;
        private bool isswipeon=false;
        private WebRequest getnumrequest;
        public override void Init()
        {
            RoomButtonPrefab = BaseMono.ExtralDatas[0].Target.gameObject;
        }

        public override void Awake()
        {
            selectroomPanel = getRoomSelectController.BaseMono.ExtralDatas[2].Target.GetComponent<SelectRoomPanelMark>();
            defaulttexture = BaseMono.ExtralDataObjs[0].Target as Texture2D;
            MessageDispatcher.AddListener(VrDispMessageType.refreshGroupRoom.ToString(), GetGroupRooms,true);
            MessageDispatcher.AddListener(VrDispMessageType.refreshSelfcreateRoom.ToString(), GetSelfRooms,true);
            MessageDispatcher.AddListener(VrDispMessageType.refreshPublicRoom.ToString(), GetPublicRooms,true);
            MessageDispatcher.AddListener(VrDispMessageType.logOut.ToString(), Logedout, true);
        }

        public override void Start()
        {
            selectroomPanel.up_button.GetComponent<Button>().onClick.AddListener(() =>
            {
                UpPage();
            });
            selectroomPanel.next_button.GetComponent<Button>().onClick.AddListener(() =>
            {
                NextPage();
            });
        }
        public override void OnEnable()
        {
         }
        public void SetPanelEnabled(bool en)
        {

            selectroomPanel.gameObject.SetActive(en);
        }

        /// <summary>
        /// Fast swipes (speed above 800) page the list. An angle between 150 and 210 goes to the
        /// previous page. An angle below 30 or above 330 goes to the next page. Each only fires
        /// while the matching page button is visible, which keeps paging inside the existing pages.
        /// </summary>
        void OnSwipe(SwipeInfo sw)
        {
            if (sw.speed > 800)
            {
                if (sw.angle > 150 && sw.angle < 210)
                {
                    if (selectroomPanel.up_button.gameObject.activeSelf)
                    {
                        UpPage();
                    }
                }
                else if((sw.angle >= 0 && sw.angle<30) || (sw.angle<360 && sw.angle>330))
                {
                    if (selectroomPanel.next_button.gameObject.activeSelf)
                    {
                        NextPage();
                    }
                }
            }
        }

        void Logedout(IMessage msg)
        {
        }
        void GetPublicRooms(IMessage msg)
        {
            // The message Sender is read as a bool flag, and the list is only applied when it is
            // true.
            if ((bool)msg.Sender)
            {
                JsonData resjson = msg.Data as JsonData;
                isshareon = false;
                SetPanelName(LanguageDataBase.GetLanguageString("UIController", "VRSelectRoomController_0"));
                PhaseRoomPages(resjson);
            }
        }
        void GetGroupRooms(IMessage msg)
        {
            // Group rooms are also applied when Sender is false, as long as auto-login is on or a
            // group-linked room id other than "" and "0" is set.
            if ((bool)msg.Sender || mStaticThings.I.AutoLogin || ( mStaticThings.I.GrouplinkedroomID != "" && mStaticThings.I.GrouplinkedroomID != "0"))
            {
                isshareon = true;
                JsonData resjson = msg.Data as JsonData;
                SetPanelName(LanguageDataBase.GetLanguageString("UIController", "VRSelectRoomController_1"));
                PhaseRoomPages(resjson);
            }
        }
        void GetSelfRooms(IMessage msg)
        {
            if ((bool)msg.Sender)
            {
                isshareon = true;
                JsonData resjson = msg.Data as JsonData;
                SetPanelName(LanguageDataBase.GetLanguageString("UIController", "VRSelectRoomController_2"));
                PhaseRoomPages(resjson);
            }
        }
        void SetPanelName(string pname)
        {
            selectroomPanel.PanelName.text = pname;
        }
        void ClearButtons()
        {
            for(int i = 0; i < selectroomPanel.RoomButtonRoot.childCount; ++i)
            {
                selectroomPanel.RoomButtonRoot.GetChild(i).GetComponent<Button>().onClick.RemoveAllListeners();
                GameObject.Destroy(selectroomPanel.RoomButtonRoot.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Always resets to the first page and clears the old pages before filling new ones. An
        /// empty list only logs a message and leaves the panel as it was.
        /// </summary>
        void PhaseRoomPages(JsonData resjson)
        {
            nowpage = 0;
            int pageid = 1;
            int nownumb = 0;
            RoomPages.Clear();
            if (resjson.Count > 0)
            {
                for (int j = 0; j < Mathf.CeilToInt(resjson.Count / roomnumb); j++)
                {
                    RoomPages.Add(new List<JsonData>());
                }
                // The room to auto-connect to. A group-linked room id wins, but only on the first
                // group load, because the flag is cleared here. Otherwise a saved "Autologin"
                // value other than "" or "-1" is used. If neither applies, "-1" stays.
                string linkRoomid = "-1";
                if ( mStaticThings.I.GrouplinkedroomID != "" && mStaticThings.I.GrouplinkedroomID != "0" && mStaticThings.I.FirstLoadGroupRoom)
                {
                    linkRoomid = mStaticThings.I.GrouplinkedroomID;
                    mStaticThings.I.FirstLoadGroupRoom = false;
                }
                else if (PlayerPrefs.HasKey("Autologin") && PlayerPrefs.GetString("Autologin") != "" && PlayerPrefs.GetString("Autologin") != "-1")
                {
                    linkRoomid = PlayerPrefs.GetString("Autologin");
                }
                foreach (JsonData room in resjson)
                {
                            
                    // Only entries with a vr_rooms_id are counted and paged.
                    if (room["vr_rooms_id"] != null)
                    {
                        nownumb++;
                        // The page advances once the count passes the current page's capacity.
                        // With roomnumb 4, rooms 1–4 go to page 1, and the 5th (5 > 4) moves
                        // pageid to 2.
                        if (nownumb > pageid * roomnumb)
                        {
                            pageid++;
                        }
                        RoomPages[pageid - 1].Add(room);
                        if (linkRoomid == room["vr_rooms_id"].ToString())
                        {
                            Debug.Log("vr_rooms_id");
                            // A matching room triggers a connection while paging continues, so the
                            // page buttons are still built afterwards.
                            GameManager.Instance.userLoginController.MenuConnectWSRoom(new List<string>(), room);
                        }
                    }
                }
                SetPageButton(nowpage);
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRSelectRoomController_3"), InfoColor.message);
            }
        }
        void NextPage()
        {
            nowpage++;
            SetPageButton(nowpage);
        }
        void UpPage()
        {
            nowpage--;
            SetPageButton(nowpage);
        }
        /// <summary>
        /// Always makes the panel visible before rebuilding the page.
        /// </summary>
        void SetPageButton(int page)
        {
            SetPanelEnabled(true);
            InitRoomButton(selectroomPanel, page);    
        }

        /// <summary>
        /// Sets the page controls for the requested page, then rebuilds that page's room buttons.
        /// On page 0, the previous button is hidden, and the next button and page root appear only
        /// when there are at least two pages. On any later page at or past the last one, the next
        /// button is hidden and the page is clamped to the last index. For example, with 3 pages, a
        /// request for page 5 shows page 2.
        /// </summary>
        void InitRoomButton(SelectRoomPanelMark svrpm,int page)
        {
            svrpm.pageRoot.SetActive(false);
            int currentPage = page;
            if (page == 0)
            {
                svrpm.up_button.gameObject.SetActive(false);
                if (RoomPages.Count > 1)
                {
                    svrpm.next_button.gameObject.SetActive(true);
                    svrpm.pageRoot.SetActive(true);
                }
                else
                {
                    svrpm.next_button.gameObject.SetActive(false);
                }
            }
            else
            {
                svrpm.pageRoot.SetActive(true);
                svrpm.up_button.gameObject.SetActive(true);
                if (page>=RoomPages.Count-1)
                {
                    svrpm.next_button.gameObject.SetActive(false);
                    currentPage = RoomPages.Count-1;
                }
                else if (page > 0)
                {
                    svrpm.next_button.gameObject.SetActive(true);
                }
            }

            // Destroy takes effect at the end of the frame, so childCount and GetChild(i) stay
            // stable while this loop clears the old buttons.
            for (int i = 0; i < svrpm.RoomButtonRoot.childCount; i++)
            {
                svrpm.RoomButtonRoot.GetChild(i).GetComponent<Button>().onClick.RemoveAllListeners();
                GameObject.Destroy(svrpm.RoomButtonRoot.GetChild(i).gameObject);
            }

            if (RoomPages.Count > 0)
            {
                // Reads each room's name, max, id, socket server and token fields, so every room
                // with an id needs all of them.
                for (int j = 0; j < RoomPages[currentPage].Count; j++)
                {
                    if (RoomPages[currentPage][j]["vr_rooms_id"] != null)
                    {
                        GameObject roomButton = GameObject.Instantiate(RoomButtonPrefab, svrpm.RoomButtonRoot);
                        roomButton.transform.localPosition = new Vector3(0, 0, 0);
                        roomButton.transform.localScale = new Vector3(1, 1, 1);
                        roomButton.transform.localEulerAngles = new Vector3(0, 0, 0);
                        RoomButtonMark rbm = roomButton.GetComponent<RoomButtonMark>();
                        rbm.roomname.text = RoomPages[currentPage][j]["vr_rooms_name"].ToString();
                        rbm.roominfo = RoomPages[currentPage][j];
                        rbm.maxnumber = RoomPages[currentPage][j]["vr_rooms_max"].ToString();
                        roomButton.name = RoomPages[currentPage][j]["vr_rooms_id"].ToString();
                        bool tempisshareon = isshareon;
                        if (RoomPages[currentPage][j]["vr_rooms_socketioserver"].ToString().Contains("127.0.0.1"))
                        {
                            tempisshareon = false;
                        }
                        roomButton.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            getRoomSelectController.OpenPanel("RoomInfoPanel");
                            OnRoomButtonClick(rbm, tempisshareon);
                        });
                        if (tempisshareon)
                        {
                            rbm.ShareRoot.SetActive(true);
                            // An empty token shows the share-off marker; any other token shows
                            // share-on.
                            if (RoomPages[currentPage][j]["vr_rooms_token"].ToString()=="")
                            {
                                rbm.ShareOn.gameObject.SetActive(false);
                                rbm.ShareOff.gameObject.SetActive(true);
                            }
                            else
                            {
                                rbm.ShareOn.gameObject.SetActive(true);
                                rbm.ShareOff.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            rbm.ShareRoot.SetActive(false);
                        }
                        rbm.roomicon.texture = defaulttexture;
                        rbm.nowtoken = RoomPages[currentPage][j]["vr_rooms_token"].ToString();
                        rbm.init();
                    }
                }
            }
        }
       
        void OnRoomButtonClick(RoomButtonMark rbm,bool shareon)
        {
            string tserver = rbm.roominfo["vr_rooms_socketioserver"].ToString();
            string tserverroom = rbm.roominfo["vr_rooms_firstroom"].ToString();
            if (tserver.Contains("127.0.0.1"))
            {
                getRoomSelectController.GetRoomInfo(null, rbm.roominfo, rbm, true, false);
            }
            else
            {
                // An '@' in the server string is replaced by the current server URL: the part
                // before the first '@', then now_ServerURL, then the part after it.
                if (tserver.Contains("@"))
                {
                    string[] socketS = tserver.Split('@');
                    tserver = socketS[0] + mStaticThings.I.now_ServerURL + socketS[1];
                }
                getRoomSelectController.GetRoomInfo(null, rbm.roominfo, rbm, false, false);
                getnumrequest = WebRequest.GetTxt(VRUtils.getrealRoomGetServer(tserver) + "/avatars", new Dictionary<string, object>() {
                    { "apikey", mStaticThings.apikey},
                    { "apitoken", mStaticThings.apitoken},
                    { "room", tserverroom},
                    { "id", mStaticThings.I.mAvatarID}
                }, delegate (WebResponse res) {
                    if (res.Error == null)
                    {
                        JsonData ujd = JsonMapper.ToObject(res.txt);

                        // The room button is passed only when sharing was on for that button;
                        // otherwise null is passed.
                        getRoomSelectController.GetRoomInfo(ujd, rbm.roominfo,shareon? rbm:null , true,false);

                    }
                    else
                    {
                        // A failed request only logs a message, so GetRoomInfo keeps the data from
                        // its first call.
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRSelectRoomController_4"), InfoColor.message);
                    }

                }, delegate (WebResponse res) { }, null, 0);
            }

        }
    }
}
