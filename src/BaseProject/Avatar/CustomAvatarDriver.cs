// The main app's per-member avatar: its frame, model (with a "Hips" child), local show state, 3D voice level and transform interpolation.
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Messages;

/// <summary>
/// None and ForceOnvideAvatar clear the animation hide and ForceHideAvatar sets it. Normal, show
/// and hide are stored as the local show state.
/// </summary>
public enum LocalForceShowAvatar
{
    None,
    normal,
    show,
    hide,
    ForceHideAvatar,
    ForceOnvideAvatar
}

public class CustomAvatarDriver : MonoBehaviour
{
    /// <summary>
    /// avatarframe is null until SetAvatarFrame is called, and Update waits for it before loading a
    /// model.
    /// </summary>
    WsAvatarFrame avatarframe;
    WsAvatarFrameJian lastframe;
    Transform model;
    /// <summary>
    /// meshdestroyed stops Update from reloading a mesh removed by DestroyAvatarMesh, until
    /// SetAvatarFrame brings a different aid.
    /// </summary>
    bool meshdestroyed;
    LocalForceShowAvatar localshow = LocalForceShowAvatar.normal;
    /// <summary>
    /// animationhide hides the model whatever localshow or distance say.
    /// </summary>
    bool animationhide;
    TransformInterpolat interpolat = new TransformInterpolat();
    int startframe;

    void OnEnable()
    {
        // Every driver listens to the same message name, and OnDestroyAvatarMesh keeps only
        // messages whose sender is this driver.
        MessageDispatcher.AddListener("DestroyAvatarMesh", OnDestroyAvatarMesh);
    }

    void OnDisable()
    {
        MessageDispatcher.RemoveListener("DestroyAvatarMesh", OnDestroyAvatarMesh);
    }

    void Start()
    {
        startframe = Time.frameCount;
    }

    void Update()
    {
        // The load waits for a frame, the initial delay and a free slot. For example, with
        // MaxAvatarMeshNumber 10 and 10 models loaded, it waits until one is gone. LoadModel sets
        // model at once, so the next driver's count in the same frame already includes it.
        if (model == null && !meshdestroyed && avatarframe != null && Time.frameCount - startframe >= AvatarManager.Instance.initavatarframe && AvatarManager.Instance.GetMeshCount() < mStaticThings.I.MaxAvatarMeshNumber)
        {
            LoadModel();
        }
        // The interpolation is ticked before UpdateShow, so the distance check uses this frame's
        // position.
        interpolat.Update(Time.deltaTime);
        UpdateShow();
    }

    void OnDestroy()
    {
        interpolat.Clear();
    }

    void LoadModel()
    {
        GameObject go = new GameObject(string.IsNullOrEmpty(avatarframe.aid) ? "model" : avatarframe.aid);
        // With worldPositionStays false, the model sits at the driver's own position and rotation.
        go.transform.SetParent(transform, false);
        GameObject hips = new GameObject("Hips");
        hips.transform.SetParent(go.transform, false);
        model = go.transform;
        // Visibility is applied before AvatarLoaded is sent, so listeners get the model already in
        // its shown or hidden state.
        UpdateShow();
        MessageDispatcher.SendMessageData(VrDispMessageType.AvatarLoaded.ToString(), transform);
        // the own avatar's gender sets the seat action times
        if (GetAvatarId() == mStaticThings.I.mAvatarID) MessageDispatcher.SendMessageData(VrDispMessageType.CheckAavatarSex.ToString(), transform);
    }

    void OnDestroyAvatarMesh(IMessage msg)
    {
        // SetAvatarFrame sends this message with itself as sender, which is how a driver destroys
        // only its own mesh.
        if (msg.Sender as CustomAvatarDriver == this && model != null)
        {
            Destroy(model.gameObject);
            model = null;
            meshdestroyed = true;
        }
    }

    public void SetAvatarFrame(WsAvatarFrame frame)
    {
        // This runs only when a loaded model's aid changes. The flag is reset after the send, so a
        // destroy handled during the send still lets Update load the new aid's model once
        // initavatarframe frames have passed again.
        if (avatarframe != null && model != null && avatarframe.aid != frame.aid)
        {
            MessageDispatcher.SendMessage(this, "DestroyAvatarMesh", model.gameObject, 0);
            meshdestroyed = false;
            startframe = Time.frameCount;
        }
        avatarframe = frame;
    }

    public void RecieveFrame(WsAvatarFrameJian frame)
    {
        // AvatarActionController applies the frame to this driver before it is stored as the last
        // frame.
        AvatarActionController.Instance.SyncAvatarTransform(this, frame);
        lastframe = frame;
    }

    void UpdateShow()
    {
        if (model == null)
        {
            return;
        }
        bool inrange = true;
        Transform self = mStaticThings.I.MainVRROOT;
        float maxdis = mStaticThings.I.MaxAvatarMeshHideDistance;
        // The own avatar and a MaxAvatarMeshHideDistance of 0 or less skip the distance test.
        if (self != null && maxdis > 0 && GetAvatarId() != mStaticThings.I.mAvatarID)
        {
            inrange = Vector3.Distance(self.position, transform.position) <= maxdis;
        }
        // For example, with maxdis 20 and distance 25, normal hides the model, show keeps it
        // visible, and hide or the animation hide always win.
        bool visible = !animationhide && localshow != LocalForceShowAvatar.hide && (localshow == LocalForceShowAvatar.show || inrange);
        // The state is compared first, so SetActive is only called on a change.
        if (model.gameObject.activeSelf != visible)
        {
            model.gameObject.SetActive(visible);
        }
    }

