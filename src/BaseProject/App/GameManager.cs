// The main app's GameManager (singleton holding every controller) and its small static state holders (DllMain, GameDataManager, MessageDataManager).
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Messages;

/// <summary>
/// Holds one reference per controller, reached as GameManager.Instance.x; when none exists,
/// Instance adds a bare GameManager whose Awake builds the controllers.
/// </summary>
public class GameManager : MonoBehaviour
{
    static GameManager instance;
    public static GameManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("GameManager").AddComponent<GameManager>();
            }
            return instance;
        }
    }

    public bool isAuthFaild;
    public float sendavatarWaitTime = 2f;
    public bool ConnectSpaceVoice = true;

    public UserLoginController userLoginController;
    public InfoController infoController;
    public OrderController orderController;
    public TimerManager timerManager;
    public BigScreenController bigScreenController;
    public OvrAvatarWSSender ovrAvatarWSSender;
    public SceneLoader sceneLoader;
    public SceneAssetManager sceneAssetManager;
    public QualitySettingController qualitySettingController;
    public TakePhoeoController takePhoeoController;
    public SelfDrawLineController SelfDrawLineController;
    public GME GMEController;
    public AvatarManager avatarManager;
    public SelectorController selectorController;
    public VRSelector selector;
    public PlayceporterController playceporterController;

    void Awake()
    {
        // Set first, so controllers whose Awake reaches GameManager.Instance while being added
        // below find this object instead of creating a second one.
        instance = this;
        // controllers the start did not place get an object of their own under the GameManager
        if (userLoginController == null) userLoginController = Add<UserLoginController>();
        if (infoController == null) infoController = Add<InfoController>();
        if (orderController == null) orderController = Add<OrderController>();
        if (timerManager == null) timerManager = Add<TimerManager>();
        if (bigScreenController == null) bigScreenController = Add<BigScreenController>();
        if (ovrAvatarWSSender == null) ovrAvatarWSSender = Add<OvrAvatarWSSender>();
        if (sceneLoader == null) sceneLoader = Add<SceneLoader>();
        if (sceneAssetManager == null) sceneAssetManager = Add<SceneAssetManager>();
        if (qualitySettingController == null) qualitySettingController = Add<QualitySettingController>();
        if (takePhoeoController == null) takePhoeoController = Add<TakePhoeoController>();
        if (SelfDrawLineController == null) SelfDrawLineController = Add<SelfDrawLineController>();
        if (GMEController == null) GMEController = Add<GME>();
        if (avatarManager == null) avatarManager = Add<AvatarManager>();
        if (selectorController == null) selectorController = Add<SelectorController>();
        // Looked up on the selector controller's own object, so it stays null unless that object
        // also carries a VRSelector.
        if (selector == null) selector = selectorController.GetComponent<VRSelector>();
        if (playceporterController == null) playceporterController = Add<PlayceporterController>();
        // The room client is created on each Awake and kept only as a child object, not in a
        // field.
        Add<RoomClient>();
        MessageDispatcher.AddListener(VrDispMessageType.SpeakStatusChange.ToString(), delegate (IMessage msg)
        {
            // The sender is read as the avatar id, with 1 while speaking and -1 otherwise; a later
            // change for the same id overwrites the entry.
            GameDataManager.avatarData.AvatarMicStatusDic[(string)msg.Sender] = (bool)msg.Data ? 1f : -1f;
        });
    }

    T Add<T>() where T : Component
    {
        // Each controller gets its own child object named after its type, for example
        // TimerManager.
        GameObject go = new GameObject(typeof(T).Name);
        go.transform.SetParent(transform);
        return go.AddComponent<T>();
    }

    // a new object under parent, for the parts a controller shows when the start gave none
    public static GameObject Child(Transform parent, string name)
    {
        // The new object has no components; the caller adds what it needs.
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }
}

public static class DllMain
{
    public static bool LoadsceneLocked;
    public static bool isguestlogin;
}

public static class MessageDataManager
{
    public class RoomData
    {
        /// <summary>
        /// Starts true; nothing in this code sets it back.
        /// </summary>
        public bool isfirstopen = true;
    }

    public static RoomData roomData = new RoomData();
}

namespace GameDataManager
{
    // room connection state, kept by the room client
    public static class socketIOData
    {
        public static bool isonline;
        public static bool isinroom;
        public static bool isReconect;
    }

    // each member's mic level by avatar id, from SpeakStatusChange
    public static class avatarData
    {
        public static Dictionary<string, float> AvatarMicStatusDic = new Dictionary<string, float>();
    }
}
