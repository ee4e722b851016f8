// MELTAVIA's web helpers: WebRequest/WebResponse (HTTP through UnityWebRequest in a coroutine on mStaticThings.I), LocalFileCache (downloads once into persistentDataPath/cache) and the SN start's answer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using MELTAVIA.Caches;

namespace MELTAVIA.Net
{
    /// <summary>
    /// What a request hands back. Error stays null on success, and then only the member for the
    /// request's kind is filled: txt, img or localpath. Progress callbacks get a fresh instance
    /// with only DownloadProgress set.
    /// </summary>
    public class WebResponse
    {
        public string Error;
        public string txt;
        public Texture2D img;
        public string localpath;
        public float DownloadProgress;
        internal byte[] bytes;
    }

    // A running request: callbacks come on the frame thread, progress once a frame while downloading.
    public class WebRequest
    {
        /// <summary>
        /// Held only while the network transfer runs, so that Cancel can dispose it.
        /// </summary>
        UnityWebRequest request;
        /// <summary>
        /// Cleared when Run ends, so that a later Cancel does not stop a coroutine that has already
        /// finished.
        /// </summary>
        Coroutine coroutine;

        // GET, or a form POST when form has fields.
        public static WebRequest GetTxt(string url, Dictionary<string, object> form, Action<WebResponse> done, Action<WebResponse> progress = null, Dictionary<string, string> headers = null, int timeout = 0)
        {
            return Send(url, form, headers, timeout, false, null, done, progress);
        }

        public static WebRequest GetImg(string url, Action<WebResponse> done, Action<WebResponse> progress = null, int timeout = 0)
        {
            // A timeout of zero or less falls back to ImgTimeOutSetting, in seconds (60 unless
            // changed).
            return Send(url, null, null, timeout > 0 ? timeout : LocalFileCache.ImgTimeOutSetting, true, null, done, progress);
        }

        /// <summary>
        /// The coroutine is started on mStaticThings.I, so that object must exist and stay active
        /// for the callbacks to come. A non-null savepath makes the result a file on disk instead
        /// of text or an image.
        /// </summary>
        internal static WebRequest Send(string url, Dictionary<string, object> form, Dictionary<string, string> headers, int timeout, bool isimg, string savepath, Action<WebResponse> done, Action<WebResponse> progress)
        {
            WebRequest wr = new WebRequest();
            wr.coroutine = mStaticThings.I.StartCoroutine(wr.Run(url, form, headers, timeout, isimg, savepath, done, progress));
            return wr;
        }

        /// <summary>
        /// Stops the coroutine and frees the request, so done is never called for a cancelled
        /// request.
        /// </summary>
        public void Cancel()
        {
            if (coroutine != null)
            {
                mStaticThings.I.StopCoroutine(coroutine);
                coroutine = null;
            }
            if (request != null)
            {
                request.Dispose();
                request = null;
            }
        }

