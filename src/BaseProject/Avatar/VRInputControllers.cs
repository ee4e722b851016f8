// The main app's VR rig controllers: the own pose (lpose/nowpose), the VR actors per device, the eye camera's touch controls and the keyboard move control.
using System;
using System.Collections.Generic;
using UnityEngine;

public class CommonVREventController : MonoBehaviour
{
    static CommonVREventController instance;
    /// <summary>
    /// The getter creates a host object when none has awoken. Awake overwrites the instance, so the
    /// last component to wake is the one returned.
    /// </summary>
    public static CommonVREventController I
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("CommonVREventController").AddComponent<CommonVREventController>();
            }
            return instance;
        }
    }

    /// <summary>
    /// GetCurrentAvatarFrameJian copies lpose into the lp of every own frame it builds.
    /// </summary>
    public int lpose = 1;
    public int nowpose = 2002;
    public bool IsmountEnabled;

    void Awake()
    {
        instance = this;
    }

    // back to the scene's start point
    public void SetOritPorton()
    {
        Transform root = mStaticThings.I.MainVRROOT;
        if (root != null)
        {
            // Position and rotation are reset, but the rig's scale is left unchanged.
            root.position = Vector3.zero;
            root.rotation = Quaternion.identity;
        }
    }

    // no headset here: putting it on or off changes nothing
    public void HMDMounted()
    {
    }

    public void HMDUnmounted()
    {
    }
}

public class CommonVRActor
{
    public Transform MainVRROOT;
}

public class CommonVRActorItem
{
    public CustomVRDevice name;
    public CommonVRActor actor = new CommonVRActor();
}

public class CommonVRActorController : MonoBehaviour
{
    static CommonVRActorController instance;
    public static CommonVRActorController I
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("CommonVRActorController").AddComponent<CommonVRActorController>();
            }
            return instance;
        }
    }

    public List<CommonVRActorItem> actors = new List<CommonVRActorItem>();
    public CommonVRActorItem nowDevice;

    void Awake()
    {
        instance = this;
        // One actor item is added per CustomVRDevice value in declaration order, and the first
        // becomes the current device.
        foreach (CustomVRDevice device in Enum.GetValues(typeof(CustomVRDevice)))
        {
            actors.Add(new CommonVRActorItem { name = device });
        }
        nowDevice = actors[0];
    }

    void Start()
    {
        // Start runs after every Awake, so the shared rig is expected to exist by then. A root
        // that was set earlier is kept.
        if (nowDevice.actor.MainVRROOT == null)
        {
            nowDevice.actor.MainVRROOT = mStaticThings.I.MainVRROOT;
        }
    }
}

public class SelfEyeCameraController : MonoBehaviour
{
    static SelfEyeCameraController instance;
    public static SelfEyeCameraController I
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("SelfEyeCameraController").AddComponent<SelfEyeCameraController>();
            }
            return instance;
        }
    }

    public GameObject jumpmanager;
    public GameObject ScreenGamepad;

    void Awake()
    {
        instance = this;
        // the camera rig: <rig>/Eyes/<this> beside <rig>/PC/FullScreenController
        if (transform.parent == null)
        {
            // The rig is only rearranged when this object has no parent. The camera is then moved
            // under Eyes, and the full-screen controller is added to its sibling by name.
            Transform rig = GameManager.Child(mStaticThings.I.MainVRROOT, "CameraRig").transform;
            transform.SetParent(GameManager.Child(rig, "Eyes").transform);
            GameManager.Child(GameManager.Child(rig, "PC").transform, "FullScreenController").AddComponent<PCFullScreenController>();
        }
        // The touch controls are created only when not already assigned, so assigned objects are
        // kept.
        if (jumpmanager == null)
        {
            jumpmanager = new GameObject("JumpManager");
            jumpmanager.transform.SetParent(transform, false);
            jumpmanager.AddComponent<ETCButton>();
        }
        if (ScreenGamepad == null)
        {
            ScreenGamepad = new GameObject("ScreenGamepad");
            ScreenGamepad.transform.SetParent(transform, false);
            GameObject joystick = new GameObject("Joystick");
            joystick.transform.SetParent(ScreenGamepad.transform, false);
            joystick.AddComponent<ETCJoystick>();
        }
    }
}

