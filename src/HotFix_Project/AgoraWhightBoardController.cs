/*
 * Connects to an Agora channel as a receive-only participant and shows one chosen remote user's
 * video on the ScreenWhiteBoad object. ScriptStart registers four message listeners. Three of them
 * pass a comma-separated config string to InitWhiteScreen, and the fourth tears the engine down.
 * InitWhiteScreen parses the config into the static fields, recreates the engine and starts a 0.1
 * s coroutine that calls join. The engine callbacks then attach the video when the configured
 * screen uid joins and hide it when that uid leaves. Each handler and InitWhiteScreen do nothing
 * while the room voice type equals voicemod.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HotFix_Project;
using UnityEngine;
using agora_gaming_rtc;
using com.ootii.Messages;
using MELTAVIA.Net;
using UnityEngine.UI;


namespace HotFix_Project
{
    public class AgoraWhightBoardController
    {
        /// <summary>
        /// Room voice type under which every listener and InitWhiteScreen return without acting.
        /// </summary>
        private static string voicemod = "2"; 
        /// <summary>
        /// These hold fields 2, 3, 0 and 1 of the last accepted config; chanel is cleared when a
        /// config is rejected.
        /// </summary>
        static string chanel = "";
        static string screenid = "";
        static string appid;
        static string token;
        /// <summary>
        /// Playback signal volume for the screen stream: config field 4, or 90 if it does not
        /// parse, clamped to 0–100.
        /// </summary>
        static int scrennvol = 90;
        public static void ScriptStart()
        {
            MessageDispatcher.AddListener("InitWhightBoad", (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    return;
                }

                // Data carries the raw config string.
                var txt = (msg.Data as string);
                InitWhiteScreen(txt, msg.Sender as GameObject);
            });

            MessageDispatcher.AddListener(VrDispMessageType.UpdateShareMedia.ToString(), (IMessage msg) =>
            {
                WsMediaFile wsMediaFile = (msg.Data as WsMediaFile);
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    return;
                }

                // Only screen media that is not an update is handled; the url is fetched as text,
                // and that body is the config string. A failed request is ignored.
                if (wsMediaFile.ext == "screen" && !wsMediaFile.isupdate)
                {
                    WebRequest.GetTxt(wsMediaFile.url, null, (WebResponse res) =>
                    {
                        if (res.Error == null)
                        {
                            InitWhiteScreen(res.txt);
                        }
                    });
                }
            });
            MessageDispatcher.AddListener(VrDispMessageType.ConnectAvatars.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    return;
                }
                var connectData = (msg.Data as ConnectAvatars);
                // Replays a config stored under the vr_screenshare room key, the same key
                // InitWhiteScreen saves under; islog false keeps a rejected config from logging.
                if (connectData.chdata != null && connectData.chdata.ContainsKey("vr_screenshare"))
                {
                    InitWhiteScreen(connectData.chdata["vr_screenshare"], null, false);
                }
            });
            MessageDispatcher.AddListener(VrDispMessageType.AgoraScreenDisconnect.ToString(), (IMessage msg) =>
            {
                if (mStaticThings.I.nowRoomVoiceType == voicemod)
                {
                    return;
                }
                // Teardown matches the rejected-config path in InitWhiteScreen, and also hides the
                // board and removes its VideoSurface; onUserJoined adds a fresh one.
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    AppStartConfig.I.mRtcEngine.LeaveChannel(); // leave channel
                    AppStartConfig.I.mRtcEngine.DisableVideoObserver();
                    IRtcEngine.Destroy();
                    AppStartConfig.I.mRtcEngine = null;
                    AppStartConfig.I.ScreenWhiteBoad.SetActive(false);
                    if (AppStartConfig.I.ScreenWhiteBoad.GetComponent<VideoSurface>())
                    {
                        UnityEngine.Object.Destroy(AppStartConfig.I.ScreenWhiteBoad.GetComponent<VideoSurface>());
                    }
                }
            });



        }


        /// <summary>
        /// Expects param as appid,token,channel,screenuid,volume, for example A,T,room1,1234,80.
        /// Any other field count switches sharing off; an empty string splits into one field, so it
        /// also switches sharing off. A valid string stores the fields, recreates the engine and
        /// schedules join.
        /// </summary>
        static void InitWhiteScreen(string param, GameObject sender = null, bool islog = true)
        {
            if (mStaticThings.I.nowRoomVoiceType == voicemod)
            {
                return;
            }
            var fields = param.Split(',');
            var roomdata = new VRSaveRoomData() { sall = false, key = "vr_screenshare", value = param };
            // Only the avatar with sort number 0 saves the raw string to room data, and it saves
            // an off string as well as a valid one.
            var nownb = mStaticThings.I.GetSortNumber(mStaticThings.I.mAvatarID);

            if (nownb == 0)
            {
                MessageDispatcher.SendMessage("", WsMessageType.UpdateVRSaveRoom.ToString(), roomdata, 0);
            }

            if (fields.Length != 5)
            {
                if (AppStartConfig.I.mRtcEngine != null)
                {
                    AppStartConfig.I.mRtcEngine.LeaveChannel(); // leave channel
                    AppStartConfig.I.mRtcEngine.DisableVideoObserver();
                    IRtcEngine.Destroy();
                    AppStartConfig.I.mRtcEngine = null;
                }
                chanel = "";
                if (islog)
                {
                    GameManager.Instance.infoController.InfoLog("Screen Format OFF", InfoColor.green);
                }
                return;
            }

            // The board stays hidden until the screen uid is seen in onUserJoined.
            AppStartConfig.I.ScreenWhiteBoad.SetActive(false);
            // Compares the concatenated appid, channel and screen uid with the stored ones. On a
            // match the old engine only leaves its channel; otherwise it is destroyed. In both
            // cases GetEngine below is called with the new app id.
            if (AppStartConfig.I.mRtcEngine != null && fields[0] + fields[2] + fields[3] == appid + chanel + screenid)
            {
                Debug.Log("Engine exists.");
                AppStartConfig.I.mRtcEngine.LeaveChannel();
            }
            else if (AppStartConfig.I.mRtcEngine != null)
            {
                IRtcEngine.Destroy();
                AppStartConfig.I.mRtcEngine = null;
            }


            appid = fields[0];
            token = fields[1];
            chanel = fields[2];
            screenid = fields[3];
            // A non-numeric volume falls back to 90; after clamping, 150 becomes 100 and -5
            // becomes 0.
            if (!int.TryParse(fields[4], out scrennvol))
            {
                scrennvol = 90;
            }
            scrennvol = Mathf.Clamp(scrennvol, 0, 100);

            // create a instance of Agora engine
            AppStartConfig.I.mRtcEngine = IRtcEngine.GetEngine(appid);
            AppStartConfig.I.mRtcEngine.SetLogFilter(LOG_FILTER.INFO | LOG_FILTER.DEBUG | LOG_FILTER.WARNING | LOG_FILTER.ERROR | LOG_FILTER.CRITICAL);
            // The coroutine is hosted on mStaticThings.I because this class is not a
            // MonoBehaviour; join runs about 0.1 s later.
            mStaticThings.I.StartCoroutine(IEWaitJoin());
        }

        static IEnumerator IEWaitJoin()
        {
            yield return new WaitForSeconds(0.1f);
            join();
        }

        static void join()
        {
            // The engine may have been destroyed during the delay by a disconnect or a rejected
            // config.
            if (AppStartConfig.I.mRtcEngine == null)
                return;

            AppStartConfig.I.mRtcEngine.OnJoinChannelSuccess = onJoinChannelSuccess;
            AppStartConfig.I.mRtcEngine.OnUserJoined = onUserJoined;

            AppStartConfig.I.mRtcEngine.OnUserOffline = onUserOffline;
            AppStartConfig.I.mRtcEngine.OnWarning = (int warn, string msg) =>
            {
            };


            // Video is enabled for receiving while local audio and video stay off, so this client
            // only watches. The video observer is what lets VideoSurface draw remote frames.
            AppStartConfig.I.mRtcEngine.EnableVideo();
            AppStartConfig.I.mRtcEngine.EnableLocalAudio(false);
            AppStartConfig.I.mRtcEngine.EnableLocalVideo(false);
            AppStartConfig.I.mRtcEngine.EnableVideoObserver();


            GameManager.Instance.infoController.InfoLog("Connect PC Screen : " + chanel, InfoColor.green);

            ChannelMediaOptions op = new ChannelMediaOptions(false, false, false, false);
            // Without an avatar id no join happens. The id is also used as the Agora uid, so it
            // must parse as a uint or uint.Parse throws.
            if (mStaticThings.I.mAvatarID != "")
            {
                // The literal text null in the token field means join without a token.
                if (token != "null")
                {
                    AppStartConfig.I.mRtcEngine.JoinChannel(token, chanel, null, uint.Parse(mStaticThings.I.mAvatarID),op);
                }
                else
                {
                    AppStartConfig.I.mRtcEngine.JoinChannel("", chanel, null, uint.Parse(mStaticThings.I.mAvatarID),op);
                }

            }
        }

        static void onJoinChannelSuccess(string channelName, uint uid, int elapsed)
        {
            Debug.Log("JoinChannelSuccessHandler: uid = " + uid);
        }

        static void onUserJoined(uint uid, int elapsed)
        {
            // The uid is compared as decimal text, so screenid must match exactly, for example
            // 1234 and not 01234.
            if (uid.ToString() != screenid)
            {//获取指定id
                return;
            }
            GameManager.Instance.bigScreenController.ScreenRoot.SetActive(true);
            AppStartConfig.I.ScreenWhiteBoad.SetActive(true);
            // Clearing the texture drops any frame left from an earlier stream.
            AppStartConfig.I.ScreenWhiteBoad.GetComponent<RawImage>().texture = null;
            VideoSurface videoSurface;
            // Any existing VideoSurface is replaced so that the new one is bound to this uid.
            // Unity's Destroy takes effect at the end of the frame, after the new component has
            // been added.
            if (AppStartConfig.I.ScreenWhiteBoad.GetComponent<VideoSurface>())
            {
                UnityEngine.Object.Destroy(AppStartConfig.I.ScreenWhiteBoad.GetComponent<VideoSurface>());
                videoSurface = AppStartConfig.I.ScreenWhiteBoad.AddComponent<VideoSurface>();
            }
            else
            {
                videoSurface = AppStartConfig.I.ScreenWhiteBoad.AddComponent<VideoSurface>();
            }
            if (videoSurface != null)
            {
                videoSurface.SetForUser(uid);
                videoSurface.SetEnable(true);
                videoSurface.SetVideoSurfaceType(AgoraVideoSurfaceType.RawImage);
                videoSurface.SetGameFps(30);
                // The device volume is set to 255, and the per-stream level comes from the config
                // volume (0–100).
                AppStartConfig.I.mRtcEngine.GetAudioPlaybackDeviceManager().SetAudioPlaybackDeviceVolume(255);
                AppStartConfig.I.mRtcEngine.AdjustPlaybackSignalVolume(scrennvol);
            }
        }

        static void onUserOffline(uint uid, USER_OFFLINE_REASON reason)
        {
            if (uid.ToString() == screenid)
            {
            AppStartConfig.I.ScreenWhiteBoad.SetActive(false);

            }
        }








    }

}
