// The main app's VR laser selector and teleporter (self, one member, all or the selected members, through the room).
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using com.ootii.Messages;

public class SelectorController : MonoBehaviour
{
    public bool selectorshow;
    public bool isTeleshow;
    public bool SelectorCtlEnabled = true;

    void Awake()
    {
        // DubbleClickOpenLaser calls GetComponent<VRSelector>() without a check, so the component
        // is guaranteed here.
        if (GetComponent<VRSelector>() == null)
        {
            gameObject.AddComponent<VRSelector>();
        }
    }

    public void DubbleClickOpenLaser(bool open)
    {
        selectorshow = open;
        GetComponent<VRSelector>().ToggleDisplay(open);
        // The local flag, the laser display and the shared SelectorEnabled flag are all set before
        // SelectorEnable is broadcast.
        mStaticThings.I.SelectorEnabled = open;
        MessageDispatcher.SendMessage(this, VrDispMessageType.SelectorEnable.ToString(), open, 0);
    }
}

public class VRSelector : MonoBehaviour
{
    public GameObject LastPointObj;
    public PointerEventData pointer;
    public bool display;

    void Awake()
    {
        pointer = new PointerEventData(EventSystem.current);
    }

    public void ToggleDisplay(bool show)
    {
        display = show;
    }

    // the laser: while shown, it points at the nearest collider within half a metre of the eye's forward ray
    void Update()
    {
        // Clearing the target each frame means a hidden laser, or one that hits nothing, reports
        // no object.
        LastPointObj = null;
        Transform eye = mStaticThings.I.Maincamera;
        if (!display || eye == null)
        {
            return;
        }
        float best = float.MaxValue;
        // Each collider is tested by its transform's position, not its bounds, against the
        // camera's forward ray.
        foreach (Collider c in FindObjectsOfType<Collider>())
        {
            Vector3 d = c.transform.position - eye.position;
            float along = Vector3.Dot(d, eye.forward);
            // For example, a collider 2 m ahead and 0.3 m off the ray qualifies and wins if
            // nothing nearer has been found. Anything behind the eye has along ≤ 0 and is skipped.
            if (along > 0 && along < best && (d - eye.forward * along).magnitude <= 0.5f)
            {
                best = along;
                LastPointObj = c.gameObject;
            }
        }
    }
}

public class PlayceporterController : MonoBehaviour
{
    /// <summary>
    /// This name marks a WsChangeInfo as a teleport order: Teleport sends it and OnChangeData
    /// filters on it.
    /// </summary>
    public const string TeleportAvatarsMsg = "WsTeleportAvatars";

    /// <summary>
    /// teleportSelectedAvatars is used by Teleport for the all kind when the list is non-empty, in
    /// place of every member.
    /// </summary>
    public List<string> teleportSelectedAvatars = new List<string>();
    public int PlaycePortTrigger;
    public int teleAllTrigger;
    public int teleSingleTrigger;
    public bool TelCtlEnabled = true;
    public WsTeleportKind nowtelekind = WsTeleportKind.WSTELEPOT_SELF;
    public CharacterController cc;

    void Awake()
    {
        if (GetComponent<VRPlayceporter>() == null)
        {
            gameObject.AddComponent<VRPlayceporter>();
        }
    }

    void OnEnable()
    {
        MessageDispatcher.AddListener(WsMessageType.OnChangeData.ToString(), OnChangeData, true);
    }

    void OnDisable()
    {
        MessageDispatcher.RemoveListener(WsMessageType.OnChangeData.ToString(), OnChangeData, true);
    }

    public void PlaycePort()
    {
        // StartTeleport first zeroes all three triggers, so after this call only this trigger is
        // 1.
        StartTeleport(WsTeleportKind.WSTELEPOT_SELF);
        PlaycePortTrigger = 1;
    }

    public void TelePortSingle()
    {
        StartTeleport(WsTeleportKind.WSTELEPOT_SINGLE);
        teleSingleTrigger = 1;
    }

    public void TelePortAll()
    {
        StartTeleport(WsTeleportKind.WSTELEPOT_ALL);
        teleAllTrigger = 1;
    }

    void StartTeleport(WsTeleportKind kind)
    {
        // Cancelling first means TeleportConEnable is sent false and then true on every start.
        CancelTeleporter();
        nowtelekind = kind;
        GameManager.Instance.selectorController.isTeleshow = true;
        GetComponent<VRPlayceporter>().ToggleDisplay(true);
        MessageDispatcher.SendMessage(this, VrDispMessageType.TeleportConEnable.ToString(), true, 0);
    }

