// The main app's scene loading: SceneLoader (start scene, linked scene, GC) and SceneAssetManager (loads a fetched scene, also on FrameWork message 709).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using com.ootii.Messages;
using FrameWork;

/// <summary>
/// isSceneLoading is set true by SceneAssetManager.IE_LoadScene when a load begins and set false by
/// IE_LoadStartScene and by SceneAssetManager.StopLoading. The ConnectAvatars listener in Awake
/// skips linked-scene loads while it is true.
/// </summary>
public class SceneLoader : MonoBehaviour
{
    public bool isLinkedSceneCheckFirst;
    public bool isSceneLoading;

    // joining a room whose linked scene is not the loaded one loads it (a stand-alone room's is loaded by the room choice)
    void Awake()
    {
        MessageDispatcher.AddListener(VrDispMessageType.ConnectAvatars.ToString(), delegate (IMessage msg)
        {
            WsSceneInfo link = mStaticThings.I.nowRoomLinkScene;
            // A linked load starts only when no load is running, the room names a linked scene,
            // and that scene differs from the loaded one. For example, a link of "A" while
            // mScene.scene is "A" does nothing.
            if (!isSceneLoading && !string.IsNullOrEmpty(link.scene) && link.scene != mStaticThings.I.mScene.scene)
            {
                // The request can still be dropped, because LoadLoacalScene returns early while
                // DllMain.LoadsceneLocked is set.
                LoadNextScene(link, true);
            }
        });
    }

    public void LoadStartScene()
    {
        // Stopping the pending scene coroutine first keeps its completion steps (the mScene update
        // and the end messages) from running after the start scene is loaded.
        GameManager.Instance.sceneAssetManager.StopLoading();
        StartCoroutine(IE_LoadStartScene());
    }

    IEnumerator IE_LoadStartScene()
    {
        // Single mode unloads every open scene, so all scene objects that are not marked
        // persistent are gone after this yield.
        yield return SceneManager.LoadSceneAsync("Start", LoadSceneMode.Single);
        isSceneLoading = false;
        // Emptying scene and version means a later ConnectAvatars that carries any non-empty
        // linked scene will differ from it and trigger a load.
        mStaticThings.I.mScene.scene = "";
        mStaticThings.I.mScene.version = "";
        MessageDispatcher.SendMessage(this, VrDispMessageType.HFSceneChanged.ToString(), "Start", 0f);
        MessageDispatcher.SendMessage(this, VrDispMessageType.LoadingSceneEndImage.ToString(), "Start", 0f);
    }

    // the room's linked scene
    public void LoadNextScene(WsSceneInfo info, bool isnew)
    {
        // The room's scene string becomes the remote scene's id, and IE_LoadScene passes that id
        // straight to SceneManager.LoadSceneAsync as the scene name.
        WsRemoteScene scene = new WsRemoteScene() { id = info.scene, name = info.name, version = info.version };
        GameManager.Instance.sceneAssetManager.LoadLoacalScene(scene, info.iskod, info.kod, info.cryptAPI, info.ckind, isnew);
    }

    public void CleanCachesAndGC()
    {
        // Assets that loaded scenes no longer reference are unloaded, then a managed collection is
        // forced; both run on the calling frame.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
}

// Loads a scene, then tells the app: HFSceneChanged, SceneAssetLoadEnd, LoadingSceneEndImage and VrScenePrefabLoadEnd with the room's data.
public class SceneAssetManager : MsgHandler
{
    /// <summary>
    /// loading holds the running IE_LoadScene coroutine and is null when none runs. It is cleared
    /// when a load finishes and when StopLoading cancels it.
    /// </summary>
    Coroutine loading;
    /// <summary>
    /// roomdata stays null until a ConnectAvatars payload arrives. After that it holds the latest
    /// one from either message.
    /// </summary>
    ConnectAvatars roomdata;

