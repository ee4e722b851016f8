// The Start scene's UI and hot-fix hosts, built in code: each hot-fix class with exactly the ExtralDatas/ExtralDataObjs it reads.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class StartScene
{
    // Datas are made here first; a host takes in those of its datas (or their top node) that are still here.
    static Transform stage;

    public static void Build(Transform root)
    {
        // stage has to exist before any N(stage, ...) or U call. Host compares each data's
        // ancestors with it, and it is destroyed near the end of Build, once every host has taken
        // its datas out of it.
        stage = N(root, "Stage");
        // Prefabs is switched off at once. The RoomButton, Member, AvatarButton, GroupButton and
        // UIAvatarButton templates built under it therefore stay hidden.
        Transform prefabs = Off(N(root, "Prefabs"));
        Transform hotfix = N(root, "HotFix");
        Transform ui = N(root, "PCUI_sys");
        Transform login = N(ui, "LoginUICanvas", typeof(Canvas), typeof(BoxCollider));
        Transform room = N(ui, "RoomUICanvas", typeof(Canvas));

        // objects shared with the main app or read by hosts elsewhere
        N(login, "LoginBg", typeof(Image));
        Transform underMenu = N(login, "UnderMenu");
        Transform quit = Btn(room, "QuitBtn", "Quit");
        Transform moveControl = N(room, "MoveControl");
        Transform switchCamera = Btn(room, "SwitchCameraBtn", "Switch camera");
        Transform chooseScreen = Off(N(room, "ChooseScreenPanel"));
        // The panel is handed to the screen-share controller before its AgoraSharePCScreen host is
        // made below. It sits under the room canvas rather than stage, so that host reads it
        // without moving it.
        AgoraScreenShareControllerForPC.Instance.chooseScreenPanel = chooseScreen.gameObject;
        // this machine's windows, the app's own first
        Transform windows = N(chooseScreen, "Windows");
        // Each pair gives a button's name (w[0]) and caption (w[1]). window is declared inside the
        // loop, so each listener captures its own Button, and ShareWindow gets the one that was
        // clicked.
        foreach (string[] w in new[] { new[] { "1,1", Application.productName }, new[] { "1,2", "Slides" }, new[] { "0,3", "Password manager" } })
        {
            Button window = B(windows, w[0], w[1]);
            window.onClick.AddListener(() => AgoraScreenShareControllerForPC.Instance.ShareWindow(window));
        }

        // the room's chairs: one within reach of the start point, one 3 m to its right
        Chair(root, "ChairNear", new Vector3(0, 0, 1f));
        Chair(root, "ChairFar", new Vector3(3f, 0, 0));

        // hosts without UI of their own
        Host<HotFix_Project.AppStartConfig>(hotfix, "AppStart", D(U(0), U(1), U(2), U(3), U(4), U(5), quit, Off(N(GameManager.Instance.bigScreenController.BigscreenCanvas.transform, "WhiteBoard", typeof(RawImage)))));
        Host<HotFix_Project.SceneLoadingController>(hotfix, "SceneLoading", D());
        Host<HotFix_Project.AgoraShareController>(hotfix, "AgoraShare", D());
        Host<HotFix_Project.AgoraShareGameScreenController>(hotfix, "AgoraShareGameScreen", D());
        Host<HotFix_Project.AgoraSharePCScreenController>(hotfix, "AgoraSharePCScreen", D(chooseScreen, Btn(chooseScreen, "ReturnBtn", "Return")));
        Host<HotFix_Project.AgoraShareCameraController>(hotfix, "AgoraShareCamera", D(switchCamera));
        Host<HotFix_Project.AvatarActionAgent>(hotfix, "AvatarActionAgent", D(moveControl));
        Host<HotFix_Project.AvatarAnimationController>(hotfix, "AvatarAnimation", D(), new AnimatorOverrideController() { name = "Female" }, new AnimatorOverrideController() { name = "Male" });
        Host<HotFix_Project.AvatarDanceActionController>(hotfix, "AvatarDance", D(), new AnimationClip() { name = "Dance1" }, new AnimationClip() { name = "Dance2" }, new AnimationClip() { name = "Dance3" });
        Host<HotFix_Project.AvatarManagerConfigController>(hotfix, "AvatarManagerConfig", D());
        Host<HotFix_Project.AvatarSitChairController>(hotfix, "AvatarSitChair", D());
        Host<HotFix_Project.GameButtonActionController>(hotfix, "GameButtonAction", D(underMenu));

        // login and language pages
        Transform loginPage = N(stage, "LoginPanel");
        Transform langPage = N(stage, "LanguagePanel");
        Transform phone = Field(loginPage, "Phone");
        Transform pass = Field(loginPage, "Password");
        N(langPage, "Language", typeof(Dropdown)).GetComponent<Dropdown>().AddOptions(new System.Collections.Generic.List<string> { "English", "中文" });
        // Data positions: 0 phone, 1 password, 2 to 4 the login, register and forgot buttons, 5
        // and 6 the two pages, 7 and 9 the placeholders, 8 the language Enter button, 10 Version,
        // 11 guest login. Each U index matches its position. Host moves LoginPanel and
        // LanguagePanel, the stage-level tops of these datas, into the Login host.
        Host<Main_UI.LoginPanel>(login, "Login", D(phone, pass, Btn(loginPage, "LoginBtn", "Login"), Btn(loginPage, "RegisterBtn", "Register"),
            Btn(loginPage, "ForgetBtn", "Forgot password"), loginPage, langPage, U(7), Btn(langPage, "EnterBtn", "Enter"), U(9),
            Txt(loginPage, "Version").transform, Btn(loginPage, "GuestLoginBtn", "Guest login")));

        // All eleven datas are made directly under stage, so Host moves each into RegisterPanel.
        // The Texture2D is its only ExtralDataObj.
        Transform register = Host<Main_UI.RegisterPanel>(login, "RegisterPanel", D(Field(stage, "User"), Field(stage, "Nickname"), Field(stage, "Password"),
            Field(stage, "Password2"), Field(stage, "ImgCode"), N(stage, "CodeImage", typeof(RawImage), typeof(Button)), Field(stage, "Code"),
            Btn(stage, "GetCodeBtn", "Get code"), Btn(stage, "SubmitBtn", "Submit"), Tgl(stage, "Agree", "I agree to the user agreement"),
            Btn(stage, "CloseBtn", "Close")), new Texture2D(2, 2));

        Transform agreement = N(stage, "AgreementPanel");
        SceneBuilder.Caption(agreement, "User agreement");
        // The panel comes first, so Host moves it into the Agreement host. Its two buttons then
        // climb past that host to the root and stay inside the panel.
        Host<Main_UI.AgreementController>(login, "Agreement", D(agreement, Btn(agreement, "Agree", "Agree"), Btn(agreement, "Refuse", "Refuse")));

        // room choice: ChannelPanel and its pages (its children, so that its Init has handed itself to them before they wake)
        Transform selectRoom = Host<Main_UI.GetGroups>(stage, "SelectRoomPanel", D(Btn(stage, "ReturnBtn", "Return"), Btn(stage, "SignOutBtn", "Sign out"),
            phone, pass, Btn(stage, "SettingsBtn", "User settings")));
        // SelectRoomPanel's host was made under stage and stays there until ChannelPanel's Host
        // takes it in. phone and pass already sit in the Login host, so this host reads them
        // without moving them.
        Transform btnRoot = N(selectRoom, "Buttons");
        Off(Btn(btnRoot, "0", "Join by code"));
        Off(Btn(btnRoot, "GroupRooms", "Group rooms"));
        Off(Btn(btnRoot, "PublicRooms", "Public rooms"));
        Off(Btn(btnRoot, "MyRooms", "My rooms"));

        // This is a second Code field under stage; the register page's Code was already moved into
        // RegisterPanel. Likewise each later Controls and CloseBtn is made only after its
        // predecessor has left stage, so stage holds one of each name at a time.
        Transform joinRoom = Host<Main_UI.RoomShare>(stage, "JoinRoomPanel", D(Field(stage, "Code"), Btn(stage, "JoinBtn", "Join")));

        // The room button template lives under the inactive Prefabs node. Its RoomButtonMark
        // fields point at its own children, and the whole template is VRSelectRoom's one data.
        Transform roomBtn = N(prefabs, "RoomButton", typeof(Button), typeof(RoomButtonMark));
        RoomButtonMark rbm = roomBtn.GetComponent<RoomButtonMark>();
        rbm.roomname = Txt(roomBtn, "Name");
        rbm.roomicon = N(roomBtn, "Icon", typeof(RawImage)).GetComponent<RawImage>();
        rbm.ShareRoot = N(roomBtn, "Share").gameObject;
        rbm.ShareOn = N(rbm.ShareRoot.transform, "On", typeof(Image)).GetComponent<Image>();
        rbm.ShareOff = N(rbm.ShareRoot.transform, "Off", typeof(Image)).GetComponent<Image>();
        // The SelectRoomPanelMark is added after Host has run, and its nodes are made inside the
        // host rather than under stage, so nothing is moved for them.
        Transform roomList = Host<Main_UI.VRSelectRoom>(stage, "RoomListPanel", D(roomBtn), new Texture2D(2, 2));
        SelectRoomPanelMark srm = roomList.gameObject.AddComponent<SelectRoomPanelMark>();
        srm.PanelName = Txt(roomList, "Title");
        srm.RoomButtonRoot = N(roomList, "Rooms");
        srm.pageRoot = N(roomList, "Pages").gameObject;
        srm.up_button = B(srm.pageRoot.transform, "Up", "Previous");
        srm.next_button = B(srm.pageRoot.transform, "Next", "Next");

        Transform member = N(prefabs, "Member");
        Txt(member, "Text");
        N(member, "Image", typeof(Image));
        Transform roomInfo = Host<Main_UI.RoomInfo>(stage, "RoomInfoPanel", D());
        ShareVRRoomPanelMark sm = roomInfo.gameObject.AddComponent<ShareVRRoomPanelMark>();
        sm.roomname = Txt(roomInfo, "Name");
        sm.roommax = Txt(roomInfo, "Count");
        sm.roomicon = N(roomInfo, "Icon", typeof(RawImage)).GetComponent<RawImage>();
        sm.defaltroomicon = new Texture2D(2, 2);
        sm.MemberRoot = N(roomInfo, "Members");
        sm.memberprefab = member.gameObject;
        sm.btn_up = B(roomInfo, "Up", "Previous");
        // Next, CloseShare, ShareBg and SharePanel start off, while Up, Back, Refresh, Enter and
        // OpenShare start on. Off returns its argument, so GetComponent reads the same node.
        sm.btn_next = Off(Btn(roomInfo, "Next", "Next")).GetComponent<Button>();
        sm.btn_back = B(roomInfo, "Back", "Back");
        sm.btn_Refresh = B(roomInfo, "Refresh", "Refresh");
        sm.btn_enter = B(roomInfo, "Enter", "Enter");
        sm.openshare = B(roomInfo, "OpenShare", "Share room");
        sm.closeshare = Off(Btn(roomInfo, "CloseShare", "Stop sharing")).GetComponent<Button>();
        sm.sharebg = Off(N(roomInfo, "ShareBg", typeof(Image))).GetComponent<Image>();
        sm.sharecode = Txt(sm.sharebg.transform, "ShareCode");
        sm.sharePanel = Off(N(roomInfo, "SharePanel")).gameObject;
        sm.SetAvatarRoot = N(roomInfo, "SetAvatar").gameObject;
        sm.btn_SelctAvatar = B(sm.SetAvatarRoot.transform, "SelectAvatarBtn", "Choose avatar");

        Transform avatarBtn = N(prefabs, "AvatarButton", typeof(Button), typeof(VRAvatarButtonMark));
        VRAvatarButtonMark vbm = avatarBtn.GetComponent<VRAvatarButtonMark>();
        vbm.avatarname = Txt(avatarBtn, "Name");
        vbm.selectmark = Off(N(avatarBtn, "Selected", typeof(Image))).gameObject;
        Transform selectAvatar = Host<Main_UI.SelectAvatar>(stage, "SelectAvatarPanel", D(Btn(stage, "EnterBtn", "Enter room")));
        SelectVRAvatarPanelMark am = selectAvatar.gameObject.AddComponent<SelectVRAvatarPanelMark>();
        am.SendAvatar = Tgl(selectAvatar, "HideMyAvatar", "Don't show my avatar").GetComponent<Toggle>();
        am.btn_back = B(selectAvatar, "Back", "Back");
        am.AvatarRoot = N(selectAvatar, "Avatars");
        am.pageroot = N(selectAvatar, "Pages").gameObject;
        am.btn_up = B(am.pageroot.transform, "Up", "Previous");
        am.btn_next = B(am.pageroot.transform, "Next", "Next");
        am.pagenum = Txt(am.pageroot.transform, "PageNum");
        am.SelectAvatarPrefab = avatarBtn.gameObject;

        Transform groupBtn = N(prefabs, "GroupButton", typeof(Button), typeof(GroupSelectButtonMark));
        groupBtn.GetComponent<GroupSelectButtonMark>().GroupName = SceneBuilder.Caption(groupBtn, "");
        // SelectGroup reads Groups as data 0. Host climbs from Groups to Scroll and moves Scroll,
        // with Groups inside, into the host.
        Transform scroll = N(stage, "Scroll", typeof(ScrollRect), typeof(RectMask2D));
        Transform resource = Btn(stage, "ResourceBtn", "Resources");
        Transform selectGroup = Host<Main_UI.SelectGroup>(stage, "SelectGroupPanel", D(N(scroll, "Groups"), groupBtn, Btn(stage, "CloseBtn", "Close"), resource));

        Transform mask = Off(N(stage, "Mask", typeof(Image)));
        SceneBuilder.Caption(mask, "Loading...");
        // Data order: 0 SelectRoom, 1 JoinRoom, 2 RoomList, 3 RoomInfo, 4 Mask, 5 SelectAvatar, 6
        // SelectGroup. Each page is still directly under stage, so Host makes all seven children
        // of ChannelPanel's host.
        Transform channel = Host<Main_UI.ChannelPanel>(login, "ChannelPanel", D(selectRoom, joinRoom, roomList, roomInfo, mask, selectAvatar, selectGroup));
        // Gives data 0, the SelectRoom page, one nested ExtralData whose Target is the Buttons
        // node holding the four room-choice buttons.
        channel.GetComponent<BaseMono>().ExtralDatas[0].Info = new ExtralData[] { new ExtralData { Target = btnRoot } };
        // back to the room page from a room list and from the join-by-code page
        B(roomList, "Back", "Back").onClick.AddListener(() => channel.GetILComponent<Main_UI.ChannelPanel>().OpenPanel("SelectRoomPanel"));
        B(joinRoom, "Back", "Back").onClick.AddListener(() =>
        {
            Main_UI.ChannelPanel panel = channel.GetILComponent<Main_UI.ChannelPanel>();
            panel.SetEnablePanelJoinRoomPanel(false);
            panel.SetEnableSelectRoomPanel(true);
        });
        // ResourceBtn was SelectGroup's data 3 and was moved into its host. Now it moves into
        // SelectRoomPanel, already under ChannelPanel, so SelectGroup keeps its reference while
        // the button sits on the room page.
        resource.SetParent(selectRoom);

        // in-room panels: the big-screen control panels (ControlPanel reaches each through its shown part's parent) and the admin avatar panel
        Transform pdf = Off(N(stage, "Controls"));
        Host<Main_UI.PDFControllPanel>(room, "PDFPanel", D(pdf, Btn(pdf, "Up", "Page up"), Btn(pdf, "Down", "Page down"), Txt(pdf, "Name").transform,
            Txt(pdf, "PageNum").transform, Field(pdf, "Page"), Btn(pdf, "GoBtn", "Go")));
        // For the web, native video and YouTube panels, the hidden Controls node is made inside
        // the host that Host returns, so it never passes through stage.
        Transform web = Off(N(Host<Main_UI.WebControlPanel>(room, "WebPanel", D()), "Controls"));
        Transform native = Off(N(Host<Main_UI.NativeVideoControlPanel>(room, "NativeVideoPanel", D()), "Controls"));
        Transform stream = Off(N(stage, "Controls"));
        Host<Main_UI.VideoStreamControlPanel>(room, "StreamPanel", D(N(stream, "Progress", typeof(Scrollbar)), Txt(stream, "Name").transform,
            Off(Btn(stream, "VolOn", "Sound on")), Btn(stream, "VolOff", "Sound off"), Off(Btn(stream, "GmeOn", "Voice on")), Btn(stream, "GmeOff", "Voice off"),
            Btn(stream, "VolDown", "Volume -"), Btn(stream, "VolUp", "Volume +"), Btn(stream, "Stop", "Stop"), Btn(stream, "Play", "Play"),
            Txt(stream, "VolumeText").transform, N(stream, "Volume", typeof(Scrollbar))), new Texture2D(2, 2), new Texture2D(2, 2));
        Transform youtube = Off(N(Host<Main_UI.ILYoutubeController>(room, "YoutubePanel", D()), "Controls"));
        // Data order: pdf 0, web 1, native 2, stream 3, youtube 4, matching the ExtralDatas
        // indices named for the web, native video and YouTube panels. None of these nodes is under
        // stage now, so nothing moves.
        Host<Main_UI.ControlPanel>(room, "ControlPanel", D(pdf, web, native, stream, youtube));

        Transform uiAvatarBtn = N(prefabs, "UIAvatarButton", typeof(Button), typeof(UiAvatarButtonClick));
        UiAvatarButtonClick uab = uiAvatarBtn.GetComponent<UiAvatarButtonClick>();
        uab.avatarname = Txt(uiAvatarBtn, "Name");
        Off(N(uiAvatarBtn, "Selected", typeof(Image)));
        uab.MicOn = N(uiAvatarBtn, "MicOn", typeof(Image)).gameObject;
        uab.MicOff = Off(N(uiAvatarBtn, "MicOff", typeof(Image))).gameObject;
        Transform ctl = N(stage, "Controls");
        Transform avatars = N(stage, "Avatars");
        Txt(avatars, "Header", "Avatars");
        Transform pages = N(stage, "Pages", typeof(PageGrid));
        // Makes seven page buttons, P1 to P7 captioned 1 to 7, all hidden inside the PageGrid
        // node.
        for (int i = 1; i <= 7; i++)
        {
            SceneBuilder.Caption(Off(N(pages, "P" + i, typeof(Button), typeof(UIPage))), i.ToString());
        }
        // Data order: 0 to 8 Teleport through KickOut, 9 avatars, 10 pages, 11 select-all, 12 the
        // uncaptioned share button, 13 the code text in a hidden box, 14 search field, 15 and 16
        // search and all buttons, 17 to 21 the hidden On buttons.
        Host<Main_UI.AvatorPanel>(room, "AvatorPanel", D(Btn(ctl, "Teleport", "Teleport"), Btn(ctl, "FixOff", "Fix off"), Btn(ctl, "LaserOff", "Laser off"),
            Btn(ctl, "PenOff", "Pen off"), Btn(ctl, "MicOff", "Mic off"), Btn(ctl, "ForceMuteOff", "Force mute off"), Btn(ctl, "HeightUp", "Height +"),
            Btn(ctl, "HeightDown", "Height -"), Btn(ctl, "KickOut", "Kick out"), avatars, pages, Tgl(stage, "SelectAll", "Select all"),
            Btn(stage, "ShareBtn", ""), Txt(Off(N(stage, "ShareBox", typeof(Image))), "Code").transform, Field(stage, "Search"),
            Btn(stage, "SearchBtn", "Search"), Btn(stage, "AllBtn", "All"), Off(Btn(ctl, "FixOn", "Fix on")), Off(Btn(ctl, "LaserOn", "Laser on")),
            Off(Btn(ctl, "PenOn", "Pen on")), Off(Btn(ctl, "MicOn", "Mic on")), Off(Btn(ctl, "ForceMuteOn", "Force mute on"))), uiAvatarBtn.gameObject);

        // This has to come after the last Host call, since Host compares parents with stage.
        // Anything no host took in is destroyed with it, and U or N(stage, ...) can no longer be
        // used.
        UnityEngine.Object.DestroyImmediate(stage.gameObject);

        // pages closed once their hosts are set up (the room-choice pages are called into before they are first shown)
        Transform[] closed = { register, channel, selectRoom, joinRoom, roomList, roomInfo, selectAvatar, selectGroup };
        // The deactivation is posted to FrameRunner rather than done here, so these pages stay
        // active until the posted call runs.
        FrameRunner.Post(() =>
        {
            foreach (Transform t in closed)
            {
                t.gameObject.SetActive(false);
            }
        });
    }

    /// <summary>
    /// Makes the host through SceneBuilder, then climbs from each data to its top node below stage
    /// and moves that node into the host. A data made outside stage, or already moved by an earlier
    /// host, climbs to the root and is left alone. So a data shared between hosts stays in the
    /// first host that took it, as phone and pass stay in Login.
    /// </summary>
    static Transform Host<T>(Transform parent, string name, Transform[] datas, params UnityEngine.Object[] objs) where T : HFGenerateBase
    {
        Transform host = SceneBuilder.Host(typeof(T).FullName, parent, name, datas, objs);
        foreach (Transform d in datas)
        {
            Transform t = d;
            // Stops at the node whose parent is stage, or at a root when the data is not under
            // stage at all.
            while (t.parent != null && t.parent != stage)
            {
                t = t.parent;
            }
            // The t != host test keeps a host made under stage from being parented to itself.
            if (t.parent == stage && t != host)
            {
                t.SetParent(host);
            }
        }
        return host;
    }

    static void Chair(Transform parent, string name, Vector3 position)
    {
        // A chair is a BoxCollider with an AvatarChairMark whose ForwardTransform is the child
        // Seat. position is local to parent, which is the root here.
        Transform chair = N(parent, name, typeof(BoxCollider), typeof(AvatarChairMark));
        chair.GetComponent<AvatarChairMark>().ForwardTransform = N(chair, "Seat");
        chair.localPosition = position;
    }

    static Transform[] D(params Transform[] datas)
    {
        return datas;
    }

    static Transform N(Transform parent, string name, params Type[] components)
    {
        return SceneBuilder.Node(parent, name, components);
    }

    static Transform Off(Transform t)
    {
        // Deactivates the node and returns it, so Off can wrap N, Btn or Host calls.
        t.gameObject.SetActive(false);
        return t;
    }

    // An empty child for an index the class does not read.
    static Transform U(int index)
    {
        // Made under stage, so the host that takes it moves it out before stage is destroyed.
        return N(stage, "Unused" + index);
    }

    static Transform Btn(Transform parent, string name, string caption)
    {
        Transform t = N(parent, name, typeof(Button));
        SceneBuilder.Caption(t, caption);
        return t;
    }

    static Button B(Transform parent, string name, string caption)
    {
        return Btn(parent, name, caption).GetComponent<Button>();
    }

    static Transform Tgl(Transform parent, string name, string caption)
    {
        Transform t = N(parent, name, typeof(Toggle));
        SceneBuilder.Caption(t, caption);
        return t;
    }

    static Text Txt(Transform parent, string name, string text = "")
    {
        Text t = N(parent, name, typeof(Text)).GetComponent<Text>();
        t.text = text;
        return t;
    }

    static Transform Field(Transform parent, string name)
    {
        return N(parent, name, typeof(InputField));
    }
}
