/*
 * Looks up a shared room from a token typed into an input field and hands the result to the
 * channel panel. The search button calls GetSharedRoom, which strips whitespace, checks the
 * length, raises a busy flag, shows the panel mask and starts IE_GetSharedRoom. That coroutine
 * fetches the share record and passes the first room to GetRoomStatus. GetRoomStatus either
 * forwards the room directly or first asks the room's socket server for its avatar list. Each
 * ending path hides the mask again, and a separate timer clears the busy flag three seconds after
 * a lookup starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using LitJson;

namespace Main_UI
{
public class RoomShare: HFGenerateBase  
{
    /// <summary>
    /// Receives the room data at the end of each lookup, and supplies the panel mask from its
    /// extra-data slot 4 in Start.
    /// </summary>
    public ChannelPanel getRoomSelectController;
    public UnityEngine.GameObject  PanelMask;
    public UnityEngine.UI.InputField searchroomtxt;

    public override void Init()
    {

        // Extra-data slot 0 holds the token field and slot 1 the search button; the handler reads
        // the field at click time, so text typed after Init is used.
        searchroomtxt = BaseMono.ExtralDatas[0].Target.
            GetComponent<UnityEngine.UI.InputField>();
        BaseMono.ExtralDatas[1].Target.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(
            () => { GetSharedRoom(searchroomtxt); });
    }

    public override void Awake()
    {
    }

    public override void Start()
    {
      PanelMask = getRoomSelectController.BaseMono.ExtralDatas[4].Target.gameObject;
      
    }

    /// <summary>
    /// Blocks a second lookup while set; only cisgetingroom clears it, three seconds after the
    /// lookup starts, not when the request finishes.
    /// </summary>
    bool isgetingroom = false;
    /// <summary>
    /// 通过token查找共享房间状态
    /// </summary>
    /// <param name="token"></param>
    public void GetSharedRoom(InputField token)
    {
        if (!isgetingroom)
        {
            // All whitespace, including inner spaces and line breaks, is removed, so "abc 123"
            // becomes "abc123", six characters, which passes the length check.
            string tokenstr = System.Text.RegularExpressions.Regex.Replace(token.text, @"\s", "");
            if (tokenstr.Length >= 6)
            {
                isgetingroom = true;
                GUIManager.Instance.StartCoroutine(IE_GetSharedRoom(tokenstr));
                PanelMask.SetActive(true);
                GUIManager.Instance.StopCoroutine(cisgetingroom());
                GUIManager.Instance.StartCoroutine(cisgetingroom());
            }
            else
            {
                // Tokens shorter than six characters after stripping produce a red message and no
                // request.
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_0"), InfoColor.red, 5);
            }
        }
        else
        {
            // A click within the busy window only shows a notice.
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_1"), InfoColor.normal, 3);
        }

    }

    IEnumerator cisgetingroom()
    {
        yield return new WaitForSeconds(3);
        isgetingroom = false;
    }
    /// <summary>
    /// Holds the ids from the last successful avatar request; it is cleared before each refill, so
    /// ids do not pile up across lookups.
    /// </summary>
    private List<string> avatarlist = new List<string>();
    /// <summary>
    /// 获取sharetoken对应房间的信息，包括ioserver
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    IEnumerator IE_GetSharedRoom(string token)
    {
        // The address joins the HTTP prefix, current server, API version and getsharerooms path,
        // then the token and the shared urltokenfix suffix.
        string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getsharerooms?token=" + token;
        url += mStaticThings.urltokenfix;
        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();
        //============ 返回错误信息
        if (request.error != null)
        {
            PanelMask.SetActive(false);
            Debug.LogWarning("Room Server get /shareroom error");
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_2") + request.error, InfoColor.red, 6);
            request.Dispose();
            yield break;
        }
        JsonData roomjson = LitJson.JsonMapper.ToObject(request.downloadHandler.text);
        request.Dispose();
            #region 返回结果判定
        if (roomjson["info"].ToString() == "ok")
        {
            // Only the first entry of the data array is used when the server answers ok.
            GetRoomStatus(roomjson["data"][0]);
        }
        else if(roomjson["info"].ToString()=="noroom")
        {
            PanelMask.SetActive(false);
            GameManager.Instance.infoController.InfoLog
                (LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_3"), InfoColor.red, 6);
        }
        else
        {
            PanelMask.SetActive(false);
            GameManager.Instance.infoController.InfoLog
                (LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_4")
                + roomjson["info"].ToString(), InfoColor.red, 6);
        }
        #endregion
    }
    public void GetRoomStatus(JsonData roominfo)
    {
        string roomserver = roominfo["vr_rooms_socketioserver"].ToString();
        string nroomid = roominfo["vr_rooms_firstroom"].ToString();
        // A room whose socket server string contains this address is passed on without an avatar
        // request, with null in place of the avatar JSON.
        if (roomserver.Contains("127.0.0.1"))
        {
            getRoomSelectController.GetRoomInfo(null, roominfo, null, true, true);
            PanelMask.SetActive(false);
            return;
        }
        // Form fields posted to the avatars endpoint, whose base address VRUtils derives from the
        // socket server string.
        Dictionary<string, object> postformdata = new Dictionary<string, object>();
        postformdata.Add("apikey", mStaticThings.apikey);
        postformdata.Add("apitoken", mStaticThings.apitoken);
        postformdata.Add("room", nroomid);
        postformdata.Add("id", mStaticThings.I.mAvatarID);//mAvatarID用户私key

        MELTAVIA.Net.WebRequest.GetTxt(VRUtils.getrealRoomGetServer(roomserver) + "/" + "avatars", postformdata, res =>
        {
            // The mask is hidden as soon as the response arrives, whether or not it succeeded.
            PanelMask.SetActive(false);
            if (res.Error == null)
            {
                JsonData avatarjson = LitJson.JsonMapper.ToObject(res.txt);
                avatarlist.Clear();
                // Each entry of alist contributes its id, but the whole avatar JSON goes on to
                // GetRoomInfo.
                foreach (JsonData nativatar in avatarjson["alist"])
                {
                    avatarlist.Add(nativatar["id"].ToString());
                }
                getRoomSelectController.GetRoomInfo(avatarjson, roominfo, null, true, true);
            }
            else
            {
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "VRRoomShareController_5") + res.Error, InfoColor.red, 6);
            }
        }, res =>
        {

        }, null, 0);
    }
}
}