// The first-person move control: a press of W/A/S/D (or arrows) walks, Q/E turns, for HoldTime as a held stick would; Space jumps; each action passes the avatar action hooks as the touch controls do.
public class VRFirstPersonGroundDetectController : MonoBehaviour
{
    static VRFirstPersonGroundDetectController instance;
    public static VRFirstPersonGroundDetectController I
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("VRFirstPersonGroundDetectController").AddComponent<VRFirstPersonGroundDetectController>();
            }
            return instance;
        }
    }

    public bool SetETCSpeed;
    /// <summary>
    /// MoveSpeed is in units per second, RotateSpeed is in degrees per second, and HoldTime is in
    /// seconds per key press.
    /// </summary>
    public float MoveSpeed = 1f;
    public float RotateSpeed = 90f;
    public float HoldTime = 1f;
    /// <summary>
    /// movekeys stores x for right and left and z for forward and back, taken from the last press.
    /// </summary>
    Vector3 movekeys;
    float turnkeys;
    float holdleft;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        Transform root = mStaticThings.I.MainVRROOT;
        if (root == null)
        {
            return;
        }
        Vector3 move = Vector3.zero;
        // GetKeyDown fires only in the press frame, and opposite keys pressed together cancel, so
        // W and S in one frame give no move.
        if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow))
        {
            move += Vector3.forward;
        }
        if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow))
        {
            move -= Vector3.forward;
        }
        if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow))
        {
            move += Vector3.right;
        }
        if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow))
        {
            move -= Vector3.right;
        }
        float turn = 0;
        if (Input.GetKeyDown(KeyCode.E))
        {
            turn += 1;
        }
        if (Input.GetKeyDown(KeyCode.Q))
        {
            turn -= 1;
        }
        // A new press replaces the stored direction and restarts the hold time. A frame without a
        // press lets any running hold continue.
        if (move != Vector3.zero || turn != 0)
        {
            movekeys = move;
            turnkeys = turn;
            holdleft = HoldTime;
        }
        if (holdleft > 0)
        {
            holdleft -= Time.deltaTime;
            // The direction is rebuilt from the rig's current facing each frame, so turning while
            // walking curves the path.
            Vector3 direct = root.forward * movekeys.z + root.right * movekeys.x;
            if (direct != Vector3.zero && DoAction(ETCAxis.DirectAction.Translate, direct))
            {
                // With MoveSpeed 1 and HoldTime 1, one press walks about 1 unit. W and D together
                // are normalised, so a diagonal walk is no faster.
                root.position += direct.normalized * MoveSpeed * Time.deltaTime;
            }
            if (turnkeys != 0 && DoAction(ETCAxis.DirectAction.Rotate, new Vector3(0, turnkeys, 0)))
            {
                // With RotateSpeed 90 and HoldTime 1, one E press turns about 90° to the right.
                root.rotation = root.rotation * Quaternion.Euler(0, turnkeys * RotateSpeed * Time.deltaTime, 0);
            }
            // the stick let go after a walk
            if (holdleft <= 0 && movekeys != Vector3.zero)
            {
                // The release is sent once, in the frame the hold runs out, and only after a walk,
                // not after a turn alone.
                DoAction(ETCAxis.DirectAction.Force, Vector3.zero);
            }
        }
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // A jump acts at once and does not use or reset the hold.
            DoAction(ETCAxis.DirectAction.Jump, Vector3.up);
        }
    }

    bool DoAction(ETCAxis.DirectAction action, Vector3 direct)
    {
        // Any non-zero pre-check result refuses the action. A refused step skips only this frame's
        // move, and the hold still counts down.
        if (AvatarActionController.Instance.PreCheckAction((int)action) != 0)
        {
            return false;
        }
        AvatarActionController.Instance.DoDirectAction((int)action, direct);
        return true;
    }
}
