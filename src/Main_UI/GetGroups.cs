/*
 * Drives the group and room selection panel's top bar and the loading of its lists. Init binds
 * buttons and inputs from the host's ExtralDatas slots, Start wires the return and ZhuxiaoBtn
 * buttons, and IEwaitLoadRooms fetches the avatar list plus the group, public and own room lists
 * from the HTTP API. Each fetch runs as a coroutine on the ChannelPanel's host MonoBehaviour, and
 * a successful result is handed on through MessageDispatcher rather than drawn here.
 * getRoomSelectController must be set before Awake, because Awake reads the loading mask from it;
 * the mask shows only for single reloads and hides when a room request finishes.
 */
using System.Collections;
using com.ootii.Messages;
using FrameWork;
using HotFix_Project;
using LitJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Main_UI
{
	public class GetGroups : HFGenerateBase
	{

		public override void Init()
		{
			// Slots 0–4 of ExtralDatas must hold, in order, the return button, ZhuxiaoBtn, the
			// phone and password inputs and the user-setting button; a reordered slot list makes
			// GetComponent return null here.
			this.ReturnBtn = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
			this.ZhuxiaoBtn = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();
			this.phone = BaseMono.ExtralDatas[2].Target.GetComponent<InputField>();
			this.pass = BaseMono.ExtralDatas[3].Target.GetComponent<InputField>();
			this.UserSettingButton = BaseMono.ExtralDatas[4].Target.GetComponent<Button>();
		}

		public override void Awake()
		{
			// Reads slot 4 of the ChannelPanel's ExtralDatas, not this panel's, so
			// getRoomSelectController must already be assigned when Awake runs; every
			// SetLoadingPanelEnabled call depends on this mask.
			this.PanelMask = this.getRoomSelectController.BaseMono.ExtralDatas[4].Target.gameObject;
		}

		public override void Start()
		{
			this.ReturnBtn.onClick.AddListener(new UnityAction(this.OnClickCloseBtn));
			this.ZhuxiaoBtn.onClick.AddListener(new UnityAction(this.OnClickZhuxiao));
		}

		public void OnClickCloseBtn()
		{
			// Sends messages 103 (false) and 100 (true), then a logout message with an empty
			// payload; OnClickZhuxiao sends the same first two but no logout.
			OneParamMsg.AutoAllocate(103, false);
			OneParamMsg.AutoAllocate(100, true);
			OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.logout, "");
		}

		public void OnClickZhuxiao()
		{
			// Clears the remembered phone and password everywhere they are kept: the login
			// controller, listeners of the change messages, the saved PlayerPrefs keys and this
			// panel's two input fields.
			GameManager.Instance.userLoginController.now_phone = "";
			GameManager.Instance.userLoginController.now_pass = "";
			OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.OnPhoneChange, "");
			OneParamMsg.AutoAllocate((int)MsgEnum_LoginUI.OnPassChange, "");
			PlayerPrefs.SetString("nowphone", "");
			PlayerPrefs.SetString("nowpass", "");
			this.phone.text = "";
			this.pass.text = "";
			OneParamMsg.AutoAllocate(103, false);
			OneParamMsg.AutoAllocate(100, true);
		}

		public void SetLoadingPanelEnabled(bool en)
		{
			this.PanelMask.SetActive(en);
		}

		public IEnumerator IEwaitLoadRooms()
		{
			// Starts the four loads 0.3 s apart. Each call launches its own coroutine, so the
			// waits only space out when requests start, not when replies arrive, and the lists can
			// come back in any order. All pass single = false, so no loading mask is shown.
			this.GetAvatars();
			yield return new WaitForSeconds(0.3f);
			this.GetGroupRooms(mStaticThings.I.now_groupid, false);
			yield return new WaitForSeconds(0.3f);
			this.GetPblicRooms(mStaticThings.I.mAvatarID, false);
			yield return new WaitForSeconds(0.3f);
			this.GetSelfRooms(mStaticThings.I.mAvatarID, false);
			yield break;
		}

		private void GetAvatars()
		{
			// Resets the avatar counter before the request; RoomInfo shows its avatar-choice root
			// only when this counter is above zero or enhide is set.
			this.getRoomSelectController.selectAvatarController.NowAvatarCounnt = 0;
			// A start avatar id saved under UserStartAid plus the user's id is restored into both
			// aid and startaid before the reply arrives; a failed or empty reply overwrites both
			// with "-1".
			if (PlayerPrefs.HasKey("UserStartAid" + mStaticThings.I.mAvatarID))
			{
				mStaticThings.I.aid = PlayerPrefs.GetString("UserStartAid" + mStaticThings.I.mAvatarID);
				mStaticThings.I.startaid = PlayerPrefs.GetString("UserStartAid" + mStaticThings.I.mAvatarID);
			}
			this.getRoomSelectController.BaseMono.StartCoroutine(this.IE_GetAvatars());
		}

		private IEnumerator IE_GetAvatars()
		{
			string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getavatars?userid=" + mStaticThings.I.mAvatarID + "&sex=" + mStaticThings.I.msex.ToString() + "&appname=" + VRSetVersionController.nowAppname + "&groupid=" + mStaticThings.I.now_groupid + "&device=" + mStaticThings.I.nowdevicename;
			url += mStaticThings.urltokenfix;
			UnityWebRequest www = UnityWebRequest.Get(url);
			yield return www.SendWebRequest();
			if (www.error != null)
			{
				Debug.LogWarning("NoPass On /apiversion/getavatars");
				GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_12"), InfoColor.red, 5f);
				www.Dispose();
				mStaticThings.I.aid = "-1";
				mStaticThings.I.startaid = "-1";
			}
			else
			{
				JsonData js = JsonMapper.ToObject(www.downloadHandler.text);
				if (js["info"].ToString() == "ok")
				{
					// Forwards the whole data array only when it is non-empty and its first entry
					// has a vr_avatars_id; an error, a non-ok info or an empty list sets aid and
					// startaid to "-1".
					if (js["data"].Count > 0 && js["data"][0]["vr_avatars_id"] != null)
					{
						MessageDispatcher.SendMessage(this, VrDispMessageType.OnLoadAvatar.ToString(), js["data"], 0f);
					}
					else
					{
						mStaticThings.I.aid = "-1";
						mStaticThings.I.startaid = "-1";
					}
				}
				else
				{
					mStaticThings.I.aid = "-1";
					mStaticThings.I.startaid = "-1";
				}
				www.Dispose();
			}
			yield break;
		}

		public void GetGroupRooms(string groupid, bool single)
		{
			// StartCoroutine runs the coroutine up to its first yield, so the request is already
			// sent when the mask is shown, and the coroutine hides the mask once the reply
			// arrives. GetSelfRooms and GetPblicRooms follow the same pattern.
			this.getRoomSelectController.BaseMono.StartCoroutine(this.IE_GetGroupRooms(groupid, single));
			if (single)
			{
				this.SetLoadingPanelEnabled(true);
			}
		}

		public override void OnEnable()
		{
			// Guest logins get no user-setting button; the check runs on every enable, so the
			// button follows the current login mode.
			if (DllMain.isguestlogin)
			{
				this.UserSettingButton.gameObject.SetActive(false);
				return;
			}
			this.UserSettingButton.gameObject.SetActive(true);
		}

		private IEnumerator IE_GetGroupRooms(string groupid, bool single)
		{
			string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getgrouprooms?groupid=" + groupid;
			url += mStaticThings.urltokenfix;
			UnityWebRequest www = UnityWebRequest.Get(url);
			www.timeout = 8;
			yield return www.SendWebRequest();
			// Hides the mask before any result check, so a failed or timed-out request (8 s limit)
			// does not leave it covering the panel.
			this.SetLoadingPanelEnabled(false);
			if (www.error != null)
			{
				Debug.LogWarning("Room Server get /apiversion/getgrouprooms error");
				GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_15"), InfoColor.red, 5f);
				www.Dispose();
			}
			else
			{
				JsonData js = JsonMapper.ToObject(www.downloadHandler.text);
				if (js["info"].ToString() == "ok")
				{
					if (js["data"].Count > 0)
					{
						if (js["data"][0]["vr_rooms_id"] != null)
						{
							// The single flag is passed as the message sender, so handlers can
							// tell a one-list reload from the initial batch; an empty list, or one
							// whose first entry has no vr_rooms_id, sends nothing.
							MessageDispatcher.SendMessage(single, VrDispMessageType.OnLoadGroupRoomInfo.ToString(), js["data"], 0f);
						}
					}
				}
				else
				{
					Debug.LogWarning("NoPass On /apiversion/getrooms");
				}
				www.Dispose();
			}
			yield break;
		}

		public void GetSelfRooms(string userid, bool single)
		{
			this.getRoomSelectController.BaseMono.StartCoroutine(this.IE_GetSelfRooms(userid, single));
			if (single)
			{
				this.SetLoadingPanelEnabled(true);
			}
		}

		private IEnumerator IE_GetSelfRooms(string userid, bool single)
		{
			string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getselfrooms?userid=" + userid;
			url += mStaticThings.urltokenfix;
			UnityWebRequest www = UnityWebRequest.Get(url);
			www.timeout = 8;
			yield return www.SendWebRequest();
			this.SetLoadingPanelEnabled(false);
			if (www.error != null)
			{
				Debug.LogWarning("Room Server get /apiversion/getselfrooms error");
				GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_16"), InfoColor.red, 5f);
				www.Dispose();
			}
			else
			{
				JsonData js = JsonMapper.ToObject(www.downloadHandler.text);
				if (js["info"].ToString() == "ok")
				{
					if (js["data"].Count > 0)
					{
						if (js["data"][0]["vr_rooms_id"] != null)
						{
							MessageDispatcher.SendMessage(single, VrDispMessageType.OnLoadSelfRoomInfo.ToString(), js["data"], 0f);
						}
					}
				}
				else
				{
					Debug.LogWarning("NoPass On /apiversion/getselfrooms");
				}
				www.Dispose();
			}
			yield break;
		}

		public void GetPblicRooms(string userid, bool single)
		{
			this.getRoomSelectController.BaseMono.StartCoroutine(this.IE_GetPblicRooms(userid, single));
			if (single)
			{
				this.SetLoadingPanelEnabled(true);
			}
		}

		private IEnumerator IE_GetPblicRooms(string userid, bool single)
		{
			// Unlike the group and own-room requests, a non-ok info is not logged here; it is
			// folded into one condition with the empty-list and missing-id checks.
			string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/getpublicrooms?userid=" + userid + "&appname=" + VRSetVersionController.nowAppname + "&groupid=" + mStaticThings.I.now_groupid + "&device=" + mStaticThings.I.nowdevicename;
			url += mStaticThings.urltokenfix;
			UnityWebRequest www = UnityWebRequest.Get(url);
			www.timeout = 8;
			yield return www.SendWebRequest();
			this.SetLoadingPanelEnabled(false);
			if (www.error != null)
			{
				Debug.LogWarning("Room Server get /apiversion/getpublicrooms error");
				GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_17"), InfoColor.red, 5f);
				www.Dispose();
			}
			else
			{
				JsonData js = JsonMapper.ToObject(www.downloadHandler.text);
				if (js["info"].ToString() == "ok" && js["data"].Count > 0 && js["data"][0]["vr_rooms_id"] != null)
				{
					MessageDispatcher.SendMessage(single, VrDispMessageType.OnLoadPublicRoomInfo.ToString(), js["data"], 0f);
				}
				www.Dispose();
			}
			yield break;
		}

		/// <summary>
		/// Owner panel: its host MonoBehaviour runs every coroutine in this class, and its
		/// ExtralDatas supply the loading mask.
		/// </summary>
		public ChannelPanel getRoomSelectController;

		public GameObject PanelMask;

		public Button UserSettingButton;

		public Button ReturnBtn;

		public Button ZhuxiaoBtn;

		public string nowfilekind;

		public string nowfileserver;

		public string nowfielurl;

		public string nowkodname;

		public string nowkodpass;

		public string nowsingle;

		public bool KODENALBED;

		public InputField phone;

		public InputField pass;
	}
}
