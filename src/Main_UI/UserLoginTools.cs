/*
 * Static helpers used around login and room entry. Logedin marks the user as logged in and shows
 * the nickname from the message's JSON. CleanLoginCache removes the saved phone and password keys.
 * ConnectWSRoom decides whether room entry may start. IE_ConnectWSRoom then posts
 * StartServerProcDone, after checking a remote room's avatar count against its maximum.
 * ReconnectWsRoom exits the GMEController room and PTT, then reconnects two seconds later.
 * Failures show a localized message and send RunLogin with the room server URL.
 */
using FrameWork;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Messages;
using LitJson;
using MELTAVIA.Net;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace Main_UI
{
    public class UserLoginTools
    {
        public static void Logedin(IMessage msg)
        {
            // Expects msg.Data to be JsonData with a vr_user_nickname entry. The nickname is only
            // used in the 2-second notice.
            var nickname = (msg.Data as JsonData)["vr_user_nickname"].ToString();
            mStaticThings.I.islogedin = true;
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("UIController", "LoginUIController_2") + nickname, InfoColor.green, 2f);
            Debug.Log("登陆成功");
        }

        /// <summary>
        /// 清除之前登陆缓存
        /// </summary>
        public static void CleanLoginCache()
        {
            // Both keys are deleted only when nowphone exists, so a nowpass entry on its own is
            // left in place.
            if (PlayerPrefs.HasKey("nowphone"))
            {
                PlayerPrefs.DeleteKey("nowphone");
                PlayerPrefs.DeleteKey("nowpass");
            }
        }

        //重连房间服务器
        public static void ReconnectWsRoom()
        {
            GUIManager.Instance.StartCoroutine(IEReconnectWsRoom());
        }

        static IEnumerator IEReconnectWsRoom()
        {
            // Sends message 810, exits the GMEController room and PTT, waits 2 s, then reconnects
            // with resetex false, so nowRoomGMEroomExID is kept.
            SingleMsg.AutoAllocate(810);
            GameManager.Instance.GMEController.ExitRoom();
            GameManager.Instance.GMEController.ExitPTT();
            yield return new WaitForSeconds(2);
            UserLoginTools.ConnectWSRoom(false);
        }

        /// <summary>
        /// 开始进入房间服务器
        /// </summary>
        public static void ConnectWSRoom(bool resetex)
        {
            //单机静默协同
            if (mStaticThings.I.nowRoomServerGetUrl.Contains("127.0.0.1"))
            {
                GUIManager.Instance.StartCoroutine(IE_ConnectWSRoom(resetex));
                return;
            }
            else
            {
                // A remote room needs a non-empty nowRoomGMEappID. Otherwise control falls through
                // to the error notice and the RunLogin message.
                if (mStaticThings.I.nowRoomGMEappID != null && mStaticThings.I.nowRoomGMEappID != "")
                {
                    GUIManager.Instance.StartCoroutine(IE_ConnectWSRoom(resetex));
                    return;
                }
            }
            GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_0"), InfoColor.red, 6f);
            MessageDispatcher.SendMessage(VrDispMessageType.RunLogin.ToString(), mStaticThings.I.nowRoomServerUrl, 0);
        }

        static IEnumerator IE_ConnectWSRoom(bool resetex)
        {
            //单机静默协同
            if (mStaticThings.I.nowRoomServerGetUrl.Contains("127.0.0.1"))
            {
                // Local rooms post StartServerProcDone with false and make no network request.
                OneParamMsg.AutoAllocate((int)MsgEnum_Root.StartServerProcDone, false);
                if (!mStaticThings.I.isVRApp && mStaticThings.I.ismobile)
                {
                    CommonVREventController.I.SetOritPorton();
                }
            }
            else
            {
                // Remote rooms ask the room server for its avatar list. The request passes
                // apitoken, apikey and nowRoomChID, with an 8-second timeout.
                string url = mStaticThings.I.nowRoomServerGetUrl + "/avatars?apitoken=" + mStaticThings.apitoken + "&apikey=" + mStaticThings.apikey + "&room=" + mStaticThings.I.nowRoomChID;
                var request = UnityWebRequest.Get(url);
                request.timeout = 8;
                yield return request.SendWebRequest();

                if (request.isNetworkError || request.isHttpError)
                {
                    Debug.LogWarning(request.error);
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_1"), InfoColor.red, 5f);
                    MessageDispatcher.SendMessage(VrDispMessageType.RunLogin.ToString(), mStaticThings.I.nowRoomServerUrl, 0);
                    request.Dispose();
                    yield break;
                }

                // Entry is allowed only while alist has fewer entries than nowRoomMaxCount. With a
                // maximum of 10, 9 avatars proceed, while 10 show the room-full notice with the
                // maximum appended.
                if (JsonMapper.ToObject(request.downloadHandler.text)["alist"].Count < mStaticThings.I.nowRoomMaxCount)
                {
                    if (resetex)
                    {
                        // When resetex is true, nowRoomGMEroomExID is cleared before
                        // StartServerProcDone is posted with true.
                        mStaticThings.I.nowRoomGMEroomExID = "";
                    }
                    OneParamMsg.AutoAllocate((int)MsgEnum_Root.StartServerProcDone, true);
                    if (!mStaticThings.I.isVRApp && mStaticThings.I.ismobile)
                    {
                        CommonVREventController.I.SetOritPorton();
                    }
                }
                else
                {
                    GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_2") + mStaticThings.I.nowRoomMaxCount, InfoColor.red, 6f);
                    MessageDispatcher.SendMessage(VrDispMessageType.RunLogin.ToString(), mStaticThings.I.nowRoomServerUrl, 0);
                }
                request.Dispose();
            }
            
        }
    }
}
