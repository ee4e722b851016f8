// The main app's avatar manager: an avatar root with a child per room member (CustomAvatarDriver), their frames and the admin's selection.
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Messages;

public class AvatarManager : MonoBehaviour
{
    /// <summary>
    /// Instance resolves through GameManager on every access, so it is only valid once
    /// GameManager.Instance.avatarManager has been assigned.
    /// </summary>
    public static AvatarManager Instance
    {
        get
        {
            return GameManager.Instance.avatarManager;
        }
    }

    /// <summary>
    /// SelectwsAvatarFrames is the admin's current selection. OnAvatarListChange prunes it to
    /// members still in the room, and ClearAvatars empties it.
    /// </summary>
    public List<WsAvatarFrame> SelectwsAvatarFrames = new List<WsAvatarFrame>();
    public bool CancelAllSelect;

    /// <summary>
    /// CustomAvatarDriver.CheckAvatarActionUseAnimation reads this flag, and
    /// SetModelLoaderDefaultConfig overwrites it.
    /// </summary>
    public bool loadanimaton = true;
    /// <summary>
    /// initavatarframe is the number of frames each driver waits after Start, or after an aid
    /// change, before loading its mesh. For example, with 5 and a start at frame 100, the earliest
    /// load is at frame 105.
    /// </summary>
    public int initavatarframe = 5;

    // each avatar's gender ("0" female) by its aid, from the avatar list
    public Dictionary<string, string> avatargenders = new Dictionary<string, string>();
    GameObject avatarroot;
    /// <summary>
    /// drivers is keyed by member id. Each value sits on a child of the avatar root named by that
    /// id, and a destroyed driver can remain as a null-comparing entry until replaced or removed.
    /// </summary>
    Dictionary<string, CustomAvatarDriver> drivers = new Dictionary<string, CustomAvatarDriver>();

    void Awake()
    {
        GetAvatarRoot();
    }

    void OnEnable()
    {
        MessageDispatcher.AddListener(VrDispMessageType.EnterRoom.ToString(), OnEnterRoom, true);
        MessageDispatcher.AddListener(VrDispMessageType.AvatarListChange.ToString(), OnAvatarListChange, true);
        MessageDispatcher.AddListener(VrDispMessageType.OnLoadAvatar.ToString(), OnLoadAvatar, true);
    }

    void OnDisable()
    {
        MessageDispatcher.RemoveListener(VrDispMessageType.EnterRoom.ToString(), OnEnterRoom, true);
        MessageDispatcher.RemoveListener(VrDispMessageType.AvatarListChange.ToString(), OnAvatarListChange, true);
        MessageDispatcher.RemoveListener(VrDispMessageType.OnLoadAvatar.ToString(), OnLoadAvatar, true);
    }

    void OnLoadAvatar(IMessage msg)
    {
        // The payload must be a JsonData array whose entries all carry both keys, otherwise this
        // throws. A repeated aid keeps the last gender in the list.
        LitJson.JsonData list = (LitJson.JsonData)msg.Data;
        for (int i = 0; i < list.Count; i++)
        {
            avatargenders[list[i]["vr_avatars_id"].ToString()] = list[i]["vr_avatars_gender"].ToString();
        }
    }

    public GameObject GetAvatarRoot()
    {
        // Unity's null check also catches a destroyed root, so a new AvatarRoot is created under
        // this object on the next call.
        if (avatarroot == null)
        {
            avatarroot = new GameObject("AvatarRoot");
            avatarroot.transform.SetParent(transform);
        }
        return avatarroot;
    }

    void OnEnterRoom(IMessage msg)
    {
        WsAvatarFrame frame = msg.Data as WsAvatarFrame;
        if (frame != null)
        {
            AddAvatar(frame);
        }
    }

    /// <summary>
    /// The list is the full membership. For example, with drivers {a, b} and a list {b, c}, b's
    /// frame is updated, c is created, and a is removed.
    /// </summary>
    void OnAvatarListChange(IMessage msg)
    {
        WsAvatarFrameList list = msg.Data as WsAvatarFrameList;
        if (list == null || list.alist == null)
        {
            return;
        }
        List<string> ids = new List<string>();
        // The three shared collections are cleared before refilling so they mirror this list
        // exactly. A repeated id is added twice to the lists but only once to the dictionary.
        mStaticThings.AllStaticAvatarList.Clear();
        mStaticThings.AllStaticAvatarsDic.Clear();
        mStaticThings.AllActiveAvatarList.Clear();
        for (int i = 0; i < list.alist.Count; i++)
        {
            WsAvatarFrame frame = list.alist[i];
            ids.Add(frame.id);
            mStaticThings.AllStaticAvatarList.Add(frame.id);
            mStaticThings.AllStaticAvatarsDic[frame.id] = frame;
            mStaticThings.AllActiveAvatarList.Add(frame.id);
            AddAvatar(frame);
        }
        // The keys are copied because RemoveAvatar removes entries from drivers while this loop
        // runs.
        foreach (string id in new List<string>(drivers.Keys))
        {
            if (!ids.Contains(id))
            {
                RemoveAvatar(id);
            }
        }
        // The loop walks backwards so that RemoveAt does not shift an unvisited element into the
        // index just checked.
        for (int i = SelectwsAvatarFrames.Count - 1; i >= 0; i--)
        {
            if (!ids.Contains(SelectwsAvatarFrames[i].id))
            {
                SelectwsAvatarFrames.RemoveAt(i);
            }
        }
    }

