/*
 * Runs a room's voice chat through the Agora RTC engine kept in AppStartConfig.I.mRtcEngine, and
 * shows a shared screen's video on AppStartConfig.I.ScreenWhiteBoad. ScriptStart registers message
 * listeners. The voice init listener creates or recreates the engine, wires its callbacks to the
 * static handlers here and joins the channel; the other listeners mute, change volumes, mix audio,
 * switch rooms or leave. Engine callbacks keep the static lists nowusers (remote users in the
 * channel) and nowVoiceUser (remote users whose audio is unmuted) in step. ScriptUpdate, called
 * each frame, subscribes or drops each user's audio by distance and places it in space. Most
 * handlers act only while mStaticThings.I.nowRoomVoiceType equals voicemod.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.ootii.Messages;
using UnityEngine;
using agora_gaming_rtc;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LitJson;
using MELTAVIA.Net;

namespace HotFix_Project
{
    /// <summary>
    /// All state is static, so there is one voice session per process, shared by every caller of
    /// these members.
    /// </summary>
    public class AgoraVoiceController:HFGenerateBase
    {
        /// <summary>
        /// Every voice listener compares mStaticThings.I.nowRoomVoiceType with this value and does
        /// nothing on a mismatch. The encoded-video listener rewrites it, which switches this whole
        /// controller on or off for the current room.
        /// </summary>
        public static string voicemod = "2";

        /// <summary>
        /// Set true only in onJoinChannelSuccess. It is cleared on leave, exit and
        /// VRPublicVoiceSucceed. ScriptUpdate and the resume branch of ScriptPause do nothing while
        /// it is false.
        /// </summary>
        static bool isvoiceconnect = false;
        /// <summary>
        /// The app ID the current engine was created with. The init listener compares it with the
        /// room's app ID to decide whether the engine must be destroyed and rebuilt.
        /// </summary>
        static string nowappid;
        /// <summary>
        /// User ID, as a decimal string, whose video fills the shared screen. It stays empty when
        /// no screen is shown. ScriptUpdate skips this user in the distance loop and instead
        /// positions its audio from the screen.
        /// </summary>
        public static string screenShareAvatar = "";
        /// <summary>
        /// Read from the sixth comma field of a non-room share parameter. StopShareScreen resets it
        /// to -1.
        /// </summary>
        public static int screenShareType = -1;
        /// <summary>
        /// Avatar named by the last room-level share (roomshare true in InitWhiteScreen).
        /// onUserJoined uses it to give a player's own share priority over the room share.
        /// </summary>
        public static string roomShareAvatar = "";
        /// <summary>
        /// Mirrors whether ScreenWhiteBoad is active. ScriptUpdate only feeds screen audio while it
        /// is true.
        /// </summary>
        static bool isscreenon = false;
        /// <summary>
        /// Hearing range of the shared screen in world units. It is parsed from the fifth share
        /// field and falls back to 50 when that field is not an integer.
        /// </summary>
        static int screenrange = 50;
        /// <summary>
        /// Remote user IDs reported by onUserJoined, without duplicates. Entries are removed in
        /// onUserOffline and the list is cleared on leave. The local user is not added here, which
        /// is why GetSaveDataUser appends it separately.
        /// </summary>
        static List<string> nowusers = new List<string>();
        /// <summary>
        /// Remote users whose audio stream is currently unmuted on the engine. Every add is paired
        /// with MuteRemoteAudioStream(false) and every remove with MuteRemoteAudioStream(true), so
        /// the list and the engine stay in step. It is capped at 50 by ScriptUpdate.
        /// </summary>
        static List<string> nowVoiceUser = new List<string>();

        /// <summary>
        /// Android permission names requested by CheckPermission. It is empty until the first voice
        /// init adds the record-audio permission, and that permission is added only once.
        /// </summary>
        static List<string> permissionList = new List<string>();
        /// <summary>
        /// SDK error codes that OnSDKError shows to the user. Other codes are only written to the
        /// debug log.
        /// </summary>
        static List<int> relinkerror = new List<int>();
        /// <summary>
        /// Channel name of the last join request. ReinitAgora and ScriptPause compare it with
        /// roomID plus exID to decide between a direct rejoin and JoinRoomByExid.
        /// </summary>
        static string nowVoiceroom = "";

        /// <summary>
        /// Not reassigned in this class, so the live-broadcasting branches that pick client roles
        /// only run if this initial value is changed.
        /// </summary>
        static CHANNEL_PROFILE nowchanelprofile = CHANNEL_PROFILE.CHANNEL_PROFILE_COMMUNICATION;
        /// <summary>
        /// Written together with mStaticThings.I.nowRoomGMEroomExID when the room-change listener
        /// switches channels.
        /// </summary>
        public static string lastGMERoomExId;
        /// <summary>
        /// Last route from OnaudioRouteChange. onJoinChannelSuccess reads it to move mobile audio
        /// off the earpiece.
        /// </summary>
        static AUDIO_ROUTE nowaudioroute;
        /// <summary>
        /// Message names sent through MessageDispatcher. JoinChannelSuccess carries the joined uid
        /// as a string.
        /// </summary>
        public const string JoinChannelSuccess = "JoinChannelSuccess";
        public const string AgoraUserLeaveChannel = "AgoraUserLeaveChannel";

        public const string AgoraUserJoinChannel = "AgoraUserJoinChannel";

        /// <summary>
        /// Must run before the voice features work, because it fills relinkerror and registers
        /// every listener. Each call adds another full set of listeners and another copy of each
        /// error code, so calling it twice doubles every handler.
        /// </summary>
        public static void ScriptStart()
        {
            relinkerror.Add(1033);
            relinkerror.Add(1108);
            relinkerror.Add(1109);
            relinkerror.Add(1111);
            relinkerror.Add(1112);
            relinkerror.Add(1156);
            relinkerror.Add(1160);
            relinkerror.Add(1005);
            relinkerror.Add(1008);
            // The cloud render platforms listed here always keep the voice mode at "2". On other
            // platforms the mode follows whether video encoding has started, so this controller is
            // active only when it is.
            MessageDispatcher.AddListener(CloudRenderMessageType.onVideoStartEncoded.ToString(), (IMessage msg) =>
            {
                bool encoded = (bool)msg.Data;
                if (VRPublishSettingController.I.cloudRender_Platform == CloudRenderPlatform.Aliyun ||
                    VRPublishSettingController.I.cloudRender_Platform == CloudRenderPlatform.Volcengine ||
                    VRPublishSettingController.I.cloudRender_Platform == CloudRenderPlatform.PlaneCloudRender)
                {
                    voicemod= "2";
                }
                else
                {
                    if (encoded)
                    {

                        voicemod = "2";

                    }
                    else
                    {
                        voicemod =  "x";

                    }

                }
            },true);
            // Voice init is the entry point of a session. It checks permissions, gets or rebuilds
            // the engine, configures audio, then joins config.roomid. The return for a "null" room
            // ID happens before the engine is touched.
            MessageDispatcher.AddListener(VRVoiceModelEventType.VRVoiceInitEvent.ToString(), (IMessage msg) =>
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    CheckPermission();
                }
                // The Android permission check above runs even when this controller is not the
                // active voice mode.
                if (mStaticThings.I.nowRoomVoiceType != voicemod)
                {
                    return;
                }
                VRVoiceInitConfig config = msg.Data as VRVoiceInitConfig;
                // The record-audio permission is added to permissionList on the first init only.
                // CheckPermission then asks for every listed permission again.
                if (Application.platform == RuntimePlatform.Android && !permissionList.Contains("android.permission.RECORD_AUDIO"))
                {
                    permissionList.Add("android.permission.RECORD_AUDIO");
                    CheckPermission();
                }
              
                if (config.roomid.StartsWith("null"))
                {
                    return;
                }

                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    // Callbacks are subscribed only when an engine is created, so repeated inits
                    // with the same app ID do not add duplicate handlers.
                    if (AppStartConfig.I.mRtcEngine == null)
                    {
                        AppStartConfig.I.mRtcEngine = IRtcEngine.GetEngine(mStaticThings.I.nowRoomGMEappID);
                        nowappid = mStaticThings.I.nowRoomGMEappID;
                        AppStartConfig.I.mRtcEngine.OnJoinChannelSuccess += onJoinChannelSuccess;
                        AppStartConfig.I.mRtcEngine.OnReJoinChannelSuccess += onJoinChannelSuccess;
                        AppStartConfig.I.mRtcEngine.OnUserJoined += onUserJoined;
                        AppStartConfig.I.mRtcEngine.OnUserOffline += onUserOffline;
                        AppStartConfig.I.mRtcEngine.OnAudioRouteChanged += OnaudioRouteChange;
                        AppStartConfig.I.mRtcEngine.OnLeaveChannel += OnLeaveChannel;
                        AppStartConfig.I.mRtcEngine.OnVolumeIndication += VolumeIndication;
                        AppStartConfig.I.mRtcEngine.OnError += OnSDKError;
                        AppStartConfig.I.mRtcEngine.OnTokenPrivilegeWillExpire += ChannelOnTokenPrivilegeWillExpireHandler;
                    }
                    else
                    {

                        // When the room uses another app ID, the handlers are removed before
                        // IRtcEngine.Destroy so nothing stays attached to the old engine. A fresh
                        // engine is then created and the same set of handlers is subscribed again.
                        if (nowappid != mStaticThings.I.nowRoomGMEappID)
                        {
                            AppStartConfig.I.mRtcEngine.OnJoinChannelSuccess -= onJoinChannelSuccess;
                            AppStartConfig.I.mRtcEngine.OnReJoinChannelSuccess -= onJoinChannelSuccess;
                            AppStartConfig.I.mRtcEngine.OnUserJoined -= onUserJoined;
                            AppStartConfig.I.mRtcEngine.OnUserOffline -= onUserOffline;
                            AppStartConfig.I.mRtcEngine.OnAudioRouteChanged -= OnaudioRouteChange;
                            AppStartConfig.I.mRtcEngine.OnLeaveChannel -= OnLeaveChannel;
                            AppStartConfig.I.mRtcEngine.OnVolumeIndication -= VolumeIndication;
                            AppStartConfig.I.mRtcEngine.OnError -= OnSDKError;
                            AppStartConfig.I.mRtcEngine.OnTokenPrivilegeWillExpire -= ChannelOnTokenPrivilegeWillExpireHandler;
                            IRtcEngine.Destroy();
                            AppStartConfig.I.mRtcEngine = null;
                            AppStartConfig.I.mRtcEngine = IRtcEngine.GetEngine(mStaticThings.I.nowRoomGMEappID);
                            nowappid = mStaticThings.I.nowRoomGMEappID;
                            AppStartConfig.I.mRtcEngine.OnJoinChannelSuccess += onJoinChannelSuccess;
                            AppStartConfig.I.mRtcEngine.OnReJoinChannelSuccess += onJoinChannelSuccess;
                            AppStartConfig.I.mRtcEngine.OnUserJoined += onUserJoined;
                            AppStartConfig.I.mRtcEngine.OnUserOffline += onUserOffline;
                            AppStartConfig.I.mRtcEngine.OnAudioRouteChanged += OnaudioRouteChange;
                            AppStartConfig.I.mRtcEngine.OnLeaveChannel += OnLeaveChannel;
                            AppStartConfig.I.mRtcEngine.OnVolumeIndication += VolumeIndication;
                            AppStartConfig.I.mRtcEngine.OnError += OnSDKError;
                            AppStartConfig.I.mRtcEngine.OnTokenPrivilegeWillExpire += ChannelOnTokenPrivilegeWillExpireHandler;
                        }

                    }
                    // Leaves any channel joined earlier before configuring and joining again.
                    // OnLeaveChannel then clears the user lists.
                    if (isvoiceconnect)
                    {
                        AppStartConfig.I.mRtcEngine.LeaveChannel();
                    }

                    // VR apps and scene prefixes "i", "w" and "m" get the game-streaming scenario;
                    // every other scene gets the chatroom scenario.
                    if (mStaticThings.I.isVRApp || mStaticThings.I.now_ScenePrefix == "i" ||
                        mStaticThings.I.now_ScenePrefix == "w" || mStaticThings.I.now_ScenePrefix == "m")
                    {
                        AppStartConfig.I.mRtcEngine.SetAudioProfile(AUDIO_PROFILE_TYPE.AUDIO_PROFILE_DEFAULT, AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_GAME_STREAMING);//接入组队，使用3 游戏，开启内置AEC，不调整音量
                    }
                    else
                    {
                        AppStartConfig.I.mRtcEngine.SetAudioProfile(AUDIO_PROFILE_TYPE.AUDIO_PROFILE_DEFAULT, AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_CHATROOM_ENTERTAINMENT);
                    }
                    AppStartConfig.I.mRtcEngine.SetChannelProfile(nowchanelprofile);
                    AppStartConfig.I.mRtcEngine.SetLogFilter(LOG_FILTER.OFF);


                    AppStartConfig.I.mRtcEngine.EnableLocalVideo(false);
                    // Volume reports come every 200 ms with smoothing 3 and no local voice
                    // detection. They feed VolumeIndication.
                    AppStartConfig.I.mRtcEngine.EnableAudioVolumeIndication(200, 3, false);
                    AppStartConfig.I.mRtcEngine.EnableSoundPositionIndication(true);

                    // On mobile the output is forced to the speakerphone, and it is also set as
                    // the default route so later joins start there.
                    if (!AppStartConfig.I.mRtcEngine.IsSpeakerphoneEnabled() && mStaticThings.I.ismobile)
                    {
                        AppStartConfig.I.mRtcEngine.SetEnableSpeakerphone(true);
                    }
                    AppStartConfig.I.mRtcEngine.SetDefaultAudioRouteToSpeakerphone(true);
                    if (nowchanelprofile == CHANNEL_PROFILE.CHANNEL_PROFILE_LIVE_BROADCASTING)
                    {
                        if (!GME.I.isMicon || !GME.I.MicEnabled)
                        {
                            AppStartConfig.I.mRtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);
                        }
                        else
                        {
                            AppStartConfig.I.mRtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
                        }
                    }


                    // Joins only when an avatar ID is known. uint.Parse throws unless mAvatarID is
                    // a decimal number within the uint range.
                    if (mStaticThings.I.mAvatarID != "")
                    {
                        AppStartConfig.I.mRtcEngine.SetParameters("{\"che.audio.keep.audiosession\": true}");
                        Debug.Log("VRVoiceInitEvent JoinChannel ");
                        // Auto-subscribe is off, so remote audio stays silent until ScriptUpdate
                        // unmutes each nearby user one by one. Publishing is also off here, while
                        // the mic listener controls the local stream.
                        ChannelMediaOptions options = new ChannelMediaOptions();
                        options.autoSubscribeVideo = false;
                        options.publishLocalAudio = false;
                        options.publishLocalVideo = false;
                        options.autoSubscribeAudio = false;
                        // The string "null" in nowRoomGMEappKey selects the branch that passes no
                        // token value from mStaticThings. Any other value is used as the channel
                        // token.
                        if (mStaticThings.I.nowRoomGMEappKey != "null")
                        {
                            AppStartConfig.I.mRtcEngine.JoinChannel(mStaticThings.I.nowRoomGMEappKey,
                                config.roomid, null, uint.Parse(mStaticThings.I.mAvatarID), options);
                        }
                        else
                        {
                            AppStartConfig.I.mRtcEngine.JoinChannel("",
                                config.roomid, null, uint.Parse(mStaticThings.I.mAvatarID),options);
                        }

                        nowVoiceroom = config.roomid;
                    }

                   

                   
                    // The audio device switch runs even when no join happened because mAvatarID
                    // was empty.
                    CloudRendChangeAudioDevice();
                }
            });

            // Expects msg.Data to be JSON for a WsMp3File. Its fields are passed unchanged to
            // StartAudioMixing.
            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioStartMixing.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    string json = msg.Data as string;
                    WsMp3File file = JsonMapper.ToObject<WsMp3File>(json);
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.StartAudioMixing(file.filePath, file.loopBack, file.replace, file.cycle, file.startPos);
                    }
                }
            });
            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioPauseMixing.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.PauseAudioMixing();
                    }
                }
            });
            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioResumeMixing.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.ResumeAudioMixing();
                    }
                }
            });
            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioStopMxing.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.StopAudioMixing();
                    }
                }
            });
            // msg.Data is a relative step added to the current mixing playout volume and kept
            // within 0 to 100. For example, 90 plus 20 gives 110, which is clamped to 100.
            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioAdjustMixingVol.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    int nvol = (int)msg.Data;
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        int nowvol = Mathf.Clamp((AppStartConfig.I.mRtcEngine.GetAudioMixingPlayoutVolume() + nvol), 0, 100);
                        AppStartConfig.I.mRtcEngine.AdjustAudioMixingVolume(nowvol);
                    }
                }
            });
            // msg.Data is passed straight to SetAudioMixingPosition as the new playback position.
            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioSetMixingPosition.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    int npost = (int)msg.Data;
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.SetAudioMixingPosition(npost);
                    }
                }
            });
            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioVoiceReverb.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.SetLocalVoiceReverb(AUDIO_REVERB_TYPE.AUDIO_REVERB_ROOM_SIZE, 50);//密室

                    }
                }
            });
            // This listener has no voice-mode check, so it acts whenever an engine exists. Values
            // 0 to 3 pick auto, left, right and mix; any value outside that range falls back to
            // auto, so 7 or -1 both give auto.
            MessageDispatcher.AddListener(VRAudioMixingEventType.VRAudioSetDualMonoMode.ToString(), (IMessage msg) =>
            {
                int nmode = (int)msg.Data;
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    if(nmode<0||nmode>3)
                    {
                        AppStartConfig.I.mRtcEngine.SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE.AUDIO_MIXING_DUAL_MONO_AUTO);
                        return;
                    }
                    switch (nmode)
                    {
                        case 0: AppStartConfig.I.mRtcEngine.SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE.AUDIO_MIXING_DUAL_MONO_AUTO); break;
                        case 1: AppStartConfig.I.mRtcEngine.SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE.AUDIO_MIXING_DUAL_MONO_L); break;
                        case 2: AppStartConfig.I.mRtcEngine.SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE.AUDIO_MIXING_DUAL_MONO_R); break;
                        case 3: AppStartConfig.I.mRtcEngine.SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE.AUDIO_MIXING_DUAL_MONO_MIX); break;

                        default:    AppStartConfig.I.mRtcEngine.SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE.AUDIO_MIXING_DUAL_MONO_AUTO); break;

                    }
                        
                }
            });
            // msg.Data true means mute the mic. Unmuting on Android first asks for permissions
            // again; muting outside VR calls SetBackFrameSend on the avatar sender.
            MessageDispatcher.AddListener(VRVoiceModelEventType.VRVoiceMuteMicEvent.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    bool bmic = (bool)msg.Data;

                    if (!bmic)
                    {
                        if (Application.platform == RuntimePlatform.Android)
                        {
                            CheckPermission();
                        }
                    }
                    else
                    {
                        if (!mStaticThings.I.isVRApp)
                        {
                            GameManager.Instance.ovrAvatarWSSender.SetBackFrameSend();
                        }

                    }

                    if (mStaticThings.I.nowRoomVoiceType == voicemod)
                    {
                        if (AppStartConfig.I.mRtcEngine != null)
                        {
                            // The engine mutes the local stream only when
                            // AgoraBroadcastController.MuteLocalAudioStream returns false. The GME
                            // flag and icons are updated either way.
                            if (!AgoraBroadcastController.MuteLocalAudioStream(bmic))
                            {
                                AppStartConfig.I.mRtcEngine.MuteLocalAudioStream(bmic);
                            }

                        }
                        GME.I.MicEnabled = !bmic;
                        Setmikstatus();
                    }

                    if (nowchanelprofile == CHANNEL_PROFILE.CHANNEL_PROFILE_LIVE_BROADCASTING)
                    {
                        if (AppStartConfig.I.mRtcEngine != null)
                        {
                            if (bmic)
                            {
                                AppStartConfig.I.mRtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);
                            }
                            else
                            {
                                AppStartConfig.I.mRtcEngine.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
                            }
                        }
                    }
                }
            });
            // msg.Data is the new room ex ID. The channel name is nowRoomGMEroomID followed by
            // that ID, e.g. roomID "r1" and ex ID "7" give "r17". The local share is released
            // before leaving.
            MessageDispatcher.AddListener(VoiceDispMessageType.VRVoicechangeroomevent.ToString(), (IMessage msg) =>
            {
                string newroomexid = (string)msg.Data;
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {

                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AgoraShareController.DealAgoraUserLeaveChannel(mStaticThings.I.mAvatarID);
                        mStaticThings.I.nowRoomGMEroomExID = newroomexid;
                        lastGMERoomExId = newroomexid;

                        AppStartConfig.I.mRtcEngine.LeaveChannel();

                        // With a real token key the join goes through
                        // AppStartConfig.JoinRoomByExid. With "null" the engine joins directly
                        // with no token and default media options, so audio is auto-subscribed on
                        // this path.
                        if (mStaticThings.I.nowRoomGMEappKey != "null")
                        {
                            AppStartConfig.I.JoinRoomByExid(newroomexid);
                        }
                        else
                        {
                            AppStartConfig.I.mRtcEngine.JoinChannel(mStaticThings.I.nowRoomGMEroomID
                                + newroomexid, null, uint.Parse(mStaticThings.I.mAvatarID));
                        }
                        nowVoiceroom = mStaticThings.I.nowRoomGMEroomID
                                + newroomexid;
                    }


                }
            },true);
            // Exit leaves the channel and sets the connected flags and mic flag to false right
            // away, without waiting for OnLeaveChannel. It then sends VrRoomVoiceExit and
            // refreshes the mic icons.
            MessageDispatcher.AddListener(VRVoiceModelEventType.VRVoiceExitEvent.ToString(), (IMessage msg) =>
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    if (mStaticThings.I.nowRoomVoiceType == voicemod)
                    {
                        isvoiceconnect = false;
                        GME.I.MicEnabled = false;
                        mStaticThings.I.GMEconected = false;
                        Debug.Log("VRVoiceExitEvent StopScreen");
                        if (AppStartConfig.I.mRtcEngine != null)
                        {
                            AgoraShareController.DealAgoraUserLeaveChannel(mStaticThings.I.mAvatarID);
                            AppStartConfig.I.mRtcEngine.LeaveChannel();
                        }

                        MessageDispatcher.SendMessage("", VrDispMessageType.VrRoomVoiceExit.ToString(),
                            "123", 0);
                        Setmikstatus();
                    }
                }
            });
            // msg.Data is a relative step. The stored mic volume stays within 10 to 200 and the
            // engine gets half of it. For example, 100 plus 20 gives 120, so the recording volume
            // is 60.
            MessageDispatcher.AddListener(VRVoiceModelEventType.VRVoiceModifyVolEvent.ToString(), (IMessage msg) =>
            {
                int newvolume = Mathf.Clamp(GME.I.nowMicVolume + (int)msg.Data, 10, 200);
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        GME.I.nowMicVolume = newvolume;
                        AppStartConfig.I.mRtcEngine.AdjustRecordingSignalVolume(newvolume/2);
                        Setmikstatus();
                    }
                }
            });
            // msg.Data true mutes all remote audio and empties nowVoiceUser. False only sets
            // SpeakEnabled, after which ScriptUpdate unmutes nearby users one by one on its next
            // pass.
            MessageDispatcher.AddListener(VRVoiceModelEventType.VRVoiceMuteSpkEvent.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    bool bmic = (bool)msg.Data;
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        if (AppStartConfig.I.mRtcEngine != null)
                        {
                            if (bmic)
                            {
                                AppStartConfig.I.mRtcEngine.MuteAllRemoteAudioStreams(bmic);
                                nowVoiceUser.Clear();
                            }
                        }
                        GME.I.SpeakEnabled = !bmic;
                        setspekstatus();
                    }
                }
            });
            // The stored speaker volume stays within 10 to 200 and the engine gets (volume + 80) /
            // 2. For example, 120 gives 100, and the minimum of 10 gives 45.
            MessageDispatcher.AddListener(VRVoiceModelEventType.VRVoiceModifySpekVolEvent.ToString(), (IMessage msg) =>
            {

                int newvolume = Mathf.Clamp(GME.I.nowSpeakerVolume + (int)msg.Data, 10, 200);
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        GME.I.nowSpeakerVolume = newvolume;
                        AppStartConfig.I.mRtcEngine.AdjustPlaybackSignalVolume((newvolume + 80) / 2);
                        setspekstatus();
                    }
                }
            });
            // Clears the connected flag only. The listener of the same message in
            // StartLisenWhiteBoard hides the screen.
            MessageDispatcher.AddListener(VrDispMessageType.VRPublicVoiceSucceed.ToString(), (IMessage msg) =>
            {
                isvoiceconnect = false;
                
            });

            StartLisenWhiteBoard();
        }


        /// <summary>
        /// Every SDK error is logged. Only codes in relinkerror are also shown through
        /// infoController, with the number only.
        /// </summary>
        static void OnSDKError(int error, string msg)
        {
            Debug.Log("OnSDKError msg = " + msg + " : " + error);
            if (relinkerror.Contains(error))
            {
                GameManager.Instance.infoController.InfoLog("audio error ： "+ error.ToString());
            }
        }


        /// <summary>
        /// Asks for each permission in permissionList through GeneralTools. With an empty list
        /// nothing is requested.
        /// </summary>
        static void CheckPermission()
        {
            for (int i = 0; i < permissionList.Count; i++)
            {
                GeneralTools.DealAndroidPermission(permissionList[i]);
            }
        }
        /// <summary>
        /// Admins see each route change in the info log. On mobile a switch to the earpiece is
        /// undone by turning the speakerphone back on.
        /// </summary>
        static void OnaudioRouteChange(AUDIO_ROUTE route)
        {
            nowaudioroute = route;
            if (mStaticThings.I.isAdmin)
            {
                GameManager.Instance.infoController.InfoLog("now AudioRoute： "+ route.ToString());
            }
            if (AppStartConfig.I.mRtcEngine != null)
            {
                if (mStaticThings.I.ismobile && route == AUDIO_ROUTE.ROUTE_EARPIECE)
                {
                    AppStartConfig.I.mRtcEngine.SetEnableSpeakerphone(true);
                }
            }

        }

        /// <summary>
        /// Registers the listeners for the shared screen and for the public audio state.
        /// ScriptStart calls it last.
        /// </summary>
        static void StartLisenWhiteBoard()
        {
            // msg.Data is the comma-separated share parameter and msg.Sender may be the requesting
            // GameObject. This path is treated as a player share, not a room share.
            MessageDispatcher.AddListener("InitWhightBoad", (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType != voicemod)
                {
                    return;
                }
                InitWhiteScreen(msg.Data as string, msg.Sender as GameObject, false, true);
            });
            // Only "screen" files that are not updates are handled. The parameter text is fetched
            // from file.url and applied as a room share; a failed request is ignored.
            MessageDispatcher.AddListener(VrDispMessageType.VrSynInitScreenShare.ToString(), (IMessage msg) =>
            {
                WsMediaFile file = msg.Data as WsMediaFile;
                if (mStaticThings.I.nowRoomVoiceType != voicemod)
                {
                    return;
                }
                if (file.ext == "screen")
                {
                    if (!file.isupdate)
                    {
                        MELTAVIA.Net.WebRequest.GetTxt(file.url, null, (MELTAVIA.Net.WebResponse res) =>
                        {
                            if (res.Error == null)
                            {
                                InitWhiteScreen(res.txt, null, true, true);
                            }

                        });

                    }

                }
            });
            // Re-applies the share stored in room setting "vr_screenshare" without writing to the
            // info log. Nothing happens if the setting is absent.
            MessageDispatcher.AddListener(VrDispMessageType.VrRefreshWhiteScreenShare.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType != voicemod)
                {
                    return;
                }
                if (mStaticThings.I.nowRoomSettings.ContainsKey("vr_screenshare"))
                {
                    InitWhiteScreen(mStaticThings.I.nowRoomSettings["vr_screenshare"], null, true, false);
                } 
            });
            // Hides the whiteboard and removes its VideoSurface so no remote video keeps
            // rendering. It does not clear screenShareAvatar.
            MessageDispatcher.AddListener(VrDispMessageType.VRPublicVoiceSucceed.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType != voicemod)
                {
                    return;
                }
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    isscreenon = false;
                    (AppStartConfig.I.ScreenWhiteBoad).SetActive(false);
                    if (AppStartConfig.I.ScreenWhiteBoad.GetComponent<VideoSurface>())
                    {
                        GameObject.Destroy(AppStartConfig.I.ScreenWhiteBoad.GetComponent<VideoSurface>());
                    }
                }
            });

            // These two listeners have no voice-mode check. Public audio silences all remote
            // playback, and stopping it restores nowSpeakerVolume / 2 + 40, the same value the
            // speaker-volume listener sets, and resets dual mono to auto.
            MessageDispatcher.AddListener(VrDispMessageType.VrRoomPublicString.ToString(), (IMessage msg) =>
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    AppStartConfig.I.mRtcEngine.AdjustPlaybackSignalVolume(0);
                }

            });
            MessageDispatcher.AddListener(VrDispMessageType.VrRoomPublicStringStop.ToString(), (IMessage msg) =>
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    AppStartConfig.I.mRtcEngine.AdjustPlaybackSignalVolume(GME.I.nowSpeakerVolume/2+40);
                    AppStartConfig.I.mRtcEngine.SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE.AUDIO_MIXING_DUAL_MONO_AUTO);
                }

            });
        }
        /// <summary>
        /// Fetches a new token for roomID plus exID and hands it to the engine. When RenewToken
        /// returns 0, the token and the current realtime are cached under appID + roomID + exID.
        /// Both dictionaries are written together, but only roomTokenDic is checked for the key.
        /// </summary>
        public static void ChannelOnTokenPrivilegeWillExpireHandler(string token)
        {
            Debug.Log("Token Will Expire");

            AppStartConfig.I.GetRoomToken(mStaticThings.I.nowRoomGMEroomID + mStaticThings.I.nowRoomGMEroomExID, (ctk) =>
            {
                mStaticThings.I.nowRoomGMEappKey = ctk;
                string roomid = mStaticThings.I.nowRoomGMEroomID + mStaticThings.I.nowRoomGMEroomExID;
                Debug.Log("RenewToken :" + roomid);
                if (AppStartConfig.I.mRtcEngine.RenewToken(mStaticThings.I.nowRoomGMEappKey) == 0)
                {
                    if (!AppStartConfig.I.roomTokenDic.ContainsKey(mStaticThings.I.nowRoomGMEappID + roomid))
                    {
                        AppStartConfig.I.tokenTimeDic.Add(mStaticThings.I.nowRoomGMEappID + roomid, Time.realtimeSinceStartup);
                        AppStartConfig.I.roomTokenDic.Add(mStaticThings.I.nowRoomGMEappID + roomid, mStaticThings.I.nowRoomGMEappKey);
                    }
                    else
                    {
                        AppStartConfig.I.tokenTimeDic[mStaticThings.I.nowRoomGMEappID + roomid] = Time.realtimeSinceStartup;
                        AppStartConfig.I.roomTokenDic[mStaticThings.I.nowRoomGMEappID + roomid] = mStaticThings.I.nowRoomGMEappKey;
                    }
                }

            });

        }

        /// <summary>
        /// param is split on commas. Fields 3, 4, 5 and 6 are the sharing avatar, hearing range,
        /// share type and room ex ID. With fewer than 5 fields sharing stops. For example,
        /// "a,b,c,123,60" shows user 123 with range 60.
        /// </summary>
        public static void InitWhiteScreen(string param, GameObject sender,bool roomshare=false, bool islog = true)
        {
            Debug.Log("Init ScreenShare  voicemod:" + mStaticThings.I.nowRoomVoiceType + " param = " + param);

            if (mStaticThings.I.nowRoomVoiceType != voicemod)
            {
                return;
            }

            string[] datas = param.Split(',');
            // A seventh field limits the share to one room ex ID, and other rooms ignore it.
            if (datas.Length >= 7)//筛选场景
            {
                if (datas[6] != mStaticThings.I.nowRoomGMEroomExID)
                {
                    return;
                }
            }

            if (datas.Length < 5)
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    AppStartConfig.I.mRtcEngine.DisableVideoObserver();
                    AppStartConfig.I.mRtcEngine.DisableVideo();
                }
                Debug.Log("InitWhiteScreen StopScreen ");
                StopShareScreen();
                if (islog)
                {
                    GameManager.Instance.infoController.InfoLog("Screen Share OFF");
                }
                return;              
            }
            // A player share takes its type from field 5 when present. A room share instead
            // records its avatar in roomShareAvatar.
            if (!roomshare)
            {
                if (datas.Length >= 6)
                {
                    screenShareType = int.Parse(datas[5]);
                }
            }
            else
            {
                roomShareAvatar = datas[3];

            }


            screenShareAvatar = datas[3];
            // TryParse writes 0 into screenrange on failure, so the fallback resets it to 50.
            if (!int.TryParse(datas[4], out screenrange))
            {
                screenrange = 50;
            }
            // The screen is shown only when the sharer is already in the channel or is the local
            // user. Otherwise onUserJoined shows it when that user arrives.
            if (nowusers.Contains(screenShareAvatar) || screenShareAvatar == mStaticThings.I.mAvatarID)
            {
                UpScreen(uint.Parse(screenShareAvatar));
                Debug.Log("upscreen 2");
            }


        }

        /// <summary>
        /// The engine reports the local speaker with uid 0. Its volume is stored as the mic level;
        /// outside VR, while not moving, any sound above 0 raises the avatar frame send rate.
        /// </summary>
        static void VolumeIndication(AudioVolumeInfo[] speakers, int speakerNumber, int totalVolume)
        {
            if(speakers.Length==0)
            {
                return;
            }
            if (speakers[0].uid == 0)
            {
                mStaticThings.I.nowMicVol = (int)speakers[0].volume;
                if (mStaticThings.I.nowMicVol > 0)
                {
                    if (!mStaticThings.I.isVRApp)
                    {
                        if (!mStaticThings.I.isfpsmoving)
                        {
                            GameManager.Instance.ovrAvatarWSSender.SetTempFrameSend(GameManager.Instance.ovrAvatarWSSender.nowframesend);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Showing or hiding ScreenWhiteBoad and setting isscreenon happen together, so
        /// ScriptUpdate's screen audio follows what is visible.
        /// </summary>
        public static void ShowShareScreen(bool bshow = true)
        {
            (AppStartConfig.I.ScreenWhiteBoad).SetActive(bshow);
            isscreenon = bshow;
        }
        /// <summary>
        /// Hides the screen, clears the sharer and type, and sends StopSelfShareByOutSide so a
        /// local share stops as well.
        /// </summary>
        public static void StopShareScreen()
        {
            ShowShareScreen(false);
            screenShareAvatar = "";
            screenShareType = -1;
            MessageDispatcher.SendMessage("StopSelfShareByOutSide");
        }
        /// <summary>
        /// Switches the speaker icons to match SpeakEnabled and shows half of nowSpeakerVolume. For
        /// example, 120 shows "60".
        /// </summary>
        public static void setspekstatus()
        {
            if (GME.I.SpeakEnabled)
            {
                GME.I.speakon.SetActive(true);
                GME.I.speakoff.SetActive(false);
            }
            else
            {
                GME.I.speakon.SetActive(false);
                GME.I.speakoff.SetActive(true);
            }
            GME.I.speaktxt.text = (GME.I.nowSpeakerVolume / 2).ToString();
        }



        /// <summary>
        /// Copies GME.I.MicEnabled into mStaticThings and both icon sets, then shows half of
        /// nowMicVolume as text.
        /// </summary>
        public static void Setmikstatus()
        {
            if (GME.I.MicEnabled)
            {
                mStaticThings.I.MicEnabled = true;
                GME.I.micon.SetActive(true);
                GME.I.micoff.SetActive(false);
                GME.I.UIMicOn.SetActive(true);
                GME.I.UIMicOff.SetActive(false);
            }
            else
            {
                mStaticThings.I.MicEnabled = false;
                GME.I.micon.SetActive(false);
                GME.I.micoff.SetActive(true);
                GME.I.UIMicOn.SetActive(false);
                GME.I.UIMicOff.SetActive(true);
            }
            GME.I.mictxt.text = (GME.I.nowMicVolume / 2).ToString();
        }
        /// <summary>
        /// Does nothing unless this mode is active, a channel is joined and the engine exists.
        /// </summary>
        public static void ScriptUpdate()
        {
            if (mStaticThings.I.nowRoomVoiceType != voicemod)
            {
                return;
            }
            if (!isvoiceconnect)
            {
                return;
            }
            if (AppStartConfig.I.mRtcEngine == null)
            {
                return;
            }

            // Runs only on every tenth frame. Each remote user is subscribed when Get3DMicVol is
            // above 0 and dropped at 0 or below, and users not in the active list or reporting a
            // negative frame volume are dropped.
            if (Time.frameCount % 10 == 0)//合理控制数量，及距离远的不订阅
            {
                for (int i = 0; i < nowusers.Count; i++)
                {
                    string curuser = nowusers[i];
                    if (curuser!= mStaticThings.I.mAvatarID)
                    {
                        if(curuser== screenShareAvatar)
                        {
                            continue;
                        }
                        // The driver dictionary is fetched again for each user. Users without a
                        // driver get a neutral voice position only when they are not in the active
                        // avatar list.
                        Dictionary<string, CustomAvatarDriver> alldrivers = GameManager.Instance.avatarManager.GetAllAvatarDrivers();
                        if (alldrivers.ContainsKey(curuser) && alldrivers[curuser] != null)
                        {
                            CustomAvatarDriver curdriver = alldrivers[curuser];                                                                                  
                            if (mStaticThings.AllActiveAvatarList.Contains(curuser) && curdriver.GetAvatarFrame().vol >= 0)
                            {
                                float nowdis = curdriver.Get3DMicVol();

                                // Get3DMicVol is also used as the gain passed to
                                // SetRemoteVoicePosition below, so it serves both as the subscribe
                                // test and as the loudness.
                                if (nowdis <= 0)
                                {
                                    if (nowVoiceUser.Contains(curuser))
                                    {
                                            nowVoiceUser.Remove(curuser);                                               
                                            AppStartConfig.I.mRtcEngine.MuteRemoteAudioStream(uint.Parse(curuser), true);
                                            if (Application.isEditor)
                                            {
                                                Debug.Log("距离远 取消订阅：" + curuser);
                                                Debug.Log("语音频道id ：:" + nowusers.Count.ToString() + " :" + JsonMapper.ToJson(nowusers));
                                                Debug.Log("已订阅 id:" + nowVoiceUser.Count.ToString() + " :" + JsonMapper.ToJson(nowVoiceUser));
                                            }

                                    }
                                }
                                else
                                {
                                    if (!nowVoiceUser.Contains(curuser))
                                    {
                                        // New subscriptions are made only while the speaker is on,
                                        // up to 50 users. Beyond that the user is told about the
                                        // limit every tenth frame, and users in VoiceBlackList are
                                        // never subscribed.
                                        if (GME.I.SpeakEnabled)
                                        {
                                            if (nowVoiceUser.Count >= 50)
                                            {
                                                GameManager.Instance.infoController.InfoLog("The number of subscribers exceeds the limit", InfoColor.warning, 5f);

                                            }
                                            else
                                            {
                                                if(!mStaticThings.I.VoiceBlackList.Contains(curuser))
                                                {                                                            
                                                    nowVoiceUser.Add(curuser);
                                                    AppStartConfig.I.mRtcEngine.MuteRemoteAudioStream(uint.Parse(curuser), false);
                                                    if (Application.isEditor)
                                                    {
                                                        Debug.Log("增加订阅：" + curuser);
                                                        Debug.Log("语音频道id ：:" + nowusers.Count.ToString() + " :" + JsonMapper.ToJson(nowusers));
                                                        Debug.Log("已订阅 id:" + nowVoiceUser.Count.ToString() + " :" + JsonMapper.ToJson(nowVoiceUser));
                                                    }
                                                }
                                              
                                            }
                                        }
                                    }
                                }
                                // Pan is the dot product of the camera's right vector with the
                                // direction to the avatar, from -1 (left) to 1 (right). It is
                                // computed only in VR apps and stays 0 elsewhere.
                                if (nowVoiceUser.Contains(curuser))
                                {
                                    float iszuo = 0;
                                    if (mStaticThings.I.isVRApp)
                                    {
                                        iszuo = Vector3.Dot(mStaticThings.I.Maincamera.right, Vector3.Normalize(curdriver.transform.position - mStaticThings.I.Maincamera.position));
                                        
                                    }
                                    AppStartConfig.I.mRtcEngine.GetAudioEffectManager().SetRemoteVoicePosition(uint.Parse(curuser), iszuo, nowdis);
                                }
                            }
                            else
                            {
                                if (nowVoiceUser.Contains(curuser))
                                {
                                    nowVoiceUser.Remove(curuser);
                                    AppStartConfig.I.mRtcEngine.MuteRemoteAudioStream(uint.Parse(curuser), true);
                                    if (Application.isEditor)
                                    {
                                        Debug.Log("禁麦 取消订阅：" + curuser);
                                        Debug.Log("语音频道id ：:" + nowusers.Count.ToString() + " :" + JsonMapper.ToJson(nowusers));
                                        Debug.Log("已订阅 id:" + nowVoiceUser.Count.ToString() + " :" + JsonMapper.ToJson(nowVoiceUser));
                                    }
                                }
                            }
                        }
                        else if (!mStaticThings.AllActiveAvatarList.Contains(curuser))
                        {
                            AppStartConfig.I.mRtcEngine.GetAudioEffectManager().SetRemoteVoicePosition(uint.Parse(curuser), 0, 0);
                        }

                    }
                }
                // The screen sharer's audio is always subscribed while the screen is on, even
                // beyond 50 users and with the speaker off. Its gain comes from the distance to
                // the screen, not from the avatar.
                if (screenShareAvatar != "")
                {
                    if (isscreenon)
                    {
                        if (!nowVoiceUser.Contains(screenShareAvatar))
                        {
                            nowVoiceUser.Add(screenShareAvatar);
                            AppStartConfig.I.mRtcEngine.MuteRemoteAudioStream(uint.Parse(screenShareAvatar), false);
                            Debug.Log("增加订阅大屏：" + screenShareAvatar);
                        }
                        float fdis = screenrange;
                        float curdis = Vector3.Distance(GameManager.Instance.bigScreenController.ScreenRoot.transform.position, mStaticThings.I.Maincamera.position);
                        float nowdis;
                        // Full gain within 40% of screenrange, falling linearly to 0 at
                        // screenrange. With range 50, a distance of 20 gives 100, 35 gives
                        // (50-35)/30*100 = 50, and 60 gives 0.
                        if (curdis <= fdis * 0.4f)
                        {
                            nowdis = 100;
                        }
                        else
                        {
                            nowdis = Mathf.Clamp(((fdis - curdis) / (fdis * 0.6f)), 0, 1) * 100;
                        }


                        float iszuo = 0;
                        if (mStaticThings.I.isVRApp)
                        {
                            iszuo = Vector3.Dot(mStaticThings.I.Maincamera.right, Vector3.Normalize(GameManager.Instance.bigScreenController.ScreenRoot.transform.position - mStaticThings.I.Maincamera.position));
                        }
                        AppStartConfig.I.mRtcEngine.GetAudioEffectManager().SetRemoteVoicePosition(uint.Parse(screenShareAvatar), iszuo, nowdis);
                    }

                }

            }
        }
        /// <summary>
        /// Joining resets all subscriptions: every remote stream is muted and nowVoiceUser emptied
        /// so ScriptUpdate subscribes again by distance. The GME mic state is re-applied and the
        /// speaker is turned on. isvoiceconnect becomes true only at the end, before
        /// JoinChannelSuccess is sent.
        /// </summary>
        private static void onJoinChannelSuccess(string channelName, uint uid, int elapsed)
        {
            AppStartConfig.I.mRtcEngine.EnableLocalAudio(true);
            nowVoiceUser.Clear();
            AppStartConfig.I.mRtcEngine.MuteAllRemoteAudioStreams(true);

            if (GME.I.isMicon)
            {
                GME.I.MultMicTemp(false);
            }
            else
            {
                GME.I.MultMicTemp(true);
            }

            mStaticThings.I.GMEconected = true;
            GME.I.SpeakEnabled = true;
            setspekstatus();
            if (AppStartConfig.I.mRtcEngine != null)
            {
                // On mobile the speakerphone is forced when the last route was the earpiece or the
                // speakerphone is off.
                if (mStaticThings.I.ismobile && nowaudioroute == AUDIO_ROUTE.ROUTE_EARPIECE || !AppStartConfig.I.mRtcEngine.IsSpeakerphoneEnabled() && mStaticThings.I.ismobile)
                {
                    AppStartConfig.I.mRtcEngine.SetEnableSpeakerphone(true);
                    AppStartConfig.I.mRtcEngine.SetDefaultAudioRouteToSpeakerphone(true);
                }
            }
            // Uses half the stored speaker volume, unlike the listeners that use volume / 2 + 40.
            // For example, 120 gives 60 here but 100 there.
            AppStartConfig.I.mRtcEngine.AdjustPlaybackSignalVolume(GME.I.nowSpeakerVolume/2);
            MessageDispatcher.SendMessage("", VrDispMessageType.VrRoomVoiceStatus.ToString(), "123");
            Debug.Log("Agora JoinRoom Success + user = " + uid);
            isvoiceconnect = true;
            MessageDispatcher.SendMessage("", JoinChannelSuccess, uid.ToString());
        }

        /// <summary>
        /// Leaves and rejoins the current room with the same media options as the first join. A
        /// stale nowVoiceroom with a real token key goes through JoinRoomByExid so a fitting token
        /// is used.
        /// </summary>
        public static void ReinitAgora()
        {
            if (AppStartConfig.I.mRtcEngine != null)
            {
                AgoraShareController.DealAgoraUserLeaveChannel(mStaticThings.I.mAvatarID);
                AppStartConfig.I.mRtcEngine.LeaveChannel();
                if (!AppStartConfig.I.mRtcEngine.IsSpeakerphoneEnabled())
                {
                    AppStartConfig.I.mRtcEngine.SetEnableSpeakerphone(true);
                }
                Debug.Log("ReinitAgora JoinChannel ");
                AppStartConfig.I.mRtcEngine.SetParameters("{\"che.audio.keep.audiosession\": true}");
                ChannelMediaOptions options = new ChannelMediaOptions();
                options.autoSubscribeVideo = false;
                options.publishLocalAudio = false;
                options.publishLocalVideo = false;
                options.autoSubscribeAudio = false;
                if (mStaticThings.I.nowRoomGMEappKey != "null")
                {
                    if (nowVoiceroom==mStaticThings.I.nowRoomGMEroomID
                        + mStaticThings.I.nowRoomGMEroomExID)
                    {
                        AppStartConfig.I.mRtcEngine.JoinChannel(mStaticThings.I.nowRoomGMEappKey, mStaticThings.I.nowRoomGMEroomID
                        + mStaticThings.I.nowRoomGMEroomExID, null, uint.Parse(mStaticThings.I.mAvatarID), options);
                    }
                    else
                    {
                        AppStartConfig.I.JoinRoomByExid(mStaticThings.I.nowRoomGMEroomExID);
                    }
                }
                else
                {
                        AppStartConfig.I.mRtcEngine.JoinChannel("", mStaticThings.I.nowRoomGMEroomID
                        + mStaticThings.I.nowRoomGMEroomExID, "", uint.Parse(mStaticThings.I.mAvatarID), options);
                }

                nowVoiceroom = mStaticThings.I.nowRoomGMEroomID
                        + mStaticThings.I.nowRoomGMEroomExID;
            }
        }
        /// <summary>
        /// Mobile only. Pausing leaves the channel and resuming rejoins it, both only while
        /// isvoiceconnect is true.
        /// </summary>
        public static void ScriptPause(bool pause)
        {
            if (!mStaticThings.I.ismobile)
            {
                return;
            }
            if (pause)
            {
                if (isvoiceconnect)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        AppStartConfig.I.mRtcEngine.LeaveChannel();
                    }
                }
            }
            else
            {
                if (isvoiceconnect)
                {
                    if (AppStartConfig.I.mRtcEngine != null)
                    {
                        Debug.Log("Pause JoinChannel ");
                        AppStartConfig.I.mRtcEngine.SetParameters("{\"che.audio.keep.audiosession\": true}");
                        ChannelMediaOptions options = new ChannelMediaOptions();
                        options.autoSubscribeVideo = false;
                        options.publishLocalAudio = false;
                        options.publishLocalVideo = false;
                        options.autoSubscribeAudio = false;
                        if (mStaticThings.I.nowRoomGMEappKey != "null")
                        {
                            if (nowVoiceroom == mStaticThings.I.nowRoomGMEroomID
                        + mStaticThings.I.nowRoomGMEroomExID)
                            {
                                AppStartConfig.I.mRtcEngine.JoinChannel(mStaticThings.I.nowRoomGMEappKey, mStaticThings.I.nowRoomGMEroomID
                            + mStaticThings.I.nowRoomGMEroomExID, "", uint.Parse(mStaticThings.I.mAvatarID), options);
                            }
                            else
                            {
                                AppStartConfig.I.JoinRoomByExid(mStaticThings.I.nowRoomGMEroomExID);
                            }

                        }
                        else
                        {
                            AppStartConfig.I.mRtcEngine.JoinChannel("", mStaticThings.I.nowRoomGMEroomID
                            + mStaticThings.I.nowRoomGMEroomExID, "", uint.Parse(mStaticThings.I.mAvatarID), options);
                        }

                        nowVoiceroom = mStaticThings.I.nowRoomGMEroomID
                        + mStaticThings.I.nowRoomGMEroomExID;
                    }
                }
            }
        }

        /// <summary>
        /// Turns off local capture, mutes every remote stream and empties both user lists, so a
        /// later join starts from no subscriptions.
        /// </summary>
        private static void OnLeaveChannel(RtcStats stats)
        {
            GME.I.MultMicTemp(true);
            AppStartConfig.I.mRtcEngine.EnableLocalAudio(false);
            AppStartConfig.I.mRtcEngine.MuteAllRemoteAudioStreams(true);
            nowusers.Clear();
            nowVoiceUser.Clear();
            mStaticThings.I.GMEconected = false;
            isvoiceconnect = false;

        }

        /// <summary>
        /// Records the remote user and decides whether its video is the shared screen. Video from
        /// every other user is muted.
        /// </summary>
        private static void onUserJoined(uint uid, int elapsed)
        {
            Debug.Log("onUserJoined uid = " + uid + " screenShareAvatar = " + screenShareAvatar + " roomShareAvatar = " + roomShareAvatar);
            if (!nowusers.Contains(uid.ToString()))
            {
                nowusers.Add(uid.ToString());
            }
            // While a player's own share is active, a user matching roomShareAvatar is ignored for
            // video, so the room share cannot replace it.
            if(screenShareAvatar != ""&& screenShareAvatar!= roomShareAvatar)
            {
                if(uid.ToString()== roomShareAvatar)//当前有自己进来的屏幕共享用户，所以不订阅网页屏幕共享
                {
                    Debug.Log("当前有玩家在分享，屏蔽网页分享");
                    return;
                }
            }
            // A user matching either share avatar becomes the screen. If that user is not local,
            // Agora_StopSelfAllShare is sent first to end the local user's share.
            if (uid.ToString() == screenShareAvatar || uid.ToString()== roomShareAvatar)
            {
                if(uid.ToString()!= mStaticThings.I.mAvatarID)
                {
                    MessageDispatcher.SendMessageData("Agora_StopSelfAllShare",false); //停止别人屏幕分享 停止自身的屏幕分享
                }               
                screenShareAvatar = uid.ToString();
                UpScreen(uid);
                Debug.Log("upscreen onUserJoined user = " + uid);
            }
            else
            {
                AppStartConfig.I.mRtcEngine.MuteRemoteVideoStream(uid, true);
            }


            MessageDispatcher.SendMessageData(AgoraUserJoinChannel, uid.ToString());//有可能分享不在语音频道的，所以屏幕分享动画不放到这里，而是视频流判断
        }
       /// <summary>
       /// Mutes all remote video and then unmutes only uid, enabling local video only when uid is
       /// the local user. The whiteboard's VideoSurface is replaced with a fresh one.
       /// </summary>
       static void UpScreen(uint uid)
        {
            if (AppStartConfig.I.mRtcEngine != null)
            {
                AppStartConfig.I.mRtcEngine.MuteAllRemoteVideoStreams(true);
                AppStartConfig.I.mRtcEngine.EnableVideoObserver();
                AppStartConfig.I.mRtcEngine.EnableVideo();
                if (uid.ToString() != mStaticThings.I.mAvatarID)
                {
                    AppStartConfig.I.mRtcEngine.EnableLocalVideo(false);
                    AppStartConfig.I.mRtcEngine.MuteLocalVideoStream(true);
                }
                else
                {
                    AppStartConfig.I.mRtcEngine.EnableLocalVideo(true);
                    AppStartConfig.I.mRtcEngine.MuteLocalVideoStream(false);
                }
                AppStartConfig.I.mRtcEngine.MuteRemoteVideoStream(uid, false);
            }

            GameManager.Instance.bigScreenController.ScreenRoot.SetActive(true);
            ShowShareScreen(true);
            VideoSurface old = AppStartConfig.I.ScreenWhiteBoad.GetComponent<VideoSurface>();
            AppStartConfig.I.ScreenWhiteBoad.GetComponent<RawImage>().texture = null;
            //预览清除
            GameObject.DestroyImmediate(old);
            VideoSurface videoSurface = AppStartConfig.I.ScreenWhiteBoad.AddComponent<VideoSurface>();
            // A VideoSurface shows local video with uid 0, so the local user's own ID is mapped to
            // 0. A remote sharer also triggers StopSelfShareByOutSide.
            if (uid.ToString() == mStaticThings.I.mAvatarID)
            {
                uid = 0;
            }
            else
            {
                MessageDispatcher.SendMessage("StopSelfShareByOutSide");
            }
            if (!ReferenceEquals(videoSurface, null))
            {
                // configure videoSurface
                videoSurface.SetForUser(uid);
                videoSurface.SetEnable(true);
                videoSurface.SetVideoSurfaceType(AgoraVideoSurfaceType.RawImage);
                videoSurface.SetGameFps(30);
                GameManager.Instance.infoController.InfoLog("Connect Screen");
            }
        }

        /// <summary>
        /// Removes the user from both lists, muting its audio if it was subscribed, then releases
        /// any share it held.
        /// </summary>
        private static void onUserOffline(uint uid, USER_OFFLINE_REASON reason)
        {
            if (nowusers.Contains(uid.ToString()))
            {
                nowusers.Remove(uid.ToString());
            }

            if (nowVoiceUser.Contains(uid.ToString()))
            {

                nowVoiceUser.Remove(uid.ToString());
                AppStartConfig.I.mRtcEngine.MuteRemoteAudioStream(uid, true);
                if (Application.isEditor)
                {
                    Debug.Log("用户退出 取消订阅：" + uid.ToString());
                    Debug.Log("语音频道id ：:" + nowusers.Count.ToString() + " :" + JsonMapper.ToJson(nowusers));
                    Debug.Log("已订阅 id:" + nowVoiceUser.Count.ToString() + " :" + JsonMapper.ToJson(nowVoiceUser));
                }
            }
            AgoraShareController.DealAgoraUserLeaveChannel(uid.ToString());
        }
        /// <summary>
        /// Picks the user with the lowest sort number among channel users and the local user; -1
        /// marks that nothing is picked yet. Ties keep the earlier user, so the local user, added
        /// last, loses ties. For example, sorts 5, 3 and local 3 pick the second user.
        /// </summary>
        public static string GetSaveDataUser()
        {
            string nowsaveuser = "";
            int minSort = -1;
            List<string> alluser = new List<string>();
            alluser.AddRange(nowusers);
            alluser.Add(mStaticThings.I.mAvatarID);
            for (int i = 0; i < alluser.Count; i++)
            {
                string userId = alluser[i];
                int sort = mStaticThings.I.GetSortNumber(userId);
                if (sort < minSort|| minSort==-1)
                {
                    minSort = sort;
                    nowsaveuser = userId;
                }
            }
            return nowsaveuser;
        }
        /// <summary>
        /// Only the user chosen by GetSaveDataUser writes the share to the server unless bforce is
        /// true, so one client saves it. The key is "vr_screenshare_" followed by roomvoiceid.
        /// </summary>
        public static void SaveScreenDataToServer(string roomvoiceid, string param, bool bforce = false)
        {
                string nowsaveuser = "";
                if (!bforce)
                {
                    nowsaveuser = GetSaveDataUser();
                }
                if (bforce || (nowsaveuser != "" && nowsaveuser == mStaticThings.I.mAvatarID))
                {
                    string savekey = "vr_screenshare_" + roomvoiceid;
                    VRSaveRoomData data = new VRSaveRoomData();
                    data.sall = false;
                    data.key = savekey;
                    data.value = param;
                    MessageDispatcher.SendMessage("", WsMessageType.VRSaveRoomData.ToString(), data);//如果是gme分享的用新字段
                    Debug.Log("保存分享数据到服务端 param = " + param + " key = " + savekey);
                }

            
        }


        /// <summary>
        /// Checks only remote users, since the local user is never in nowusers.
        /// </summary>
        public static bool IsUserInChannel(string userid)
        {
            return nowusers.Contains(userid);
        }
        public static int GetChannelUserCount()
        {
            return nowusers.Count;
        }
        /// <summary>
        /// Only the two cloud render platforms named here change devices. The device managers are
        /// created first and released on every exit path. A platform with no recording device stops
        /// after logging an error.
        /// </summary>
        public static void CloudRendChangeAudioDevice()
        {
            if (VRPublishSettingController.I.cloudRender_Platform == CloudRenderPlatform.Volcengine ||
                    VRPublishSettingController.I.cloudRender_Platform == CloudRenderPlatform.PlaneCloudRender)
            {
                AudioRecordingDeviceManager audioRecordingDeviceManager = (AudioRecordingDeviceManager)AppStartConfig.I.mRtcEngine.GetAudioRecordingDeviceManager();
                AudioPlaybackDeviceManager audioPlaybackDeviceManager = (AudioPlaybackDeviceManager)AppStartConfig.I.mRtcEngine.GetAudioPlaybackDeviceManager();
                audioPlaybackDeviceManager.CreateAAudioPlaybackDeviceManager();
                audioRecordingDeviceManager.CreateAAudioRecordingDeviceManager();
                int deviceCount = audioRecordingDeviceManager.GetAudioRecordingDeviceCount();
                Debug.Log("CloudRendChangeAudioDevice DeviceCount = " + deviceCount);
                if (deviceCount <= 0)
                {
                    Debug.LogError("CloudRendChangeAudioDevice DeviceCount = " + deviceCount);
                    audioRecordingDeviceManager.ReleaseAAudioRecordingDeviceManager();
                    audioPlaybackDeviceManager.ReleaseAAudioPlaybackDeviceManager();
                    return;
                }
                string[] recordNames = new string[deviceCount];
                string[] recordIds = new string[deviceCount];
                for (int i = 0; i < deviceCount; i++)
                {
                    audioRecordingDeviceManager.GetAudioRecordingDevice(i, ref recordNames[i], ref recordIds[i]);
                }
                int playCount = audioPlaybackDeviceManager.GetAudioPlaybackDeviceCount();
                string[] playNames = new string[playCount];
                string[] playIds = new string[playCount];
                for (int i = 0; i < playCount; i++)
                {
                    audioPlaybackDeviceManager.GetAudioPlaybackDevice(i, ref playNames[i], ref playIds[i]);
                }
                // The first platform in this check always takes device 0. The other treats
                // nowMultiID as a 1-based device index: with 3 devices, ID 2 picks index 1. It
                // skips the change when the ID is 0 or above the count, and sets playback only if
                // that index exists.
                if (VRPublishSettingController.I.cloudRender_Platform == CloudRenderPlatform.Volcengine)
                {
                    audioRecordingDeviceManager.SetAudioRecordingDevice(recordIds[0]);
                    if (playCount > 0)
                    {
                        audioPlaybackDeviceManager.SetAudioPlaybackDevice(playIds[0]);
                    }
                }
                else
                {
                    if (VRPublishSettingController.nowMultiID > 0 && VRPublishSettingController.nowMultiID <= deviceCount)
                    {
                        string cur_recordId = recordIds[VRPublishSettingController.nowMultiID - 1];
                        audioRecordingDeviceManager.SetAudioRecordingDevice(cur_recordId);
                        if (VRPublishSettingController.nowMultiID <= playCount)
                        {
                            audioPlaybackDeviceManager.SetAudioPlaybackDevice(playIds[VRPublishSettingController.nowMultiID - 1]);
                        }
                    }
                }

                audioRecordingDeviceManager.ReleaseAAudioRecordingDeviceManager();
                audioPlaybackDeviceManager.ReleaseAAudioPlaybackDeviceManager();
            }
        }
    }
}
