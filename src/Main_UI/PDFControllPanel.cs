/*
 * Shows a PDF on the shared big-screen RawImage and keeps the page in step across the room through
 * the message dispatcher. When a file is picked, KODGetOnePDF records its URL, a sign and page 0,
 * then asks for a local copy with GetCache. GetCacheFile passes the path on as KODGetPath when the
 * sign matches, and KODGetPDFPath opens the document and renders m_Page through PDFGotoPage. Page
 * turns from the buttons, the menu keys or the goto field go through changepage, which broadcasts
 * a SystemChangePDFPage record and saves it as room data under nowroomPDFshowing; DoShowPdf
 * applies such records when they arrive from the socket or from saved room data. The document,
 * renderer, page and texture are static, so ClearPDFCache and StopPDF release state shared by
 * every instance.
 */
using System;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Paroxe.PdfRenderer;
using LitJson;

namespace Main_UI
{
    /// <summary>
    /// pdf相关
    /// </summary>
    public class PDFControllPanel : HFGenerateBaseMsg
    {
        /// <summary>
        /// Big-screen RawImage, taken in Start from slot 2 of GameManager's HFExtralData.
        /// VideoStreamControlPanel writes its frames to the same slot, so the panel that wrote last
        /// decides what is shown.
        /// </summary>
        RawImage screenimg;
        Transform PDFControls;
        Text pdfnametxt;
        Text numtext;
        /// <summary>
        /// Set by ShowPDF after a page is rendered and cleared by StopPDF; the menu-key handlers
        /// turn pages only while it is set.
        /// </summary>
        bool pdfenalbed;

        #region pdf
        InputField pageinput;
        public Button gotobutton;
        public Button buttonup;
        public Button buttondown;
        /// <summary>
        /// Zero-based page index. DoShowPdf sets it from an incoming record before any reload, so
        /// KODGetPDFPath opens the new document at that page.
        /// </summary>
        public int m_Page;
        /// <summary>
        /// The document, renderer, page and texture are static, so one set exists for all
        /// instances; ClearPDFCache releases them.
        /// </summary>
        public static PDFDocument pdfDocument;
        private string nowurl;
        /// <summary>
        /// Identifies the open file: fileMd5 when it is 32 characters long, otherwise name_mtime.
        /// GetCacheFile ignores cache replies with a different sign, and DoShowPdf reloads when an
        /// incoming sign differs.
        /// </summary>
        private string nowsign;
        private string nowname;
        static PDFRenderer renderer;//关键！
        static Texture2D tex;
        static PDFPage pdfpageObj;
        #endregion
        public override void Init()
        {

        }

        public override void Awake()
        {

        }

