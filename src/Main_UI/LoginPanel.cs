/*
 * Drives a login screen: on first launch it shows a language picker, then takes a phone and
 * password, posts them to the room server and, once that succeeds, fetches the user's groups
 * before the room selection takes over. Login starts a one-shot timeout timer and the IE_Login
 * coroutine together; whichever finishes first cancels the other, and every failure path raises
 * VrUserLoginFaild, which turns the login button back on. Most session state (phone, password,
 * token, logged-in flags) lives on GameManager.Instance.userLoginController and mStaticThings, so
 * the panel shares it with the rest of the app. The guest flags set on the guest click are
 * consumed by dispatcher listeners registered in Awake, which wipe the stored credentials after a
 * guest login or logout.
 */
using com.ootii.Messages;
using FrameWork;
using HotFix_Project;
using LitJson;
using Main_UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Main_UI
{
    /// <summary>
    /// Widget references come from BaseMono.ExtralDatas by fixed index: 0 phone field, 1 password
    /// field, 2 login button, 3 register button, 4 forgot-password button, 5 login view, 6 language
    /// view, 8 language confirm button, 10 version text and 11 guest button; reordering that list
    /// in the scene breaks every lookup here.
    /// </summary>
    public class LoginPanel : HFGenerateBaseMsg
    {
        public GameObject LoginShow;
        public GameObject LanguageShow;
        public Dropdown[] LanguageDropdowns;
        public InputField phone;
        public InputField pass;
        public Button LoginBtn;
        private Button guestloginbutton;
        /// <summary>
        /// Set by the guest button and cleared by the VrUserLogin listener in Awake, so only a
        /// login that began as a guest erases the saved phone and password.
        /// </summary>
        private bool guestlogin = false;
        /// <summary>
        /// True while the current session is a guest one; Login copies it to DllMain.isguestlogin
        /// and the VrUserLogout listener clears it after wiping the credentials.
        /// </summary>
        private bool isguest = false;
        private bool IsUnmuntLogout = false;
        /// <summary>
        /// Handle of the one-shot timer started in Login; IE_Login clears it once the request
        /// returns, so CheckTimeOut only runs when no reply arrived in time.
        /// </summary>
        private object timeoutTimer;
        /// <summary>
        /// The running IE_Login coroutine, kept so that CheckTimeOut can stop it; CheckTimeOut sets
        /// it back to null.
        /// </summary>
        private IEnumerator enumerator;

        /// <summary>
        /// These properties read and write the shared login controller directly, so a value set
        /// here is seen by any other code that uses GameManager.Instance.userLoginController.
        /// </summary>
        public string now_phone
        {
            get { return GameManager.Instance.userLoginController.now_phone; }
            set { GameManager.Instance.userLoginController.now_phone = value; }
        }

        public string now_pass
        {
            get { return GameManager.Instance.userLoginController.now_pass; }
            set { GameManager.Instance.userLoginController.now_pass = value; }
        }

        public string nowtoken
        {
            get { return GameManager.Instance.userLoginController.nowtoken; }
            set { GameManager.Instance.userLoginController.nowtoken = value; }
        }

        public bool islogedin
        {
            get { return GameManager.Instance.userLoginController.islogedin; }
            set { GameManager.Instance.userLoginController.islogedin = value; }
        }

       
        public bool kickouttrigger
        {
            get { return GameManager.Instance.userLoginController.kickouttrigger; }
            set { GameManager.Instance.userLoginController.kickouttrigger = value; }
        }

        public bool KODENALBED
        {
            get { return GameManager.Instance.userLoginController.KODENALBED; }
            set { GameManager.Instance.userLoginController.KODENALBED = value; }
        }
        public static string urltokenfix
        {
            get { return UserLoginController.urltokenfix; }
            set { UserLoginController.urltokenfix = value; }
        }

        public override void Init()
        {
            this.phone = this.BaseMono.ExtralDatas[0].Target.GetComponent<InputField>();
            this.pass = this.BaseMono.ExtralDatas[1].Target.GetComponent<InputField>();
            this.LoginBtn = this.BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
            this.LoginShow = this.BaseMono.ExtralDatas[5].Target.gameObject;
            this.LanguageShow = this.BaseMono.ExtralDatas[6].Target.gameObject;
            this.guestloginbutton = this.BaseMono.ExtralDatas[11].Target.GetComponent<Button>();
            // The guest button is visible only when the app settings hold the exact string "true"
            // under "guestlogin"; a missing key or any other value hides it.
            if (mStaticThings.I.AppVersionSettings.ContainsKey("guestlogin") && mStaticThings.I.AppVersionSettings["guestlogin"] == "true")
            {
                this.guestloginbutton.gameObject.SetActive(true);
            }
            else
            {
                this.guestloginbutton.gameObject.SetActive(false);
            }
        }

        public void SetLanguageDropdowns(int value)
        {
            // Null entries are skipped so a partly filled dropdown array does not throw;
            // SetValueWithoutNotify keeps the dropdowns' change handlers from firing while they
            // are synced.
            for (int i = 0; i < LanguageDropdowns.Length; i++)
            {
                if (LanguageDropdowns[i] != null)
                {
                    LanguageDropdowns[i].SetValueWithoutNotify(value);
                }
            }
        }

        public void EnterStartPanel()
        {
            LanguageShow.SetActive(false);
            LoginShow.SetActive(true);
            // The saved index is what Start checks on the next launch: once "NowLanguageType"
            // exists, the language view is skipped and the login view is shown directly.
            PlayerPrefs.SetInt("NowLanguageType", LanguageDropdowns[0].value);
        }

        public float moutwaittime = 7f;
        public float checktktime = 16f;
        public object check;
        public object dodiswait;

        public override void Awake()
        {
            MessageDispatcher.AddListener(VrDispMessageType.VrUserLogin.ToString(), delegate (com.ootii.Messages.IMessage msg)
            {
                // Runs on every successful login. After a guest login it blanks the saved phone
                // and password and pushes empty strings to both input fields, so the generated
                // guest name is not offered again.
                if (guestlogin)
                {
                    guestlogin = false;
                    PlayerPrefs.SetString("nowphone", "");
                    PlayerPrefs.SetString("nowpass", "");
                    OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.OnPhoneChange, "");
                    OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.OnPassChange, "");

                }
            });

            MessageDispatcher.AddListener(VrDispMessageType.VrUserLogout.ToString(), delegate (com.ootii.Messages.IMessage msg)
            {
                // On logout from a guest session the shared controller's phone and password and
                // the stored prefs are emptied, then isguest is reset so a later normal logout
                // leaves credentials intact.
                if (isguest)
                {
                    GameManager.Instance.userLoginController.now_phone = "";
                    GameManager.Instance.userLoginController.now_pass = "";
                    OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.OnPhoneChange, "");
                    OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.OnPassChange, "");

                    PlayerPrefs.SetString("nowphone", "");
                    PlayerPrefs.SetString("nowpass", "");
                    isguest = false;
                }
            });

            // Wiring happens only if Init has already assigned the guest button; otherwise the
            // guest click does nothing.
            if (this.guestloginbutton != null)
            {
                guestloginbutton.onClick.AddListener(delegate ()
                {
                    // Random.Range with integers excludes the upper bound, so the number is 1 to
                    // 99999, and "D6" pads it to six digits: 42 becomes "guestusr_000042".
                    string str = "guestusr_" + UnityEngine.Random.Range(1, 100000).ToString("D6");
                    GameManager.Instance.userLoginController.now_phone = str;
                    GameManager.Instance.userLoginController.now_pass = "123456";

                    phone.text = str;
                    pass.text = "123456";
                    guestlogin = true;
                    this.isguest = true;
                    // Both fields are filled before calling Login because Login reads phone.text
                    // and pass.text rather than the controller values set just above.
                    this.Login(false);
                });
            }
            

        }

        public void OnClickRegisterBtn()
        {
            OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.forcegoto_register, true);
        }

        public void OnClickForgetBtn()
        {
            OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.forcegoto_forgetpassword, true);
        }

        public override void Start()
        {
            // Only the phone key is tested; if "nowpass" has been deleted, as Login does,
            // GetString returns an empty string and the password field starts blank.
            if (PlayerPrefs.HasKey("nowphone"))
            {
                now_phone = PlayerPrefs.GetString("nowphone");
                now_pass = PlayerPrefs.GetString("nowpass");
                phone.text = PlayerPrefs.GetString("nowphone");
                pass.text = PlayerPrefs.GetString("nowpass");
            }
            // Before any login the suffix is built from whatever apikey and apitoken hold at this
            // point plus version and app name; IE_Login rebuilds it after a successful login
            // without the app name.
            mStaticThings.urltokenfix = "&apikey=" + mStaticThings.apikey + "&apitoken=" + mStaticThings.apitoken + "&version=" + VRSetVersionController.nowVersion + "&appname=" + VRSetVersionController.nowAppname;

            //添加登录失败监听
            MessageDispatcher.AddListener(VrDispMessageType.VrUserLoginFaild.ToString(), LoginFalse, true);

            // Logedin is added here, after the guest listener from Awake, and both react to the
            // same VrUserLogin message.
            MessageDispatcher.AddListener(VrDispMessageType.VrUserLogin.ToString(), Logedin, true);

            // The dropdowns come from GUIManager, so SetLanguageDropdowns and EnterStartPanel
            // depend on Start having run first.
            LanguageDropdowns = GUIManager.Instance.languageDropdowns;
            if (PlayerPrefs.HasKey("NowLanguageType"))
            {
                SetLanguageDropdowns(PlayerPrefs.GetInt("NowLanguageType", 0));
                LanguageShow.SetActive(false);
                LoginShow.SetActive(true);
            }
            else
            {
                LanguageShow.SetActive(true);
                LoginShow.SetActive(false);
            }

            LoginBtn.onClick.AddListener(() => { UserLogin(); });
            this.BaseMono.ExtralDatas[3].Target.GetComponent<Button>().onClick.AddListener(this.OnClickRegisterBtn);
            this.BaseMono.ExtralDatas[4].Target.GetComponent<Button>().onClick.AddListener(this.OnClickForgetBtn);
            this.BaseMono.ExtralDatas[8].Target.GetComponent<Button>().onClick.AddListener(this.EnterStartPanel);
            // The label shows the version with ".1f" appended, e.g. "2.3" is displayed as
            // "2.3.1f".
            this.BaseMono.ExtralDatas[10].Target.GetComponent<Text>().text = VRSetVersionController.nowVersion + ".1f";
        }

        private void UserLogin()
        {
            // A manual click always counts as a normal login, clearing any guest state left from
            // the guest button.
            this.isguest = false;
            Login(false);
        }

        private void LoginFalse(com.ootii.Messages.IMessage msg)
        {
            // Re-enables the Button component that Login disabled, so the user can try again after
            // any failure or timeout.
            LoginBtn.enabled = true;
        }

        public override void OnEnable()
        {
            // Passes every MsgEnum_LoginUI value to InitMsg each time the panel is enabled.
            this.BaseMono.InitMsg(Tools.EnumToList(typeof(MsgEnum_LoginUI)));
        }

        public override void HandleMsg(int msgId, object data)
        {
            switch (msgId)
            {
                case (int)MsgEnum_LoginUI.logout:
                    Logout();
                    break;
                case (int)MsgEnum_LoginUI.OnAutoLoginChange:
                    {
                        // Each payload arrives wrapped in a OneParamMsg whose data1 holds the
                        // value; these cases cast it to bool or string without checking the type.
                        OneParamMsg msg = data as OneParamMsg;
                        OnAutoLoginChange((bool)msg.data1);
                        break;
                    }
                case (int)MsgEnum_LoginUI.OnPhoneChange:
                    {
                        OneParamMsg msg = data as OneParamMsg;
                        OnPhoneChange(msg.data1 as string);
                        break;
                    }
                case (int)MsgEnum_LoginUI.OnPassChange:
                    {
                        OneParamMsg msg = data as OneParamMsg;
                        OnPassChange(msg.data1 as string);
                        break;
                    }
            }
        }

        public void OnAutoLoginChange(bool en)
        {
            // Only switching auto-login off is stored here, as an empty "Autologin" value;
            // IE_Login sets it to "-1" after a successful auto-login.
            if (!en) PlayerPrefs.SetString("Autologin", "");
        }

        public void OnPhoneChange(string str)
        {
            GameManager.Instance.userLoginController.now_phone = str;
            phone.text = str;
        }

        public void OnPassChange(string str)
        {
            GameManager.Instance.userLoginController.now_pass = str;
            pass.text = str;
        }

        public override void OnDisable()
        {
        }

        // 用户登录请求
        public void Login(bool autologin = false)
        {
            // The fields are the source of truth at login time and overwrite the shared
            // controller's phone and password.
            now_phone = phone.text;
            now_pass = pass.text;

            if (isguest)
            {
                DllMain.isguestlogin = true;
            }
            else
            {
                DllMain.isguestlogin = false;
            }

            PlayerPrefs.SetString("nowphone", now_phone);
            // The phone is remembered but the password is not; only the MD5 of the password is
            // sent to the server.
            PlayerPrefs.DeleteKey("nowpass");

            // A fresh eight-character token is generated per attempt and goes into the login URL's
            // token parameter.
            nowtoken = VRUtils.GenerateRandomString(8);
            mStaticThings.I.AutoLogin = false;
            // The timer is started before the coroutine so the attempt is bounded even if the
            // request never completes; CheckTimeOut and IE_Login each stop the other side.
            timeoutTimer = GameManager.Instance.timerManager.doOnce(12000, CheckTimeOut);
            enumerator = IE_Login(autologin);
            this.BaseMono.StartCoroutine(enumerator);
            // Disabling the Button component blocks repeated clicks until LoginFalse or a
            // successful reply turns it back on.
            LoginBtn.enabled = false;
        }

        private void CheckTimeOut()
        {
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_4"), InfoColor.red, 6);
            // Raising VrUserLoginFaild here runs LoginFalse, so a timeout re-enables the login
            // button just like a server error.
            MessageDispatcher.SendMessage(VrDispMessageType.VrUserLoginFaild.ToString(), 0f);
            if(enumerator != null)
            {
                this.BaseMono.StopCoroutine(enumerator);
                enumerator = null;
            }
        }

        private void dodisconnect()
        {
            // Only acts when the avatar socket is ready, and then only sets the unmount flag
            // through DisConnectWSRoom(true).
            if (mStaticThings.I.WsAvatarIsReady)
            {
                DisConnectWSRoom(true);
            }
        }

        public void DisConnectWSRoom(bool unmount = false)
        {
            // With unmount the method only raises the flag and returns early; without it the flag
            // is lowered and the stored room app ID is cleared.
            if (unmount)
            {
                IsUnmuntLogout = true;
                return;
            }

            IsUnmuntLogout = false;
            mStaticThings.I.nowRoomGMEappID = "";
        }

      



        private IEnumerator IE_Login(bool autologin)
        {
            if (mStaticThings.I.now_ServerURL.StartsWith("http"))
            {
                mStaticThings.serverhttp = "";
            }
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/usertklogin?phone=" + Uri.EscapeDataString(now_phone) + "&token=" + nowtoken;
            // The API key sent in later URL suffixes is the MD5 of the phone, set before the
            // request is sent.
            mStaticThings.apikey = VRUtils.GetMD5(now_phone);
            UnityWebRequest request = new UnityWebRequest(url, "POST");
            request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes("pass=" + VRUtils.GetMD5(now_pass)));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            // UnityWebRequest.timeout is in seconds, so the request itself gives up after 8
            // seconds, ahead of the separate login timer.
            request.timeout = 8;
            yield return request.SendWebRequest();
            // Clearing the timer once the request returns, with success or error, stops
            // CheckTimeOut from reporting a timeout for a request that already finished.
            if (timeoutTimer != null)
            {
                GameManager.Instance.timerManager.clearTimer(timeoutTimer);
            }
            if (request.error != null)
            {
                Debug.Log("Room Server get /userlogin error");
                if (mStaticThings.I.isVRApp) MessageDispatcher.SendMessage(this, VrDispMessageType.VrUserLoginFaildNotice.ToString(), true, 0.0f);
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_5") + request.error, InfoColor.red, 6);
                MessageDispatcher.SendMessage(VrDispMessageType.VrUserLoginFaild.ToString(), 0f);
                // The request is disposed on this early exit too, because the Dispose at the end
                // of the method is never reached.
                if (request != null) request.Dispose();
                yield break;
            }
            JsonData result;
            try
            {
                result = JsonMapper.ToObject(request.downloadHandler.text);
            }
            catch (Exception)
            {
                // Unparseable bodies become an object whose info is empty, which matches no known
                // status and falls through to the last branch, which shows the raw response text.
                result = new JsonData();
                result["info"] = "";
            }
            if (result["info"].ToString() == "pass")
            {
                if (autologin)
                {
                    mStaticThings.I.AutoLogin = true;

                    // After a successful auto-login the "Autologin" pref becomes "-1" if it is
                    // missing or empty; an existing non-empty value is left unchanged.
                    if (PlayerPrefs.HasKey("Autologin"))
                    {
                        if (PlayerPrefs.GetString("Autologin") == "") PlayerPrefs.SetString("Autologin", "-1");
                    }
                    else 
                    {
                        PlayerPrefs.SetString("Autologin", "-1");
                    }
                }
                // The user record is the first element of the response's data array; its nickname,
                // ID and sex fill the global user fields used by later requests.
                Debug.Log(result["data"][0]["vr_user_nickname"]);
                mStaticThings.I.mNickName = result["data"][0]["vr_user_nickname"].ToString();
                mStaticThings.I.mAvatarID = result["data"][0]["vr_user_id"].ToString();
                mStaticThings.I.msex = int.Parse(result["data"][0]["vr_user_sex"].ToString());
                mStaticThings.userdata = result;
                mStaticThings.apitoken = result["apitoken"].ToString();
                // With the new apitoken the URL suffix is rebuilt; GetGroups, called next, appends
                // it to the group request.
                mStaticThings.urltokenfix = "&apikey=" + mStaticThings.apikey + "&apitoken=" + mStaticThings.apitoken + "&version=" + VRSetVersionController.nowVersion;
                PlayerPrefs.SetString("nowphone", now_phone);
                GetGroups();
                // The message data is the user record, which Logedin reads the nickname from, and
                // the guest listener in Awake acts on as well.
                MessageDispatcher.SendMessage(this, VrDispMessageType.VrUserLogin.ToString(), result["data"][0], 0f);
                islogedin = true;
                kickouttrigger = false;
                LoginBtn.enabled = true;
            }
            else if (result["info"].ToString() == "forbidden") { if (mStaticThings.I.isVRApp) MessageDispatcher.SendMessage(this, VrDispMessageType.VrUserLoginFaildNotice.ToString(), true, 0.0f); Debug.Log("密码输入错误"); GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_6"), InfoColor.red, 6); MessageDispatcher.SendMessage(VrDispMessageType.VrUserLoginFaild.ToString(), 0f); }
            else if (result["info"].ToString() == "nouser") { if (mStaticThings.I.isVRApp) MessageDispatcher.SendMessage(this, VrDispMessageType.VrUserLoginFaildNotice.ToString(), true, 0.0f); GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_7"), InfoColor.red, 6); Debug.Log("用户名输入错误或无此用户"); MessageDispatcher.SendMessage(VrDispMessageType.VrUserLoginFaild.ToString(), 0f); }
            else if (result["info"].ToString() == "tokenerror") { if (mStaticThings.I.isVRApp) MessageDispatcher.SendMessage(this, VrDispMessageType.VrUserLoginFaildNotice.ToString(), true, 0.0f); GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_8"), InfoColor.red, 6); MessageDispatcher.SendMessage(VrDispMessageType.VrUserLoginFaild.ToString(), 0f); }
            else { if (mStaticThings.I.isVRApp) MessageDispatcher.SendMessage(this, VrDispMessageType.VrUserLoginFaildNotice.ToString(), true, 0.0f); GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_9") + request.downloadHandler.text, InfoColor.red, 6); MessageDispatcher.SendMessage(VrDispMessageType.VrUserLoginFaild.ToString(), 0f); }
            // Each status branch ends here, so the request is disposed whether login passed or was
            // rejected.
            request.Dispose();
        }
        private void GetGroups()
        {
            this.BaseMono.StartCoroutine(IE_GetGroups());
        }

        private IEnumerator IE_GetGroups()
        {
            // The user ID set in IE_Login goes into the query, followed by the token suffix, so
            // this must run only after a successful login.
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getgroup?userid=" + mStaticThings.I.mAvatarID;
            url += mStaticThings.urltokenfix;
            UnityWebRequest request = UnityWebRequest.Get(url);
            request.timeout = 8;
            yield return request.SendWebRequest();
            if (request.error != null)
            {
                // A network error only logs here; unlike a bad reply, it does not log the user
                // out.
                Debug.LogWarning("NoPass On /apiversion/getgroup");
                //IE_GetGroups错误
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_13"), InfoColor.red, 5);
                request.Dispose();
                yield break;
            }
            var result = JsonMapper.ToObject(request.downloadHandler.text);
            // An "ok" reply ends login: the group data is handed to the room selection UI and the
            // login background is hidden. Any other info value logs the user out.
            if (result["info"].ToString() == "ok")
            {
                OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.LoginSuccess , true);
                OneParamMsg.AutoAllocate((int)MsgEnum_RoomSelectUI.SetGroup, result["data"]);
                GUIManager.Instance.LoginPanelbg.SetActive(false);
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_14"), InfoColor.red, 6);
                Logout();
            }
            request.Dispose();
        }

        private void Logedin(com.ootii.Messages.IMessage msg)
        {
            // The message data is expected to be the JSON user record sent by IE_Login on success.
            var userData = msg.Data as JsonData;
            string nickname = userData["vr_user_nickname"].ToString();
            mStaticThings.I.islogedin = true;
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "LoginUIController_2") + nickname, InfoColor.green, 2 );
            Debug.Log("Login Success!");

        }

        public void Logout()
        {
            // Logout runs in a fixed order: sign out of the file service, show the login button
            // and panel again, close room selection, then broadcast VrUserLogout so the guest
            // cleanup in Awake can run before the logged-in flags are cleared.
            KodExplorerVRController.I.KODLogout();
            this.BaseMono.ExtralDatas[2].Target.gameObject.SetActive(true);
            this.BaseMono.gameObject.SetActive(true);
            OneParamMsg.AutoAllocate((int)MsgEnum_RoomSelectUI.Exit, true);
            MessageDispatcher.SendMessage(this, VrDispMessageType.VrUserLogout.ToString(), true, 0.0f);
            GameManager.Instance.playceporterController.EnablePlacePort(true);
            GameManager.Instance.userLoginController.islogedin = false;
            // Marking the room data and group-room flags as first-open makes the next login behave
            // like a fresh session.
            MessageDataManager.roomData.isfirstopen = true;
            mStaticThings.I.FirstLoadGroupRoom = true;
            mStaticThings.I.islogedin = false;
        }
    }




}
