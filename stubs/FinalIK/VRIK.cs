// Stand-in for Final IK (RootMotion.FinalIK): the VRIK component and the solver settings the code sets.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class VRIK : MonoBehaviour
    {
        public IKSolverVR solver = new IKSolverVR();
    }

    public class IKSolverVR
    {
        public Spine spine = new Spine();

        public class Spine
        {
            public float minHeadHeight = 0.8f;
        }
    }
}
