/*
 * Fills and drives the room-details panel. InitRoomInfoPanel takes a room's JSON and the JSON list
 * of avatars in it, splits the avatars into pages of 24, sets the share controls, the linked scene
 * and the room icon, and shows the panel. The page buttons redraw the member list through
 * InitAvatarlist. The refresh button re-fetches the avatar list from the room's own server and
 * feeds it back through InitRoomInfoPanel. The share buttons call the HTTP API to set or clear a
 * six-character room token. NowRoominfo and the paging lists are rebuilt on each InitRoomInfoPanel
 * call and read by all the other members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.ootii.Messages;
using LitJson;
using MELTAVIA.Caches;
using MELTAVIA.Net;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Main_UI
{
	public class RoomInfo : HFGenerateBase
	{
		public override void Init()
		{
			// The panel is the host's own GameObject, and a ShareVRRoomPanelMark on it supplies
			// every widget used below, so Init must run before Start wires the buttons.
			this.RoomInfoPanel = this.BaseMono.gameObject;
			this.roominfoAsset = this.RoomInfoPanel.GetComponent<ShareVRRoomPanelMark>();
		}

		public override void Awake()
		{
		}

		public override void Start()
		{
			// btn_enter goes through SelectAvatar's check for an avatar already in the room, while
			// btn_SelctAvatar opens the avatar picker directly.
			this.roominfoAsset.btn_next.onClick.AddListener(delegate()
			{
				this.NextPage();
			});
			this.roominfoAsset.btn_up.onClick.AddListener(delegate()
			{
				this.UpPage();
			});
			this.roominfoAsset.btn_back.onClick.AddListener(delegate()
			{
				this.getRoomSelectController.OpenPanel("RoomListPanel");
			});
			this.roominfoAsset.openshare.onClick.AddListener(delegate()
			{
				this.ShareNowRoom();
			});
			this.roominfoAsset.closeshare.onClick.AddListener(delegate()
			{
				this.CloseShareNowRoom();
			});
			this.roominfoAsset.btn_enter.onClick.AddListener(delegate()
			{
				this.SelectAvatar();
			});
			this.roominfoAsset.btn_Refresh.onClick.AddListener(delegate()
			{
				this.RefreshRoomInfo();
			});
			this.roominfoAsset.btn_SelctAvatar.onClick.AddListener(delegate()
			{
				this.getRoomSelectController.InitAvatars();
			});
		}

		public override void OnEnable()
		{
		}

		/// <summary>
		/// rbm is the list button the room was opened from, or null; hasdata gates the icon
		/// download when no button is given.
		/// </summary>
		public void InitRoomInfoPanel(JsonData avatarinfo, JsonData roominfo, RoomButtonMark rbm = null, bool hasdata = true)
		{
			Debug.Log("Init RoomInfo");
			// Resets to the first page and drops the previous room's avatars, so a refresh with
			// new data never mixes two lists.
			this.nowpage = 0;
			this.NowRoomButton = rbm;
			GUIManager.NowRoomButton = rbm;
			this.NowRoominfo = roominfo;
			GUIManager.NowRoominfo = roominfo;
			this.AvatarJsonlist.Clear();
			this.AvatarIDlist.Clear();
			this.AvatarPages.Clear();
			int pageNumber = 1;
			int avatarCount = 0;
			if (avatarinfo != null && avatarinfo["alist"].Count > 0)
			{
				// Example: 50 avatars give CeilToInt(50/24f) = 3 pages. In the loop the 25th
				// avatar makes avatarCount exceed 1*24 and moves to page 2, and the 49th moves to
				// page 3, giving 24, 24 and 2 entries. A null avatarinfo or an empty alist leaves
				// AvatarPages empty.
				int pageCount = Mathf.CeilToInt(avatarinfo["alist"].Count / 24f);
				for (int i = 0; i < pageCount; i++)
				{
					this.AvatarPages.Add(new List<JsonData>());
				}
				foreach (JsonData avatar in avatarinfo["alist"])
				{
					avatarCount++;
					if (avatarCount > pageNumber * 24)
					{
						pageNumber++;
					}
					this.AvatarJsonlist.Add(avatar);
					this.AvatarIDlist.Add(avatar["id"].ToString());
					this.AvatarPages[pageNumber - 1].Add(avatar);
				}
			}
			// The share panel starts hidden either way; only with a source button are the share
			// controls set from the room's token, where an empty token means not shared.
			if (rbm == null)
			{
				this.roominfoAsset.sharePanel.SetActive(false);
			}
			else
			{
				this.roominfoAsset.sharePanel.SetActive(false);
				if (roominfo["vr_rooms_token"].ToString() != "")
				{
					this.SetShareStatus();
				}
				else
				{
					this.SetCloseStatus();
				}
			}
			this.SetRoomInfo();
			// A scene id other than "0" or empty links a new remote scene entry; otherwise the
			// existing entry's id, scene and name are blanked in place.
			if (roominfo != null && roominfo["vr_scenes_id"].ToString() != "0" && roominfo["vr_scenes_id"].ToString() != "")
			{
				mStaticThings.I.nowRoomLinkScene = new WsSceneInfo
				{
					iskod = false,
					isremote = true,
					isupdate = false,
					scene = roominfo["vr_scenes_id"].ToString(),
					id = roominfo["vr_scenes_id"].ToString()
				};
			}
			else
			{
				mStaticThings.I.nowRoomLinkScene.id = "";
				mStaticThings.I.nowRoomLinkScene.scene = "";
				mStaticThings.I.nowRoomLinkScene.name = "";
			}
			// The avatar-choice root shows when enhide is set or the avatar selector's counter is
			// above zero.
			if (mStaticThings.I.enhide || this.getRoomSelectController.selectAvatarController.NowAvatarCounnt > 0)
			{
				this.roominfoAsset.SetAvatarRoot.SetActive(true);
			}
			else
			{
				this.roominfoAsset.SetAvatarRoot.SetActive(false);
			}
			// Only a room opened without a list button fetches its icon and stores its token in
			// nowroomtoken; with a button, the button's already loaded texture is reused.
			if (roominfo != null && rbm == null && hasdata)
			{
				string iconUrl = roominfo["vr_rooms_icon"].ToString();
				mStaticThings.I.nowroomtoken = roominfo["vr_rooms_token"].ToString();
				if (iconUrl.StartsWith("http"))
				{
					// The MD5 of the icon URL is the cache key. A hit loads the cached file and
					// shows the panel at once. A miss goes through LocalFileCache, whose local
					// path is then loaded, and any error on either step falls back to the default
					// icon. Non-http icon values get the default icon.
					string md = VRUtils.GetMD5(iconUrl);
					if (VRLoadAssetsData.CachedFileDic.ContainsKey(md))
					{
						WebRequest.GetImg("File://" + VRLoadAssetsData.CachedFileDic[md], delegate(WebResponse res2)
						{
							this.roominfoAsset.roomicon.texture = (res2.Error == null) ? res2.img : this.roominfoAsset.defaltroomicon;
						}, null, 0);
						this.RoomInfoPanel.SetActive(true);
						return;
					}
					LocalFileCache.GetLocalPath(iconUrl, iconUrl, md, delegate(WebResponse res)
					{
						if (res.Error == null)
						{
							WebRequest.GetImg("File://" + res.localpath, delegate(WebResponse res2)
							{
								if (res2.Error == null)
								{
									this.roominfoAsset.roomicon.texture = res2.img;
									return;
								}
								this.roominfoAsset.roomicon.texture = this.roominfoAsset.defaltroomicon;
							}, null, 0);
							return;
						}
						this.roominfoAsset.roomicon.texture = this.roominfoAsset.defaltroomicon;
					}, null, false, false, false, false, 0);
				}
				else
				{
					this.roominfoAsset.roomicon.texture = this.roominfoAsset.defaltroomicon;
				}
			}
			else if (rbm != null)
			{
				this.roominfoAsset.roomicon.texture = rbm.roomicon.mainTexture;
			}
			else
			{
				this.roominfoAsset.roomicon.texture = this.roominfoAsset.defaltroomicon;
			}
			this.RoomInfoPanel.SetActive(true);
		}

		private void SetRoomInfo()
		{
			this.roominfoAsset.roomname.text = this.NowRoominfo["vr_rooms_name"].ToString();
			string socketioserver = this.NowRoominfo["vr_rooms_socketioserver"].ToString();
			string memberCount = "";
			if (!socketioserver.Contains("127.0.0.1"))
			{
				memberCount = this.AvatarJsonlist.Count.ToString() + " / " + this.NowRoominfo["vr_rooms_max"].ToString();
			}
			this.roominfoAsset.roommax.text = memberCount;
			this.InitAllAvatars(this.nowpage);
		}

		/// <summary>
		/// No bounds check here: InitAvatarlist hides btn_up on page 0 and btn_next on the last
		/// page, which keeps nowpage in range through the UI.
		/// </summary>
		public void NextPage()
		{
			this.nowpage++;
			this.InitAllAvatars(this.nowpage);
		}

		public void UpPage()
		{
			this.nowpage--;
			this.InitAllAvatars(this.nowpage);
		}

		public void InitAllAvatars(int page)
		{
			this.InitAvatarlist(this.roominfoAsset, page);
		}

		private void InitAvatarlist(ShareVRRoomPanelMark svrp, int page)
		{
			int shownPage = page;
			// Page 0 hides the back button and shows next only when there is more than one page. A
			// page at or past the last one hides next and draws the last page instead; e.g. page 5
			// with 3 pages draws index 2.
			if (page == 0)
			{
				svrp.btn_up.gameObject.SetActive(false);
				svrp.btn_next.gameObject.SetActive(this.AvatarPages.Count > 1);
			}
			else
			{
				svrp.btn_up.gameObject.SetActive(true);
				if (page >= this.AvatarPages.Count - 1)
				{
					svrp.btn_next.gameObject.SetActive(false);
					shownPage = this.AvatarPages.Count - 1;
				}
				else if (page > 0)
				{
					svrp.btn_next.gameObject.SetActive(true);
				}
			}
			// Clears the previous page's entries; Destroy takes effect at the end of the frame, so
			// childCount stays the same during this loop and every index stays valid.
			for (int i = 0; i < svrp.MemberRoot.childCount; i++)
			{
				UnityEngine.Object.Destroy(svrp.MemberRoot.GetChild(i).gameObject);
			}
			if (this.AvatarPages.Count > 0 && shownPage <= this.AvatarPages.Count)
			{
				for (int j = 0; j < this.AvatarPages[shownPage].Count; j++)
				{
					// Entries without an id are skipped. Each new member is reset to local origin,
					// unit scale and no rotation after parenting, so MemberRoot's layout decides
					// where it sits.
					if (this.AvatarPages[shownPage][j]["id"] != null)
					{
						GameObject member = UnityEngine.Object.Instantiate<GameObject>(svrp.memberprefab);
						member.transform.SetParent(svrp.MemberRoot);
						member.transform.localPosition = new Vector3(0f, 0f, 0f);
						member.transform.localScale = new Vector3(1f, 1f, 1f);
						member.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
						member.transform.Find("Text").GetComponent<Text>().text = this.AvatarPages[shownPage][j]["name"].ToString();
						// An ae value of "True" draws the entry in normalcolor; any other value
						// uses hidecolor with red text, and an exception while reading ae leaves
						// the prefab's colours.
						try
						{
							if (this.AvatarPages[shownPage][j]["ae"].ToString() == "True")
							{
								member.transform.Find("Image").GetComponent<Image>().color = this.normalcolor;
							}
							else
							{
								member.transform.Find("Image").GetComponent<Image>().color = this.hidecolor;
								member.transform.Find("Text").GetComponent<Text>().color = Color.red;
							}
						}
						catch
						{
						}
					}
				}
			}
		}

		public void EnterRoom()
		{
			// Hands over the ids of avatars already in the room together with the room JSON.
			this.getRoomSelectController.MenuConnectWSRoom(this.AvatarIDlist, this.NowRoominfo);
		}

		public void SelectAvatar()
		{
			// Refuses when the player's own avatar id is already in the room's list, showing a
			// message with the nickname for 8 seconds.
			if (this.AvatarIDlist.Contains(mStaticThings.I.mAvatarID))
			{
				GameManager.Instance.infoController.InfoLog(string.Format(LanguageDataBase.GetLanguageString("UIController", "VRMenuController_0"), mStaticThings.I.mNickName), InfoColor.red, 8f);
				return;
			}
			this.getRoomSelectController.InitAvatars();
		}

		private void SetShareStatus()
		{
			// The share and close status methods keep the panel and, when present, the source list
			// button in step; the share code and the close button show only while a token is set.
			this.roominfoAsset.sharecode.text = this.NowRoominfo["vr_rooms_token"].ToString();
			this.roominfoAsset.openshare.gameObject.SetActive(false);
			this.roominfoAsset.closeshare.gameObject.SetActive(true);
			this.roominfoAsset.sharebg.gameObject.SetActive(true);
			if (this.NowRoomButton != null)
			{
				this.NowRoomButton.ShareOn.gameObject.SetActive(true);
				this.NowRoomButton.ShareOff.gameObject.SetActive(false);
			}
		}

		private void SetCloseStatus()
		{
			this.roominfoAsset.sharecode.text = "";
			this.roominfoAsset.openshare.gameObject.SetActive(true);
			this.roominfoAsset.closeshare.gameObject.SetActive(false);
			this.roominfoAsset.sharebg.gameObject.SetActive(false);
			if (this.NowRoomButton != null)
			{
				this.NowRoomButton.ShareOn.gameObject.SetActive(false);
				this.NowRoomButton.ShareOff.gameObject.SetActive(true);
			}
		}

		public void ClosePanel()
		{
			this.RoomInfoPanel.SetActive(false);
		}

		public void ShareNowRoom()
		{
			// issharing is a 2-second guard shared by share and unshare: a click within that time
			// only shows a notice, and csharing clears the flag when it ends.
			if (!this.issharing)
			{
				GUIManager.Instance.StartCoroutine(this.IE_ShareNowRoom());
				this.issharing = true;
				GUIManager.Instance.StopCoroutine(this.csharing());
				GUIManager.Instance.StartCoroutine(this.csharing());
				return;
			}
			GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_0"), InfoColor.magenta, 3f);
		}

		private IEnumerator csharing()
		{
			yield return new WaitForSeconds(2f);
			this.issharing = false;
			yield break;
		}

		private IEnumerator IE_ShareNowRoom()
		{
			// A fresh six-character token is made per click and sent to sharerooms; only on an ok
			// reply is it written into NowRoominfo and the button, so SetShareStatus shows the
			// token the server accepted.
			string gentoken = this.GenerateRandomString(6);
			string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/sharerooms?roomid=" + this.NowRoominfo["vr_rooms_id"].ToString() + "&token=" + gentoken;
			url += mStaticThings.urltokenfix;
			UnityWebRequest www = UnityWebRequest.Get(url);
			yield return www.SendWebRequest();
			if (www.error != null)
			{
				Debug.LogWarning("Room Server get /userlogin error");
				GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_1") + www.error, InfoColor.red, 6f);
				www.Dispose();
			}
			else
			{
				JsonData js = JsonMapper.ToObject(www.downloadHandler.text);
				// The request is disposed before the JSON is checked, because the reply text has
				// already been parsed into js.
				www.Dispose();
				if (js["info"].ToString() == "ok")
				{
					if (this.NowRoomButton != null)
					{
						this.NowRoomButton.nowtoken = gentoken;
					}
					this.NowRoominfo["vr_rooms_token"] = GUIManager.Instance.ToJsonData(gentoken);
					this.SetShareStatus();
					GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_2"), InfoColor.green, 6f);
				}
				else
				{
					GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_3") + js["info"].ToString(), InfoColor.red, 6f);
				}
			}
			yield break;
		}

		public void CloseShareNowRoom()
		{
			if (!this.issharing)
			{
				GUIManager.Instance.StartCoroutine(this.IE_CloseShareNowRoom());
				this.issharing = true;
				GUIManager.Instance.StopCoroutine(this.csharing());
				GUIManager.Instance.StartCoroutine(this.csharing());
				return;
			}
			GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_4"), InfoColor.magenta, 3f);
		}

		private IEnumerator IE_CloseShareNowRoom()
		{
			// Unsharing mirrors sharing: on ok the token becomes empty in both NowRoominfo and the
			// button, which SetCloseStatus and later InitRoomInfoPanel calls treat as not shared.
			string url = mStaticThings.serverhttp + mStaticThings.I.now_ServerURL + "/" + mStaticThings.apiversion + "/closerooms?roomid=" + this.NowRoominfo["vr_rooms_id"].ToString();
			url += mStaticThings.urltokenfix;
			UnityWebRequest www = UnityWebRequest.Get(url);
			yield return www.SendWebRequest();
			if (www.error != null)
			{
				Debug.LogWarning("Room Server get /userlogin error");
				GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_5") + www.error, InfoColor.red, 6f);
				www.Dispose();
			}
			else
			{
				JsonData js = JsonMapper.ToObject(www.downloadHandler.text);
				www.Dispose();
				if (js["info"].ToString() == "ok")
				{
					if (this.NowRoomButton != null)
					{
						this.NowRoomButton.nowtoken = "";
					}
					this.NowRoominfo["vr_rooms_token"] = GUIManager.Instance.ToJsonData("");
					this.SetCloseStatus();
					GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_6"), InfoColor.green, 4f);
				}
				else
				{
					GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "VRRoomInfoController_7") + js["info"].ToString(), InfoColor.red, 6f);
				}
			}
			yield break;
		}

		public void RefreshRoomInfo()
		{
			if (mStaticThings.I.WsAvatarIsReady)
			{
				return;
			}
			if (!this.RoomInfoPanel.activeInHierarchy)
			{
				return;
			}
			Debug.Log("Refresh Avatars");
			string socketioserver = this.NowRoominfo["vr_rooms_socketioserver"].ToString();
			string roomid = this.NowRoominfo["vr_rooms_firstroom"].ToString();
			if (socketioserver.Contains("127.0.0.1"))
			{
				return;
			}
			// Sends the api key, token, first room id and own avatar id to the room's avatars
			// endpoint. A good reply re-enters InitRoomInfoPanel with the same room and button,
			// which resets to page 0; a failure appends a fixed suffix to the room name.
			this.getnumrequest = WebRequest.GetTxt(VRUtils.getrealRoomGetServer(socketioserver) + "/avatars", new Dictionary<string, object>
			{
				{
					"apikey",
					mStaticThings.apikey
				},
				{
					"apitoken",
					mStaticThings.apitoken
				},
				{
					"room",
					roomid
				},
				{
					"id",
					mStaticThings.I.mAvatarID
				}
			}, delegate(WebResponse res)
			{
				if (mStaticThings.I.WsAvatarIsReady)
				{
					return;
				}
				if (!this.RoomInfoPanel.activeInHierarchy)
				{
					return;
				}
				if (res.Error == null)
				{
					JsonData avatarinfo = JsonMapper.ToObject(res.txt);
					this.InitRoomInfoPanel(avatarinfo, this.NowRoominfo, this.NowRoomButton, true);
					return;
				}
				this.roominfoAsset.roomname.text = this.NowRoominfo["vr_rooms_name"].ToString() + "   连接错误";
			}, delegate(WebResponse res)
			{
			}, null, 0);
		}

		public string GenerateRandomString(int length)
		{
			string randomString = string.Empty;
			using (System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create())
			{
				byte[] buffer = new byte[4];
				for (int i = 0; i < length; i++)
				{
					random.GetBytes(buffer);
					uint value = BitConverter.ToUInt32(buffer, 0);
					// Each character turns four random bytes into an unsigned integer and indexes
					// the 29-entry constant table by its remainder mod 29; e.g. a value of 30
					// picks index 1.
					randomString += this.constant[(int)(value % 29u)];
				}
			}
			return randomString;
		}

		public string Md5Sum(string strToEncrypt)
		{
			// Hex-encodes the MD5 digest of the UTF-8 bytes, padding each byte to two lowercase
			// digits, so the 16-byte digest gives 32 characters.
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(strToEncrypt);
			byte[] buffer = System.Security.Cryptography.MD5.Create().ComputeHash(bytes);
			string hash = "";
			for (int i = 0; i < buffer.Length; i++)
			{
				hash += System.Convert.ToString(buffer[i], 16).PadLeft(2, '0');
			}
			return hash.PadLeft(32, '0');
		}

		public ChannelPanel getRoomSelectController;

		public GameObject RoomInfoPanel;

		private JsonData NowRoominfo;

		public RoomButtonMark NowRoomButton;

		private ShareVRRoomPanelMark roominfoAsset;

		private List<JsonData> AvatarJsonlist = new List<JsonData>();

		private List<string> AvatarIDlist = new List<string>();

		/// <summary>
		/// One list per page of up to 24 avatar entries, rebuilt together with AvatarJsonlist and
		/// AvatarIDlist on each InitRoomInfoPanel call.
		/// </summary>
		private List<List<JsonData>> AvatarPages = new List<List<JsonData>>();

		/// <summary>
		/// Zero-based index of the page shown; NextPage and UpPage move it by one.
		/// </summary>
		public int nowpage;

		public object DoRefreshRoomInfo;

		private bool issharing;

		public Color normalcolor = Color.white;

		public Color hidecolor = new Color(0.2735f, 0.2735f, 0.2735f);

		private WebRequest getnumrequest;

		private char[] constant = new char[]
		{
			'1',
			'2',
			'3',
			'4',
			'5',
			'6',
			'7',
			'8',
			'9',
			'a',
			'b',
			'c',
			'd',
			'e',
			'f',
			'g',
			'h',
			'i',
			'j',
			'k',
			'm',
			'n',
			'p',
			'r',
			's',
			't',
			'w',
			'x',
			'y'
		};
	}
}
