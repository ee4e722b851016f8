// The main app's VR rig controllers: the own pose (lpose/nowpose), the VR actors per device, the eye camera's touch controls and the keyboard move control.
using System;
using System.Collections.Generic;
using UnityEngine;

public class CommonVREventController : MonoBehaviour
{
    static CommonVREventController instance;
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

    public int lpose = 1;
    public int nowpose = 2002;
    public bool IsmountEnabled;
    public bool ismounted = true;
    public Vector3 OriPosition = Vector3.zero;
    public Quaternion OriRotation = Quaternion.identity;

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
            root.position = OriPosition;
            root.rotation = OriRotation;
        }
    }

    public void HMDMounted()
    {
        ismounted = true;
    }

    public void HMDUnmounted()
    {
        ismounted = false;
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
        foreach (CustomVRDevice device in Enum.GetValues(typeof(CustomVRDevice)))
        {
            actors.Add(new CommonVRActorItem { name = device });
        }
        nowDevice = actors[0];
    }

    void Start()
    {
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

// The first-person move control: W/A/S/D (or arrows) step, Q/E turn, Space jumps; each action passes the avatar action hooks as the touch controls do.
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
    public float MoveStep = 0.5f;
    public float RotateStep = 15f;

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
        if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow))
        {
            move += root.forward;
        }
        if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow))
        {
            move -= root.forward;
        }
        if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow))
        {
            move += root.right;
        }
        if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow))
        {
            move -= root.right;
        }
        if (move != Vector3.zero && DoAction(ETCAxis.DirectAction.Translate, move))
        {
            root.position += move.normalized * MoveStep;
        }
        float turn = 0;
        if (Input.GetKeyDown(KeyCode.E))
        {
            turn += RotateStep;
        }
        if (Input.GetKeyDown(KeyCode.Q))
        {
            turn -= RotateStep;
        }
        if (turn != 0 && DoAction(ETCAxis.DirectAction.Rotate, new Vector3(0, turn, 0)))
        {
            root.rotation = root.rotation * Quaternion.Euler(0, turn, 0);
        }
        if (Input.GetKeyDown(KeyCode.Space))
        {
            DoAction(ETCAxis.DirectAction.Jump, Vector3.up);
        }
    }

    bool DoAction(ETCAxis.DirectAction action, Vector3 direct)
    {
        if (AvatarActionController.Instance.PreCheckAction((int)action) != 0)
        {
            return false;
        }
        AvatarActionController.Instance.DoDirectAction((int)action, direct);
        return true;
    }
}
