/*
 * Tracks who is sharing a screen or camera in the current room and keeps every client in step
 * through change-object messages on the dispatcher. A local share request is wrapped and sent out;
 * incoming messages either set the current sharer (held in AgoraVoiceController's static fields),
 * save the share record and start the whiteboard display, or set the pause marker. The static
 * shareOperaPause acts as a gate: while it is nonzero, leave and pause events do not end the local
 * share, so a deliberate channel rejoin is not taken for the user leaving. After a voice rejoin,
 * the saved record for the room is requested and replayed from the pushed data, unless the sharer
 * has gone.
 */
using System;
using System.Collections.Generic;
using agora_gaming_rtc;
using com.ootii.Messages;
using HotFix_Project;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class AgoraShareController : HFGenerateBase
    {
        /// <summary>
        /// Message keys shared with the other controllers; senders and listeners must use the same
        /// strings.
        /// </summary>
        public const string BroadcastAgoraVideoShare = "BroadcastAgoraVideoShare";
        public const string StopSelfAllShare = "Agora_StopSelfAllShare";
        public const string StopSelfShareByOutSide = "StopSelfShareByOutSide";
        public const string SynchroScreenShare = "SynchroScreenShare";

        public const string SynchroShareOperaPause = "SynchroShareOperaPause"; //大厅有人分享屏幕，需要关闭切换上下房间操作

        /// <summary>
        /// Zero means no pause; otherwise it holds the Time.realtimeSinceStartup value from when
        /// the pause was set, either here on a remote pause message or by the game-screen
        /// controller before it leaves the channel.
        /// </summary>
        public static float shareOperaPause = 0;

        public override void Init()
        {
            base.Init();
        }

        public override void Start()
        {
            base.Start();
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // Each listener added here has a matching RemoveListener in OnDisable; keep the pairs
            // identical so a disabled controller stops handling messages.
            MessageDispatcher.AddListener(StopSelfAllShare, OnStopSelfAllShare);
            MessageDispatcher.AddListener(BroadcastAgoraVideoShare, BroadcastScreenShare);
            MessageDispatcher.AddListener(WsMessageType.VISPLAYER_C_CHANGEOBJ_INFO.ToString(), RecieveCChangeObj);
            MessageDispatcher.AddListener(WsMessageType.V_PushData_20004.ToString(), RecieveGetData);
            //用户离开房间
            MessageDispatcher.AddListener(VrDispMessageType.UserLeaveChannel.ToString(), OnUserLeaveChannel);
            //其他人因为Enet原因退出房间
            MessageDispatcher.AddListener("AgoraUserJoinChannel", AgoraUserJoinChannel);
            //其他人因为Enet原因退出房间
            MessageDispatcher.AddListener("AgoraUserLeaveChannel", AgoraUserLeaveChannel);
            //本地用户因为Enet和Tcp原因使用share断网语音的情况下，断网重连语音
            MessageDispatcher.AddListener("JoinChannelSuccess", OnJoinVoiceChannelSuccess);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener(StopSelfAllShare, OnStopSelfAllShare);
            MessageDispatcher.RemoveListener(BroadcastAgoraVideoShare, BroadcastScreenShare);
            MessageDispatcher.RemoveListener(WsMessageType.VISPLAYER_C_CHANGEOBJ_INFO.ToString(), RecieveCChangeObj);
            MessageDispatcher.RemoveListener(WsMessageType.V_PushData_20004.ToString(), RecieveGetData);
            //用户离开房间
            MessageDispatcher.RemoveListener(VrDispMessageType.UserLeaveChannel.ToString(), OnUserLeaveChannel);
            //其他人因为Enet原因退出房间
            MessageDispatcher.RemoveListener("AgoraUserJoinChannel", AgoraUserJoinChannel);
            //其他人因为Enet原因退出房间
            MessageDispatcher.RemoveListener("AgoraUserLeaveChannel", AgoraUserLeaveChannel);
            //本地用户因为Enet和Tcp原因使用share断网语音的情况下，断网重连语音
            MessageDispatcher.RemoveListener("JoinChannelSuccess", OnJoinVoiceChannelSuccess);
        }

        /// <summary>
        /// Acts only when the local avatar is the sharer. CheckStopSelfAllShare must run before
        /// screenShareAvatar is reset, since it repeats that same sharer check; it clears the saved
        /// record and asks the camera and screen controllers to stop without broadcasting. The
        /// reset to "" and -1 then makes later checks see nobody sharing.
        /// </summary>
        public static void OnStopShareAction()
        {
            Debug.Log("OnStopShareAction AgoraVoiceController.screenShareAvatar = " + AgoraVoiceController.screenShareAvatar + " avatar = " + mStaticThings.I.mAvatarID + " nowroomid = " + mStaticThings.I.nowRoomGMEroomExID);
            if (AgoraVoiceController.screenShareAvatar == mStaticThings.I.mAvatarID)
            {
                CheckStopSelfAllShare(true, false);

                AgoraVoiceController.StopShareScreen();
                AgoraVoiceController.screenShareAvatar = "";
                AgoraVoiceController.screenShareType = -1;
            }
        }

        public override void OnApplicationQuit()
        {
            base.OnApplicationQuit();
            // Quitting ends a local share so the saved room record does not outlive the session.
            OnStopShareAction();
        }

        public override void OnApplicationPause(bool paused)
        {
            //移动端切后台的时候，快速跳转房间的时候会被认为暂停，防止暂停
            if (paused && shareOperaPause == 0)
            {
                // Resuming (paused false) does nothing; a share stopped here is not restarted.
                OnStopShareAction();
            }
        }

        private void OnUserLeaveChannel(IMessage msg)
        {
            //移动端切后台的时候，快速跳转房间会被认为暂时离开，防止用户离开
            if (shareOperaPause == 0)
            {
                OnStopShareAction();
            }
        }

        private void AgoraUserJoinChannel(IMessage msg)
        {
            var data = (string)msg.Data;
        }

        public static void AgoraUserLeaveChannel(IMessage msg)
        {
            var data = (string)msg.Data;
            DealAgoraUserLeaveChannel(data);
        }

        /// <summary>
        /// Cases: the local user leaving during a pause is ignored, since the rejoin is expected;
        /// the sharer leaving ends the full local share if it is us, or only the engine-side
        /// display if it is someone else; a non-sharer local user leaving just stops the display;
        /// any other user leaving is ignored.
        /// </summary>
        public static void DealAgoraUserLeaveChannel(string leaveuser)
        {
            //移动端切后台的时候，断开了语音，会使用自己refresh功能加入房间
            if (leaveuser == mStaticThings.I.mAvatarID && shareOperaPause > 0)
            {
                return;
            }
            if (leaveuser == AgoraVoiceController.screenShareAvatar)
            {
                Debug.Log("AgoraUserLeaveChannel 分享玩家离开 leaveuser = " + leaveuser);
                if (leaveuser == mStaticThings.I.mAvatarID)
                {
                    Debug.Log("AgoraUserLeaveChannel 分享玩家自己离开清理");
                    OnStopShareAction();
                }
                else
                {
                    AgoraVoiceController.StopShareScreen();
                }
            }
            else
            {
                if (leaveuser == mStaticThings.I.mAvatarID)
                {
                    Debug.Log("AgoraUserLeaveChannel 玩家自己离开 leaveuser = " + leaveuser);
                    AgoraVoiceController.StopShareScreen();
                }
            }
        }

        /// <summary>
        /// Asks the voice layer to switch into the current room ID; the game-screen controller
        /// calls this to rejoin after LeaveChannel.
        /// </summary>
        public static void ReconnectVoiceRoom()
        {
            MessageDispatcher.SendMessageData(VoiceDispMessageType.V_SWITCH_ROOM.ToString(), mStaticThings.I.nowRoomGMEroomExID);
        }

        /// <summary>
        /// No effect unless the local avatar is the sharer. savedata writes an empty value under
        /// lastGMERoomExId to clear the stored share; bbroadcast is passed on with both stop
        /// messages, and on phones it reaches StopShareScreen in the game-screen controller, where
        /// it decides whether a bshare=false notice is sent.
        /// </summary>
        public static void CheckStopSelfAllShare(bool savedata, bool bbroadcast = true)
        {
            if (AgoraVoiceController.screenShareAvatar == mStaticThings.I.mAvatarID)
            {
                Debug.Log("CheckStopSelfAllShare nowroomid = " + AgoraVoiceController.lastGMERoomExId);
                if (savedata)
                {
                    AgoraVoiceController.SaveScreenDataToServer(AgoraVoiceController.lastGMERoomExId, "", true);
                }

                MessageDispatcher.SendMessageData("Agora_StopShareCamera", bbroadcast);
                MessageDispatcher.SendMessageData("Agora_StopShareScreen", bbroadcast);
            }
        }

        //通知屏幕分享
        private void BroadcastScreenShare(IMessage msg)
        {
            var param = (string)msg.Data;
            WsCChangeInfo wsCChangeInfo = new WsCChangeInfo();
            wsCChangeInfo.a = AgoraShareController.SynchroScreenShare;
            wsCChangeInfo.b = param;
            wsCChangeInfo.c = mStaticThings.I.mAvatarID;
            wsCChangeInfo.d = mStaticThings.I.nowRoomGMEroomExID;
            MessageDispatcher.SendMessage(this, WsMessageType.VISWEB_C_CHANGEOBJ.ToString(), wsCChangeInfo);
        }

        /// <summary>
        /// Dispatches on the tag in a: share start or stop, or the share pause marker; other tags
        /// are ignored.
        /// </summary>
        private void RecieveCChangeObj(IMessage msg)
        {
            var data = msg.Data as WsCChangeInfo;
            if (data.a == AgoraShareController.SynchroScreenShare)
            {
                // Messages from other rooms are dropped.
                if (data.d == mStaticThings.I.nowRoomGMEroomExID)
                {
                    var param = AgoraShareParam.ParseToShareParam(data.b);
                    string value = "";
                    if (param.bshare)
                    {
                        Debug.Log("开始分享 player = " + data.c + " type =  " + param.type.ToString());
                        // Another user's start takes over: the local share is ended without a
                        // broadcast and StopSelfShareByOutSide is sent so listeners can react.
                        if (data.c != mStaticThings.I.mAvatarID)
                        {
                            //这里是拦截别人的分享
                            //先结束自己的分享
                            CheckStopSelfAllShare(false, false);
                            MessageDispatcher.SendMessage(StopSelfShareByOutSide);
                        }

                        AgoraVoiceController.screenShareType = param.type;
                        AgoraVoiceController.screenShareAvatar = data.c;
                        // Null interpolates as an empty string, so the record has seven comma
                        // fields, e.g. ",,vsvr,A,90,2,R" for avatar A, type 2, room R;
                        // RecieveGetData reads the sharer from index 3 and the room from index 6.
                        value = $"{null},{null},vsvr,{data.c},90,{param.type},{mStaticThings.I.nowRoomGMEroomExID}";
                    }
                    else
                    {
                        // A stop is accepted only from ourselves or the current sharer; value
                        // stays "" so the saved record is cleared and the display is reset with an
                        // empty string.
                        if (data.c != mStaticThings.I.mAvatarID && AgoraVoiceController.screenShareAvatar != data.c)
                        {
                            //不存在的情况
                            return;
                        }
                    }

                    // Only the sender writes the record, so it is saved once per change; this runs
                    // before the exclude check, so an excluded sender still saves.
                    if (data.c == mStaticThings.I.mAvatarID)
                    {
                        AgoraVoiceController.SaveScreenDataToServer(AgoraVoiceController.lastGMERoomExId, value);
                    }

                    // An excluded player skips the display, e.g. a game-screen sharer who lists
                    // itself so it does not show its own stream.
                    if (param.excludePlayerIds != null)
                    {
                        if (param.excludePlayerIds.Contains(mStaticThings.I.mAvatarID))
                        {
                            return;
                        }
                    }

                    IniWhiteScreen(value);
                }
            }
            else if (data.a == AgoraShareController.SynchroShareOperaPause)
            {
                //防止自己的发送的暂停信息，被自己获取到，自己就不走生成端
                if (data.c != mStaticThings.I.mAvatarID)
                {
                    // d is "1" to start or "0" to end the pause; int.Parse throws on anything
                    // non-numeric. The stored time is the receiver's own clock, not the sender's
                    // value in b.
                    if (int.Parse(data.d) > 0)
                    {
                        Debug.Log("分享操作被暂停 user = " + data.c);
                        shareOperaPause = Time.realtimeSinceStartup;
                    }
                    else
                    {
                        shareOperaPause = 0;
                    }
                }
            }
        }

        private void IniWhiteScreen(string data)
        {
            MessageDispatcher.SendMessageData("InitWhightBoad", data);
        }

        /// <summary>
        /// Only our own join counts, and only outside a pause; the request key matches the one
        /// RecieveGetData looks for in pushed data.
        /// </summary>
        private void OnJoinVoiceChannelSuccess(IMessage msg)
        {
            var data = (string)msg.Data;
            //重新连接语音成功之后需要请求服务器数据，继续播放屏幕分享
            if (data == mStaticThings.I.mAvatarID)
            {
                if (shareOperaPause == 0)
                {
                    string whiteroomkey = "vr_screenshare_" + mStaticThings.I.nowRoomGMEroomExID;
                    VRSaveRoomData savedata = new VRSaveRoomData();
                    savedata.key = whiteroomkey;
                    Debug.Log("OnJoinVoiceChannelSuccess Req server data key = " + whiteroomkey);
                    MessageDispatcher.SendMessageData(WsMessageType.VIS_GETCOMMONDATA.ToString(), savedata);
                }
            }
        }

        private void RecieveGetData(IMessage msg)
        {
            // Acted on only when the dictionary holds exactly one entry and it is this room's
            // share key.
            var param = msg.Data as Dictionary<string, string>;
            var whiteroomkey = "vr_screenshare_" + mStaticThings.I.nowRoomGMEroomExID;
            if (param.ContainsKey(whiteroomkey) && param.Count == 1)
            {
                // 6个参数 (还有个平台参数一个在开头)
                var value = param[whiteroomkey];
                Debug.Log("ShareScreen RecieveGetData key = " + whiteroomkey + " value = " + value);
                var itemstr = value.Split(',');
                // At least five fields are needed to read the sharer at index 3.
                if (itemstr.Length >= 5)
                {
                    var username = itemstr[3];
                    //自己离开了太久，结束自己的分享，不需要播放了
                    if (username == mStaticThings.I.mAvatarID && AgoraVoiceController.screenShareAvatar == "")
                    {
                        Debug.Log("ShareScreen RecieveGetData 自己已经离开太久，分享结束");
                        return;
                    }
                    //房间不一致 且 是分享者已经离开 就结束分享
                    if (itemstr.Length >= 7)
                    {
                        if (itemstr[6] == mStaticThings.I.nowRoomGMEroomExID)
                        {
                            if (!mStaticThings.AllActiveAvatarList.Contains(username))
                            {
                                Debug.Log("当前分享屏幕玩家已经离开 user = " + username);
                                AgoraVoiceController.SaveScreenDataToServer(AgoraVoiceController.lastGMERoomExId, "", false);
                                return;
                            }
                        }
                    }

                    IniWhiteScreen(value);
                }
            }
        }

        #region 视频质量接口

        /**
         * 设置视频质量
         */
        public static void SetVideoConfig(int width, int height, VIDEO_MIRROR_MODE_TYPE mirrormode,
            ORIENTATION_MODE orientation = ORIENTATION_MODE.ORIENTATION_MODE_ADAPTIVE)
        {
            var dimension = new VideoDimensions();
            dimension.width = width;
            dimension.height = height;
            var config = new VideoEncoderConfiguration();
            config.degradationPreference = DEGRADATION_PREFERENCE.MAINTAIN_BALANCED;
            config.dimensions = dimension;
            config.frameRate = FRAME_RATE.FRAME_RATE_FPS_30;
            config.orientationMode = orientation;
            config.mirrorMode = mirrormode;
            config.minFrameRate = 15;
            config.minBitrate = 200;
            AppStartConfig.I.mRtcEngine.SetVideoEncoderConfiguration(config);
        }

        #endregion

        /// <summary>
        /// Tells other clients to hold (bstart true, d "1") or release ("0") the pause; the sender
        /// ignores its own message.
        /// </summary>
        public static void BroadcastShareOperaPause(bool bstart)
        {
            var coreChangeInfo = new WsCChangeInfo();
            coreChangeInfo.a = AgoraShareController.SynchroShareOperaPause;
            coreChangeInfo.b = Time.realtimeSinceStartup.ToString(); //时间依据
            coreChangeInfo.c = mStaticThings.I.mAvatarID;
            coreChangeInfo.d = (bstart ? 1 : 0).ToString();
            MessageDispatcher.SendMessage(null, WsMessageType.VISWEB_C_CHANGEOBJ.ToString(), coreChangeInfo);
        }

        /// <summary>
        /// Message data must be a bool; it chooses whether the stop is broadcast, and the saved
        /// record is always cleared.
        /// </summary>
        private void OnStopSelfAllShare(IMessage msg)
        {
            var data = (bool) msg.Data;
            CheckStopSelfAllShare(true, data);
        }
    }
}
