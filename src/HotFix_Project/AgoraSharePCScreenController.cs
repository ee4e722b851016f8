/*
 * Drives sharing of a PC window through Agora. Start sets delegates on the
 * AgoraScreenShareControllerForPC singleton, and that controller calls them to check whether a
 * window may be shared, to begin a share and to report the start result. While the component is
 * enabled, MessageDispatcher messages can start sharing a default screen or stop the current
 * share. A successful start records this avatar as the sharer, with the Screen type, in static
 * AgoraVoiceController fields; stopping clears the avatar, and those fields also gate the audio
 * device handling. System audio goes out with the window through loopback recording, which is
 * switched back on after a delay when the recording device changes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using agora_gaming_rtc;
using UnityEngine.EventSystems;

namespace HotFix_Project
{
    /// <summary>
    /// 分享PC窗口
    /// </summary>
    public class AgoraSharePCScreenController : HFGenerateBase
    {
        /// <summary>
        /// Created on first use by GetAudioRecordDeviceMgr and released in OnDestroy; both the
        /// loopback code and the device-change code use it.
        /// </summary>
        private AudioRecordingDeviceManager audioRecordingDeviceMgr;
        /// <summary>
        /// Handle of the pending delayed loopback re-enable, or null when none is pending, which
        /// lets StopEnableRecordingCoroutine know whether there is anything to cancel.
        /// </summary>
        private Coroutine delayEnableRecording;

        /// <summary>
        /// Name of the message that shares a default screen; whoever sends it must pass an int
        /// screen index as the message data.
        /// </summary>
        public const string ShareDefaultScreen = "Agora_ShareDefaultScreen";

        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();
            // Capture settings for the PC share: 25 frames per second and a bitrate of 4000.
            AgoraScreenShareControllerForPC.Instance.FrameRate = 25;
            AgoraScreenShareControllerForPC.Instance.BitRate = 4000;
            // The share controller reaches this class only through these three delegates, so they
            // have to be set before any share is started.
            AgoraScreenShareControllerForPC.Instance.onStartShareScreen = OnStartSharePCScreen;
            AgoraScreenShareControllerForPC.Instance.StartShareScreenSuccess = StartShareScreenSuccess;
            AgoraScreenShareControllerForPC.Instance.checkWindowCanShare = CheckWindowCanShare;
            // ExtralDatas[0] is taken as the screen chooser panel and ExtralDatas[1] as the object
            // holding the return button, so once the array is non-empty both entries are read.
            if (BaseMono.ExtralDatas.Length > 0)
            {
                Transform chooseScreenPanel = BaseMono.ExtralDatas[0].Target;
                Button returnButton = BaseMono.ExtralDatas[1].Target.GetComponent<Button>();
                if (returnButton != null)
                {
                    // The return button hides the chooser and asks for this user's own share to be
                    // stopped by sending a message.
                    returnButton.onClick.AddListener(() =>
                    {
                        if (chooseScreenPanel != null)
                        {
                            chooseScreenPanel.gameObject.SetActive(false);
                        }
                        //关闭分享
                        MessageDispatcher.SendMessage("StopSelfShareByOutSide", 0f);
                        //显示麦克风开关状态
                        MessageDispatcher.SendMessageData("ShowMicRoot", true, 0f);
                    });
                }
            }
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Creates the manager only while an engine exists and no manager is held yet, and
        /// subscribes the two device events in the same step, so each created manager is subscribed
        /// exactly once; while the engine is null it returns the current field, which may be null.
        /// </summary>
        public AudioRecordingDeviceManager GetAudioRecordDeviceMgr()
        {
            if (AppStartConfig.I.mRtcEngine != null && audioRecordingDeviceMgr == null)
            {
                audioRecordingDeviceMgr = (AudioRecordingDeviceManager)AppStartConfig.I.mRtcEngine.GetAudioRecordingDeviceManager();
                audioRecordingDeviceMgr.CreateAAudioRecordingDeviceManager();
                AppStartConfig.I.mRtcEngine.OnAudioDeviceTestVolumeIndication += OnAudioDeviceTestVolumeIndication;
                AppStartConfig.I.mRtcEngine.OnAudioDeviceStateChanged += OnAudioDeviceStateChanged;
            }
            return audioRecordingDeviceMgr;
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // These listeners exist only while the component is enabled and are removed again in
            // OnDisable.
            MessageDispatcher.AddListener("Agora_StopShareScreen", OnStopShareScreen);
            MessageDispatcher.AddListener(ShareDefaultScreen, OnShareDefaultScreen);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener("Agora_StopShareScreen", OnStopShareScreen);
            MessageDispatcher.RemoveListener(ShareDefaultScreen, OnShareDefaultScreen);
        }

        void OnShareDefaultScreen(IMessage msg)
        {
            // The message data must be a boxed int, otherwise the cast throws; the index is handed
            // to the share controller before the generic start request goes out.
            int index = (int)msg.Data;
            AgoraScreenShareControllerForPC.Instance.DefaultShareScreenIndex = index;
            MessageDispatcher.SendMessage("Agora_StartShareScreen", 0f);
        }

        /// <summary>
        /// Returns false and does nothing when the publish network state is None. Otherwise it
        /// first stops every share this user has running and any active screen capture. A window
        /// whose title equals this app's product name is routed to the game-screen share and gives
        /// true. Any other window gets a video config at the share controller's width and height
        /// and video enabled, then gives false.
        /// </summary>
        public bool OnStartSharePCScreen(string title)
        {
            if (VRPublishSettingController.I.publishNetworkState == NetworkState.None)
                return false;
            AgoraShareController.shareOperaPause = 0f;
            MessageDispatcher.SendMessageData("Agora_StopSelfAllShare", false, 0f);
            //显示麦克风开关状态
            MessageDispatcher.SendMessageData("ShowMicRoot", true, 0f);

            AppStartConfig.I.mRtcEngine.StopScreenCapture();
            Debug.Log("OnStartSharePCScreen title = " + title);
            if (title == Application.productName)
            {
                MessageDispatcher.SendMessage("Agora_StartShareGameScreen", 0f);
                return true;
            }
            AgoraShareController.SetVideoConfig(AgoraScreenShareControllerForPC.Instance.ShareScreenWidth, AgoraScreenShareControllerForPC.Instance.ShareScreenHeight, VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_DISABLED, ORIENTATION_MODE.ORIENTATION_MODE_ADAPTIVE);
            AppStartConfig.I.mRtcEngine.EnableVideo();
            AppStartConfig.I.mRtcEngine.EnableVideoObserver();
            Debug.Log("开始分享PC窗口 " + mStaticThings.I.mAvatarID);
            return false;
        }


        /// <summary>
        /// Expects "flag,id". It gives true only when there are at least two comma parts and the
        /// first parses to 1: "1,abc" gives true, while "0,abc" and "1" give false. A non-numeric
        /// first part makes int.Parse throw.
        /// </summary>
        public bool CheckWindowCanShare(string param)
        {
            if (VRPublishSettingController.I.publishNetworkState == NetworkState.None)
                return false;
            string[] strList = param.Split(',');
            if (strList.Length >= 2)
            {
                int isBlackList = int.Parse(strList[0]);
                string id = strList[1];
                if (isBlackList == 1)
                {
                    return true;
                }
            }
            return false;
        }

        public void StartShareScreenSuccess(int code)
        {
            if (VRPublishSettingController.I.publishNetworkState == NetworkState.None)
                return;
            if (AppStartConfig.I.mRtcEngine != null)
            {
                // Only code 0 takes the success path; any other code undoes the video enable made
                // in OnStartSharePCScreen.
                if (code == 0)
                {
                    AppStartConfig.I.mRtcEngine.SetScreenCaptureContentHint(VideoContentHint.ContentHintMotion);
                    EnableLoopbackRecording(true);
                    AgoraVoiceController.screenShareAvatar = mStaticThings.I.mAvatarID;
                    AgoraVoiceController.screenShareType = (int)AgoraShareType.Screen;
                    // Broadcast payload "1,0," with three comma fields; the stop path sends "0,0,"
                    // so that receivers can tell a start from a stop by the first field.
                    string broadCastString = string.Format("{0},{1},{2}", 1, 0, "");
                    MessageDispatcher.SendMessageData("BroadcastAgoraVideoShare", broadCastString, 0f);
                }
                else
                {
                    AppStartConfig.I.mRtcEngine.DisableVideo();
                    AppStartConfig.I.mRtcEngine.DisableVideoObserver();
                }
            }
        }

        void OnStopShareScreen(IMessage msg)
        {
            // Acts only on a PC platform, with an engine, and when this avatar is the recorded
            // sharer; shares owned by other users are left alone.
            if (!IsApplicationRunInPC() || AppStartConfig.I.mRtcEngine == null)
                return;
            if (AppStartConfig.I.mRtcEngine != null && (AgoraVoiceController.screenShareAvatar == mStaticThings.I.mAvatarID))
            {
                // -1 clears the default screen choice so the next share does not reuse it.
                AgoraScreenShareControllerForPC.Instance.DefaultShareScreenIndex = -1;
                if (AgoraVoiceController.screenShareType == (int)AgoraShareType.Screen)
                {
                    Debug.Log("结束分享PC窗口 " + mStaticThings.I.mAvatarID);
                    AgoraVoiceController.screenShareAvatar = "";
                    AppStartConfig.I.mRtcEngine.DisableVideo();
                    AppStartConfig.I.mRtcEngine.DisableVideoObserver();
                    AppStartConfig.I.mRtcEngine.StopScreenCapture();
                    EnableLoopbackRecording(false);
                    //发送广播 广播的时候还不知道下一个用什么类型来分享
                    if ((bool)msg.Data)
                    {
                        string broadCastString = string.Format("{0},{1},{2}", 0, 0, "");
                        MessageDispatcher.SendMessageData("BroadcastAgoraVideoShare", broadCastString, 0f);
                    }
                }
                else if (AgoraVoiceController.screenShareType == (int)AgoraShareType.Game)
                {
                    MessageDispatcher.SendMessageData("Agora_StopShareGameScreen", msg.Data, 0f);
                }
            }
        }

        /// <summary>
        /// True only while this user owns the current share and that share is a window share; used
        /// to gate the device-change handling.
        /// </summary>
        public static bool IsPCWindowShare()
        {
            return (AgoraVoiceController.screenShareType == (int)AgoraShareType.Screen && AgoraVoiceController.screenShareAvatar == mStaticThings.I.mAvatarID);
        }

        public static bool IsApplicationRunInPC()
        {
            return Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor;
        }

        /// <summary>
        /// Any pending delayed call is cancelled first, so the latest request wins. On Windows it
        /// follows the system recording device, reads the current device details for the log, and
        /// enables loopback with the current device's name. On macOS it passes a fixed device name.
        /// Other platforms do nothing.
        /// </summary>
        public bool EnableLoopbackRecording(bool benable)
        {
            AudioRecordingDeviceManager deviceManager = GetAudioRecordDeviceMgr();
            StopEnableRecordingCoroutine();
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                deviceManager.FollowSystemRecordingDevice(benable);
                System.String deviceName = "";
                System.String deviceId = "";
                int value = deviceManager.GetCurrentRecordingDeviceInfo(ref deviceName, ref deviceId);
                int deviceCount = deviceManager.GetAudioRecordingDeviceCount();
                int recordVolume = deviceManager.GetAudioRecordingDeviceVolume();
                bool mute = deviceManager.IsAudioRecordingDeviceMute();
                Debug.Log("EnableLoopbackRecording *** name = " + deviceName + " id = " + deviceId + " ret = " + value + " count " + deviceCount + " volume = " + recordVolume + " ismute = " + mute);
                int ret = AppStartConfig.I.mRtcEngine.EnableLoopbackRecording(benable, deviceName);
                Debug.Log("EnableLoopbackRecording recording = " + ret);
            }
            else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                AppStartConfig.I.mRtcEngine.EnableLoopbackRecording(benable, "Soundflower (2ch)");
            }
            return false;
        }

        private void OnAudioDeviceTestVolumeIndication(AudioDeviceTestVolumeType type, int volume)
        {
            Debug.Log("OnAudioDeviceTestVolumeIndication type = " + type + " volume = " + volume);
        }

        private void OnAudioDeviceStateChanged(string deviceId, int deviceType, int deviceState)
        {
            Debug.Log("OnAudioDeviceStateChanged deiveceid = " + deviceId + " deviceType = " + deviceType + " deviceSate = " + deviceState);
            // Reacts only to deviceType 1 while this user shares a window. State 0 schedules a
            // re-enable after 2 seconds and replaces any pending one; state 8 disables loopback at
            // once.
            if (IsPCWindowShare() && (deviceType == 1))
            {
                //录音设备改变
                if (deviceState == 0)
                {
                    StopEnableRecordingCoroutine();
                    delayEnableRecording = BaseMono.StartCoroutine(DelayEnableLoopbackRecording(2.0f, true));
                }
                else if (deviceState == 8)
                {
                    EnableLoopbackRecording(false);
                }
            }
        }

        IEnumerator DelayEnableLoopbackRecording(float ftime, bool benable)
        {
            yield return new WaitForSeconds(ftime);
            // The handle is cleared before the call, because EnableLoopbackRecording calls
            // StopEnableRecordingCoroutine, which would otherwise try to stop this coroutine while
            // it is still running.
            delayEnableRecording = null;
            EnableLoopbackRecording(benable);
        }

        void StopEnableRecordingCoroutine()
        {
            if (delayEnableRecording != null)
            {
                BaseMono.StopCoroutine(delayEnableRecording);
                delayEnableRecording = null;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // The pending re-enable is cancelled before the manager is released, so it cannot fire
            // afterwards.
            StopEnableRecordingCoroutine();
            // Goes through GetAudioRecordDeviceMgr, so when an engine exists but no manager was
            // made yet, one is created and subscribed here before it is released.
            AudioRecordingDeviceManager deviceManager = GetAudioRecordDeviceMgr();
            if (deviceManager != null)
            {
                deviceManager.ReleaseAAudioRecordingDeviceManager();
                audioRecordingDeviceMgr = null;
            }
            // Unsubscribes the handlers added in GetAudioRecordDeviceMgr; removing a handler that
            // was never added is harmless for C# events.
            if (AppStartConfig.I.mRtcEngine != null)
            {
                AppStartConfig.I.mRtcEngine.OnAudioDeviceTestVolumeIndication -= OnAudioDeviceTestVolumeIndication;
                AppStartConfig.I.mRtcEngine.OnAudioDeviceStateChanged -= OnAudioDeviceStateChanged;
            }
        }
    }
}
