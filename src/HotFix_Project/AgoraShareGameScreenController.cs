/*
 * Captures the rendered game screen each frame and pushes it to the RTC engine as an external RGBA
 * video source, switched by start and stop messages. Starting leaves the channel, moves the engine
 * to external video, enables video and asks to rejoin; the share parameters are held until our own
 * join success, then broadcast and cleared, so others hear of the share only once the channel is
 * live. On phones the generic screen-share start and stop messages are routed here.
 * shareOperaPause is set before each leave and reset on every join success, so
 * AgoraShareController ignores the short leave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.ootii.Messages;
using UMP;
using UnityEngine;
using UnityEngine.UI;
using agora_gaming_rtc;
using UnityEngine.Networking;

namespace HotFix_Project
{
    public class AgoraShareGameScreenController : HFGenerateBase
    {
        /// <summary>
        /// While true, Update starts one capture coroutine each frame.
        /// </summary>
        private bool bRecordingVideo = false;
        /// <summary>
        /// Created in Start at 1920x1080 and resized to the screen on the first capture that
        /// differs.
        /// </summary>
        private Texture2D videoTexture;

        public const string StartShareGameScreen = "Agora_StartShareGameScreen";
        public const string StopShareGameScreen = "Agora_StopShareGameScreen";

        //屏幕分辨率
        private int maxWidthSize = 1920;
        private int maxHeightSize = 1080;
        /// <summary>
        /// Holds only the most recently started capture coroutine, so stopping it cancels just that
        /// one.
        /// </summary>
        private Coroutine delayCreatePiture = null;
        /// <summary>
        /// Share parameters waiting for the rejoin; null when nothing is pending.
        /// </summary>
        private AgoraShareParam agoraShareParam = null;

        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();

            videoTexture = new Texture2D(maxWidthSize, maxHeightSize, TextureFormat.RGBA32, false);
        }

        public override void OnEnable()
        {
            base.OnEnable();
            MessageDispatcher.AddListener(StartShareGameScreen, StartShareScreen);
            MessageDispatcher.AddListener(StopShareGameScreen, StopShareScreen);
            MessageDispatcher.AddListener("Agora_StartShareScreen", CheckPhoneStartShareScreen);
            MessageDispatcher.AddListener("Agora_StopShareScreen", CheckPhoneStopShareScreen);
            MessageDispatcher.AddListener("JoinChannelSuccess", OnJoinVoiceChannelSuccess);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener(StartShareGameScreen, StartShareScreen);
            MessageDispatcher.RemoveListener(StopShareGameScreen, StopShareScreen);
            MessageDispatcher.RemoveListener("Agora_StartShareScreen", CheckPhoneStartShareScreen);
            MessageDispatcher.RemoveListener("Agora_StopShareScreen", CheckPhoneStopShareScreen);
            MessageDispatcher.RemoveListener("JoinChannelSuccess", OnJoinVoiceChannelSuccess);
        }

        public override void Update()
        {
            base.Update();

            if (bRecordingVideo)
            {
                // A new coroutine is started every frame and the reference is overwritten.
                delayCreatePiture = BaseMono.StartCoroutine(shareScreen());
            }
        }

        public bool CheckPlateformIsPhone()
        {
            return mStaticThings.I.ismobile;
        }

        /// <summary>
        /// Waits for end of frame so ReadPixels reads a fully rendered screen. On a size change the
        /// texture is resized and the encoder capped, e.g. a 2560x1440 screen gives a 2560x1440
        /// texture but a 1920x1080 encoder. The RGBA32 buffer holds width*height*4 bytes.
        /// </summary>
        IEnumerator shareScreen()
        {
            yield return new UnityEngine.WaitForEndOfFrame();

            int width = Screen.width;
            int height = Screen.height;
            Rect rect = new Rect(0, 0, width, height);
            if (videoTexture.width != width || videoTexture.height != height)
            {
                videoTexture.Resize(width, height);

                int setwidth = Math.Min(width, maxWidthSize);
                int setheight = Math.Min(height, maxHeightSize);
                AgoraShareController.SetVideoConfig(setwidth, setheight, VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_ENABLED);
            }

            videoTexture.ReadPixels(rect, 0, 0);

            videoTexture.Apply(false);
            byte[] data = videoTexture.GetRawTextureData();

            // With no engine the frame is captured but discarded.
            if (AppStartConfig.I.mRtcEngine != null)
            {
                //推送自定制采集的视频流
                var externalFrame = new ExternalVideoFrame();
                //缓冲区类型
                externalFrame.type = ExternalVideoFrame.VIDEO_BUFFER_TYPE.VIDEO_BUFFER_RAW_DATA;
                //像素格式
                externalFrame.format = ExternalVideoFrame.VIDEO_PIXEL_FORMAT.VIDEO_PIXEL_RGBA;
                externalFrame.buffer = data;
                //行间距（BYTE 类型的缓冲区）
                externalFrame.stride = width;
                //传入缓冲区的高度
                externalFrame.height = height;
                externalFrame.cropLeft = 0; //防止黑边裁剪（default to 0）
                externalFrame.cropTop = 0; //防止黑边裁剪（default to 0）
                externalFrame.cropRight = 0; //防止黑边裁剪（default to 0）
                externalFrame.cropBottom = 0; //防止黑边裁剪（default to 0）
                externalFrame.rotation = 180; //视频旋转（支持180、90、0）
                //生成当前帧的时间戳，单位为毫秒（optional）
                externalFrame.timestamp = DateTime.Now.Ticks / 10000;
                AppStartConfig.I.mRtcEngine.PushVideoFrame(externalFrame);
            }
        }

        private void CheckPhoneStartShareScreen(IMessage msg)
        {
            // Non-phone platforms ignore the generic message.
            if (CheckPlateformIsPhone())
            {
                MessageDispatcher.SendMessage(StartShareGameScreen);
            }
        }

        private void CheckPhoneStopShareScreen(IMessage msg)
        {
            if (CheckPlateformIsPhone())
            {
                // The bool is forwarded unchanged, since StopShareScreen casts msg.Data to bool.
                MessageDispatcher.SendMessageData(StopShareGameScreen, msg.Data);
            }
        }

        void StartShareScreen(IMessage msg)
        {
            // No game-screen share is started in the Next2Private publish state.
            if (VRPublishSettingController.I.publishNetworkState == NetworkState.Next2Private)
            {
                return;
            }
            if (AppStartConfig.I.mRtcEngine != null)
            {
                // Any earlier local share is ended first, without a broadcast.
                MessageDispatcher.SendMessageData(AgoraShareController.StopSelfAllShare, false);

                Debug.Log("开始分享游戏画面 " + mStaticThings.I.mAvatarID);

                AgoraVoiceController.ShowShareScreen(false);

                // The pause is set before LeaveChannel so the leave events are not taken for the
                // user leaving.
                AgoraShareController.shareOperaPause = Time.realtimeSinceStartup;
                AppStartConfig.I.mRtcEngine.LeaveChannel();

                int nret = AppStartConfig.I.mRtcEngine.SetExternalVideoSource(true, false);
                AgoraShareController.SetVideoConfig(maxWidthSize, maxHeightSize, VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_ENABLED);
                AppStartConfig.I.mRtcEngine.EnableVideoObserver();
                AppStartConfig.I.mRtcEngine.EnableVideo();
                // The rejoin is requested before nret is checked, so it goes ahead even when the
                // external source fails; the pause is then cleared by the join success.
                AgoraShareController.ReconnectVoiceRoom();

                if (nret != 0)
                {
                    Debug.LogError("Error 启动外部视频源失败 ret = " + nret);
                    AppStartConfig.I.mRtcEngine.DisableVideo();
                    AppStartConfig.I.mRtcEngine.DisableVideoObserver();
                    return;
                }

                bRecordingVideo = true;
                AgoraVoiceController.screenShareAvatar = mStaticThings.I.mAvatarID;
                AgoraVoiceController.screenShareType = (int)AgoraShareType.Game;
                var excludePlayers = new List<string>();
                excludePlayers.Add(mStaticThings.I.mAvatarID);
                // Excluding ourselves keeps the sharer from showing its own stream; the broadcast
                // is deferred to OnJoinVoiceChannelSuccess.
                agoraShareParam = new AgoraShareParam() { bshare = true, type = (int)AgoraShareType.Game, excludePlayerIds = excludePlayers };
            }
        }

        void StopShareScreen(IMessage msg)
        {
            // Runs only when the local avatar holds a game-type share. msg.Data must be a bool
            // that decides whether the stop is broadcast.
            if (AppStartConfig.I.mRtcEngine != null && (AgoraVoiceController.screenShareAvatar == mStaticThings.I.mAvatarID && AgoraVoiceController.screenShareType == (int)AgoraShareType.Game))
            {
                Debug.Log("结束分享游戏画面 " + mStaticThings.I.mAvatarID);

                if (delayCreatePiture != null)
                {
                    BaseMono.StopCoroutine(delayCreatePiture);
                }
                delayCreatePiture = null;
                agoraShareParam = null;

                if ((bool)msg.Data)
                {
                    var excludePlayers = new List<string>();
                    excludePlayers.Add(mStaticThings.I.mAvatarID);
                    var param = new AgoraShareParam() { bshare = false, type = (int)AgoraShareType.Game, excludePlayerIds = excludePlayers };
                    MessageDispatcher.SendMessageData(AgoraShareController.BroadcastAgoraVideoShare, AgoraShareParam.ParseToString(param));
                }

                AgoraVoiceController.screenShareAvatar = "";
                bRecordingVideo = false;

                // As when starting, the pause covers the leave and rejoin.
                AgoraShareController.shareOperaPause = Time.realtimeSinceStartup;
                AppStartConfig.I.mRtcEngine.LeaveChannel();

                // A failure to restore the engine's own video source is only logged; rejoin and
                // disabling video still go ahead.
                int ret = AppStartConfig.I.mRtcEngine.SetExternalVideoSource(false, false);
                if (ret != 0)
                {
                    Debug.LogError("Error 关闭外部视频源失败 ret = " + ret);
                }
                AgoraShareController.ReconnectVoiceRoom();

                AppStartConfig.I.mRtcEngine.DisableVideo();
                AppStartConfig.I.mRtcEngine.DisableVideoObserver();
            }
        }
        /// <summary>
        /// On our own rejoin, a pending start is broadcast once and cleared. The pause is reset on
        /// every join success, whoever joined.
        /// </summary>
        private void OnJoinVoiceChannelSuccess(IMessage msg)
        {
            var data = (string)msg.Data;
            //重新连接语音成功之后需要请求服务器数据，继续播放屏幕分享
            if (data == mStaticThings.I.mAvatarID&&agoraShareParam!=null)
            {
                MessageDispatcher.SendMessageData(AgoraShareController.BroadcastAgoraVideoShare, AgoraShareParam.ParseToString(agoraShareParam));
                agoraShareParam = null;
            }
            AgoraShareController.shareOperaPause = 0;
        }
    }
}