    public void SetLocalForceAvatarShow(LocalForceShowAvatar show)
    {
        // Only ForceHideAvatar, ForceOnvideAvatar and None touch animationhide, and they leave
        // localshow as it was.
        if (show == LocalForceShowAvatar.ForceHideAvatar)
        {
            animationhide = true;
        }
        else if (show == LocalForceShowAvatar.ForceOnvideAvatar || show == LocalForceShowAvatar.None)
        {
            animationhide = false;
        }
        else
        {
            localshow = show;
        }
        UpdateShow();
    }

    // the member's voice gain (0..100, Agora's range) by distance within the room's voice range; 0 is out of reach
    public float Get3DMicVol()
    {
        Transform self = mStaticThings.I.MainVRROOT;
        if (self == null || GetAvatarId() == mStaticThings.I.mAvatarID)
        {
            return 100f;
        }
        // For example, with a voice range of 10 and a distance of 4, the result is (1 − 0.4) × 100
        // = 60, and any distance of 10 or more gives 0.
        return Mathf.Clamp01(1f - Vector3.Distance(self.position, transform.position) / mStaticThings.I.nowRoomVoiceRange) * 100f;
    }

    public WsAvatarFrame GetAvatarFrame()
    {
        return avatarframe;
    }

    public string GetAvatarId()
    {
        // Before a frame arrives, this falls back to the object name, which AvatarManager sets to
        // the member id.
        return avatarframe != null ? avatarframe.id : name;
    }

    public string GetAvatarAid()
    {
        return avatarframe != null ? avatarframe.aid : "";
    }

    public string GetAvatarGender()
    {
        string gender;
        // An aid missing from the list reads as "1", which differs from the list's female value.
        return AvatarManager.Instance.avatargenders.TryGetValue(GetAvatarAid() ?? "", out gender) ? gender : "1";
    }

    public Transform GetAvatarModel()
    {
        return model;
    }

    public Transform GetTransform()
    {
        return transform;
    }

    public TransformInterpolat GetInterpolatControl()
    {
        return interpolat;
    }

    public WsAvatarFrameJian GetLastAvatarFrameData()
    {
        return lastframe;
    }

    public bool IsFullBody()
    {
        return true;
    }

    public bool IsVrMode()
    {
        return avatarframe != null && avatarframe.vr;
    }

    public bool CheckAvatarActionUseAnimation()
    {
        // Animated actions apply only to members outside VR mode while loading animations is on.
        return AvatarManager.Instance.loadanimaton && !IsVrMode();
    }
}

// Moves a transform's position, rotation or scale to a target over a short time; the avatar driver ticks it each frame.
public class TransformInterpolat
{
    public enum InterpolatType
    {
        Position,
        Rotation,
        Scale
    }

    class Item
    {
        public Transform target;
        public InterpolatType type;
        public Vector3 fromv;
        public Vector3 tov;
        public Quaternion fromq;
        public Quaternion toq;
        public float time;
        public float duration;
    }

    /// <summary>
    /// There is at most one item per target and type, because GetItem removes any existing match
    /// first.
    /// </summary>
    List<Item> items = new List<Item>();

    /// <summary>
    /// A new order restarts from the target's current value, with its time reset to 0.
    /// </summary>
    Item GetItem(Transform target, InterpolatType type, float duration)
    {
        RemoveItem(target, type);
        Item item = new Item { target = target, type = type, duration = duration };
        items.Add(item);
        return item;
    }

    public void SetInterpolatPosition(Transform target, Vector3 pos, float duration, InterpolatType type)
    {
        // Update picks its branch from type, and only Position and Scale items read fromv and tov,
        // so the type passed here must be Position.
        Item item = GetItem(target, type, duration);
        // The start value is captured now, so the lerp begins wherever the target is at the time
        // of the call.
        item.fromv = target.position;
        item.tov = pos;
    }

    public void SetInterpolatRotate(Transform target, Quaternion rot, float duration, InterpolatType type)
    {
        // Only Rotation items read fromq and toq, so the type passed here must be Rotation.
        Item item = GetItem(target, type, duration);
        item.fromq = target.rotation;
        item.toq = rot;
    }

    public void SetInterpolatScale(Transform target, Vector3 scale, float duration, InterpolatType type)
    {
        // The start is the local scale, which the Scale branch writes back.
        Item item = GetItem(target, type, duration);
        item.fromv = target.localScale;
        item.tov = scale;
    }

    public void RemoveItem(Transform target, InterpolatType type)
    {
        items.RemoveAll(i => i.target == target && i.type == type);
    }

    public void Clear()
    {
        items.Clear();
    }

    public void Update(float deltatime)
    {
        // The loop walks backwards because finished or orphaned items are removed inside it.
        for (int i = items.Count - 1; i >= 0; i--)
        {
            Item item = items[i];
            // A destroyed transform compares equal to null, and its item is dropped.
            if (item.target == null)
            {
                items.RemoveAt(i);
                continue;
            }
            item.time += deltatime;
            // For example, with duration 0.5 and 0.2 seconds elapsed, t is 0.4. A duration of 0
            // jumps straight to the target.
            float t = item.duration > 0 ? Mathf.Clamp01(item.time / item.duration) : 1f;
            if (item.type == InterpolatType.Position)
            {
                item.target.position = Vector3.Lerp(item.fromv, item.tov, t);
            }
            else if (item.type == InterpolatType.Rotation)
            {
                item.target.rotation = Quaternion.Lerp(item.fromq, item.toq, t);
            }
            else
            {
                item.target.localScale = Vector3.Lerp(item.fromv, item.tov, t);
            }
            // The final value is written before removal, so the target ends exactly on the goal.
            if (t >= 1f)
            {
                items.RemoveAt(i);
            }
        }
    }
}
