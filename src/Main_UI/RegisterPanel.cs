/*
 * Drives a two-step account registration panel whose widgets are reached by position in
 * BaseMono.ExtralDatas. Enabling the panel downloads an image code tied to the random regcode made
 * in Start. The get-token button validates the form and calls the userregister endpoint with the
 * username, regcode and typed image code, and some replies start a 120-second countdown. The
 * submit button validates again, adds the typed token and nickname, and calls userregistercheck.
 * On success the username and password are posted as login UI messages, and the panel is cleared
 * and hidden. Update keeps the Agreed flag in step with the agreement toggle.
 */
using FrameWork;
using LitJson;
using MELTAVIA.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Main_UI
{
    /// <summary>
    /// Panel logic object whose widgets live on BaseMono and are looked up by list position, so
    /// reordering BaseMono.ExtralDatas breaks every lookup in this class.
    /// </summary>
    public class RegisterPanel : HFGenerateBaseMsg
    {
        public InputField reg_username;
        public InputField reg_nickname;
        public InputField reg_password;
        public InputField reg_password2;
        public InputField reg_token;
        public InputField imgcodeInput;

        public RawImage codimages;
        public Button gettokebbtn;
        public Button submitbtn;
        public Toggle agereed;
        public Texture2D codimageloading;

        /// <summary>
        /// Image-code answer last read from the image-code field. UserRegister sends this value,
        /// and UserRegGetImgcode empties it whenever a new image is requested.
        /// </summary>
        private string imgcode = "";
        /// <summary>
        /// Mirror of the agreement toggle, refreshed every frame by Agreelick. Both button handlers
        /// stop early while it is false.
        /// </summary>
        private bool Agreed;
        /// <summary>
        /// Random 10-character key made in Start and sent with both the image request and the
        /// userregister request, so both requests carry the same value for this panel instance.
        /// </summary>
        public string regcode;

        /// <summary>
        /// Accepts exactly 11 digits where the first is 1 and the second is 3 to 9. For example
        /// 13000000000 matches, while 12000000000 and any 10-digit number do not.
        /// </summary>
        private Regex RegPhone = new Regex(@"^1[3456789]\d{9}$");
        private Regex RegEmail = new Regex(@"^[A-Za-z0-9-._+]+@[a-zA-Z0-9-._]+(\.[a-zA-Z0-9-._]+)+$");
        /// <summary>
        /// Matches an empty string or one made only of spaces; the nickname checks use it to reject
        /// blank names.
        /// </summary>
        private Regex RegSpace = new Regex(@"^[ ]*$");

        /// <summary>
        /// Index map for ExtralDatas: 0 username, 1 nickname, 2 password, 3 password repeat, 4
        /// image-code input, 5 code image (RawImage and Button), 6 token, 7 get-token button, 8
        /// submit button, 9 agreement toggle, 10 close button. ExtralDataObjs[0] holds the loading
        /// texture.
        /// </summary>
        public override void Init()
        {
            Debug.Log("HoffixTestMono Init!");

            reg_username = BaseMono.ExtralDatas[0].Target.GetComponent<InputField>();

            reg_nickname = BaseMono.ExtralDatas[1].Target.GetComponent<InputField>();

            reg_password = BaseMono.ExtralDatas[2].Target.GetComponent<InputField>();

            reg_password2 = BaseMono.ExtralDatas[3].Target.GetComponent<InputField>();

            reg_token = BaseMono.ExtralDatas[6].Target.GetComponent<InputField>();

            imgcodeInput = BaseMono.ExtralDatas[4].Target.GetComponent<InputField>();
            codimages = BaseMono.ExtralDatas[5].Target.GetComponent<RawImage>();

            // Captures the field text at setup only; both click handlers reread the field before
            // using it.
            imgcode = imgcodeInput.text;
            submitbtn = BaseMono.ExtralDatas[8].Target.GetComponent<Button>();
            submitbtn.onClick.AddListener(RegSubmitClick);

            // Element 5 carries both the RawImage that shows the code and a Button, so clicking
            // the image asks for a fresh one.
            BaseMono.ExtralDatas[5].Target.GetComponent<Button>().onClick.AddListener(ImgCodeClick);


            gettokebbtn = BaseMono.ExtralDatas[7].Target.GetComponent<Button>();
            gettokebbtn.onClick.AddListener(RegGetTokenClick);

            BaseMono.ExtralDatas[10].Target.GetComponent<Button>().onClick.AddListener(OnClickCloseBtn);

            codimages = BaseMono.ExtralDatas[5].Target.GetComponent<RawImage>();
            imgcodeInput = BaseMono.ExtralDatas[4].Target.GetComponent<InputField>();
            // Placeholder texture put into codimages while a new image code is downloading.
            codimageloading = (BaseMono.ExtralDataObjs[0].Target as Texture2D);
        }

        public override void Awake()
        {
            Debug.Log("HoffixTestMono Awake!");
        }

        public void OnClickCloseBtn()
        {
            // Closing does not hide the panel here. It only posts message 100 with true, the same
            // message checkregsuccess sends first.
            OneParamMsg.AutoAllocate(100, true);
        }

        public override void Start()
        {
            // The regcode is created once per Start, and every later image fetch and userregister
            // request reuses it.
            regcode = VRUtils.GenerateRandomString(10);
        }

        public override void OnEnable()
        {
            // Every time the panel is enabled a new image code is requested, through a coroutine
            // that waits 0.1 s first.
            BaseMono.StartCoroutine(IE_UserRegGetImgcode());
        }

        public override void OnDisable()
        {
        }

        public override void Update()
        {
            // Polling keeps Agreed in step with the toggle without a change listener.
            Agreelick();
        }

        public override void HandleMsg(int msgId, object data)
        {
        }

        /// <summary>
        /// Copies the isOn state of the toggle at ExtralDatas[9] into Agreed.
        /// </summary>
        public void Agreelick()
        {
            if (BaseMono.ExtralDatas[9].Target.GetComponent<Toggle>().isOn)
            {
                Agreed = true;
            }
            else
            {
                Agreed = false;
            }
        }

        /// <summary>
        /// Second step, run from the submit button. It checks agreement, username, matching
        /// passwords, password length, a 4-character image code, the nickname and a token of at
        /// least 4 characters. At the first failure it shows a localized message and stops;
        /// otherwise it calls UserRegisterCheck.
        /// </summary>
        public void RegSubmitClick()
        {
            Debug.Log("开始注册");

            // Widgets are resolved again from ExtralDatas before their text is read, instead of
            // relying on the fields set in Init.
            reg_username = BaseMono.ExtralDatas[0].Target.GetComponent<InputField>();

            reg_nickname = BaseMono.ExtralDatas[1].Target.GetComponent<InputField>();

            reg_password = BaseMono.ExtralDatas[2].Target.GetComponent<InputField>();

            reg_password2 = BaseMono.ExtralDatas[3].Target.GetComponent<InputField>();

            reg_token = BaseMono.ExtralDatas[6].Target.GetComponent<InputField>();

            imgcodeInput = BaseMono.ExtralDatas[4].Target.GetComponent<InputField>();
            codimages = BaseMono.ExtralDatas[5].Target.GetComponent<RawImage>();

            imgcode = imgcodeInput.text;
            if (!Agreed)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_6"), InfoColor.yellow, 6f);
                return;
            }

            // All whitespace is stripped before matching, so a phone typed as 130 0000 0000 is
            // accepted here and sent as 13000000000. RegGetTokenClick matches the raw text
            // instead.
            string noSpaceStr = Regex.Replace(reg_username.text, @"\s", "");
            if (!RegPhone.IsMatch(noSpaceStr) && !RegEmail.IsMatch(noSpaceStr))
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_7"), InfoColor.red, 6f);
                return;
            }

            if (reg_password.text != reg_password2.text)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_8"), InfoColor.red, 6f);
                return;
            }
            // Rejects 5 or fewer characters, so the shortest accepted password has 6.
            if (reg_password.text.Length <= 5)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_9"), InfoColor.red, 6f);
                return;
            }
            // This check reads the field directly rather than imgcode. When the length is not 4,
            // the two log lines print both values.
            if (imgcodeInput.text.Length != 4)
            {
                Debug.Log(imgcode);
                Debug.Log(imgcodeInput.text);

                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_10"), InfoColor.red, 6f);
                return;
            }

            // The nickname must exceed 3 bytes under Encoding.Default and must not be all spaces.
            // Because bytes are counted, a multi-byte character counts several times. Under UTF-8,
            // two CJK characters (6 bytes) pass, while three ASCII letters (3 bytes) do not.
            if (reg_nickname.text != null && Encoding.Default.GetBytes(reg_nickname.text).Length > 3 && !RegSpace.IsMatch(reg_nickname.text))
            {
                //验证码校验
                if (reg_token.text.Length < 4)
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_11"), InfoColor.red, 6f);
                    return;
                }
                // Sends the cleaned username, the token as code, a fixed country value, the
                // password and the nickname as typed.
                UserRegisterCheck(noSpaceStr, reg_token.text, "86", reg_password.text, reg_nickname.text);
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_12"), InfoColor.red, 6f);
            }
        }

        /// <summary>
        /// Calls userregistercheck and reports the server's info field. Only the sucess reply leads
        /// on to checkregsuccess; every other reply just shows a message.
        /// </summary>
        private void UserRegisterCheck(string username, string code, string country, string password, string nickname)
        {
            // When now_ServerURL already starts with http, the shared static serverhttp prefix is
            // set to empty, so the scheme is not added twice. This change stays in place for later
            // requests.
            if (mStaticThings.I.now_ServerURL.StartsWith("http"))
            {
                mStaticThings.serverhttp = "";
            }
            // User-entered values are escaped with Uri.EscapeDataString. The password does not go
            // in the query string; it is passed in the dictionary argument as its VRUtils.GetMD5
            // value.
            WebRequest.GetTxt(
            mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.userversion + "/userregistercheck?" +
                "username=" + Uri.EscapeDataString(username) +
                "&code=" + Uri.EscapeDataString(code) +
                "&country=" + country +
                "&nickname=" + Uri.EscapeDataString(nickname) +
                "&appname=" + VRSetVersionController.nowAppname +
                "&device=" + mStaticThings.I.nowdevicename,
            new Dictionary<string, object>() { { "password", VRUtils.GetMD5(password) } },
            res =>
            {
                // A null Error means a response arrived. Its text is parsed as JSON, and the info
                // string chooses the message.
                if (res.Error == null)
                {
                    JsonData result = JsonMapper.ToObject(res.txt);
                    if (result["info"].ToString() == "overrun")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_34"), InfoColor.red, 6f);
                        return;
                    }
                    else if (result["info"].ToString() == "nopass")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_35"), InfoColor.yellow, 6f);
                        return;
                    }
                    else if (result["info"].ToString() == "codenopass")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_36"), InfoColor.red, 6f);
                        return;
                    }
                    else if (result["info"].ToString() == "sucess")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_37"), InfoColor.green, 6f);
                        checkregsuccess(username);
                        return;
                    }
                    else
                    {
                        // Any other info value is appended to a generic failure message, so the
                        // raw server text is shown to the user.
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_38") + result["info"].ToString(), InfoColor.red, 6f);

                        return;
                    }
                }
                else
                {
                    // Request failures show the error text after a localized prefix; nothing is
                    // retried.
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_39") + res.Error, InfoColor.red, 6f);

                    return;
                }
            }, res =>
            {
            }
            );
        }

        /// <summary>
        /// Posts message 100, then hands the username and password to the login UI through
        /// OnPhoneChange and OnPassChange. Finally it clears the panel and deactivates the BaseMono
        /// object.
        /// </summary>
        private void checkregsuccess(string username)
        {
            OneParamMsg.AutoAllocate(100, true);
            OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.OnPhoneChange, username);
            // This must run before ResetRegPanel, which empties reg_password.
            OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.OnPassChange, reg_password.text);
            ResetRegPanel();
            BaseMono.gameObject.SetActive(false);
        }

        /// <summary>
        /// Empties every InputField under the panel, hides the submit button and shows the
        /// get-token button again.
        /// </summary>
        public void ResetRegPanel()
        {
            var inputlist = BaseMono.transform.GetComponentsInChildren<InputField>();
            foreach (var item in inputlist)
            {
               item.text = "";
            }

            submitbtn.gameObject.SetActive(false);
            gettokebbtn.gameObject.SetActive(true);
        }


        /// <summary>
        /// Requests a new image unless one was requested in the last second. Extra clicks within
        /// that second only show a 3-second notice.
        /// </summary>
        public void ImgCodeClick()
        {
            if (imgclickble)
            {
                UserRegGetImgcode();
                BaseMono.StartCoroutine(IE_imgclicked());
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_22"), InfoColor.white, 3f);
            }
        }

        bool imgclickble = true;
        /// <summary>
        /// Clears imgclickble for one second, which throttles image requests to at most one per
        /// second.
        /// </summary>
        IEnumerator IE_imgclicked()
        {
            imgclickble = false;
            yield return new WaitForSeconds(1);
            imgclickble = true;
        }

        /// <summary>
        /// Seconds left in the countdown. It is set to 120 before each RegCountDown start and
        /// written to PlayerPrefs as it falls.
        /// </summary>
        int regwtime = 120;
        /// <summary>
        /// Generation counter for RegCountDown, so only the most recently started coroutine keeps
        /// counting.
        /// </summary>
        int regcountdown;

        IEnumerator IE_UserRegGetImgcode()
        {
            // Delays the request by 0.1 s after each enable. UserRegGetImgcode builds its URL from
            // regcode, which Start fills in.
            yield return new WaitForSeconds(0.1f);
            UserRegGetImgcode();
        }

        /// <summary>
        /// Fetches a new image code for the current regcode and shows it in codimages.
        /// </summary>
        private void UserRegGetImgcode()
        {
            if (mStaticThings.I.now_ServerURL.StartsWith("http"))
            {
                mStaticThings.serverhttp = "";
            }
            string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.userversion + "/usergetregisterimg?" + "regcode=" + regcode + "&appname=" + VRSetVersionController.nowAppname +
             "&device=" + mStaticThings.I.nowdevicename;
            // Shows the loading texture and clears both the stored and the typed answer, so an
            // answer for the previous image is not sent with the next request.
            codimages.texture = codimageloading;
            imgcode = "";
            imgcodeInput.text = "";
            Debug.Log(url);
            WebRequest.GetImg(url, res =>
            {
                if (res.Error == null)
                {
                    codimages.texture = res.img;
                }
                else
                {
                    // On failure only a log line is written, so the loading texture stays up until
                    // another request succeeds.
                    UnityEngine.Debug.Log("Load file Faild:'" + res.Error);
                }
            }, res =>
            {
            });
        }

        /// <summary>
        /// First step, run from the get-token button. It checks agreement, username, matching
        /// passwords, password length, a 4-character image code and the nickname, then calls
        /// UserRegister. The token field is not checked at this step.
        /// </summary>
        public void RegGetTokenClick()
        {
            // imgcode is refreshed from field 4 here because UserRegister sends imgcode rather
            // than reading the field.
            imgcode = BaseMono.ExtralDatas[4].Target.GetComponent<InputField>().text;
            if (!Agreed)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_0"), InfoColor.yellow, 6f);
                return;
            }

            // Unlike RegSubmitClick, the text is matched as typed, so a phone number containing
            // spaces fails here.
            string username = reg_username.text;
            if (!RegPhone.IsMatch(username) && !RegEmail.IsMatch(username))
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_1"), InfoColor.red, 6f);
                return;
            }

            if (reg_password.text != reg_password2.text)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_8"), InfoColor.red, 6f);
                return;
            }
            if (reg_password.text.Length <= 5)
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_9"), InfoColor.red, 6f);
                return;
            }
            if (imgcode.Length != 4)
            {

                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_4"), InfoColor.red, 6f);
                return;
            }

            if (reg_nickname.text != null && Encoding.Default.GetBytes(reg_nickname.text).Length > 3 && !RegSpace.IsMatch(reg_nickname.text))
            {
                UserRegister(username, "86");
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_5"), InfoColor.red, 6f);
            }
        }

        /// <summary>
        /// Calls userregister with the username, regcode, image code and language. The replies
        /// markon, tokenerror and sucess restart the countdown, and imgcodewrong loads a new image;
        /// every other reply only shows a message.
        /// </summary>
        private void UserRegister(string username, string country)
        {
            if (mStaticThings.I.now_ServerURL.StartsWith("http"))
            {
                mStaticThings.serverhttp = "";
            }
            WebRequest.GetTxt(
            mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.userversion + "/userregister?" +
                "username=" + Uri.EscapeDataString(username) +
                "&regcode=" + regcode +
                "&imgcode=" + Uri.EscapeDataString(imgcode) +
                "&country=" + country +
                "&appname=" + VRSetVersionController.nowAppname +
                "&device=" + mStaticThings.I.nowdevicename +
                "&lang=" + mStaticThings.I.NowLanguageType,
            new Dictionary<string, object>(),
            res =>
            {
                if (res.Error == null)
                {
                    JsonData result = JsonMapper.ToObject(res.txt);
                    UnityEngine.Debug.Log(res.txt);
                    if (result["info"].ToString() == "hasuser")
                    {

                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_23"), InfoColor.red, 6f);
                        return;
                    }
                    else if (result["info"].ToString() == "markon")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_24"), InfoColor.yellow, 6f);
                        // Resetting regwtime to 120 lets the new coroutine count from 120. Any
                        // older one stops itself at its next tick, because its id is no longer the
                        // latest.
                        regwtime = 120;
                        BaseMono.StartCoroutine(RegCountDown());
                        return;
                    }
                    else if (result["info"].ToString() == "tokenerror")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_25"), InfoColor.yellow, 6f);
                        regwtime = 120;
                        BaseMono.StartCoroutine(RegCountDown());
                        return;
                    }
                    else if (result["info"].ToString() == "senderror")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_26"), InfoColor.red, 6f);
                        return;
                    }
                    else if (result["info"].ToString() == "sendmailfail")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_27"), InfoColor.red, 6f);
                        return;
                    }
                    else if (result["info"].ToString() == "imgcodewrong")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_28"), InfoColor.red, 6f);
                        // After a wrong answer a new image is fetched, which also clears the typed
                        // answer.
                        UserRegGetImgcode();
                        return;
                    }
                    else if (result["info"].ToString() == "apitimeup")
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_29"), InfoColor.red, 6f);
                        return;
                    }
                    else if (result["info"].ToString() == "sucess")
                    {
                        // The success message differs for phone and email usernames. The username
                        // has already passed one of these two patterns in RegGetTokenClick.
                        if (RegPhone.IsMatch(username))
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_30"), InfoColor.green, 6f);
                        }
                        else
                        if (RegEmail.IsMatch(username))
                        {
                            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_31"), InfoColor.green, 6f);
                        }
                        regwtime = 120;
                        BaseMono.StartCoroutine(RegCountDown());
                        return;
                    }
                    else
                    {
                        GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_32") + result["info"].ToString(), InfoColor.red, 6f);
                        return;
                    }
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserRegisterController_33") + res.Error, InfoColor.red, 6f);
                    return;
                }
            }, res =>
            {
            }
            );
        }

        /// <summary>
        /// Counts regwtime down once per second and stores each value under RegWaitCountDown.
        /// Starting from 120, the loop runs 121 ticks and ends after storing -1.
        /// </summary>
        IEnumerator RegCountDown()
        {
            // Each start takes a new id. A coroutine whose id is no longer the latest exits after
            // its current wait, without changing regwtime.
            int id = ++regcountdown;
            while (regwtime >= 0)
            {
                yield return new WaitForSeconds(1);
                if (id != regcountdown) yield break;
                regwtime--;
                PlayerPrefs.SetInt("RegWaitCountDown", regwtime);
            }
        }

        void TestFunc()
        {
            Debug.Log("HandleMsg test1!");
        }

        void Test2Func(int data)
        {
            Debug.Log("HandleMsg test2 data = " + data);
        }
    }
}
