/*
 * Drives the Tencent GME voice SDK while the room voice type equals voicemod, and also toggles
 * audio sending for voice type 1. A SetVoiceInitConfig message initialises the SDK again when the
 * app id or user id changes, and then enters the room. OnEnterRoomCompleted enables the audio
 * devices, sets mStaticThings.I.GMEconected and sends SocketInit on success or SocketConnect on
 * failure. ScriptUpdate calls Poll, through which the SDK delivers callbacks such as the
 * enter-room result. The other listeners mute or unmute, change mic volume and leave the room,
 * refreshing the mic UI through Setmikstatus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HotFix_Project;
using MELTAVIA.Net;
using TencentMobileGaming;
using UnityEngine;
using com.ootii.Messages;
using MELTAVIA;
using UMP;
using UnityEngine.Video;

namespace HotFix_Project
{
    public class GMESecondController
    {
        private static string voicemod = "4";
        /// <summary>
        /// True after a successful Init. Together with nowappid and nowuser, it decides whether a
        /// new config needs Uninit and Init again.
        /// </summary>
        static bool isinited = false;
        static string nowuser;
        static string nowappid;
        public static void ScriptStart()
        {
            MessageDispatcher.AddListener(VRVoiceModelEventType.SetVoiceInitConfig.ToString(), (IMessage msg) =>
            {
                var vinitcod = (msg.Data as VRVoiceInitConfig);
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    // Init runs again only on first use or when the app id or user id has changed;
                    // a repeated config just enters the room again. The ids are stored before
                    // Init, and isinited stays false on failure, so the next identical config
                    // retries.
                    if (!isinited || nowappid != vinitcod.appid || nowuser != vinitcod.userid)
                    {
                        nowappid = vinitcod.appid;
                        nowuser = vinitcod.userid;
                        if (isinited)
                        {
                            ITMGContext.GetInstance().Uninit();
                            // The handler is removed before the += below, so it stays subscribed
                            // once rather than once per re-init.
                            ITMGContext.GetInstance().OnEnterRoomCompleteEvent -= new QAVEnterRoomComplete(OnEnterRoomCompleted);
                        }

                        int res = ITMGContext.GetInstance().Init(vinitcod.appid, vinitcod.userid);
                        if (res != QAVError.OK)
                        {
                            UnityEngine.Debug.LogWarning("init gme error: " + res);
                            isinited = false;
                            return;
                        }
                        isinited = true;
                        ITMGContext.GetInstance().OnEnterRoomCompleteEvent += new QAVEnterRoomComplete(OnEnterRoomCompleted);
                    }
                    ITMGContext.GetInstance().SetRangeAudioTeamID(0);
                    ITMGContext.GetInstance().SetRangeAudioMode(TencentMobileGaming.ITMGRangeAudioMode.ITMG_RANGE_AUDIO_MODE_WORLD);
                    // appkey holds Base64 text; FromBase64String throws on invalid input before
                    // EnterRoom is reached.
                    var authBuffer = Convert.FromBase64String(vinitcod.appkey);
                    // The outcome arrives later in OnEnterRoomCompleted.
                    ITMGContext.GetInstance().EnterRoom(vinitcod.roomid, TencentMobileGaming.ITMGRoomType.ITMG_ROOM_TYPE_HIGHQUALITY, authBuffer);
                }

            });
            MessageDispatcher.AddListener(VRVoiceModelEventType.SetVoiceMicOrSpeak.ToString(), (IMessage msg) =>
            {
                // Data is a bool where true means mute.
                var mute = (bool)msg.Data;
                  if (mStaticThings.I.nowRoomVoiceType == voicemod)
                    {
                       GME.I.MicEnabled = !mute;
                    // Muting only stops sending and keeps the play device on. Unmuting also makes
                    // sure the capture device is on.
                    if (mute)
                    {
                            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(false);
                            if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioPlayDeviceEnabled())
                            {
                                ITMGContext.GetInstance().GetAudioCtrl().EnableAudioPlayDevice(true);
                            }
                        
                    }
                    else
                    {
                        ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(true);
                        if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioPlayDeviceEnabled())
                        {
                            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioPlayDevice(true);
                        }
                        if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioCaptureDeviceEnabled())
                        {
                            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioCaptureDevice(true);
                        }
                    }
                    Setmikstatus();
                    return;
                }

                // Voice type 1 uses the same SDK calls but leaves GME.I.MicEnabled and the mic UI
                // untouched.
                if (mStaticThings.I.nowRoomVoiceType == "1")
                {
                    if (mute)
                    {
                        // For versions starting with 1.7.7, sending is turned off after a 0.1 s
                        // delay instead of at once.
                        if (VRSetVersionController.nowVersion.StartsWith("1.7.7"))
                        {
                            mStaticThings.I.StartCoroutine(IEwaitDisableAudioSend());
                        }
                        else
                        {
                            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(false);
                        }
                         
                        if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioPlayDeviceEnabled())
                        {
                            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioPlayDevice(true);
                        }
                    }
                    else
                    {
                        ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(true);
                        if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioPlayDeviceEnabled())
                        {
                            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioPlayDevice(true);
                        }
                        if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioCaptureDeviceEnabled())
                        {
                            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioCaptureDevice(true);
                        }
                    }
                }

            });

            MessageDispatcher.AddListener(VrDispMessageType.SocketInit.ToString(), (IMessage msg) =>
            {
                // Makes sure both devices are on. OnEnterRoomCompleted sends this message after a
                // successful entry.
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioCaptureDeviceEnabled())
                    {
                        ITMGContext.GetInstance().GetAudioCtrl().EnableAudioCaptureDevice(true);
                    }
                    if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioPlayDeviceEnabled())
                    {
                        ITMGContext.GetInstance().GetAudioCtrl().EnableAudioPlayDevice(true);
                    }
                }
            });

            MessageDispatcher.AddListener(VRVoiceModelEventType.ClearVoiceConfig.ToString(), (IMessage msg) =>
            {
                // Acts only after a successful entry. It exits the room, clears both GME flags and
                // the connected flag, and sends SocketConnect just as a failed entry does.
                if (mStaticThings.I.GMEconected && mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    if (ITMGContext.GetInstance().GetAudioCtrl().GetMicState() != 1)
                    {
                        ITMGContext.GetInstance().GetAudioCtrl().EnableMic(false);
                    }
                    if (ITMGContext.GetInstance().GetAudioCtrl().GetSpeakerState() != 1)
                    {
                        ITMGContext.GetInstance().GetAudioCtrl().EnableSpeaker(false);
                    }
                    ITMGContext.GetInstance().ExitRoom();

                    GME.I.MicEnabled = false;
                    GME.I.SpeakEnabled = false;
                    mStaticThings.I.GMEconected = false;
                    MessageDispatcher.SendMessage("", VrDispMessageType.SocketConnect.ToString(), "123", 0);
                    Setmikstatus();
                }

            });

            MessageDispatcher.AddListener(VRVoiceModelEventType.SetVoiceVolum.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    // Data is a signed step added to the current mic volume and clamped to 10–200:
                    // 190 + 20 gives 200, and 15 - 10 gives 10.
                    var st = (int)msg.Data;
                    var nowmicv = Mathf.Clamp(GME.I.nowMicVolume + st, 10, 200);
                    GME.I.nowMicVolume = nowmicv;
                    ITMGContext.GetInstance().GetAudioCtrl().SetMicVolume(nowmicv);
                    Setmikstatus();
                }

            });
        }


    
        static IEnumerator IEwaitDisableAudioSend()
        {

            yield return new WaitForSeconds(0.1f);
            ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(false);
        }

        /// <summary>
        /// Ignores the result if the room voice type changed in the meantime.
        /// </summary>
        private static void OnEnterRoomCompleted(int result, string errorInfo)
        {
            if (mStaticThings.I.nowRoomVoiceType != voicemod)
            {
                return;
            }

            if (result == QAVError.OK)
            {
                ITMGContext.GetInstance().GetAudioCtrl().EnableMic(true);
                ITMGContext.GetInstance().GetAudioCtrl().EnableSpeaker(true);
                ITMGContext.GetInstance().GetAudioCtrl().EnableLoopBack(false);
                if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioPlayDeviceEnabled())
                {
                    ITMGContext.GetInstance().GetAudioCtrl().EnableAudioPlayDevice(true);
                }
                if (!ITMGContext.GetInstance().GetAudioCtrl().IsAudioCaptureDeviceEnabled())
                    ITMGContext.GetInstance().GetAudioCtrl().EnableAudioCaptureDevice(true);

                //如果进入游戏时禁麦态就禁止发送音频 
                if (GME.I.isMicon)
                {
                    // Whether audio is sent follows GME.I.isMicon, so a user who was muted before
                    // entering stays silent.
                    ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(true);
                }
                else
                {
                    ITMGContext.GetInstance().GetAudioCtrl().EnableAudioSend(false);
                }

                // GMEconected gates ClearVoiceConfig and the mic-level sampling in ScriptUpdate.
                mStaticThings.I.GMEconected = true;
                MessageDispatcher.SendMessage("", VrDispMessageType.SocketInit.ToString(), "123", 0);
            }
            else
            {
                mStaticThings.I.GMEconected = false;
                // On failure, errorInfo is shown for 5 s and SocketConnect is sent instead of
                // SocketInit.
                GameManager.Instance.infoController.InfoLog(errorInfo, InfoColor.red, 5f);
                MessageDispatcher.SendMessage("", VrDispMessageType.SocketConnect.ToString(), "123", 0);
            }
        }

        /// <summary>
        /// Copies GME.I.MicEnabled into mStaticThings.I.MicEnabled, which ScriptUpdate also checks,
        /// and shows the matching on/off objects. The label shows half the 10–200 volume using
        /// integer division, so 200 shows 100 and 15 shows 7.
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








        public static void ScriptUpdate()
        {
            if (mStaticThings.I.nowRoomVoiceType != voicemod)
            {
                return;
            }
            // Poll runs on each ScriptUpdate call in this voice mode, even before the connection
            // is made, because SDK callbacks such as OnEnterRoomCompleted are delivered through
            // it.
            ITMGContext.GetInstance().Poll();
            //说话检测
            if (!mStaticThings.I.GMEconected)
                return;
            // nowMicVol holds the live mic level only when both mic flags are on; otherwise it is
            // 0, so a muted user reads as silent.
            if (mStaticThings.I.MicEnabled && GME.I.MicEnabled)
            {
                mStaticThings.I.nowMicVol = ITMGContext.GetInstance().GetAudioCtrl().GetMicLevel();

            }
            else
            {
                mStaticThings.I.nowMicVol = 0;
            }


        }

    }

}
