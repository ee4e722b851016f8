/*
 * Shows the user's avatars in pages and records which one is chosen. GetRemoteAvatars2 receives
 * the avatar array from a message, and PharseJsonList splits it into pages, fills AvatarDic with a
 * selected flag per id, and restores or creates the saved choice kept in PlayerPrefs under
 * "UserStartAid" plus the user's avatar id. InitAvatars then opens the panel, and InitAvatarButton
 * rebuilds the buttons for one page; the next, up and swipe handlers move between pages. Choosing
 * an avatar rewrites AvatarDic, mStaticThings and PlayerPrefs together, so all three name the same
 * avatar. A separate toggle stores whether the avatar is sent.
 */
using System.Collections.Generic;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
public class SelectAvatar : HFGenerateBase
{

    public ChannelPanel getRoomSelectController;

    bool isinited = false;
    /// <summary>
    /// One list per page of raw avatar nodes, in server order.
    /// </summary>
    List<List<LitJson.JsonData>> AvatarPages=new List<List<LitJson.JsonData>>();
    /// <summary>
    /// Maps each distinct avatar id to whether it is the selected one; the page builder reads it to
    /// show the selection mark.
    /// </summary>
    Dictionary<string, bool> AvatarDic = new Dictionary<string, bool>();
    /// <summary>
    /// Distinct avatar ids in first-seen order; ClearSelectMark rebuilds AvatarDic from it.
    /// </summary>
    List<string> AvatarList = new List<string>();
    /// <summary>
    /// Zero-based index of the page to show.
    /// </summary>
    int nowpage = 0;
    /// <summary>
    /// Page size; as a float it makes Count / pagecountnum divide without integer truncation before
    /// rounding up.
    /// </summary>
    public float pagecountnum = 10;
    private bool isswipeon = false;
    /// <summary>
    /// Forwards to a flag on GUIManager instead of storing its own value.
    /// </summary>
    public bool uisendavatar
    {
        get
        {
            return GUIManager.Instance.uisendavatar;
        }
        set
        {
            GUIManager.Instance.uisendavatar = value;
        }
    }
    public Toggle sendAvatar;
    /// <summary>
    /// Size of the last avatar array received; InitAvatars builds no page when it is zero.
    /// </summary>
    public int NowAvatarCounnt = 0;
    public SelectVRAvatarPanelMark svrrpm;

    public override void Init()
    {
        // Page buttons, the avatar root, the prefab and the send toggle all come from the
        // SelectVRAvatarPanelMark on the same object.
        svrrpm = BaseMono.transform.GetComponent<SelectVRAvatarPanelMark>();
        sendAvatar = svrrpm.SendAvatar;

        sendAvatar.onValueChanged.AddListener(OnSendAvatarChange);
    }

    public override void Awake()
    {

    }

    public override void Start()
    {
        // On logout the avatar buttons are destroyed and isinited is reset.
        MessageDispatcher.AddListener(VrDispMessageType.VrUserLogout.ToString(), Logedout, true);
        //===============left bottom
        svrrpm.btn_next.onClick.AddListener(() => { NextPage(); });
        svrrpm.btn_up.onClick.AddListener(() => { UpPage(); });
        svrrpm.btn_back.onClick.AddListener(() => { Back(); });

        // Extra-data slot 0 is a button that enters the room through the channel panel's room info
        // controller.
        BaseMono.ExtralDatas[0].Target.GetComponent<Button>().onClick.AddListener(
            getRoomSelectController.roomInfoController.EnterRoom);
    }

    public void Back()
    {
        svrrpm.gameObject.SetActive(false);
        getRoomSelectController.OpenPanel("RoomInfoPanel");
    }

    private void Logedout(IMessage msg)
    {
        ClearSelectAvatarButtons();
        isinited = false;
    }
    //获取asaveserver的avaters
    public void GetRemoteAvatars2(IMessage msg)
    {
        // The message data must be a JsonData array; an empty one leaves the earlier pages and
        // selection in place.
        LitJson.JsonData avatars = msg.Data as LitJson.JsonData;
        NowAvatarCounnt = avatars.Count;
        if (avatars.Count > 0)
            PharseJsonList(avatars);
    }

