/*
 * Lets the local user sit on a chair clicked with the VR pointer, and frees the chair when the
 * user stands up. A click counts only when the self avatar uses avatar animation and the local
 * pose is Stand. The clicked object must carry an AvatarChairMark whose ForwardTransform lies
 * within SitEnableDistance of MainVRROOT horizontally. The chair is then remembered and marked
 * with the local avatar id, and SelfSitOnChairCommand is sent. The stand-up message, as well as
 * the voice and emoji messages, release the chair. Listeners are added in Start and removed in
 * OnDestroy, because OnEnable and OnDisable do nothing.
 */
using UnityEngine;
using com.ootii.Messages;

namespace HotFix_Project
{
    public class AvatarSitChairController : HFGenerateBase
    {
        /// <summary>
        /// Last chair the local user sat on. Standing up clears only the chair's AvatarID, not this
        /// reference.
        /// </summary>
        AvatarChairMark curSitOnChair;

        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            MessageDispatcher.AddListener(VRPointObjEventType.VRPointClick.ToString(), VRPointClick);
            MessageDispatcher.AddListener(AvatarActionAgent.SelfStandUpFromChair, OnStandUpFromChair);

            MessageDispatcher.AddListener(VrDispMessageType.SendVoiceToHFMessage.ToString(), OnStandUpFromChair);
            MessageDispatcher.AddListener(VrDispMessageType.UserMouseDwonEmoji.ToString(), OnStandUpFromChair);
        }

        public override void OnEnable()
        {

        }

        public override void OnDisable()
        {

        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            MessageDispatcher.RemoveListener(VRPointObjEventType.VRPointClick.ToString(), VRPointClick);
            MessageDispatcher.RemoveListener(AvatarActionAgent.SelfStandUpFromChair, OnStandUpFromChair);
            MessageDispatcher.RemoveListener(VrDispMessageType.SendVoiceToHFMessage.ToString(), OnStandUpFromChair);
            MessageDispatcher.RemoveListener(VrDispMessageType.UserMouseDwonEmoji.ToString(), OnStandUpFromChair);
        }

        public override void Update()
        {
            base.Update();

        }

        void VRPointClick(IMessage msg)
        {
            if (AvatarAnimationController.Instance.SelfUseAvatarAnimation())
            {
                if (CommonVREventController.I.lpose == (int)AvatarActionController.AvatarActionState.Stand)
                {
                    GameObject go = msg.Data as GameObject;
                    AvatarChairMark chair = go.GetComponent<AvatarChairMark>();
                    if (chair != null)
                    {
                        // Heights are zeroed so only floor distance counts. Example: root at
                        // (0,1.6,0) and chair point at (1,0.5,0) gives a distance of 1.
                        Vector3 a = new Vector3(mStaticThings.I.MainVRROOT.position.x, 0, mStaticThings.I.MainVRROOT.position.z);
                        Vector3 b = new Vector3(chair.ForwardTransform.transform.position.x, 0, chair.ForwardTransform.transform.position.z);
                        if (Vector3.Distance(a, b) <= chair.SitEnableDistance)
                        {
                            curSitOnChair = chair;
                            chair.SetAvatarSitOnChair(mStaticThings.I.mAvatarID);
                            MessageDispatcher.SendMessageData(AvatarActionAgent.SelfSitOnChairCommand, go);
                        }
                    }
                    
                }
            }
            
        }

        void OnStandUpFromChair(IMessage msg)
        {
            // The chair is released only if it still records the local avatar id, so a chair that
            // lists another avatar is left alone. Setting "" clears the occupant.
            if(curSitOnChair != null && curSitOnChair.AvatarID == mStaticThings.I.mAvatarID)
            {
                curSitOnChair.SetAvatarSitOnChair("");
            }
        }
    }
}