        public override void Start()
        {

            // Slots 0 to 4 hold the control root, the up and down buttons, the name text and the
            // page counter text; slots 5 and 6 (page input and goto button) are read only when
            // there are more than five entries.
            if (BaseMono.ExtralDatas.Length > 0)
            {
                PDFControls = BaseMono.ExtralDatas[0].Target;
                buttonup = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();
                buttonup.onClick.AddListener(() => { OnClickUpOrDown(true); });
                buttondown = BaseMono.ExtralDatas[2].Target.GetComponent<Button>();
                buttondown.onClick.AddListener(() => { OnClickUpOrDown(false); });
                pdfnametxt = BaseMono.ExtralDatas[3].Target.GetComponent<Text>();
                numtext = BaseMono.ExtralDatas[4].Target.GetComponent<Text>();
            }

            if (BaseMono.ExtralDatas.Length > 5)
            {
                pageinput = BaseMono.ExtralDatas[5].Target.GetComponent<InputField>();
                gotobutton = BaseMono.ExtralDatas[6].Target.GetComponent<Button>();
                gotobutton.onClick.AddListener(() => OnClickGotoBtn());
            }

            screenimg = GameManager.Instance.transform.GetComponent<HFExtralData>().ExtralDatas[2].Target.GetComponent<RawImage>();

            // KODGetPath and GetCacheFile make up the load chain: a GetCache request, a cache
            // reply checked against nowsign, then the local path that opens the document.
            MessageDispatcher.AddListener(VrDispMessageType.KODGetPath.ToString(), KODGetPDFPath);
            MessageDispatcher.AddListener(VrDispMessageType.KODGetOnePDF.ToString(), KODGetOnePDF);

            MessageDispatcher.AddListener(VrDispMessageType.GetCacheFile.ToString(), GetCacheFile);

            // Preparing a video, receiving an RTSP stream, QuitRoom or a YouTube link all stop the
            // PDF with sendsave true, which clears the saved room entry when this avatar's sort
            // number is 0.
            MessageDispatcher.AddListener(VrDispMessageType.BigScreenPrepareVideo.ToString(), BigScreenPrepareVideo);

            MessageDispatcher.AddListener(VrDispMessageType.BigScreenRecieveRTSP.ToString(), BigScreenRecieveRTSP);
            // Registered with an empty handler. PDFGotoPage sends this same message after
            // rendering, and VideoStreamControlPanel stops its video when it receives it.
            MessageDispatcher.AddListener(VrDispMessageType.BigScreenShowImage.ToString(), BigScreenShowImage);
            MessageDispatcher.AddListener(VrDispMessageType.QuitRoom.ToString(), (IMessage msg) =>
            {
                StopPDF(true);
            });

            // Page records from other clients arrive here as OnChangeData and are applied through
            // DoShowPdf.
            MessageDispatcher.AddListener(WsMessageType.OnChangeData.ToString(), RecieveChangeObj);

            MessageDispatcher.AddListener(CommonVREventType.MenuDown.ToString(), (IMessage msg) =>
            {
                // Only admins (isAdmin or sadmin) can turn pages with the menu keys; MenuDown goes
                // back one page and MenuUp goes forward one.
                if (mStaticThings.I.isAdmin || mStaticThings.I.sadmin)
                {
                    if (!ClickUpOrDownLock)
                    {
                        if (pdfenalbed)
                        {
                            var page = this.m_Page - 1;
                            changepage(page);
                        }
                        // The lock is set even when no PDF is shown, so further key events are
                        // ignored until the 300 timer runs SetOnClickUpOrDownLockOff.
                        ClickUpOrDownLock = true;
                        GameManager.Instance.timerManager.doOnce(300, SetOnClickUpOrDownLockOff);
                    }
                }
            });
            MessageDispatcher.AddListener(CommonVREventType.MenuUp.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.isAdmin || mStaticThings.I.sadmin)
                {
                    if (!ClickUpOrDownLock)
                    {
                        if (pdfenalbed)
                        {
                            var page = this.m_Page + 1;
                            changepage(page);
                        }
                        ClickUpOrDownLock = true;
                        GameManager.Instance.timerManager.doOnce(300, SetOnClickUpOrDownLockOff);
                    }
                }
            });

            MessageDispatcher.AddListener(VrDispMessageType.YouTubePlayEvent.ToString(), (IMessage msg) =>
            {
                string url = msg.Data.ToString();
                if (url.StartsWith("http") && url.Contains("youtube.com"))
                {
                    this.StopPDF(true);
                }
            });

