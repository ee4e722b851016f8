// The main app's login state and room entry (GameManager.userLoginController) and the KOD file server login (KodExplorerVRController).
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using com.ootii.Messages;
using FrameWork;
using LitJson;
using Main_UI;

public class UserLoginController : MonoBehaviour
{
    /// <summary>
    /// A static front for mStaticThings.urltokenfix; reading or writing it here uses that same
    /// storage.
    /// </summary>
    public static string urltokenfix
    {
        get { return mStaticThings.urltokenfix; }
        set { mStaticThings.urltokenfix = value; }
    }

    /// <summary>
    /// Login copies these two into the login page's fields before submitting.
    /// </summary>
    public string now_phone = "";
    public string now_pass = "";
    public string nowtoken = "";
    public string nowsingle = "";
    public string nowkodname = "";
    public string nowkodpass = "";
    public string nowfileserver = "";
    public string nowfilekind = "";
    public string nowfielurl = "";
    public bool kickouttrigger;
    public bool KODENALBED;
    public bool islogedin;
    public float moutwaittime;
    public GameObject LoadingPanel;

    /// <summary>
    /// When no panel is assigned, the child "LoadingPanel" is found and hidden at start.
    /// </summary>
    void Awake()
    {
        if (LoadingPanel == null)
        {
            LoadingPanel = GameManager.Child(transform, "LoadingPanel");
            LoadingPanel.SetActive(false);
        }
        // The panel hides on whichever comes first: avatars connected or the scene prefab finished
        // loading.
        MessageDispatcher.AddListener(VrDispMessageType.ConnectAvatars.ToString(), HideLoadingPanel);
        MessageDispatcher.AddListener(VrDispMessageType.VrScenePrefabLoadEnd.ToString(), HideLoadingPanel);
        // the logged-in user's admin flag (vr_user_admin "1"), cleared on logout; then the user's properties are set (HFAsyncPhotonSetRoomProperty)
        MessageDispatcher.AddListener(VrDispMessageType.VrUserLogin.ToString(), OnUserLogin);
        MessageDispatcher.AddListener(VrDispMessageType.VrUserLogout.ToString(), OnUserLogout);
    }

    void OnDestroy()
    {
        MessageDispatcher.RemoveListener(VrDispMessageType.ConnectAvatars.ToString(), HideLoadingPanel);
        MessageDispatcher.RemoveListener(VrDispMessageType.VrScenePrefabLoadEnd.ToString(), HideLoadingPanel);
        MessageDispatcher.RemoveListener(VrDispMessageType.VrUserLogin.ToString(), OnUserLogin);
        MessageDispatcher.RemoveListener(VrDispMessageType.VrUserLogout.ToString(), OnUserLogout);
    }

    void OnUserLogin(IMessage msg)
    {
        // msg.Data must be JsonData carrying vr_user_admin. Any other value, such as "0" or "2",
        // clears the admin flag. The same data is then forwarded unchanged.
        mStaticThings.I.isAdmin = (msg.Data as JsonData)["vr_user_admin"].ToString() == "1";
        MessageDispatcher.SendMessage(this, VrDispMessageType.HFAsyncPhotonSetRoomProperty.ToString(), msg.Data, 0f);
    }

    void OnUserLogout(IMessage msg)
    {
        mStaticThings.I.isAdmin = false;
    }

    void HideLoadingPanel(IMessage msg)
    {
        SetLoadingPanelEnabled(false);
    }

    public void SetLoadingPanelEnabled(bool en)
    {
        LoadingPanel.SetActive(en);
    }

    // the hot-fix class T on any page, shown or hidden
    static T FindIL<T>() where T : HFGenerateBase
    {
        // Passing true includes inactive objects, so a hidden page is still found. The first
        // BaseMono whose hot-fix class is T, or derives from T, is returned.
        foreach (BaseMono bm in UnityEngine.Object.FindObjectsOfType<BaseMono>(true))
        {
            // Entries with no class name are skipped before the type lookup.
            if (!string.IsNullOrEmpty(bm.ClassName) && typeof(T).IsAssignableFrom(BaseMono.FindType(bm.ClassName)))
            {
                return (T)bm.GetInstance();
            }
        }
        // The callers below call straight into the result, so the page class must be present in
        // the scene or they throw.
        return null;
    }

