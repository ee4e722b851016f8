// The main app's avatar action hooks (set by the hot-fix agents, called by the move controls and the avatar drivers), the animation state maths and the third-person view.
using System;
using UnityEngine;
using com.ootii.Messages;

public class AvatarActionController : MonoBehaviour
{
    /// <summary>
    /// Values up to SitDown are single bits; from 257 on they are plain numbers. The animation
    /// maths below compares frame.lp against Stand, Move and Rotate.
    /// </summary>
    public enum AvatarActionState
    {
        None = 0,
        Stand = 1,
        Move = 2,
        Rotate = 4,
        Jump = 8,
        Sitting = 16,
        StandUp = 32,
        Crouch = 64,
        Crotch = 128,
        SitDown = 256,
        DoubleJump = 257,
        JumpEnd = 258,
        MaleJumpStart = 259,
        WalkForward = 300,
        WalkBack = 301,
        WalkLeft = 302,
        WalkRight = 303,
        TurnLeft = 304,
        TurnRight = 305,
        Dancing = 1000
    }

    static AvatarActionController instance;
    public static AvatarActionController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("AvatarActionController").AddComponent<AvatarActionController>();
            }
            return instance;
        }
    }

    /// <summary>
    /// If none is assigned, an Animator with an empty override controller named "Default" is added
    /// to this object.
    /// </summary>
    public Animator DefaultAnimator;

    /// <summary>
    /// The three hooks start null; each caller below falls back to a default while its hook is
    /// unset.
    /// </summary>
    Func<int, int> precheckfun;
    Action<int, Vector3> dodirectaction;
    Action<CustomAvatarDriver, WsAvatarFrameJian> dosynctransform;

    void Awake()
    {
        instance = this;
        if (DefaultAnimator == null)
        {
            DefaultAnimator = gameObject.AddComponent<Animator>();
            DefaultAnimator.runtimeAnimatorController = new AnimatorOverrideController() { name = "Default" };
        }
        // an emoji or speaking gets the own avatar up from its chair
        MessageDispatcher.AddListener(VrDispMessageType.UserMouseDwonEmoji.ToString(), msg => MessageDispatcher.SendMessage("SelfStandUpFromChair", 0));
        MessageDispatcher.AddListener(VrDispMessageType.SendVoiceToHFMessage.ToString(), msg => MessageDispatcher.SendMessage("SelfStandUpFromChair", 0));
    }

    /// <summary>
    /// Each setter replaces the earlier hook, and passing null restores the default behaviour.
    /// </summary>
    public void SetPreCheckFun(Func<int, int> fun)
    {
        precheckfun = fun;
    }

    public void SetDoDirectAction(Action<int, Vector3> action)
    {
        dodirectaction = action;
    }

    public void SetDoSyncAvatarTransform(Action<CustomAvatarDriver, WsAvatarFrameJian> action)
    {
        dosynctransform = action;
    }

    // -1: the move control ignores the action, 0: it goes on
    public int PreCheckAction(int directaction)
    {
        // Without a hook every action returns 0, so the move control always goes on.
        return precheckfun != null ? precheckfun(directaction) : 0;
    }

    public void DoDirectAction(int directaction, Vector3 direct)
    {
        if (dodirectaction != null)
        {
            dodirectaction(directaction, direct);
        }
    }

    public void SyncAvatarTransform(CustomAvatarDriver avatar, WsAvatarFrameJian frame)
    {
        if (dosynctransform != null)
        {
            // A set hook replaces the default completely: no interpolation runs.
            dosynctransform(avatar, frame);
            return;
        }
        TransformInterpolat inst = avatar.GetInterpolatControl();
        // The default moves the avatar toward the frame's position, rotation and scale over 0.1
        // each.
        inst.SetInterpolatPosition(avatar.transform, frame.wp, 0.1f, TransformInterpolat.InterpolatType.Position);
        inst.SetInterpolatRotate(avatar.transform, frame.wr, 0.1f, TransformInterpolat.InterpolatType.Rotation);
        inst.SetInterpolatScale(avatar.transform, frame.ws, 0.1f, TransformInterpolat.InterpolatType.Scale);
    }

    public Animator GetDefaultAnimator()
    {
        return DefaultAnimator;
    }

    public void SetAvatarAnimatorEnable(CustomAvatarDriver avatar, bool enable)
    {
        // Passing true includes inactive children, so animators under hidden parts are switched as
        // well.
        Animator[] animators = avatar.GetComponentsInChildren<Animator>(true);
        for (int i = 0; i < animators.Length; i++)
        {
            animators[i].enabled = enable;
        }
    }
}