        IEnumerator Run(string url, Dictionary<string, object> form, Dictionary<string, string> headers, int timeout, bool isimg, string savepath, Action<WebResponse> done, Action<WebResponse> progress)
        {
            WebResponse res = new WebResponse();
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                // The yield delays the callback to a later frame. Without it, done would run
                // inside Send, before Send stores the coroutine.
                yield return null;
                string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;
                // When the path is the save path itself, it is a cache hit from GetLocalPath.
                // Nothing is read and bytes stay null, so the save step below only reports
                // localpath.
                if (path != savepath && File.Exists(path))
                {
                    res.bytes = File.ReadAllBytes(path);
                }
                else if (path != savepath)
                {
                    res.Error = "File not found: " + path;
                }
            }
            else
            {
                if (form == null || form.Count == 0)
                {
                    request = UnityWebRequest.Get(url);
                }
                else
                {
                    // The form is encoded as key=value pairs joined with '&', both sides
                    // URL-escaped, and a null value becomes an empty string. For example, {a:1,
                    // b:"x y"} becomes "a=1&b=x%20y".
                    StringBuilder body = new StringBuilder();
                    foreach (KeyValuePair<string, object> kv in form)
                    {
                        if (body.Length > 0) body.Append('&');
                        body.Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value == null ? "" : kv.Value.ToString()));
                    }
                    request = new UnityWebRequest(url, "POST");
                    request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body.ToString()));
                    request.downloadHandler = new DownloadHandlerBuffer();
                    request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> kv in headers)
                    {
                        request.SetRequestHeader(kv.Key, kv.Value);
                    }
                }
                if (timeout > 0)
                {
                    request.timeout = timeout;
                }
                UnityWebRequest req = request;
                req.SendWebRequest();
                // Progress is reported once a frame while the request runs, before the frame
                // yields.
                while (!req.isDone)
                {
                    if (progress != null)
                    {
                        progress(new WebResponse() { DownloadProgress = req.downloadProgress });
                    }
                    yield return null;
                }
                // On a network or HTTP error, res carries only Error. The save, image and text
                // steps below are skipped, but done is still called.
                if (req.isNetworkError || req.isHttpError)
                {
                    res.Error = req.error;
                }
                else
                {
                    res.bytes = req.downloadHandler.data;
                }
                req.Dispose();
                request = null;
            }
            coroutine = null;
            if (res.Error == null)
            {
                res.DownloadProgress = 1f;
                if (savepath != null)
                {
                    if (res.bytes != null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(savepath));
                        // Writing to a .tmp file and then moving it over savepath (overwriting)
                        // means savepath never holds a partly written file.
                        File.WriteAllBytes(savepath + ".tmp", res.bytes);
                        File.Move(savepath + ".tmp", savepath, true);
                    }
                    res.localpath = savepath;
                }
                else if (isimg)
                {
                    Texture2D tex = new Texture2D(2, 2);
                    // LoadImage resizes the 2×2 placeholder to the image's own size. It returns
                    // false when the bytes are not a decodable image.
                    if (tex.LoadImage(res.bytes))
                    {
                        res.img = tex;
                    }
                    else
                    {
                        res.Error = "Not an image: " + url;
                    }
                }
                else
                {
                    res.txt = Encoding.UTF8.GetString(res.bytes);
                }
            }
            if (done != null)
            {
                done(res);
            }
        }
    }
}

namespace MELTAVIA.Caches
{
    public static class LocalFileCache
    {
        /// <summary>
        /// Default timeouts in seconds for images and cached files, used when a caller passes zero
        /// or less.
        /// </summary>
        public static int ImgTimeOutSetting = 60;
        public static int FileTimeOutSetting = 600;

        static string CacheFolder
        {
            get { return Path.Combine(Application.persistentDataPath, "cache"); }
        }

        // The local path of url's file in version sign, kept as "<name>_<url and sign hash><ext>": downloaded once, then answered from the cache.
        // Avatar files are cached with name = the avatar id (DeleteAvatar finds them so).
        public static MELTAVIA.Net.WebRequest GetLocalPath(string url, string sign, string name, Action<MELTAVIA.Net.WebResponse> done, Action<MELTAVIA.Net.WebResponse> progress = null, bool isbundle = false, bool isimg = false, bool forceupdate = false, bool isscene = false, int timeout = 0)
        {
            string ext = Path.GetExtension(url.Split('?')[0]);
            // The name is followed by the first 8 hex characters of the md5 of url plus sign. A
            // new sign therefore gives a new file name and a fresh download, while the old file
            // stays on disk.
            string localpath = Path.Combine(CacheFolder, name + "_" + VRUtils.GetMD5(url + sign).Substring(0, 8) + ext);
            // If the file is already cached, the local path itself becomes the url, which Run
            // treats as a cache hit. forceupdate skips this and downloads again, overwriting the
            // file.
            if (!forceupdate && File.Exists(localpath))
            {
                url = localpath;
            }
            return MELTAVIA.Net.WebRequest.Send(url, null, null, timeout > 0 ? timeout : FileTimeOutSetting, false, localpath, done, progress);
        }

        public static void DeleteAvatar(string aid)
        {
            if (!Directory.Exists(CacheFolder))
            {
                return;
            }
            // Matches every cached file whose name starts with the avatar id and '_', across all
            // signs.
            foreach (string file in Directory.GetFiles(CacheFolder, aid + "_*"))
            {
                File.Delete(file);
            }
        }
    }
}
