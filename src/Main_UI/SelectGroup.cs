/*
 * Chooses the user's group and applies its settings before joining it. GetGroups either applies
 * the first group at once, on auto-login or when there is only one group, or fills a scrolling
 * list of buttons that each call SetGroup when clicked. SetGroup copies the group's file server,
 * file URL, file kind and account fields into the user login controller through the forwarding
 * properties. It then sets the avatar-sending option through the avatar selector and logs in to
 * the file explorer when enabled. Last, it records the group id and calls JoinGroup on the channel
 * panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
/// <summary>
/// 选择厅
/// </summary>
public class SelectGroup : HFGenerateBase
{
    /// <summary>
    /// These properties hold no state of their own; each reads and writes the field of the same
    /// name on the user login controller.
    /// </summary>
    public bool KODENALBED
    {
        get
        {
            return GameManager.Instance.userLoginController.KODENALBED;
        }
        set
        {
            GameManager.Instance.userLoginController.KODENALBED = value;
        }
    }

    public string nowsingle
    {
        get
        {
            return GameManager.Instance.userLoginController.nowsingle;
        }
        set
        {
            GameManager.Instance.userLoginController.nowsingle = value;
        }
    }

    public string nowfilekind
    {
        get
        {
            return GameManager.Instance.userLoginController.nowfilekind;
        }
        set
        {
            GameManager.Instance.userLoginController.nowfilekind = value;
        }
    }

    public string nowfileserver
    {
        get
        {
            return GameManager.Instance.userLoginController.nowfileserver;
        }
        set
        {
            GameManager.Instance.userLoginController.nowfileserver = value;
        }
    }

    public string nowfielurl
    {
        get
        {
            return GameManager.Instance.userLoginController.nowfielurl;
        }
        set
        {
            GameManager.Instance.userLoginController.nowfielurl = value;
        }
    }

    public string nowkodname
    {
        get
        {
            return GameManager.Instance.userLoginController.nowkodname;
        }
        set
        {
            GameManager.Instance.userLoginController.nowkodname = value;
        }
    }

    public string nowkodpass
    {
        get
        {
            return GameManager.Instance.userLoginController.nowkodpass;
        }
        set
        {
            GameManager.Instance.userLoginController.nowkodpass = value;
        }
    }

    public ChannelPanel getRoomSelectController;
    public GameObject SelectGroupPanel;
    public GameObject GrouButtonRoot;
    public GameObject ResouceButtonRoot;

    public Button GrouButtonPrefab;
    public Button CloseBtn;

    public override void Init()
    {
        // Extra-data slots 0 to 2 give the button container, the button prefab and the close
        // button; slot 3, the resource buttons root, is read in Awake.
        GrouButtonRoot = BaseMono.ExtralDatas[0].Target.gameObject;
        GrouButtonPrefab = BaseMono.ExtralDatas[1].Target.GetComponent<UnityEngine.UI.Button>();
        CloseBtn = BaseMono.ExtralDatas[2].Target.GetComponent<UnityEngine.UI.Button>();
        SelectGroupPanel = BaseMono.gameObject;
    }

    public override void Awake()
    {
        ResouceButtonRoot = BaseMono.ExtralDatas[3].Target.gameObject;
    }

    public override void Start()
    {
        CloseBtn.onClick.AddListener(OnClickCloseBtn);
        
    }

    public void OnClickCloseBtn()
    {
        // Sends the two framework messages before removing the listed group buttons.
        FrameWork.OneParamMsg.AutoAllocate(103, false);
        FrameWork.OneParamMsg.AutoAllocate(100, true);
        ClearGroupButtons(GrouButtonRoot.transform);
    }

    public void GetGroups(LitJson.JsonData msg)
    {
        // Both room panels are hidden before a group is applied or offered.
        getRoomSelectController.SetEnablePanelJoinRoomPanel(false);
        getRoomSelectController.SetEnableSelectRoomPanel(false);

        LitJson.JsonData jsd = msg;
        // Auto-login skips the picker and takes the first group even when there are several.
        if (mStaticThings.I.AutoLogin)
        {
            SelectGroupPanel.SetActive(false);
            SetGroup(jsd[0]);
        }
        else
        {
            // The picker appears only for two or more groups; a single group is applied directly.
            if (jsd.Count > 1)
            {
                SelectGroupPanel.SetActive(true);
                ClearGroupButtons(GrouButtonRoot.transform);
                InitGroupButton(jsd, GrouButtonRoot.transform);
            }
            else
            {
                SelectGroupPanel.SetActive(false);
                SetGroup(jsd[0]);
            }
        }
    }
    void ClearGroupButtons(Transform buttonroot)
    {
        // childCount is captured once; Destroy runs at the end of the frame, so the indices stay
        // valid during the loop.
        for (int i = buttonroot.childCount, j = 0; j < i; j++)
        {
            buttonroot.GetChild(j).GetComponent<Button>().onClick.RemoveAllListeners();
            GameObject.Destroy(buttonroot.GetChild(j).gameObject);
        }
    }
    void InitGroupButton(LitJson.JsonData jsd, Transform buttonroot)
    {
        foreach (LitJson.JsonData node in jsd)
        {

            // Entries without a vr_group_id produce no button.
            if (node["vr_group_id"] != null)
            {
                Button grouppanelbtn = GameObject.Instantiate(GrouButtonPrefab, buttonroot);
                grouppanelbtn.transform.localPosition = new Vector3(0, 0, 0);
                grouppanelbtn.transform.localScale = new Vector3(1, 1, 1);
                grouppanelbtn.transform.localEulerAngles = new Vector3(0, 0, 0);
                var mark = grouppanelbtn.GetComponent<GroupSelectButtonMark>();
                mark.GroupJsd = node;
                mark.Init();
                grouppanelbtn.onClick.AddListener(delegate
                {
                    OnGroupButtonClick(mark);
                });
            }
        }
        RectTransform rt = buttonroot as RectTransform;
        if (rt != null)
        {
            // Content height is 104 units per child of the root, so 5 buttons give 520, and the
            // width is kept.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, buttonroot.childCount * 104);
        }
        // A normalized vertical position of 1 scrolls the list to the top.
        buttonroot.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        if (mStaticThings.I.isVRApp)
        {
            // In the VR app the list's RectMask2D is turned off.
            buttonroot.parent.GetComponent<RectMask2D>().enabled = false;
        }
    }

    /// <summary>
    /// After a choice the picker closes and its buttons are destroyed.
    /// </summary>
    void OnGroupButtonClick(GroupSelectButtonMark gsb)
    {
        SetGroup(gsb.GroupJsd);
        SelectGroupPanel.SetActive(false);
        ClearGroupButtons(GrouButtonRoot.transform);
    }

    /// <summary>
    /// 设置group
    /// </summary>
    /// <param name="jsd"></param>
    public void SetGroup(LitJson.JsonData jsd)
    {

        string linkaddr = (jsd["vr_group_fileserver"]).ToString();
        string fileurl = (jsd["vr_group_fileurl"]).ToString();
        string filetype = (jsd["vr_group_filekind"]).ToString();
        string KodenEnable = (jsd["user_group_enabled"]).ToString();
        mStaticThings.I.GrouplinkedroomID = (jsd["vr_group_linkroomid"]).ToString();
        // A user_group_enabled value of "1" turns the file-explorer login on; any other value
        // turns it off.
        if (KodenEnable == "1")
        {
            KODENALBED = true;
        }
        else
        {
            KODENALBED = false;
        }
        nowsingle = (jsd["user_group_single"]).ToString();

        // An '@' in the file server or file URL is replaced by the current server URL: "a@b"
        // becomes "a" + now_ServerURL + "b", and text after a second '@' is dropped.
        if (linkaddr.Contains("@"))
        {
            string[] linkparts = linkaddr.Split('@');
            linkaddr = linkparts[0] + mStaticThings.I.now_ServerURL + linkparts[1];
        }
        if (fileurl.Contains("@"))
        {
            string[] urlparts = fileurl.Split('@');
            fileurl = urlparts[0] + mStaticThings.I.now_ServerURL + urlparts[1];
        }
        nowfileserver = linkaddr;
        nowfielurl = fileurl;
        nowfilekind = filetype;
        nowkodname = (jsd["user_group_name"]).ToString();
        nowkodpass = (jsd["user_group_pass"]).ToString();

        // enhide starts false and becomes true only when user_group_enhide is "1"; only then is a
        // stored sending preference consulted.
        mStaticThings.I.enhide = false;
        if (jsd["user_group_enhide"] != null)
        {
            if ((jsd["user_group_enhide"]).ToString() == "1")
            {
                mStaticThings.I.enhide = true;
                if (PlayerPrefs.HasKey("SendAvatar" + mStaticThings.I.mAvatarID))
                {
                    // A stored 1 means send; OnSendAvatarChange takes the inverse because its
                    // argument is the toggle state, where on means not sending.
                    mStaticThings.I.SendAvatar = PlayerPrefs.GetInt("SendAvatar" + mStaticThings.I.mAvatarID) == 1 ? true : false;
                    getRoomSelectController.selectAvatarController.OnSendAvatarChange(!mStaticThings.I.SendAvatar);
                }
                else
                {
                    // With no stored value the default is to send, saved as 1.
                    mStaticThings.I.SendAvatar = true;
                    getRoomSelectController.selectAvatarController.OnSendAvatarChange(false);
                    PlayerPrefs.SetInt("SendAvatar" + mStaticThings.I.mAvatarID, 1);
                }
            }
            else
            {
                // Groups without the hide option send the avatar, whatever was stored.
                mStaticThings.I.SendAvatar = true;
                getRoomSelectController.selectAvatarController.OnSendAvatarChange(false);
            }
        }
        else
        {
            mStaticThings.I.SendAvatar = true;
            getRoomSelectController.selectAvatarController.OnSendAvatarChange(false);
        }
        // The send toggle is shown only when the group allows hiding.
        getRoomSelectController.selectAvatarController.SetEnhideEnable(mStaticThings.I.enhide);
        if (KODENALBED)
        {
            // The explorer login uses the addresses after '@' replacement, its retry counter is
            // reset, and the resource buttons are shown only for such groups.
            KodExplorerVRController.I.KODLogin(linkaddr, fileurl,
                         nowkodname,
                         nowkodpass);
            KodExplorerVRController.I.trytime = 0;
            ResouceButtonRoot.SetActive(true);
        }
        else
        {
            ResouceButtonRoot.SetActive(false);
        }

        // The group id is set before JoinGroup, which runs for every chosen group, with or without
        // the file explorer.
        mStaticThings.I.now_groupid = (jsd["vr_group_id"]).ToString();
        getRoomSelectController.JoinGroup();
    }
}
}