    public override void Awake()
    {
        base.Awake();
        // HandleMsg ignores msgId and treats every message as the five-part scene payload, so this
        // list must hold only that id.
        InitMsg(new List<int> { 709 });
        MessageDispatcher.AddListener(VrDispMessageType.ConnectAvatars.ToString(), KeepRoomData);
        // Both messages write the same field, so whichever arrives last is the data later sent
        // with VrScenePrefabLoadEnd.
        MessageDispatcher.AddListener(VrDispMessageType.Setnoderoomdata.ToString(), KeepRoomData);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        MessageDispatcher.RemoveListener(VrDispMessageType.ConnectAvatars.ToString(), KeepRoomData);
        MessageDispatcher.RemoveListener(VrDispMessageType.Setnoderoomdata.ToString(), KeepRoomData);
    }

    void KeepRoomData(IMessage msg)
    {
        // Any other payload type is ignored and the previous room data is kept.
        if (msg.Data is ConnectAvatars)
        {
            roomdata = msg.Data as ConnectAvatars;
        }
    }

    // 709: scene, iskod, kod file, key, kind
    public override void HandleMsg(int msgId, object data)
    {
        FiveParamMsg m = data as FiveParamMsg;
        // The casts need exact types: a null or non-FiveParamMsg payload throws here, and data2
        // and data5 must be a boxed bool and a boxed int. Loads started this way always pass isnew
        // as true.
        LoadLoacalScene(m.data1 as WsRemoteScene, (bool)m.data2, m.data3 as WsMediaFile, m.data4 as string, (int)m.data5, true);
    }

    public void LoadLoacalScene(WsRemoteScene scene, bool iskod, WsMediaFile kod, string crypt, int ckind, bool isnew)
    {
        // While locked, the request is dropped rather than queued, and any load already running
        // continues.
        if (DllMain.LoadsceneLocked)
        {
            return;
        }
        // Cancelling before starting means two quick requests leave only the second one to update
        // mScene and send the end messages.
        StopLoading();
        loading = StartCoroutine(IE_LoadScene(scene, iskod, kod, crypt, ckind));
    }

    IEnumerator IE_LoadScene(WsRemoteScene scene, bool iskod, WsMediaFile kod, string crypt, int ckind)
    {
        // StopLoading has just set the flag false if it cancelled a load; it is raised again here
        // for the new load.
        GameManager.Instance.sceneLoader.isSceneLoading = true;
        yield return SceneManager.LoadSceneAsync(scene.id, LoadSceneMode.Single);
        // The handle is cleared before the notifications, so a StopLoading called by a listener
        // below finds nothing to stop and leaves isSceneLoading alone.
        loading = null;
        WsSceneInfo now = mStaticThings.I.mScene;
        now.scene = scene.id;
        now.name = scene.name;
        now.version = scene.version;
        now.iskod = iskod;
        now.kod = kod;
        now.cryptAPI = crypt;
        now.ckind = ckind;
        // The finished load is reported at full progress, signed with the scene id and marked as a
        // scene load.
        MessageDispatcher.SendMessage(this, VrDispMessageType.SceneLoadingProgress.ToString(), new WsProgressInfo() { wsid = mStaticThings.I.mAvatarID, name = scene.name, progress = 1f, sign = scene.id, issceneload = true }, 0f);
        MessageDispatcher.SendMessage(this, VrDispMessageType.HFSceneChanged.ToString(), scene.id, 0f);
        MessageDispatcher.SendMessage(this, "SceneAssetLoadEnd", scene, 0f);
        MessageDispatcher.SendMessage(this, VrDispMessageType.LoadingSceneEndImage.ToString(), scene, 0f);
        // If no room data has arrived, an empty ConnectAvatars is sent, so listeners never receive
        // null.
        MessageDispatcher.SendMessage(this, VrDispMessageType.VrScenePrefabLoadEnd.ToString(), roomdata ?? new ConnectAvatars(), 0f);
    }

    public void StopLoading()
    {
        // When nothing is loading, this is a no-op and isSceneLoading keeps its value.
        if (loading != null)
        {
            StopCoroutine(loading);
            loading = null;
            GameManager.Instance.sceneLoader.isSceneLoading = false;
        }
    }

    // scene files are downloaded by the hot-fix SceneLoadingController; nothing downloads here
    public void StopDownloadScene()
    {
    }
}