// Works out which walk or turn state a remote avatar plays from its new frame and where its transform is now.
public static class AvatarAnimationCalulate
{
    /// <summary>
    /// A horizontal gap under 0.01 counts as standing; TurnAngle is in degrees.
    /// </summary>
    const float WalkDistance = 0.01f;
    const float TurnAngle = 1f;

    public static bool CheckCurPlayState(ref Animator animator, string aniname)
    {
        // False for a null animator; only layer 0 is checked.
        return animator != null && animator.GetCurrentAnimatorStateInfo(0).IsName(aniname);
    }

    public static int CalWalkAnimation(ref WsAvatarFrameJian frame, ref CustomAvatarDriver driver)
    {
        // Only frames whose lp is Stand (1) or Move (2) get a walk state; anything else, or a null
        // argument, gives 0.
        if (frame == null || driver == null || (frame.lp != (int)AvatarActionController.AvatarActionState.Stand && frame.lp != (int)AvatarActionController.AvatarActionState.Move))
        {
            return 0;
        }
        Transform trans = driver.GetTransform();
        Vector3 delta = frame.wp - trans.position;
        // Height is dropped so that rising or falling alone never starts a walk. For example, a
        // gap of (0, 5, 0.005) is 0.005 long and gives Stand.
        delta.y = 0;
        if (delta.magnitude < WalkDistance)
        {
            return (int)AvatarActionController.AvatarActionState.Stand;
        }
        float forward = Vector3.Dot(delta, trans.forward);
        float right = Vector3.Dot(delta, trans.right);
        // The larger of the forward and sideways parts wins, and a tie goes forward or back.
        // Facing +z, a gap of (0.3, 0, 0.1) has forward 0.1 and right 0.3, which gives WalkRight
        // (303).
        if (Mathf.Abs(forward) >= Mathf.Abs(right))
        {
            return (int)(forward >= 0 ? AvatarActionController.AvatarActionState.WalkForward : AvatarActionController.AvatarActionState.WalkBack);
        }
        return (int)(right >= 0 ? AvatarActionController.AvatarActionState.WalkRight : AvatarActionController.AvatarActionState.WalkLeft);
    }

    public static int CalRotateAnimationState(ref WsAvatarFrameJian frame, ref CustomAvatarDriver driver)
    {
        // Only lp from 1 to 4 (Stand to Rotate) can turn.
        if (frame == null || driver == null || frame.lp > (int)AvatarActionController.AvatarActionState.Rotate || frame.lp <= 0)
        {
            return 0;
        }
        Vector3 delta = frame.wp - driver.GetTransform().position;
        delta.y = 0;
        // An avatar that is still moving gets 0 here, so the walk state takes priority over
        // turning.
        if (delta.magnitude >= WalkDistance)
        {
            return 0;
        }
        // DeltaAngle gives the shortest signed gap, from -180 to 180. From 350 to 10 it is +20,
        // which gives TurnRight.
        float angle = Mathf.DeltaAngle(driver.GetTransform().eulerAngles.y, frame.wr.eulerAngles.y);
        if (angle > TurnAngle)
        {
            return (int)AvatarActionController.AvatarActionState.TurnRight;
        }
        if (angle < -TurnAngle)
        {
            return (int)AvatarActionController.AvatarActionState.TurnLeft;
        }
        // Gaps within ±1 degree play no turn.
        return 0;
    }
}

// The own avatar's third-person view: the jump button of the move controls and the own avatar body.
public class ThirdPersionController : MonoBehaviour
{
    static ThirdPersionController instance;
    public static ThirdPersionController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("ThirdPersionController").AddComponent<ThirdPersionController>();
            }
            return instance;
        }
    }

    public ETCButton jumpbutton;
    public bool thirdpersionmode;

    void Awake()
    {
        instance = this;
        if (jumpbutton == null)
        {
            // When unassigned, the jump button is taken from the eye camera's jumpmanager, so
            // SelfEyeCameraController.I must be ready before this Awake.
            jumpbutton = SelfEyeCameraController.I.jumpmanager.GetComponent<ETCButton>();
        }
    }

    public bool IsThirdPersionMode()
    {
        return thirdpersionmode;
    }

    public Transform GetAvatarBody(bool create)
    {
        CustomAvatarDriver driver;
        // Looks up the own avatar by mAvatarID. The driver != null check also catches a destroyed
        // driver, which gives null just as a missing one does.
        if (GameManager.Instance.avatarManager.GetAllAvatarDrivers().TryGetValue(mStaticThings.I.mAvatarID, out driver) && driver != null)
        {
            return driver.transform;
        }
        return null;
    }
}