    void AddAvatar(WsAvatarFrame frame)
    {
        CustomAvatarDriver driver;
        // The null test catches a driver whose object was destroyed. That entry is then
        // overwritten by a fresh object below.
        if (drivers.TryGetValue(frame.id, out driver) && driver != null)
        {
            driver.SetAvatarFrame(frame);
            return;
        }
        GameObject go = new GameObject(frame.id);
        go.transform.SetParent(GetAvatarRoot().transform);
        driver = go.AddComponent<CustomAvatarDriver>();
        driver.SetAvatarFrame(frame);
        drivers[frame.id] = driver;
    }

    void RemoveAvatar(string id)
    {
        CustomAvatarDriver driver;
        if (drivers.TryGetValue(id, out driver))
        {
            // The entry is removed before DeleteCustomAvatarWSDriver is sent, so listeners looking
            // the id up no longer find it.
            drivers.Remove(id);
            MessageDispatcher.SendMessageData("DeleteCustomAvatarWSDriver", id);
            if (driver != null)
            {
                Destroy(driver.gameObject);
            }
        }
    }

    public void ClearAvatars()
    {
        // The keys are copied because RemoveAvatar edits the dictionary during the loop.
        foreach (string id in new List<string>(drivers.Keys))
        {
            RemoveAvatar(id);
        }
        SelectwsAvatarFrames.Clear();
    }

    public Dictionary<string, CustomAvatarDriver> GetAllAvatarDrivers()
    {
        // This returns the live dictionary itself, so a caller's changes alter the manager's own
        // bookkeeping.
        return drivers;
    }

    // the avatars whose mesh is loaded: at most MaxAvatarMeshNumber load
    public int GetMeshCount()
    {
        int n = 0;
        foreach (CustomAvatarDriver driver in drivers.Values)
        {
            // A destroyed driver, or one whose model has not loaded yet, does not count towards
            // the cap checked in CustomAvatarDriver.Update.
            if (driver != null && driver.GetAvatarModel() != null)
            {
                n++;
            }
        }
        return n;
    }

    public WsAvatarFrameJian GetCurrentAvatarFrameJian()
    {
        Transform root = mStaticThings.I.MainVRROOT;
        WsAvatarFrameJian frame = new WsAvatarFrameJian();
        frame.id = mStaticThings.I.mAvatarID;
        frame.lp = CommonVREventController.I.lpose;
        // Without a rig, wp, wr and ws keep the defaults of a new WsAvatarFrameJian.
        if (root != null)
        {
            frame.wp = root.position;
            frame.wr = root.rotation;
            frame.ws = root.localScale;
        }
        return frame;
    }

    public void RecieveWsAvatar(WsAvatarFrameJian frame)
    {
        if (frame == null)
        {
            return;
        }
        CustomAvatarDriver driver;
        // A frame for an id with no live driver is dropped without a message.
        if (drivers.TryGetValue(frame.id, out driver) && driver != null)
        {
            driver.RecieveFrame(frame);
        }
    }

    public void SetSelfAvatarSitRotation(Quaternion look)
    {
        CustomAvatarDriver driver;
        if (drivers.TryGetValue(mStaticThings.I.mAvatarID, out driver) && driver != null)
        {
            // A pending rotation lerp would keep writing the rotation on the next Update and undo
            // the seated look, so it is removed first.
            driver.GetInterpolatControl().RemoveItem(driver.transform, TransformInterpolat.InterpolatType.Rotation);
            driver.transform.rotation = look;
        }
    }

    // avatars download from the file host as they are: of the download settings nothing is kept
    public void SetDownloadDefaultConfig(bool loadansys, int retrycount, int downloadtimeout, string maledefaultaid, string femaledefaultaid)
    {
    }

    // of the loader settings, whether loaded avatars animate
    public void SetModelLoaderDefaultConfig(float interval, int maxshowavatarcount, int maxpersionalcount, bool modelloadansys, bool loadanimaton)
    {
        this.loadanimaton = loadanimaton;
    }

    // of the timers, the frames before an avatar's mesh loads
    public void SetAvatarManagerTimer(int initavatarframe, int checkavatarcountframe)
    {
        this.initavatarframe = initavatarframe;
    }
}
