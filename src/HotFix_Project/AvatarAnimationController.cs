/*
 * Drives the animations of remote avatars, plus the local one when it is animated, from
 * synchronized avatar frames. It keeps one AvatarAnimationItem per avatar id, created when an
 * avatar loads and removed when its driver or mesh is destroyed. Update, pause and reconnect
 * events are forwarded to every item. A per-id VR flag, recorded on EnterRoom, decides whether a
 * loaded avatar gets an animation item at all. AvatarSyncTransform, registered with
 * AvatarActionController in Start, forwards each incoming frame to the avatar's item and then
 * positions, rotates and scales the avatar transform.
 */
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Messages;
using RootMotion.FinalIK;

namespace HotFix_Project
{
    /// <summary>
    /// 远程玩家的动作控制
    /// </summary>
    public class AvatarAnimationController : HFGenerateBase
    {
        /// <summary>
        /// Animation items keyed by avatar id. Each id holds at most one item, because AvatarLoaded
        /// destroys any old item before adding a new one.
        /// </summary>
        Dictionary<string, AvatarAnimationItem> dicAvatarAni = new Dictionary<string, AvatarAnimationItem>();
        /// <summary>
        /// Set by the most recent Awake, and static, so only one instance is reachable through
        /// Instance.
        /// </summary>
        private static AvatarAnimationController instance;
        public static AvatarAnimationController Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Per-avatar VR flag keyed by id, filled from EnterRoom frames. An id missing here counts
        /// as not VR in AvatarLoaded.
        /// </summary>
        Dictionary<string, bool> isvrdic = new Dictionary<string, bool>();

        /// <summary>
        /// The two override controllers taken from ExtralDataObjs: index 0 is returned by
        /// GetAnimatorFemal and index 1 by GetAnimatormale.
        /// </summary>
        AnimatorOverrideController[] otheranimatorcontrol;
        public override void Awake()
        {
            base.Awake();
            // A second instance is only logged; it still replaces the first as Instance.
            if (instance != null)
            {
                Debug.LogError("AvatarAnimation Instance already exist!!!");
            }
            instance = this;
            this.otheranimatorcontrol = new AnimatorOverrideController[2];
            // Needs at least two ExtralDataObjs. An entry that is not an
            // AnimatorOverrideController becomes null through the as-cast.
            this.otheranimatorcontrol[0] = this.BaseMono.ExtralDataObjs[0].Target as AnimatorOverrideController;
            this.otheranimatorcontrol[1] = this.BaseMono.ExtralDataObjs[1].Target as AnimatorOverrideController;
        }
        public override void Start()
        {
            base.Start();
            AvatarActionController.Instance.SetDoSyncAvatarTransform(AvatarSyncTransform);
        }

        public override void OnEnable()
        {
            base.OnEnable();
            MessageDispatcher.AddListener(VrDispMessageType.AvatarLoaded.ToString(), AvatarLoaded);
            MessageDispatcher.AddListener("DeleteCustomAvatarWSDriver", AvatarDestory);
            MessageDispatcher.AddListener("DestroyAvatarMesh", AvatarMeshDestroy);
            MessageDispatcher.AddListener(VrDispMessageType.EnterRoom.ToString(), InitWsAvatar, true);
            MessageDispatcher.AddListener(VrDispMessageType.OnReconnected.ToString(), this.OnReconnected);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener(VrDispMessageType.AvatarLoaded.ToString(), AvatarLoaded);
            MessageDispatcher.RemoveListener("DeleteCustomAvatarWSDriver", AvatarDestory);
            MessageDispatcher.RemoveListener("DestroyAvatarMesh", AvatarMeshDestroy);
            MessageDispatcher.RemoveListener(VrDispMessageType.EnterRoom.ToString(), InitWsAvatar, true);
            MessageDispatcher.RemoveListener(VrDispMessageType.OnReconnected.ToString(), this.OnReconnected);
        }


        void InitWsAvatar(IMessage msg)
        {
            WsAvatarFrame frame = (WsAvatarFrame)msg.Data;
            // A later frame for the same id overwrites the earlier flag rather than adding a
            // duplicate.
            if (isvrdic.ContainsKey(frame.id))
            {
                isvrdic[frame.id] = frame.vr;
            }
            else
            {
                isvrdic.Add(frame.id, frame.vr);
            }
        }

        public override void Update()
        {
            base.Update();
            foreach (var aniItem in dicAvatarAni)
            {
                aniItem.Value.Update();
            }
        }

        public override void OnApplicationPause(bool pause)
        {
            base.OnApplicationPause(pause);
            foreach (var aniItem in dicAvatarAni)
            {
                aniItem.Value.OnApplicationPause(pause);
            }

        }

