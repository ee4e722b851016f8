/*
 * Starts and stops this user's camera share over the Agora engine, and shows a camera-switch
 * button while sharing on Android or iOS. A start request first stops any other share of this
 * user's own. It is deferred when the Android camera permission is missing or this user was
 * sharing the screen: shareCamera and shareOperaPause record the pending state, and a later
 * JoinChannelSuccess message carrying this avatar id completes it through DoDealStartShareCamera.
 * Starting and stopping both broadcast an AgoraShareParam string so other clients can react.
 */
using agora_gaming_rtc;
using com.ootii.Messages;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class AgoraShareCameraController : HFGenerateBase
    {
        //内部
        public const string StartShareCamera = "Agora_StartShareCamera";
        public const string StopShareCamera = "Agora_StopShareCamera";

        Button btSwitchCamera;

        /// <summary>
        /// True while a camera share waits for the permission request or the screen-share stop to
        /// finish; OnJoinVoiceChannelSuccess consumes it.
        /// </summary>
        bool shareCamera = false;
        

        /// <summary>
        /// Upper bounds for the video encoder size passed to SetVideoConfig when sharing starts.
        /// </summary>
        int maxWidthSize = 1920;
        int maxHeightSize = 1080;

        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();
            // The first extra data target of the host object must carry a Button; the button
            // starts hidden.
            btSwitchCamera = BaseMono.ExtralDatas[0].Target.GetComponent<Button>();
            btSwitchCamera.onClick.AddListener(SwitchCamera);
            SetCameraSwitchShow(false);
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // Listeners are added on enable and removed on disable, so requests sent while the
            // object is inactive are not handled.
            MessageDispatcher.AddListener(StartShareCamera, OnStartShareCamera);
            MessageDispatcher.AddListener(StopShareCamera, OnStopShareCamera);
            MessageDispatcher.AddListener("JoinChannelSuccess", OnJoinVoiceChannelSuccess);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener(StartShareCamera, OnStartShareCamera);
            MessageDispatcher.RemoveListener(StopShareCamera, OnStopShareCamera);
            MessageDispatcher.RemoveListener("JoinChannelSuccess", OnJoinVoiceChannelSuccess);
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// 开始分享摄像头
        /// </summary>
        /// <param name="msg"></param>
        void OnStartShareCamera(IMessage msg)
        {
            // No share starts while the publish network state is off.
            if (VRPublishSettingController.I.publishNetworkState == NetworkState.off)
            {
                return;
            }
            if (AppStartConfig.I.mRtcEngine != null)
            {
                //共享 屏幕问题处理
                bool bnewshareScreen = false;
                AgoraShareController.shareOperaPause = 0;//共享暂停状态，避免 回包 收到了无法进行新的分享
                // Checked before Agora_StopSelfAllShare is sent, so it reflects whether this user
                // was sharing the screen before that request.
                if (AgoraVoiceController.screenShareAvatar == mStaticThings.I.mAvatarID && AgoraVoiceController.screenShareType == (int)MainAllEventType.AgoraShareType.Screen)
                {
                        bnewshareScreen = true;
                }
                MessageDispatcher.SendMessageData("Agora_StopSelfAllShare", false);
                Debug.Log("开始分享摄像头 " + mStaticThings.I.mAvatarID);
                if (Application.platform == RuntimePlatform.Android)
                {
                    if (!GeneralTools.CheckAndroidPermission("android.permission.CAMERA"))
                    {
                        shareCamera = true;
                        // A nonzero shareOperaPause holds the time at which the share was paused;
                        // it is reset to 0 when the pending start completes.
                        AgoraShareController.shareOperaPause = Time.realtimeSinceStartup;
                        Debug.Log("摄像头权限请求 " + mStaticThings.I.mAvatarID);
                        GeneralTools.DealAndroidPermission("android.permission.CAMERA");
                        return;
                    }
                }
                // After a screen share, the camera start waits for the JoinChannelSuccess message
                // instead of running now.
                if (bnewshareScreen)
                {
                    shareCamera = true;
                    AgoraShareController.shareOperaPause = Time.realtimeSinceStartup;
                    return;
                }
                DoDealStartShareCamera();
            }
        }

        /// <summary>
        /// 处理分享摄像头
        /// </summary>
        void DoDealStartShareCamera()
        {
            Debug.Log("开始分享摄像头Deal " + mStaticThings.I.mAvatarID);
            SetCameraSwitchShow(true);
            // The video config is set and video and the observer are enabled before the share is
            // announced; the avatar and type are recorded so OnStopShareCamera can tell that this
            // user owns a camera share.
            AgoraShareController.SetVideoConfig(maxWidthSize, maxHeightSize, VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_DISABLED, ORIENTATION_MODE.ORIENTATION_MODE_ADAPTIVE);
            AppStartConfig.I.mRtcEngine.EnableVideo();
            AppStartConfig.I.mRtcEngine.EnableVideoObserver();
            AgoraVoiceController.screenShareAvatar = mStaticThings.I.mAvatarID;
            AgoraVoiceController.screenShareType = (int)MainAllEventType.AgoraShareType.Camera;
            // No players are excluded, so the serialized string ends with an empty id list, as in
            // "1,<type>,".
            List<string> excludePlayers = new List<string>();
            AgoraShareParam param = new AgoraShareParam
            {
                bshare = true,
                type = (int)MainAllEventType.AgoraShareType.Camera,
                excludePlayerIds = excludePlayers,
            };
            MessageDispatcher.SendMessageData("BroadcastAgoraVideoShare", AgoraShareParam.ParseToString(param));
        }
        /// <summary>
        /// 结束分享摄像头
        /// </summary>
        /// <param name="msg"></param>
        void OnStopShareCamera(IMessage msg)
        {
            // Acts only when this user is the recorded camera sharer, so a stop for a screen share
            // or for another user's share is ignored.
            if (AppStartConfig.I.mRtcEngine != null && AgoraVoiceController.screenShareAvatar == mStaticThings.I.mAvatarID && AgoraVoiceController.screenShareType == (int)MainAllEventType.AgoraShareType.Camera)
            {
                Debug.Log("结束分享摄像头 " + mStaticThings.I.mAvatarID);
                SetCameraSwitchShow(false);
                shareCamera = false;
                AgoraVoiceController.screenShareAvatar = "";
                AppStartConfig.I.mRtcEngine.DisableVideo();
                AppStartConfig.I.mRtcEngine.DisableVideoObserver();
                // Data must be a bool; true also broadcasts the stop to others, while false only
                // tears the share down locally.
                bool bwssend = (bool)msg.Data;
                if (bwssend)
                {
                    AgoraShareParam param = new AgoraShareParam
                    {
                        bshare = false,
                        type = (int)MainAllEventType.AgoraShareType.Camera,
                        excludePlayerIds = null
                    };
                    MessageDispatcher.SendMessageData("BroadcastAgoraVideoShare", AgoraShareParam.ParseToString(param));
                }
            }
        }
        void OnJoinVoiceChannelSuccess(IMessage msg)
        {
            // Data must be the avatar id string; only this user's join completes a pending camera
            // share.
            if ((string)msg.Data == mStaticThings.I.mAvatarID && shareCamera)
            {
                Debug.Log("Share Camera OnJoinVoiceChannelSuccess " + mStaticThings.I.mAvatarID);
                AgoraShareController.shareOperaPause = 0;
                shareCamera = false;
                DoDealStartShareCamera();
            }
        }

        /// <summary>
        /// 设置相机切换按钮显示
        /// </summary>
        /// <param name="bshow"></param>
        void SetCameraSwitchShow(bool bshow)
        {
            // Visible only when requested and the platform is Android or iPhone; on other
            // platforms the button stays hidden.
            btSwitchCamera.gameObject.SetActive(bshow && (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer));
        }
        /// <summary>
        /// 切换摄像头
        /// </summary>
        void SwitchCamera()
        {
            if (AppStartConfig.I.mRtcEngine != null)
            {
                // A nonzero return code is logged as an error, and nothing else changes.
                int ret = AppStartConfig.I.mRtcEngine.SwitchCamera();
                if (ret != 0)
                {
                    Debug.LogError("切换摄像头失败 ret = " + ret);
                }
            }
        }
    }
}
