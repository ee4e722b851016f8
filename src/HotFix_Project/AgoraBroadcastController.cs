/*
 * Joins, leaves and mutes a single Agora broadcast channel that runs beside the main voice
 * channel, driven by messages registered in AddEventListener. JoinBroadcastChannel decodes an
 * underscore-separated id into a channel name and audio flags, reuses or creates an AgoraChannel,
 * and joins with a token taken from a short-lived cache or fetched asynchronously. All state is
 * static: broadcastChannel holds the active channel and its options, newchannelid and newappid
 * name its target, and the two token dictionaries share a key of app id plus channel id. A
 * publishing user saves the channel id to the server, and a later server reply goes through
 * RecieveGetData back into JoinBroadcastChannel so the channel can be rejoined.
 */
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Messages;
using System;
using agora_gaming_rtc;

namespace HotFix_Project
{
    public class AgoraBroadcastController : HFGenerateBase
    {
        /// <summary>
        /// Registers the message handlers for the class; every handler except the save-button and
        /// server-reply handlers does nothing while the RTC engine is null.
        /// </summary>
        public static void AddEventListener()
        {
            MessageDispatcher.AddListener("StartBroadcastVoice", (IMessage msg) =>
            {
                // Data must be the encoded channel string that JoinBroadcastChannel parses, such
                // as "RADIO_1_0_1_0".
                string channelid = (string)msg.Data;
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    JoinBroadcastChannel(channelid);
                }
            }, true);
            MessageDispatcher.AddListener("EndBroadcastVoice", (IMessage msg) =>
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    // Passing true lets a publishing user reconnect to the main voice channel
                    // after leaving the broadcast.
                    LeaveBroadcastChannel(true);
                }
            });
            MessageDispatcher.AddListener(MainAllEventType.VRVoiceModelEventType.MENU_LIFEMODE.ToString(), (IMessage msg) =>
            {
                // Data is a bool; true mutes every remote stream in the broadcast channel, false
                // unmutes them.
                bool bsleep = (bool)msg.Data;
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    AgoraBroadcastController.MuteAllRemoteAudioStreams(bsleep);
                }
            });
            MessageDispatcher.AddListener(MainAllEventType.VRVoiceModelEventType.MENU_LOCAL.ToString(), (IMessage msg) =>
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    // Passing false leaves the broadcast without asking the main voice channel to
                    // reconnect.
                    AgoraBroadcastController.LeaveBroadcastChannel(false);
                }
            });
            // This handler reads the same MENU_LIFEMODE data and makes the same mute call as the
            // handler above.
            MessageDispatcher.AddListener(MainAllEventType.VRVoiceModelEventType.MENU_LIFEMODE.ToString(), (IMessage msg) =>
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    AgoraBroadcastController.MuteAllRemoteAudioStreams((bool)msg.Data);
                }
            });
            MessageDispatcher.AddListener(MainAllEventType.VrDispMessageType.EditObjectDialog_OnClickSaveButton.ToString(), (IMessage msg) =>
            {
                // Asks the server for the data stored under the broadcast key; the reply arrives
                // as MultiPlayer_GetAgentRes and is handled by RecieveGetData.
                VRSaveRoomData param = new VRSaveRoomData();
                param.key = BroadcastSaveDataChannelID;
                MessageDispatcher.SendMessageData(MainAllEventType.WsMessageType.MultiPlayer_GetAgentData.ToString(), param);
            });
            MessageDispatcher.AddListener(MainAllEventType.WsMessageType.MultiPlayer_GetAgentRes.ToString(), RecieveGetData);
        }

        /// <summary>
        /// Token used for the most recent join or renewal of the broadcast channel; it is set to
        /// empty when the room has no app key.
        /// </summary>
        public static string BroadcatToken = "";
        /// <summary>
        /// Token cache keyed by nowRoomGMEappID followed by the full channel id, so app id "A" and
        /// channel "12_RADIO" give the key "A12_RADIO"; tokentimedic holds the realtimeSinceStartup
        /// at which each token was stored.
        /// </summary>
        public static Dictionary<string, string> tokendic = new Dictionary<string, string>();
        public static Dictionary<string, float> tokentimedic = new Dictionary<string, float>();
        //解析频道号加入频道
        public static string BroadcastChannelId = "RADIO";//广播者频道
        /// <summary>
        /// Server storage key under which a publisher's current broadcast channel id is saved and
        /// later read back.
        /// </summary>
        private static string BroadcastSaveDataChannelID = "BroadcastSaveDataChannelID";
        /// <summary>
        /// Full id of the channel being joined, made of nowRoomGMEroomID, "_" and the channel name;
        /// token fetches and renewals use it.
        /// </summary>
        public static string newchannelid;
        /// <summary>
        /// App id in force when newchannelid was set; if it changes, the next join creates a new
        /// channel object.
        /// </summary>
        public static string newappid;

        /// <summary>
        /// Pairs the active AgoraChannel with the uid, options and token used to join it;
        /// bleavechannel is set on leave so the mute helpers stop acting on a channel that has been
        /// left.
        /// </summary>
        public class ChannelParam
        {
            public AgoraChannel channel;
            public uint uid;
            public ChannelMediaOptions options;
            public bool bleavechannel;
            public string token;
            public void JoinChannel()
            {
                bleavechannel = false;
                // mAvatarID must parse as an unsigned integer, otherwise uint.Parse throws before
                // the join.
                uint avatarUid = uint.Parse(mStaticThings.I.mAvatarID);
                channel.JoinChannel(token, "", avatarUid, options);
            }
            public void LeaveChannel()
            {
                bleavechannel = true;
                channel.LeaveChannel();
            }
        }
        private static ChannelParam broadcastChannel;
        public static bool IsBroadcastChannel(string channelid)
        {
            // Substring test, so "12_RADIO" and "RADIO_1_0_0_0" both count as broadcast ids.
            return channelid.Contains(BroadcastChannelId);
        }
        public static void JoinBroadcastChannel(string channelid)
        {
            if (AppStartConfig.I.mRtcEngine == null)
                return;
            // The format is name_subscribe_publish_leaveMain_broadcaster, with each flag an
            // integer where any value above zero means true; missing trailing parts keep the
            // defaults below, and a non-numeric flag makes int.Parse throw.
            string[] result = channelid.Split('_');
            string channelname = result[0];
            bool bsubscribeAudio = true;
            bool bpublishAudio = false;
            bool bleaveChannel = true;
            bool bisbroadcaster = false;
            // Example: "RADIO_1_1_0_1" yields the name RADIO, subscribe and publish true, the main
            // channel kept, and the broadcaster role; plain "RADIO" yields subscribe only and
            // leaves the main channel.
            if (result.Length > 1)
            {
                bsubscribeAudio = int.Parse(result[1]) > 0;
            }
            if (result.Length > 2)
            {
                bpublishAudio = int.Parse(result[2]) > 0;
            }
            if (result.Length > 3)
            {
                bleaveChannel = int.Parse(result[3]) > 0;
            }
            if (result.Length > 4)
            {
                bisbroadcaster = int.Parse(result[4]) > 0;
            }
            
            // Leaves the main voice channel on the engine and runs the local leave handling for
            // this avatar before the broadcast is joined.
            if (bleaveChannel)
            {
                AgoraShareController.DealAgoraUserLeaveChannel(mStaticThings.I.mAvatarID);
                AppStartConfig.I.mRtcEngine.LeaveChannel();
            }
            // A stored channel is reused only when both the target channel id and the app id are
            // unchanged; otherwise the reference is cleared so a fresh channel is created below.
            if (broadcastChannel != null)
            {
                if(newchannelid!= mStaticThings.I.nowRoomGMEroomID + "_" + channelname|| newappid!= mStaticThings.I.nowRoomGMEappID)
                {
                    // Leaving and releasing happen only when the app id is the same; in both cases
                    // the token handler is detached before the reference is dropped.
                    if(newappid== mStaticThings.I.nowRoomGMEappID)
                    {
                        broadcastChannel.LeaveChannel();
                        broadcastChannel.channel.ReleaseChannel();
                    }
                    broadcastChannel.channel.ChannelOnTokenPrivilegeWillExpire -= ChannelOnTokenPrivilegeWillExpire;
                    broadcastChannel = null;
                }
            }
            // Updated only after the comparison above, because that check needs the previous
            // target.
            newappid = mStaticThings.I.nowRoomGMEappID;
            newchannelid = mStaticThings.I.nowRoomGMEroomID + "_" + channelname;
            ChannelMediaOptions option = new ChannelMediaOptions(bsubscribeAudio, bpublishAudio, bleaveChannel, bisbroadcaster);
            AgoraChannel tmchannel;
            // Same channel again: it is left first and then rejoined with the new options, and its
            // event handlers stay attached from when it was created.
            if (broadcastChannel != null)
            {
                broadcastChannel.LeaveChannel();
                broadcastChannel.options = option;
                tmchannel = broadcastChannel.channel;
            }
            else
            {
                // A new channel gets all its handlers attached once, here; the join and rejoin
                // events share one handler.
                tmchannel = AppStartConfig.I.mRtcEngine.CreateChannel(newchannelid);
                tmchannel.ChannelOnJoinChannelSuccess += onJoinChannelSuccess;
                tmchannel.ChannelOnReJoinChannelSuccess += onJoinChannelSuccess;
                tmchannel.ChannelOnUserJoined += onUserJoinedChannel;
                tmchannel.ChannelOnUserOffLine += onUserOffLineChannel;
                tmchannel.ChannelOnLeaveChannel += onLeaveChannel;
                tmchannel.ChannelOnTokenPrivilegeWillExpire += ChannelOnTokenPrivilegeWillExpire;
            }
            // The role follows the fifth flag: a broadcaster can publish, while the audience only
            // receives.
            if (bisbroadcaster)
            {
                tmchannel.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
            }
            else
            {
                tmchannel.SetClientRole(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);
            }
            // Same uint.Parse rule as ChannelParam.JoinChannel: the avatar id must be numeric.
            uint uid = uint.Parse(mStaticThings.I.mAvatarID);
            // The literal string "null" marks a room without an app key; such rooms join with an
            // empty token.
            if (mStaticThings.I.nowRoomGMEappKey != "null")
            {
                 // A cached token is reused only if it was stored under 10 seconds ago: stored at
                 // 5 s and joining at 12 s gives 7, so it is reused; joining at 16 s gives 11, so
                 // a new token is fetched.
                 if (tokendic.ContainsKey(mStaticThings.I.nowRoomGMEappID + newchannelid)&& (Time.realtimeSinceStartup- tokentimedic[mStaticThings.I.nowRoomGMEappID + newchannelid])< 10)
                {
                    BroadcatToken = tokendic[mStaticThings.I.nowRoomGMEappID + newchannelid];
                    int ret = tmchannel.JoinChannel(BroadcatToken, "", uid, option);
                    Debug.Log("广播 CacheToken 加入 channelid = " + newchannelid + " ret = " + ret);
                    if (ret == (int)ERROR_CODE_TYPE.ERR_OK)
                    {
                        // broadcastChannel is replaced only when the join call succeeds; a failed
                        // call leaves it as it was set above.
                        broadcastChannel = new ChannelParam { channel = tmchannel, uid = uid, options = option, bleavechannel = false, token = BroadcatToken };
                    }
                }
                else
                {
                    // Asynchronous: the join, the server save and the cache update below happen
                    // when the token arrives, after this method has returned.
                    AppStartConfig.I.GetRoomToken(newchannelid, (rtk) =>
                    {
                        BroadcatToken = rtk;
                        int ret = tmchannel.JoinChannel(BroadcatToken, "", uid, option);
                        Debug.Log("广播 Token 加入 channelid = " + newchannelid + " ret = " + ret);
                        if (ret == (int)ERROR_CODE_TYPE.ERR_OK)
                        {
                            broadcastChannel = new ChannelParam
                            {
                                channel = tmchannel,
                                uid = uid,
                                options = option,
                                bleavechannel = false,
                                token = BroadcatToken
                            };
                            SaveBroadcastChannelToServer(newchannelid);
                            // Stores or refreshes the cache entry with the current time so that a
                            // rejoin within 10 seconds can skip the fetch.
                            if(tokendic.ContainsKey(mStaticThings.I.nowRoomGMEappID + newchannelid))
                            {
                                tokendic[mStaticThings.I.nowRoomGMEappID + newchannelid] = BroadcatToken;
                                tokentimedic[mStaticThings.I.nowRoomGMEappID + newchannelid] = Time.realtimeSinceStartup;
                            }
                            else
                            {
                                tokendic.Add(mStaticThings.I.nowRoomGMEappID + newchannelid, BroadcatToken);
                                tokentimedic.Add(mStaticThings.I.nowRoomGMEappID + newchannelid, Time.realtimeSinceStartup);
                            }
                        }
                    });
                }
            }
            else
            {
                BroadcatToken = "";
                int ret = tmchannel.JoinChannel(BroadcatToken, "", uid, option);
                Debug.Log("广播 创建新频道并加入 channelid = " + newchannelid + " ret = " + ret);
                if (ret == (int)ERROR_CODE_TYPE.ERR_OK)
                {
                    broadcastChannel = new ChannelParam
                    {
                        channel = tmchannel,
                        uid = uid,
                        options = option,
                        bleavechannel = false,
                        token = ""
                    };
                }
            }
            // Runs before any asynchronous token callback, so it sees broadcastChannel as it
            // stands now; a publisher that joined with a fetched token is saved again inside that
            // callback.
            SaveBroadcastChannelToServer(newchannelid);
        }
        /// <summary>
        /// Clears the saved server entry and leaves the channel, but keeps broadcastChannel so that
        /// a later join to the same id can reuse its channel object.
        /// </summary>
        public static void LeaveBroadcastChannel(bool reconnectnormal)
        {
            if (broadcastChannel != null)
            {
                // Clears the entry only when the channel was joined as a publisher, because
                // SaveBroadcastChannelToServer checks publishLocalAudio.
                SaveBroadcastChannelToServer("",true);
                broadcastChannel.LeaveChannel();
                // Only a publisher with reconnectnormal set asks to reconnect to the main voice
                // room, sending nowRoomGMEroomExID as the message data.
                if (reconnectnormal && broadcastChannel.options.publishLocalAudio)
                {
                    Debug.Log("广播者退出广播 重新连接主语音频道 nowRoomGMEroomExID = " + mStaticThings.I.nowRoomGMEroomExID);
                    MessageDispatcher.SendMessage("", VoiceDispMessageType.Voice_VoiceModel_MSG_ConnectVoice.ToString(), mStaticThings.I.nowRoomGMEroomExID, 0);
                }
            }
        }
        /// <summary>
        /// Set by the join and rejoin handler and cleared in onLeaveChannel; token renewals are
        /// skipped while it is false.
        /// </summary>
        static bool isInBroadCastChanel = false;

        /// <summary>
        /// Runs for both the first join and a rejoin. Engine audio is enabled, then the local
        /// stream stays open only for a publisher, and remote streams stay open only when
        /// autoSubscribeAudio is set.
        /// </summary>
        static void onJoinChannelSuccess(string channelName, uint uid, int elapsed)
        {
            Debug.Log("加入广播频道成功 channelname = " + channelName);
            isInBroadCastChanel = true;
            // Ignores events from any channel other than the current broadcast one;
            // broadcastChannel itself must already be assigned when this runs.
            if (broadcastChannel.channel != null && broadcastChannel.channel.ChannelId() == channelName)
            {
                AppStartConfig.I.mRtcEngine.EnableLocalAudio(true);
                if (broadcastChannel.options.publishLocalAudio)
                {
                    // A publisher turns on speaker and microphone state, then adds the KTV preset
                    // and a room-size reverb of 50, which onLeaveChannel resets to off and 0.
                    mStaticThings.I.GMEconected = true;
                    GME.I.SpeakEnabled = true;
                    AgoraVoiceController.setspekstatus();
                    GME.I.MicEnabled = true;
                    AgoraVoiceController.Setmikstatus();
                    AppStartConfig.I.mRtcEngine.SetAudioEffectPreset(AUDIO_EFFECT_PRESET.ROOM_ACOUSTICS_KTV);
                    AppStartConfig.I.mRtcEngine.SetLocalVoiceReverb(AUDIO_REVERB_TYPE.AUDIO_REVERB_ROOM_SIZE, 50);
                }
                broadcastChannel.channel.MuteLocalAudioStream(!broadcastChannel.options.publishLocalAudio);
                broadcastChannel.channel.MuteAllRemoteAudioStreams(!broadcastChannel.options.autoSubscribeAudio);
            }
        }
        #region 获取rtctoken1
        /// <summary>
        /// Renews the token when the SDK reports that it will expire. It requests the token for
        /// newchannelid rather than for the channelId argument, then updates the cache entry on
        /// success.
        /// </summary>
        private static void ChannelOnTokenPrivilegeWillExpire(string channelId, string token)
        {
            if (!isInBroadCastChanel || mStaticThings.I.nowRoomGMEappKey == "null")
            {
                return;
            }
            AppStartConfig.I.GetRoomToken(newchannelid, (rtk) =>
            {
                BroadcatToken = rtk;
                int result = broadcastChannel.channel.RenewToken(BroadcatToken);
                if (result == (int)ERROR_CODE_TYPE.ERR_OK)
                {
                    Debug.Log("BroadCastToken refreshed");
                    broadcastChannel.token = BroadcatToken;
                    if(tokendic.ContainsKey(mStaticThings.I.nowRoomGMEappID + newchannelid))
                    {
                        tokendic[mStaticThings.I.nowRoomGMEappID + newchannelid] = BroadcatToken;
                        tokentimedic[mStaticThings.I.nowRoomGMEappID + newchannelid] = UnityEngine.Time.realtimeSinceStartup;
                    }
                    else
                    {
                        tokendic.Add(mStaticThings.I.nowRoomGMEappID + newchannelid, BroadcatToken);
                        tokentimedic.Add(mStaticThings.I.nowRoomGMEappID + newchannelid, UnityEngine.Time.realtimeSinceStartup);
                    }
                }
            });
        }
        /// <summary>
        /// Time-based renewal: when the cached token for the current channel is older than
        /// AppStartConfig.I.TokenExpirTime seconds, it fetches and applies a new one the same way
        /// as the expiry event; without a cache entry it does nothing.
        /// </summary>
        private static void CheckOnTokenPrivilegeWillExpire()
        {
            if (!isInBroadCastChanel || mStaticThings.I.nowRoomGMEappKey == "null")
            {
                return;
            }
            if (tokendic.ContainsKey(mStaticThings.I.nowRoomGMEappID + newchannelid)&&(Time.realtimeSinceStartup - tokentimedic[mStaticThings.I.nowRoomGMEappID + newchannelid]) > AppStartConfig.I.TokenExpirTime)
            {
                AppStartConfig.I.GetRoomToken(newchannelid, (rtk) =>
                {
                    BroadcatToken = rtk;
                    int result = broadcastChannel.channel.RenewToken(BroadcatToken);
                    if (result == (int)ERROR_CODE_TYPE.ERR_OK)
                    {
                        Debug.Log("BroadCastToken refreshed");
                        broadcastChannel.token = BroadcatToken;
                        if (tokendic.ContainsKey(mStaticThings.I.nowRoomGMEappID + newchannelid))
                        {
                            tokendic[mStaticThings.I.nowRoomGMEappID + newchannelid] = BroadcatToken;
                            tokentimedic[mStaticThings.I.nowRoomGMEappID + newchannelid] = UnityEngine.Time.realtimeSinceStartup;
                        }
                        else
                        {
                            tokendic.Add(mStaticThings.I.nowRoomGMEappID + newchannelid, BroadcatToken);
                            tokentimedic.Add(mStaticThings.I.nowRoomGMEappID + newchannelid, UnityEngine.Time.realtimeSinceStartup);
                        }
                    }
                });
            }
        }
        #endregion
        static void onUserJoinedChannel(string channelId, uint uid, int elapsed)
        {
        }

        static void onUserOffLineChannel(string channelId, uint uid, USER_OFFLINE_REASON reason)
        {
        }
        /// <summary>
        /// For the current broadcast channel it undoes the publisher voice effects and mutes both
        /// directions; the in-channel flag is cleared for any channel id.
        /// </summary>
        static void onLeaveChannel(string channelId, RtcStats rtcStats)
        {
            if (broadcastChannel != null && broadcastChannel.channel != null && broadcastChannel.channel.ChannelId() == channelId)
            {
                if (broadcastChannel.options.publishLocalAudio)
                {
                    AppStartConfig.I.mRtcEngine.SetAudioEffectPreset(AUDIO_EFFECT_PRESET.AUDIO_EFFECT_OFF);
                    AppStartConfig.I.mRtcEngine.SetLocalVoiceReverb(AUDIO_REVERB_TYPE.AUDIO_REVERB_ROOM_SIZE, 0);
                }
                broadcastChannel.channel.MuteLocalAudioStream(true);
                broadcastChannel.channel.MuteAllRemoteAudioStreams(true);
            }
            isInBroadCastChanel = false;
        }

        /// <summary>
        /// 静音本地音频  退出广播后无效
        /// </summary>
        /// <param name="mul"></param>
        /// <returns></returns>
        public static bool MuteLocalAudioStream(bool mul)
        {
            bool ret = false;
            // Returns false without calling the SDK when there is no channel, the channel was
            // left, or this user is not a publisher; otherwise it returns true only when the SDK
            // returns ERR_OK.
            if (broadcastChannel != null && !broadcastChannel.bleavechannel && broadcastChannel.options.publishLocalAudio)
            {
                ret = broadcastChannel.channel.MuteLocalAudioStream(mul) == (int)ERROR_CODE_TYPE.ERR_OK;
            }
            return ret;
        }
        /// <summary>
        ///  静音所有其他人 退出广播不影响效果
        /// </summary>
        /// <param name="mul"></param>
        public static bool MuteAllRemoteAudioStreams(bool mul)
        {
            bool ret = false;
            // Unlike the local mute, this works for listeners too; it still returns false after
            // LeaveChannel, because bleavechannel is then true.
            if (broadcastChannel != null && !broadcastChannel.bleavechannel)
            {
                ret = broadcastChannel.channel.MuteAllRemoteAudioStreams(mul) == (int)ERROR_CODE_TYPE.ERR_OK;
            }
            return ret;
        }

        #region 服务器保存广播频道数据
        /// <summary>
        /// 保存当前使用的广播频道到服务器
        /// </summary>
        /// <param name="channelid"></param>
        static void SaveBroadcastChannelToServer(string channelid, bool bclear = false)
        {
            // Only a publisher writes, so listeners never overwrite the stored channel; bclear set
            // to true with an empty id removes the entry.
            if (broadcastChannel != null && broadcastChannel.options.publishLocalAudio)
            {
                VRSaveRoomData param = new VRSaveRoomData();
                param.sall = false;
                param.key = BroadcastSaveDataChannelID;
                param.value = channelid;
                param.isclear = bclear;
                MessageDispatcher.SendMessage("", MainAllEventType.WsMessageType.MultiPlayer_SaveAgentData.ToString(), param, 0);
            }
        }
        /// <summary>
        /// Handles the reply to the request sent from the save-button handler. Data must be a
        /// Dictionary&lt;string, string&gt;, otherwise dic is null and the foreach throws.
        /// </summary>
        static void RecieveGetData(IMessage msg)
        {
            Dictionary<string, string> dic = msg.Data as Dictionary<string, string>;
            foreach (KeyValuePair<string, string> kp in dic)
            {
                if (kp.Key == BroadcastSaveDataChannelID)
                {
                    if (kp.Value != "")
                    {
                        // Saved values have the form roomID_channelname. For example, "12_RADIO"
                        // in room 12 rejoins as "RADIO_1_0_0_0": a listener that subscribes, does
                        // not publish, keeps the main channel and takes the audience role. A value
                        // from any other room, or a name containing its own underscore, is
                        // ignored.
                        string[] savedParts = kp.Value.Split('_');
                        if (savedParts.Length != 2 || savedParts[0] != mStaticThings.I.nowRoomGMEroomID)
                        {
                            break;
                        }
                        string channelname = savedParts[1]+ "_1_0_0_0";
                        JoinBroadcastChannel(channelname);
                    }
                    break;
                }
            }
        }

        #endregion
    }
}