        void OnReconnected(IMessage msg)
        {
            foreach (var aniItem in dicAvatarAni)
            {
                aniItem.Value.OnReconnected();
            }
        }


        public RuntimeAnimatorController GetAnimatorController()
        {
            var animator = AvatarActionController.Instance.GetDefaultAnimator();
            if (animator != null)
            {
                return animator.runtimeAnimatorController;
            }
            return null;
        }

        public AnimatorOverrideController GetAnimatorFemal()
        {
            return this.otheranimatorcontrol[0];
        }
        public AnimatorOverrideController GetAnimatormale()
        {
            return this.otheranimatorcontrol[1];
        }
        /// <summary>
        /// Animation is used for the local avatar only when the app is not a VR app.
        /// AvatarActionAgent checks this before it changes any pose.
        /// </summary>
        public bool SelfUseAvatarAnimation()
        {
            return !mStaticThings.I.isVRApp;
        }

        void AvatarLoaded(IMessage msg)
        {
            // msg.Data must be a Transform carrying a CustomAvatarDriver; other data is ignored.
            Transform mtransform = msg.Data as Transform;
            if (mtransform != null)
            {
                CustomAvatarDriver avatarWSDriver = mtransform.GetComponent<CustomAvatarDriver>();
                bool isotherVR = false;
                if (isvrdic.ContainsKey(avatarWSDriver.GetAvatarId()))
                {
                    isotherVR = isvrdic[avatarWSDriver.GetAvatarId()];
                }
                // Only avatars that use action animation and are not flagged VR get an animation
                // item. All other avatars instead get a VRIK minimum head height of 0 and have
                // LocalForceShowAvatar reset to None.
                if (avatarWSDriver.CheckAvatarActionUseAnimation() && !isotherVR)
                {
                    Debug.Log("AvatarAnimation Create Animation avatar id = " + avatarWSDriver.GetAvatarId());
                    // Any existing item for this id is destroyed first, so a reloaded avatar
                    // replaces its item instead of making Dictionary.Add throw on a duplicate id.
                    this.AvatarAnimationDestory(avatarWSDriver.GetAvatarId());
                    AvatarAnimationItem item = new AvatarAnimationItem();
                    item.Create(avatarWSDriver, true);
                    dicAvatarAni.Add(avatarWSDriver.GetAvatarId(), item);
                }
                else
                {
                    var myVrik = avatarWSDriver.GetAvatarModel().GetComponentInChildren<VRIK>(true);
                    if (myVrik != null)
                    {
                        myVrik.solver.spine.minHeadHeight = 0;
                    }
                    avatarWSDriver.SetLocalForceAvatarShow(LocalForceShowAvatar.None);
                }
            }
        }
        /// <summary>
        /// Destroys and removes the item for an id. An unknown id does nothing, and a null entry is
        /// still removed.
        /// </summary>
        void AvatarAnimationDestory(string id)
        {
            AvatarAnimationItem item = null;
            if (dicAvatarAni.TryGetValue(id, out item))
            {
                if (item != null)
                {
                    item.Destroy();
                }
                Debug.Log("AvatarAnimationDestory id = " + id);
                dicAvatarAni.Remove(id);
            }
        }

        /// <summary>
        /// msg.Data is the avatar id string. This message removes both the animation item and the
        /// recorded VR flag for that id.
        /// </summary>
        void AvatarDestory(IMessage msg)
        {
            string id = (string)msg.Data;
            Debug.Log("AvatarDestory id = " + id);
            AvatarAnimationDestory(id);
            GeneralTools.RemoveDic(isvrdic, id);
        }

        /// <summary>
        /// Unlike AvatarDestory, only the animation item is removed here. The VR flag stays, so a
        /// later AvatarLoaded for the same id still sees it.
        /// </summary>
        void AvatarMeshDestroy(IMessage msg)
        {
            CustomAvatarDriver avatarWSDriver = msg.Sender as CustomAvatarDriver;
            if (avatarWSDriver != null)
            {
                this.AvatarAnimationDestory(avatarWSDriver.GetAvatarId());
            }
        }

        /// <summary>
        /// Plays the pose in msg.Data on the sender's item. It acts only for a full-body avatar
        /// that is not in VR mode and has an item.
        /// </summary>
        void AvatarLposeChange(IMessage msg)
        {
            int lpose = (int)msg.Data;
            CustomAvatarDriver avatarWSDriver = msg.Sender as CustomAvatarDriver;
            if (avatarWSDriver == null || !avatarWSDriver.CheckAvatarActionUseAnimation())
                return;
            Debug.Log("AvatarLposeChange *** lpose = " + lpose);
            AvatarAnimationItem itemtmp = null;
            if (dicAvatarAni.TryGetValue(avatarWSDriver.GetAvatarId(), out itemtmp))
            {
                if (avatarWSDriver.IsFullBody() && !avatarWSDriver.IsVrMode())
                {
                    if (itemtmp != null)
                    {
                        itemtmp.PlayAni(lpose, false);
                    }
                }
            }
        }