    public void InitAvatars()
    {
        svrrpm.gameObject.SetActive(true);
        if (NowAvatarCounnt > 0)
            SetPageButton(nowpage);
    }

    public void SetEnhideEnable(bool en)
    {
        svrrpm.SendAvatar.gameObject.SetActive(en);
    }
    /// <summary>
    /// A swipe faster than 800 goes back when its angle is between 150 and 210 degrees and forward
    /// when it is within 30 degrees of 0; each acts only if the matching button is visible, which
    /// keeps it within the first and last pages.
    /// </summary>
    private void OnSwipe(SwipeInfo sw)
    {
        if (sw.speed > 800)
        {
            if (sw.angle > 150 && sw.angle < 210)
            {
                //left
                if (svrrpm.btn_up.gameObject.activeSelf)
                    UpPage();
            }
            else if ((sw.angle >= 0 && sw.angle < 30) || (sw.angle < 360 && sw.angle > 330))
            {
                if (svrrpm.btn_next.gameObject.activeSelf)
                    NextPage();
            }
        }
    }
    /// <summary>
    /// NextPage and UpPage move nowpage by one and redraw; the up and next buttons are hidden at
    /// the ends of the range.
    /// </summary>
    void NextPage()
    {
        nowpage += 1;
        SetPageButton(nowpage);
    }
    void UpPage()
    {
        nowpage -= 1;
        SetPageButton(nowpage);
    }

    /// <summary>
    /// 解析Server的Avater列表
    /// </summary>
    /// <param name="resjson"></param>
    void PharseJsonList(LitJson.JsonData resjson)
    {
        // has tells whether a saved choice existed before parsing; it becomes true once a default
        // is chosen, and after that later ids are compared with the saved hasid.
        bool has = PlayerPrefs.HasKey("UserStartAid" + mStaticThings.I.mAvatarID);
        nowpage = 0;
        int currentpage = 1;
        int avatarCount = 0;
        AvatarPages.Clear();
        AvatarDic.Clear();
        AvatarList.Clear();
        if (resjson.Count > 0)//vr_avatars_id
        {

            //=========================创建所有Page内容

            for (int i = 0; i < Mathf.CeilToInt(resjson.Count / pagecountnum); i++)
            {
                AvatarPages.Add(new List<LitJson.JsonData>());
            }
            string hasid = "";
            string glbgender = "";
            if (PlayerPrefs.HasKey("UserStartAid" + mStaticThings.I.mAvatarID))
                hasid = PlayerPrefs.GetString("UserStartAid" + mStaticThings.I.mAvatarID);
            bool isfind = false;
            string firstavatarid = "";
            bool isset = false;
            foreach (LitJson.JsonData node in resjson)
            {
                if (node["vr_avatars_id"] != null)
                {
                    string aid = node["vr_avatars_id"].ToString();
                    // When the saved id is found, its gender is stored; this runs for every
                    // occurrence of the id, duplicates included.
                    if (has && hasid == aid)
                    {
                        glbgender = node["vr_avatars_gender"].ToString();
                        PlayerPrefs.SetString("ChooseGlbGender", glbgender);
                    }
                    // The first avatar's id and gender are kept as a fallback in case the saved id
                    // is not in the list.
                    if (firstavatarid == "")
                    {
                        firstavatarid = aid;
                        glbgender = node["vr_avatars_gender"].ToString();
                    }
                    // Repeated ids enter AvatarList and AvatarDic once, though each occurrence
                    // still lands on a page.
                    if (!AvatarDic.ContainsKey(aid))
                    {
                        AvatarList.Add(aid);
                        // With no saved choice, the first distinct avatar becomes the selection
                        // and is written to PlayerPrefs.
                        if (!has)
                        {
                            AvatarDic.Add(aid, true);
                            isset = true;
                            PlayerPrefs.SetString("UserStartAid" + mStaticThings.I.mAvatarID, aid);
                            glbgender = node["vr_avatars_gender"].ToString();
                            PlayerPrefs.SetString("ChooseGlbGender", glbgender);
                            mStaticThings.I.startaid = aid;
                            mStaticThings.I.aid = aid;
                            has = true;
                        }//本地没有记录
                        else if (hasid == aid)
                        {
                            AvatarDic.Add(aid, true);
                            isset = true;
                            mStaticThings.I.startaid = aid;
                            mStaticThings.I.aid = aid;
                            isfind = true;
                        }
                        else
                        {
                            AvatarDic.Add(aid, false);
                        }
                    }
                    // Each node with an id advances the count, and passing the current page's
                    // capacity moves to the next page: with size 10 the 11th node goes to page 2,
                    // list index 1.
                    avatarCount += 1;
                    if (avatarCount > currentpage * pagecountnum)
                    {
                        currentpage += 1;
                    }

                    // When the saved avatar has just been found, nowpage is set to its page, so
                    // InitAvatars opens there.
                    if (isfind)
                    {
                        nowpage = currentpage - 1;
                        isfind = false;
                    }
                    AvatarPages[currentpage - 1].Add(node);
                }
            }

            // If the saved id was not in the list, the first avatar becomes the selection;
            // glbgender still holds that avatar's gender here, because the other branches that set
            // it also set isset.
            if (!isset)
            {
                PlayerPrefs.SetString("ChooseGlbGender", glbgender);
                SelectAvatarbyID(firstavatarid);
            }
        }
        else
        {
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRSelectAvatarController_0"), InfoColor.normal, 3);
        }
    }

