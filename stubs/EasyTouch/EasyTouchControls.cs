// Stand-in for Easy Touch Controls (ETC*): the on-screen joystick and button components and the axis actions.
using UnityEngine;

public class ETCJoystick : MonoBehaviour
{
    public bool useFixedUpdate;
}

public class ETCButton : MonoBehaviour
{
    public bool useFixedUpdate;
    public ETCAxis axis = new ETCAxis();
}

public class ETCAxis
{
    public enum DirectAction
    {
        Rotate,
        RotateLocal,
        Translate,
        TranslateLocal,
        Scale,
        Force,
        RelativeForce,
        Torque,
        RelativeTorque,
        Jump
    }

    public bool isJump;

    // With no physics the jump ends as soon as gravity is applied: the character is back on the ground.
    public void DoGravity()
    {
        isJump = false;
    }
}
