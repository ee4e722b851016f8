/*
 * Sets the local user's dance pose and maps dance states to clips. Start loads three clips from
 * BaseMono.ExtralDataObjs into a static array, so dance states run from Dancing to Dancing plus
 * the clip count minus one. DoAvatarDancing runs from the AvatarDancingReq message while the
 * controller is enabled, or from Alt+H and Alt+J. It writes the pose to
 * CommonVREventController.I.lpose, sends the current frame as SyncAllData_Jian and applies the
 * same frame locally. The static IsAvatarDancing and GetAvatarDancingAnimation serve
 * AvatarAnimationItem and need Start to have filled the array.
 */
using UnityEngine;
using com.ootii.Messages;
using FrameWork;

namespace HotFix_Project
{
    public class AvatarDanceActionController : HFGenerateBase
    {
        public static string AvatarDancingReq = "AvatarDancingReq";

        /// <summary>
        /// Static, so it is shared by all instances, and each Start replaces it.
        /// </summary>
        static AnimationClip[] danceclips;

        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();

            danceclips = new AnimationClip[3];
            for(int i = 0; i < 3;i ++)
            {
                // The first three extra data objects must be AnimationClips; "as" gives null
                // otherwise.
                danceclips[i] = BaseMono.ExtralDataObjs[i].Target as AnimationClip;
            }
        }

        public override void OnEnable()
        {
            base.OnEnable();

            MessageDispatcher.AddListener(AvatarDancingReq, DoAvatarDancing);
        }

        public override void OnDisable()
        {
            base.OnDisable();

            MessageDispatcher.RemoveListener(AvatarDancingReq, DoAvatarDancing);
        }

        void DoAvatarDancing(IMessage msg)
        {
            // msg.Data must be a boxed int, or the cast throws. Ids start at 1: id 1 gives Dancing
            // and id 2 gives Dancing+1. With three clips, id 5 falls outside the range and wraps
            // to Dancing. An id of 0 or less returns to Stand.
            int DancingId = (int)msg.Data;
            if (DancingId > 0)
            {
                CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.Dancing + DancingId - 1;

                if (CommonVREventController.I.lpose >= ((int)AvatarActionController.AvatarActionState.Dancing + danceclips.Length))
                {
                    CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.Dancing;
                }
            }
            else
            {
                CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.Stand;
            }

            // The same frame goes out over the network and is also applied to the local avatar
            // manager.
            OneParamMsg.AutoAllocate((int)MBMsgCmd.SyncAllData_Jian, GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
            GameManager.Instance.avatarManager.RecieveWsAvatar(GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
        }

        public override void Update()
        {
            base.Update();
            if(Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.H))
            {
                Message m = new Message();
                // Random.Range with ints excludes its maximum, so this picks from 1 to the clip
                // count inclusive.
                m.Data = Random.Range(1, danceclips.Length + 1);
                DoAvatarDancing(m);
            }
            if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.J))
            {
                Message m = new Message();
                m.Data = 0;
                DoAvatarDancing(m);
            }
        }

        public static bool IsAvatarDancing(int state)
        {
            // Half-open range: with three clips, Dancing, Dancing+1 and Dancing+2 count as
            // dancing.
            if(state >= (int)AvatarActionController.AvatarActionState.Dancing && state < ((int)AvatarActionController.AvatarActionState.Dancing + danceclips.Length))
            {
                return true;
            }
            return false;
        }

        public static AnimationClip GetAvatarDancingAnimation(int dancing)
        {
            int index = dancing - (int)AvatarActionController.AvatarActionState.Dancing;
            // An index past the last clip falls back to clip 0. Example: Dancing+1 gives index 1.
            if(index >= danceclips.Length)
            {
                index = 0;
            }
            Debug.Log("GetAvatarDancingAnimation Dancing = " + dancing + " index = " + index);
            return danceclips[index];
        }

    }
}