    /// <summary>
    /// 通过ID设置Avatar
    /// </summary>
    /// <param name="id"></param>
    public void SelectAvatarbyID(string id)
    {
        // ClearSelectMark resets every flag to false, so only this id ends up true; an id not in
        // the list is still stored as the selection.
        ClearSelectMark();
        if (AvatarDic.ContainsKey(id))
        {
            AvatarDic[id] = true;
        }
        mStaticThings.I.aid = id;
        mStaticThings.I.startaid = id;
        PlayerPrefs.SetString("UserStartAid" + mStaticThings.I.mAvatarID, id);
    }

    void SetPageButton(int page)
    {
        InitAvatarButton(svrrpm, page);
    }
    void InitAvatarButton(SelectVRAvatarPanelMark svrpm, int page)
    {
        // The page counter is hidden by default and shown only when there is more than one page or
        // a later page is displayed.
        svrpm.pageroot.SetActive(false);
        int shifpage = page;
        if (page == 0)
        {
            svrpm.btn_up.gameObject.SetActive(false);
            if (AvatarPages.Count > 1)
            {
                svrpm.btn_next.gameObject.SetActive(true);
                svrpm.pageroot.SetActive(true);
                svrpm.pagenum.text = "1/" + AvatarPages.Count.ToString();
            }
        }
        else
        {
            svrpm.pageroot.SetActive(true);
            svrpm.btn_up.gameObject.SetActive(true);
            // A page past the last is clamped for display: with 3 pages, a request for index 3
            // shows index 2 as "3/3" and hides the next button.
            if (page >= AvatarPages.Count - 1)
            {
                svrpm.btn_next.gameObject.SetActive(false);
                shifpage = AvatarPages.Count - 1;
            }
            else if (page > 0)
            {
                svrpm.btn_next.gameObject.SetActive(true);
            }
            svrpm.pagenum.text = (shifpage + 1).ToString() + "/" + AvatarPages.Count.ToString();
        }


        // Destroy takes effect at the end of the frame, so childCount and the child indices stay
        // stable while this loop runs.
        for (int i = 0; i < svrpm.AvatarRoot.childCount; i++)
        {
            svrpm.AvatarRoot.GetChild(i).GetComponent<Button>().onClick.RemoveAllListeners();
            GameObject.Destroy(svrpm.AvatarRoot.GetChild(i).gameObject);
        }
        for (int i = 0; i < AvatarPages[shifpage].Count; i++)
        {
            LitJson.JsonData node = AvatarPages[shifpage][i];
            // Nodes whose enabled flag is not "1" get no button but still take a place on the
            // page, so a page can show fewer than pagecountnum buttons.
            if (node["vr_avatars_enabled"] == null)
                continue;
            if (node["vr_avatars_enabled"].ToString() != "1")
                continue;
            string aid = node["vr_avatars_id"].ToString();
            GameObject newravatar = GameObject.Instantiate(svrpm.SelectAvatarPrefab);
            newravatar.transform.SetParent(svrpm.AvatarRoot);
            newravatar.transform.localPosition = new Vector3(0, 0, 0);
            newravatar.transform.localScale = new Vector3(1, 1, 1);
            newravatar.transform.localEulerAngles = new Vector3(0, 0, 0);
            newravatar.GetComponent<VRAvatarButtonMark>().lavatar = node;
            newravatar.GetComponent<VRAvatarButtonMark>().aid = aid;
            newravatar.GetComponent<VRAvatarButtonMark>().Init();
            // The handler captures this button's own mark, so each click selects the avatar the
            // button was built for.
            newravatar.GetComponent<Button>().onClick.AddListener(delegate
            {
                SelectAvatarItem(newravatar.GetComponent<VRAvatarButtonMark>());
            });
            // Ids not in AvatarDic keep the prefab's default mark state.
            if (AvatarDic.ContainsKey(aid))
            {
                if (AvatarDic[aid])
                {
                    newravatar.GetComponent<VRAvatarButtonMark>().selectmark.SetActive(true);
                }
                else
                {
                    newravatar.GetComponent<VRAvatarButtonMark>().selectmark.SetActive(false);
                }
            }
        }


    }

