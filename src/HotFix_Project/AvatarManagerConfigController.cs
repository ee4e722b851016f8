/*
 * Downloads a JSON config once at Start and passes avatar manager settings to AvatarManager. The
 * request runs as a coroutine on GameManager.Instance. On success, DealConfig picks the section
 * keyed by the current scene prefix, reads its Download, AvatarLoad and UpdateFrame groups, and
 * calls the three AvatarManager setters. A failed download is only logged, and no settings are
 * applied.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;

namespace HotFix_Project
{
    public class AvatarManagerConfigController : HFGenerateBase
    {

        /// <summary>
        /// Fetched with a plain GET; the response body must be the scene-keyed JSON that DealConfig
        /// reads.
        /// </summary>
        string configurl = "https://files.example/index.php?user/publicLink&fid=YOUR_FILE_ID&file_name=/avatarconfig.json";

        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();

            // The coroutine runs on GameManager.Instance rather than on this controller.
            GameManager.Instance.StartCoroutine(GetAvatarManagerConfig(DealConfig));
        }

        private void DealConfig(string value)
        {
            JsonData rootdata = JsonMapper.ToObject(value);
            // The root object is keyed by scene prefix, and each scene holds the three groups read
            // below.
            JsonData scenedata = rootdata[mStaticThings.I.now_ScenePrefix];


            JsonData download = scenedata["Download"];
            // Integer flags are turned into booleans at the setter calls by testing for a value
            // greater than 0.
            int loadansys = GetJsonIntValue(download, "loadansys");
            int retrycount = GetJsonIntValue(download, "retrycount");
            int downloadtimeout = GetJsonIntValue(download, "downloadtimeout");
            string maledefaultaid = download["maledefaultaid"].ToString();
            string femaledefaultaid = download["femaledefaultaid"].ToString();


            JsonData avatarloader = scenedata["AvatarLoad"];
            float interval = GetJsonFloatValue(avatarloader, "interval");
            int maxshowavatarcount = GetJsonIntValue(avatarloader, "maxshowavatarcount");
            int maxpersionalcount = GetJsonIntValue(avatarloader, "maxpersionalcount");
            int modelloadansys = GetJsonIntValue(avatarloader, "modelloadansys");
            int loadanimaton = GetJsonIntValue(avatarloader, "loadanimaton");

            JsonData UpdateFrame = scenedata["UpdateFrame"];
            int initavatarframe = GetJsonIntValue(UpdateFrame, "initavatarframe");
            int checkavatarcountframe = GetJsonIntValue(UpdateFrame, "checkavatarcountframe");

            AvatarManager.Instance.SetDownloadDefaultConfig((loadansys > 0), retrycount, downloadtimeout, maledefaultaid, femaledefaultaid);
            AvatarManager.Instance.SetModelLoaderDefaultConfig(interval, maxshowavatarcount, maxpersionalcount, (modelloadansys>0), (loadanimaton>0));
            AvatarManager.Instance.SetAvatarManagerTimer(initavatarframe, checkavatarcountframe);
        }

        int GetJsonIntValue(JsonData jd,string key)
        {
            // The value is read as text and parsed, so both numeric and quoted JSON values work.
            // Text that is not an integer yields 0; for example "3" gives 3 and "3.5" gives 0.
            string svalue = jd[key].ToString();
            int value = 0;
            int.TryParse(svalue, out value);
            return value;
        }

        float GetJsonFloatValue(JsonData jd, string key)
        {
            string svalue = jd[key].ToString();
            float value;
            // InvariantCulture makes "0.5" parse with a dot under any system locale. Failure gives
            // 1, not 0.
            if (!float.TryParse(svalue, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                value = 1f;
            }
            return value;
        }

        public override void Update()
        {
            base.Update();

        }

        IEnumerator GetAvatarManagerConfig(Action<string> callback)
        {
            UnityWebRequest www = UnityWebRequest.Get(configurl);
            yield return www.SendWebRequest();
            // An empty error string means success, and only then does the callback get the body
            // text. The request is disposed after either branch.
            if (string.IsNullOrEmpty(www.error))
            {
                if (callback != null)
                {
                    callback(www.downloadHandler.text);
                }
            }
            else
            {
                Debug.LogError("DownLoad file Error " + configurl);
            }
            www.Dispose();
        }
    }
}
