/*
 * Switches among several media control panels so that at most one is visible at a time. It finds
 * each panel's script on the parent of an ExtralDatas target. Panel type n refers to
 * ExtralDatas[n]. ShowPanelType and RefreshControlPanel messages choose which panel is shown, and
 * only for admin or sadmin users. The UseDef message hides every panel. The last requested type is
 * kept in NowShowPanelType so a refresh can re-show the same panel.
 */
using FrameWork;
using HotFix_Project;
using UnityEngine;
using UnityEngine.UI;

namespace Main_UI
{
    public class ControlPanel : HFGenerateBaseMsg
    {
        public PDFControllPanel pDFControllPanel;
        public WebControlPanel webControlPanel;
        public NativeVideoControlPanel nativeVideoControlPanel;
        public VideoStreamControlPanel videoStreamControlPanel;
        public ILYoutubeController iLYoutubeController;
        public Button ControlBtn;
        /// <summary>
        /// Holds the index of the last requested panel. The starting value -1 and the 999 set by
        /// HideAll are both outside the ExtralDatas range, so a refresh in either state leaves
        /// every panel hidden.
        /// </summary>
        int NowShowPanelType = -1;
        public override void Init()
        {
            // Each panel script sits on the parent of its target, while showing and hiding toggles
            // the target itself.
            pDFControllPanel = ILGameObjectTool.GetILMsgComponent<PDFControllPanel>(BaseMono.ExtralDatas[0].Target.parent);
            webControlPanel = ILGameObjectTool.GetILMsgComponent<WebControlPanel>(BaseMono.ExtralDatas[1].Target.parent);
            nativeVideoControlPanel = ILGameObjectTool.GetILMsgComponent<NativeVideoControlPanel>(BaseMono.ExtralDatas[2].Target.parent);
            videoStreamControlPanel = ILGameObjectTool.GetILMsgComponent<VideoStreamControlPanel>(BaseMono.ExtralDatas[3].Target.parent);
            iLYoutubeController = ILGameObjectTool.GetILComponent<ILYoutubeController>(BaseMono.ExtralDatas[4].Target.parent);
            // Gives the YouTube controller a reference back to this panel.
            iLYoutubeController.controlPanel = this;
            // Any UseDef message hides every panel and resets the remembered type, whatever the
            // user's role.
            com.ootii.Messages.MessageDispatcher.AddListener(VrDispMessageType.UseDef.ToString(), (com.ootii.Messages.IMessage msg) =>
            {
                HideAll();
            });
        }

        public override void Awake()
        {
        }

        public override void Start()
        {
        }

        /// <summary>
        /// Registers the MsgEnum_ControlPanel values with the BaseMono message handler each time
        /// the object is enabled; HandleMsg below switches on these ids.
        /// </summary>
        public override void OnEnable()
        {
            ((MsgHandler)BaseMono).InitMsg(Tools.EnumToList(typeof(MsgEnum_ControlPanel)));
        }

        public override void OnDisable()
        {
        }

        public override void Update()
        {
        }
        public override void HandleMsg(int msgId, object data)
        {
            switch ((MsgEnum_ControlPanel)msgId)
            {
                case MsgEnum_ControlPanel.ShowPanelType:
                    {
                        OneParamMsg resdata = data as OneParamMsg;
                        // Non-admin users ignore the request, and the remembered type is left as
                        // it was.
                        if (mStaticThings.I.isAdmin || mStaticThings.I.sadmin)
                            ShowPanelByType((int)resdata.data1);
                        break;
                    }
                case MsgEnum_ControlPanel.RefreshControlPanel:
                    {
                        // Re-applies the remembered type. After HideAll, 999 is out of range, so
                        // the refresh keeps everything hidden.
                        if (mStaticThings.I.isAdmin || mStaticThings.I.sadmin)
                            ShowPanelByType(NowShowPanelType);
                        break;
                    }
            }
        }

        void HideAll()
        {
            for (int i = 0; i < BaseMono.ExtralDatas.Length; i++)
            {
                BaseMono.ExtralDatas[i].Target.gameObject.SetActive(false);
            }
            NowShowPanelType = 999;
        }
        /// <summary>
        /// Hides every target first. If type is a valid index, it then activates only that one;
        /// otherwise all stay hidden. For example, with five targets, type 2 shows ExtralDatas[2]
        /// and type 7 shows nothing. The type is remembered in both cases.
        /// </summary>
        void ShowPanelByType(int type)
        {
            for (int i = 0; i < BaseMono.ExtralDatas.Length; i++)
            {
                BaseMono.ExtralDatas[i].Target.gameObject.SetActive(false);
            }
            NowShowPanelType = type;
            if (type >= 0 && type< BaseMono.ExtralDatas.Length)
            {
                BaseMono.ExtralDatas[type].Target.gameObject.SetActive(true);
                NowShowPanelType = type;
            }
        }
    }
}