    public void ClearSelectMark()
    {
        // Marks are cleared only on the buttons currently built; AvatarDic is then rebuilt from
        // AvatarList with every id false.
        for (int i = 0; i < svrrpm.AvatarRoot.childCount; i++)
        {
            svrrpm.AvatarRoot.GetChild(i).GetComponent<VRAvatarButtonMark>().selectmark.SetActive(false);
        }
        AvatarDic.Clear();
        for (int i = 0; i < AvatarList.Count; i++)
        {
            AvatarDic.Add(AvatarList[i], false);
        }
    }
    /// <summary>
    /// 设置为默认avatar
    /// </summary>
    /// <param name="avb"></param>
    public void SelectAvatarItem(VRAvatarButtonMark avb)
    {
        ClearSelectMark();
        avb.selectmark.SetActive(true);
        if (AvatarDic.ContainsKey(avb.aid))
        {
            AvatarDic[avb.aid] = true;
        }
        // The selection is taken from the node's vr_avatars_id, not from the button's aid field.
        mStaticThings.I.aid = avb.lavatar["vr_avatars_id"].ToString();
        mStaticThings.I.startaid = avb.lavatar["vr_avatars_id"].ToString();
        string glbgender = avb.lavatar["vr_avatars_gender"].ToString();
        Debug.Log("choose aid = " + mStaticThings.I.aid + " glbgender " + glbgender);
        PlayerPrefs.SetString("UserStartAid" + mStaticThings.I.mAvatarID, avb.lavatar["vr_avatars_id"].ToString());
        PlayerPrefs.SetString("ChooseGlbGender", glbgender);
    }
    void ClearSelectAvatarButtons()
    {
        // childCount is read once; because Destroy is deferred, the children keep their indices
        // until the frame ends.
        for (int childCount = svrrpm.AvatarRoot.childCount, j = 0; j < childCount; j++)
        {
            svrrpm.AvatarRoot.GetChild(j).GetComponent<Button>().onClick.RemoveAllListeners();
            GameObject.Destroy(svrrpm.AvatarRoot.GetChild(j).gameObject);
        }
    }

    public void OnSendAvatarChange(bool en)
    {
        // An on toggle means the avatar is not sent, so SendAvatar and uisendavatar take the
        // opposite of en, stored as 0 for on and 1 for off. When the toggle itself raised the
        // event, setting isOn changes nothing; when code calls this, it fires the listener once
        // more with the same value, and that call stops there.
        sendAvatar.isOn = en;
        mStaticThings.I.SendAvatar = !en;
        uisendavatar = !en;
        if (en)
            PlayerPrefs.SetInt("SendAvatar" + mStaticThings.I.mAvatarID, 0);
        else
            PlayerPrefs.SetInt("SendAvatar" + mStaticThings.I.mAvatarID, 1);
    }
}
}