    // enters the room as the room page does: getsingleroom, room settings, capacity check, 809
    public void MenuConnectWSRoom(List<string> avatarlist, JsonData room)
    {
        FindIL<ChannelPanel>().MenuConnectWSRoom(avatarlist, room);
    }

    public void ConnectNewChanel(string roomid, string voiceid)
    {
        // A minimal room record with only the room id and voice room id. The room page fills in
        // the rest through its own entry steps.
        JsonData room = new JsonData();
        room["vr_rooms_id"] = roomid;
        room["vr_rooms_gmeroomid"] = voiceid;
        MenuConnectWSRoom(new List<string>(), room);
        // Sent as soon as MenuConnectWSRoom returns, with the room id as data.
        MessageDispatcher.SendMessage(this, VrDispMessageType.VrHFConnectNewChanelOK.ToString(), roomid, 0f);
    }

    // logs in with now_phone / now_pass through the login page
    public void Login(bool autologin)
    {
        LoginPanel panel = FindIL<LoginPanel>();
        panel.phone.text = now_phone;
        panel.pass.text = now_pass;
        panel.Login(autologin);
    }

    public void DisConnectWSRoom(bool showinfo)
    {
        // Message 810 leaves the room server; the voice room is then left through GME.
        SingleMsg.AutoAllocate(810);
        GameManager.Instance.GMEController.ExitRoom();
        if (showinfo)
        {
            // Shows a localized notice in yellow for 2 seconds.
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "LoginUIController_5"), InfoColor.yellow, 2f);
        }
    }
}

// Logs in to the group's KOD file server (kodexplorer: index.php?user/loginSubmit), up to 3 tries.
public class KodExplorerVRController : MonoBehaviour
{
    static KodExplorerVRController instance;
    public static KodExplorerVRController I
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("KodExplorerVRController").AddComponent<KodExplorerVRController>();
            }
            return instance;
        }
    }

    public int trytime;
    Coroutine login;

    void Awake()
    {
        instance = this;
    }

    public void KODLogin(string server, string fileurl, string name, string pass)
    {
        // Any running login is stopped before trytime is reset, so at most one login coroutine
        // runs.
        KODLogout();
        trytime = 0;
        // The file URL is stored before the login result is known, and it stays set even if every
        // try fails.
        mStaticThings.I.ThisKODfileUrl = fileurl;
        login = StartCoroutine(IE_KODLogin(server, name, pass));
    }

    public void KODLogout()
    {
        if (login != null)
        {
            StopCoroutine(login);
            login = null;
        }
    }

    IEnumerator IE_KODLogin(string server, string name, string pass)
    {
        // Up to three tries, with 2 seconds after each failed one. For example, a failed first try
        // and a good second leave trytime at 2, after about 2 seconds of waiting.
        while (trytime < 3)
        {
            trytime++;
            UnityWebRequest request = new UnityWebRequest(server.TrimEnd('/') + "/index.php?user/loginSubmit", "POST");
            // Name and password are escaped so that a "&" or "=" inside them cannot break the form
            // fields.
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes("isAjax=1&getToken=1&name=" + System.Uri.EscapeDataString(name) + "&password=" + System.Uri.EscapeDataString(pass)));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            // Each try gives up after 8 seconds, which then counts as a failed try.
            request.timeout = 8;
            yield return request.SendWebRequest();
            if (request.error == null)
            {
                JsonData res = null;
                try
                {
                    // A reply that is not JSON leaves res null and counts as a failed try.
                    res = JsonMapper.ToObject(request.downloadHandler.text);
                }
                catch (System.Exception)
                {
                }
                // Success only when code prints as "True", which is how LitJson prints a JSON
                // true.
                if (res != null && res["code"] != null && res["code"].ToString() == "True")
                {
                    request.Dispose();
                    break;
                }
            }
            request.Dispose();
            yield return new WaitForSeconds(2);
        }
        // Cleared at the end, so a later KODLogout finds nothing to stop.
        login = null;
    }
}
