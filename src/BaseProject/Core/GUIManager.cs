// The main app's UI manager: the main canvas and menu root, the pages shown by FrameWork messages (login, register, room choice), the room being viewed, leaving a room.
using System.Collections.Generic;
using com.ootii.Messages;
using FrameWork;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class GUIManager : MsgHandler
{
    public static GUIManager Instance;
    public static RoomButtonMark NowRoomButton;
    public static JsonData NowRoominfo;

    // Set by the start.
    public Canvas UICanvasMain;
    public Transform MenuRoot;
    public GameObject LoginPanelbg;
    public Dropdown[] languageDropdowns = new Dropdown[0];
    public GameObject LoginPage;
    public GameObject RegisterPage;
    public GameObject RoomSelectPage;

    public bool bDisableMicBtn;
    public bool uisendavatar;

    public override void Awake()
    {
        Instance = this;
        base.Awake();
        // Only these ids are registered; each needs its case in HandleMsg.
        InitMsg(new List<int>() { 100, 103, (int)MsgEnum_LoginUI.LoginSuccess, (int)MsgEnum_LoginUI.forcegoto_register, (int)MsgEnum_RoomSelectUI.Exit });
    }

    // 100 shows (true) or hides the login page, 103 the room-choice page; a login success leaves the login page for the room choice,
    // the register button for the register page, a logout leaves the room choice.
    public override void HandleMsg(int msgId, object data)
    {
        OneParamMsg msg = data as OneParamMsg;
        // Only a OneParamMsg carrying true shows a page; null, a SingleMsg or any other data hides
        // the page for 100 and 103.
        bool show = msg != null && msg.data1 is bool && (bool)msg.data1;
        switch (msgId)
        {
            case 100:
                LoginPage.SetActive(show);
                if (show)
                {
                    // the register page closes at the end of the frame, after it has cleared its fields on a registration
                    StartCoroutine(CloseRegisterPage());
                    // showing the login page while logged in (sign-out, closing the group page) logs out
                    if (mStaticThings.I.islogedin) OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.logout, "");
                }
                break;
            case 103:
                RoomSelectPage.SetActive(show);
                break;
            case (int)MsgEnum_LoginUI.LoginSuccess:
                LoginPage.SetActive(false);
                RoomSelectPage.SetActive(true);
                break;
            case (int)MsgEnum_LoginUI.forcegoto_register:
                LoginPage.SetActive(false);
                RegisterPage.SetActive(true);
                break;
            case (int)MsgEnum_RoomSelectUI.Exit:
                // the next login starts on the room page, with no sub-page of the last one open
                Main_UI.ChannelPanel channel = RoomSelectPage.GetILComponent<Main_UI.ChannelPanel>();
                channel.OpenPanel("SelectRoomPanel");
                channel.SetEnablePanelJoinRoomPanel(false);
                RoomSelectPage.SetActive(false);
                break;
        }
    }

    System.Collections.IEnumerator CloseRegisterPage()
    {
        yield return new WaitForEndOfFrame();
        RegisterPage.SetActive(false);
    }

    public void SetUIEnable(bool en = true)
    {
        // Only stops drawing; the canvas object stays active, unlike with SystemMemuEnable.
        UICanvasMain.enabled = en;
    }

    public void SystemMemuEnable(bool en, bool mask)
    {
        // Deactivates the whole canvas object; with mask true no SystemMenuEnable message goes
        // out.
        UICanvasMain.gameObject.SetActive(en);
        if (!mask)
        {
            MessageDispatcher.SendMessage(this, VrDispMessageType.SystemMenuEnable.ToString(), en, 0);
        }
    }

    public JsonData ToJsonData(string str)
    {
        // The string becomes a JsonData string value and is not parsed: "{}" stays text.
        return new JsonData(str);
    }

    // Leaves the room: the room layer disconnects (810) and, with exitvoice, the voice room is left too.
    public void ExitRoom(bool exitvoice)
    {
        // QuitRoom carries the current nowRoomID and is sent before 810 and before WsAvatarIsReady
        // is cleared.
        MessageDispatcher.SendMessage(this, VrDispMessageType.QuitRoom.ToString(), mStaticThings.I.nowRoomID, 0f);
        SingleMsg.AutoAllocate(810);
        mStaticThings.I.WsAvatarIsReady = false;
        if (exitvoice)
        {
            GameManager.Instance.GMEController.ExitRoom();
        }
    }
}