    public void CancelTeleporter()
    {
        PlaycePortTrigger = 0;
        teleAllTrigger = 0;
        teleSingleTrigger = 0;
        GameManager.Instance.selectorController.isTeleshow = false;
        GetComponent<VRPlayceporter>().ToggleDisplay(false);
        MessageDispatcher.SendMessage(this, VrDispMessageType.TeleportConEnable.ToString(), false, 0);
    }

    public void EnablePlacePort(bool enable)
    {
        TelCtlEnabled = enable;
        if (!enable)
        {
            CancelTeleporter();
        }
    }

    // a member's teleport order: every listed member moves itself there
    void OnChangeData(IMessage msg)
    {
        WsChangeInfo info = msg.Data as WsChangeInfo;
        if (info == null || info.name != TeleportAvatarsMsg || mStaticThings.I.MainVRROOT == null)
        {
            return;
        }
        // a is a comma-joined id list, and members not named in it ignore the order.
        List<string> ids = new List<string>(info.a.Split(','));
        if (!ids.Contains(mStaticThings.I.mAvatarID))
        {
            return;
        }
        string[] p = info.b.Split(',');
        // b must hold at least three invariant-culture numbers, otherwise float.Parse or the
        // indexing throws. For example, "1.5,0,-2" gives (1.5, 0, -2).
        Vector3 pos = new Vector3(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture), float.Parse(p[2], CultureInfo.InvariantCulture));
        mStaticThings.I.MainVRROOT.position = pos;
        MessageDispatcher.SendMessage(this, VrDispMessageType.TELEPORT_TO_MESH.ToString(), pos, 0);
    }
}

public class VRPlayceporter : MonoBehaviour
{
    public float LineDistance = 3f;
    public Vector3 TargetPoint;

    // the line is not drawn here
    public void ToggleDisplay(bool show)
    {
    }

    // the line's end: the ground LineDistance ahead of the rig
    Vector3 GetTargetPoint(Transform root)
    {
        Vector3 forward = root.forward;
        forward.y = 0;
        // Zeroing y keeps the target at the rig's height. For example, a rig at the origin facing
        // +z with LineDistance 3 targets (0, 0, 3). Looking straight up or down flattens to zero,
        // and the target is the rig's own position.
        return root.position + forward.normalized * LineDistance;
    }

    public void Teleport(WsTeleportKind kind)
    {
        Transform root = mStaticThings.I.MainVRROOT;
        if (root == null)
        {
            return;
        }
        TargetPoint = GetTargetPoint(root);
        if (kind == WsTeleportKind.WSTELEPOT_SELF)
        {
            // A self teleport moves the rig, publishes the new frame through message 807, applies
            // the same frame to the own driver, and then announces SelfPlayceTo.
            root.position = TargetPoint;
            FrameWork.OneParamMsg.AutoAllocate(807, GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
            GameManager.Instance.avatarManager.RecieveWsAvatar(GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
            MessageDispatcher.SendMessage(this, VrDispMessageType.SelfPlayceTo.ToString(), TargetPoint, 0);
            return;
        }
        List<string> ids = new List<string>();
        // The single kind uses the selected member. Any other kind uses the teleport selection, or
        // else every member except this one.
        if (kind == WsTeleportKind.WSTELEPOT_SINGLE)
        {
            ids.Add(mStaticThings.I.NowSelectedAvararid);
        }
        else if (GameManager.Instance.playceporterController.teleportSelectedAvatars.Count > 0)
        {
            ids.AddRange(GameManager.Instance.playceporterController.teleportSelectedAvatars);
        }
        else
        {
            for (int i = 0; i < mStaticThings.AllStaticAvatarList.Count; i++)
            {
                if (mStaticThings.AllStaticAvatarList[i] != mStaticThings.I.mAvatarID)
                {
                    ids.Add(mStaticThings.AllStaticAvatarList[i]);
                }
            }
        }
        WsChangeInfo info = new WsChangeInfo()
        {
            name = PlayceporterController.TeleportAvatarsMsg,
            id = mStaticThings.I.mAvatarID,
            a = string.Join(",", ids),
            b = TargetPoint.x.ToString(CultureInfo.InvariantCulture) + "," + TargetPoint.y.ToString(CultureInfo.InvariantCulture) + "," + TargetPoint.z.ToString(CultureInfo.InvariantCulture),
            c = kind.ToString()
        };
        // No position changes here for other kinds: each listed member moves itself when the order
        // reaches its OnChangeData.
        MessageDispatcher.SendMessage(this, WsMessageType.WsSendMsgType.ToString(), info, 0);
    }
}