        /// <summary>
        /// Hands the whole frame to the avatar's item under the same conditions: an item exists,
        /// the body is full and the avatar is not in VR mode.
        /// </summary>
        void OnLposeChange(CustomAvatarDriver objsender, WsAvatarFrameJian CurWsAvatarFrame)
        {
            if (objsender == null)
                return;
            AvatarAnimationItem itemtmp = null;
            if (dicAvatarAni.TryGetValue(objsender.GetAvatarId(), out itemtmp))
            {
                if (objsender.IsFullBody() && !objsender.IsVrMode())
                {
                    if (itemtmp != null)
                    {
                        itemtmp.OnFrameChange(CurWsAvatarFrame, false);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one received frame. The animation item sees the frame first, then the transform
        /// is updated. Rotation, position and scale use 0.1 s interpolation, except in the cases
        /// noted below.
        /// </summary>
        public void AvatarSyncTransform(CustomAvatarDriver avatar, WsAvatarFrameJian CurWsAvatarFrame)
        {
            this.OnLposeChange(avatar, CurWsAvatarFrame);
            TransformInterpolat positioninst = avatar.GetInterpolatControl();
            Transform mtransform = avatar.GetTransform();
            if (avatar.CheckAvatarActionUseAnimation())
            {
                // For animated avatars, rotation is interpolated for Move, Rotate, or any pose
                // value at or below Stand. Other poses, such as Jump, leave the current rotation
                // target in place.
                if (CurWsAvatarFrame.lp == (int)AvatarActionController.AvatarActionState.Move || CurWsAvatarFrame.lp == (int)AvatarActionController.AvatarActionState.Rotate)
                {
                    positioninst.SetInterpolatRotate(mtransform, CurWsAvatarFrame.wr, 0.1f, TransformInterpolat.InterpolatType.Rotation);
                }
                else if (CurWsAvatarFrame.lp <= (int)AvatarActionController.AvatarActionState.Stand)
                {
                    positioninst.SetInterpolatRotate(mtransform, CurWsAvatarFrame.wr, 0.1f, TransformInterpolat.InterpolatType.Rotation);
                }
                if (CurWsAvatarFrame.lp == (int)AvatarActionController.AvatarActionState.Sitting)
                {
                    WsAvatarFrameJian lastdata = avatar.GetLastAvatarFrameData();
                    // On the first Sitting frame, or when no earlier frame exists, the running
                    // rotation interpolation is removed so it cannot turn the avatar away from the
                    // seat. The rotation is then set directly on every Sitting frame.
                    if (lastdata == null || lastdata.lp != (int)AvatarActionController.AvatarActionState.Sitting)
                    {
                        positioninst.RemoveItem(mtransform, TransformInterpolat.InterpolatType.Rotation);
                    }
                    avatar.transform.rotation = CurWsAvatarFrame.wr;
                }
                // The local avatar's own frame snaps to its position, since the local player moved
                // it already. Other avatars glide to theirs.
                if (CurWsAvatarFrame.id == mStaticThings.I.mAvatarID)
                {
                    mtransform.position = CurWsAvatarFrame.wp;
                }
                else
                {
                    positioninst.SetInterpolatPosition(mtransform, CurWsAvatarFrame.wp, 0.1f, TransformInterpolat.InterpolatType.Position);
                }
            }
            else
            {
                // Avatars without action animation always interpolate both position and rotation.
                positioninst.SetInterpolatPosition(mtransform, CurWsAvatarFrame.wp, 0.1f, TransformInterpolat.InterpolatType.Position);
                positioninst.SetInterpolatRotate(mtransform, CurWsAvatarFrame.wr, 0.1f, TransformInterpolat.InterpolatType.Rotation);
            }
            // Scale is interpolated in every case.
            positioninst.SetInterpolatScale(mtransform, CurWsAvatarFrame.ws, 0.1f, TransformInterpolat.InterpolatType.Scale);
        }


        /// <summary>
        /// Returns true only for the local avatar when third-person mode is off. Any other avatar,
        /// or the local one in third person, gives false.
        /// </summary>
        bool CheckLimitAvatarRotate(CustomAvatarDriver avatar)
        {
            if (avatar.GetAvatarId() != mStaticThings.I.mAvatarID
                || (avatar.GetAvatarId() == mStaticThings.I.mAvatarID && ThirdPersionController.Instance.IsThirdPersionMode()))
            {
                return false;
            }
            return true;
        }
    }

}