            // Restores the page saved under nowroomPDFshowing when room data arrives: the JSON
            // fields name, a, b and c are rebuilt into a WsChangeInfo and passed to DoShowPdf. A
            // null or empty value (what StopPDF saves) is skipped, and parse errors are swallowed
            // by the empty catch.
            MessageDispatcher.AddListener(VrDispMessageType.Setnoderoomdata.ToString(), (IMessage msg) =>
            {
                ConnectAvatars data = msg.Data as ConnectAvatars;
                if (data.chdata != null && data.chdata.ContainsKey("nowroomPDFshowing"))
                {
                    try
                    {
                        if (data.chdata["nowroomPDFshowing"] != null && data.chdata["nowroomPDFshowing"] != "")
                        {
                            JsonData reobj = JsonMapper.ToObject(data.chdata["nowroomPDFshowing"]);
                            WsChangeInfo thewsobj = new WsChangeInfo()
                            {
                                name = reobj["name"].ToString(),
                                a = reobj["a"].ToString(),
                                b = reobj["b"].ToString(),
                                c = reobj["c"].ToString()
                            };
                            DoShowPdf(thewsobj);
                        }
                    }
                    catch
                    {

                    }

                }
            });
            // Connecting to another room, losing the node or removing all profiles stops the PDF
            // with sendsave false, so the saved room entry stays in place.
            MessageDispatcher.AddListener("MenuConnectWSRoom", (IMessage msg) =>
            {
                this.StopPDF(false);
            });
            MessageDispatcher.AddListener(VrDispMessageType.DisConncetNode.ToString(), (IMessage msg) =>
            {
                this.StopPDF(false);
            });
            MessageDispatcher.AddListener(VrDispMessageType.RemoveAllProfiles.ToString(), (IMessage msg) =>
            {
                this.StopPDF(false);
            });
        }

        /// <summary>
        /// Shared by the buttons and the menu keys; it blocks further page turns until the doOnce
        /// timer calls SetOnClickUpOrDownLockOff.
        /// </summary>
        bool ClickUpOrDownLock;
        void OnClickUpOrDown(bool bUp)
        {
            if (!ClickUpOrDownLock)
            {
                if (pdfDocument != null && pdfDocument.IsValid)
                {
                    // The up button moves to the previous index (m_Page - 1) and the down button
                    // to the next one; changepage clamps the result, so pressing up on page 0
                    // stays on 0.
                    int page = bUp ? this.m_Page - 1 : this.m_Page + 1;
                    changepage(page);
                }
                ClickUpOrDownLock = true;
                GameManager.Instance.timerManager.doOnce(600, SetOnClickUpOrDownLockOff);
            }
        }

        void SetOnClickUpOrDownLockOff()
        {
            ClickUpOrDownLock = false;
        }
        void OnClickGotoBtn()
        {
            string str = pageinput.text;

            if (str != "")
            {
                // The field holds a 1-based page number: entering 5 requests index 4, and with a
                // 3-page document changepage clamps that to 2.
                int page = int.Parse(str);
                changepage(page - 1);
            }
        }
        /// <summary>
        /// 更改页码
        /// </summary>
        /// <param name="newpage"></param>
        void changepage(int newpage)
        {


            // Clamps to 0..count-1: with 10 pages, -1 becomes 0 and 12 becomes 9. Nothing is
            // rendered here. The page is sent as a SystemChangePDFPage record (a holds the URL, b
            // the sign, c the index), and the same record is saved as JSON under
            // nowroomPDFshowing, which the Setnoderoomdata handler reads back.
            int amount = pdfDocument.GetPageCount();
            newpage = Mathf.Clamp(newpage, 0, amount - 1);

            string pageString = newpage.ToString();
            //同步发送消息
            WsChangeInfo thewsobj = new WsChangeInfo()
            {
                name = "SystemChangePDFPage",
                a = nowurl,
                b = nowsign,
                c = pageString,
                id = mStaticThings.I.mAvatarID,
                kind = "",
                changenum = "",
                d = "",
                e = ""
            };
            MessageDispatcher.SendMessage(this, WsMessageType.WsSendMsgType.ToString(), thewsobj, 0.01f);

            //房间数据保存
            VRSaveRoomData savedata = new VRSaveRoomData()
            {
                sall = false,
                key = "nowroomPDFshowing",
                value = JsonMapper.ToJson(thewsobj)
            };
            MessageDispatcher.SendMessage(this, WsMessageType.Setroomdata.ToString(), savedata, 0f);
        }
        /// <summary>
        /// 消息唤起显示对象
        /// </summary>
        /// <param name="newinfo"></param>
        void RecieveChangeObj(IMessage msg)
        {
            WsChangeInfo newinfo = msg.Data as WsChangeInfo;
            DoShowPdf(newinfo);
        }
        /// <summary>
        /// 改变显示对象
        /// </summary>
        /// <param name="newinfo"></param>
        void DoShowPdf(WsChangeInfo newinfo)
        {
            // Only SystemChangePDFPage records are handled. m_Page is read from c first. The
            // document is reloaded through GetCache when none is open, when it is invalid, or when
            // b names another file, and the reload then opens at m_Page; otherwise the open
            // document jumps straight to the page.
            if (newinfo.name == "SystemChangePDFPage")
            {
                this.m_Page = int.Parse(newinfo.c);
                if ((pdfDocument != null && !pdfDocument.IsValid) || nowsign != newinfo.b || pdfDocument == null)
                {
                    nowsign = newinfo.b;
                    LocalCacheFile cf = new LocalCacheFile()
                    {
                        path = newinfo.a,
                        isURLSign = false,
                        sign = nowsign,
                        hasPrefix = false,
                        isKOD = false
                    };
                    MessageDispatcher.SendMessage(this, VrDispMessageType.GetCache.ToString(), cf, 0.01f);
                }
                else
                {
                    PDFGotoPage(this.m_Page);
                }
            }
        }
        void BigScreenPrepareVideo(IMessage msg)
        {
            this.StopPDF(true);
        }
        void BigScreenRecieveRTSP(IMessage msg)
        {
            this.StopPDF(true);
        }
        void ReinitGME()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                GME.I.ReInitGME();
            }
        }
        IEnumerator IE_waitReinitGME()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                yield return new WaitForSeconds(2);
                GME.I.ReInitGME();
            }
        }
        void BigScreenShowImage(IMessage msg)
        {
        }

        /// <summary>
        /// 停止pdf
        /// </summary>
        void StopPDF(bool sendsave = false)
        {
            // Hides the controls and clears pdfenalbed before the static document state is
            // released.
            PDFControls.gameObject.SetActive(false);
            pdfenalbed = false;

            if (renderer != null)
            {
                renderer.Dispose();
            }

            ClearPDFCache();

            // Only the avatar with sort number 0 clears the saved entry, and only when sendsave is
            // true; the empty value makes the Setnoderoomdata handler skip restoring.
            if (mStaticThings.I.GetSortNumber(mStaticThings.I.mAvatarID) == 0 && sendsave)
            {
                //房间数据保存
                VRSaveRoomData savedata = new VRSaveRoomData()
                {
                    sall = false,
                    key = "nowroomPDFshowing",
                    value = ""
                };
                MessageDispatcher.SendMessage(this, WsMessageType.Setroomdata.ToString(), savedata, 0f);
            }
        }

        /// <summary>
        /// 显示pdf播放器
        /// </summary>
        void ShowPDF()
        {
            // Passes 0 as the panel type; the RTSP path in VideoStreamControlPanel passes 3.
            FrameWork.OneParamMsg.AutoAllocate((int)FrameWork.MsgEnum_ControlPanel.ShowPanelType, 0);
            pdfenalbed = true;
        }

        public override void OnEnable()
        {

        }

        public override void OnDisable()
        {

        }

        public static void ClearPDFCache()
        {
            // Releases the texture, the page, the renderer, then the document's own renderer and
            // the document, in that order. Each step is skipped when its field is null, and the
            // asset unload and GC run only when a document was open.
            if (tex != null)
            {
                GameObject.Destroy(tex);
                tex = null;
            }
            if (pdfpageObj != null)
            {
                pdfpageObj.Dispose();
                pdfpageObj = null;
            }
            if (renderer != null)
            {
                renderer.Dispose();
                renderer = null;
            }
            if (pdfDocument != null)
            {
                pdfDocument.Renderer.Dispose();
                pdfDocument.Dispose();
                pdfDocument = null;
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }
        }
        void GetCacheFile(IMessage msg)
        {
            LocalCacheFile cachefile = msg.Data as LocalCacheFile;
            // Replies for any other sign are ignored, so a cache reply for a file that has since
            // been replaced does not open it.
            if (cachefile.sign == nowsign)
            {
                MessageDispatcher.SendMessage(this, VrDispMessageType.KODGetPath.ToString(), cachefile.path, 0f);
            }
        }
        void KODGetOnePDF(IMessage msg)
        {
            Debug.Log("KODGetOnePDF");
            // A newly picked file opens at index 0.
            this.m_Page = 0;
            WsMediaFile newfile = msg.Data as WsMediaFile;
            // The sign is fileMd5 when it has 32 characters, otherwise the name and mtime joined
            // by an underscore; for example, a.pdf with mtime 42 gives a.pdf_42.
            string signstr = newfile.fileMd5.Length == 32 ? newfile.fileMd5 : newfile.name + "_" + (newfile.mtime); ;
            this.nowurl = newfile.url;
            this.nowsign = signstr;
            this.nowname = newfile.name;
            this.pdfnametxt.text = this.nowname;

            LocalCacheFile cf = new LocalCacheFile()
            {
                path = newfile.url,
                isURLSign = false,
                sign = this.nowsign,
                hasPrefix = false,
                isKOD = false
            };
            MessageDispatcher.SendMessage(this, VrDispMessageType.GetCache.ToString(), cf, 0.01f);


            // Only the avatar with sort number 0 saves the record, with page 0; this method sends
            // no socket message.
            if (mStaticThings.I.GetSortNumber(mStaticThings.I.mAvatarID) == 0)
            {
                string pageString = m_Page.ToString();
                //同步发送消息
                WsChangeInfo thewsobj = new WsChangeInfo()
                {
                    name = "SystemChangePDFPage",
                    a = nowurl,
                    b = nowsign,
                    c = pageString,
                    id = mStaticThings.I.mAvatarID,
                    kind = "",
                    changenum = "",
                    d = "",
                    e = ""
                };
                //房间数据保存
                VRSaveRoomData savedata = new VRSaveRoomData()
                {
                    sall = false,
                    key = "nowroomPDFshowing",
                    value = JsonMapper.ToJson(thewsobj)
                };
                MessageDispatcher.SendMessage(this, WsMessageType.Setroomdata.ToString(), savedata, 0f);
            }
        }
        public void PDFGotoPage(int pdfpage)
        {
            if (pdfDocument != null && pdfDocument.IsValid)
            {
                int amount = pdfDocument.GetPageCount();
                // The clamp allows the count itself, and the modulo below maps that back into
                // range: with 10 pages, index 10 becomes 10 % 10 = 0.
                pdfpage = Mathf.Clamp(pdfpage, 0, amount);

                // The previous page and renderer are disposed, and a new renderer is created for
                // each page.
                if (pdfpageObj != null)
                {
                    pdfpageObj.Dispose();
                    pdfpageObj = null;
                }
                if (renderer != null)
                {
                    renderer.Dispose();
                    renderer = null;
                }
                tex = null;
                Resources.UnloadUnusedAssets();

                renderer = new PDFRenderer();
                pdfpageObj = pdfDocument.GetPage(pdfpage % amount);
                tex = renderer.RenderPageToTexture(pdfpageObj);

                // The texture is sent to the big screen first, then its aspect ratio sets the
                // screen width; a 595x842 page gives about 0.71.
                MessageDispatcher.SendMessage("", VrDispMessageType.BigScreenShowImage.ToString(), tex, 0f);  //开启大屏显示
                GameManager.Instance.bigScreenController.SetBigscreenWidth((float)tex.width / tex.height);

                tex.filterMode = FilterMode.Bilinear;
                tex.anisoLevel = 8;
                tex.name = "test666";


                screenimg.texture = tex;

                ShowPDF();
                // The counter is 1-based: index 2 of 10 shows 3 / 10.
                numtext.text = (pdfpage + 1) + " / " + amount;

                GameManager.Instance.sceneLoader.CleanCachesAndGC();
            }
        }
        void KODGetPDFPath(IMessage msg)
        {
            string path = msg.Data.ToString();
            // Any previous document is released before the new one is opened from the local path.
            // It opens at m_Page, which KODGetOnePDF set to 0 or DoShowPdf set from the record.
            ClearPDFCache();

            pdfDocument = new PDFDocument(path);

            PDFGotoPage(this.m_Page);
        }

        public override void Update()
        {

        }

        public override void HandleMsg(int msgId, object data)
        {

        }
    }
}
