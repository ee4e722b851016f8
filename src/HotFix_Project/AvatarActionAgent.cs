/*
 * Drives the local player's avatar pose by keeping the shared pose value
 * CommonVREventController.I.lpose in step with input, chairs, teleports and scene changes, and
 * pushes each change out with SycnAvatarStateImmediately. Start hands PreCheckAction and
 * DoDirectAction to AvatarActionController, which calls them for each directional input:
 * PreCheckAction can veto an action, and DoDirectAction moves lpose between Jump, Move and Stand
 * using a jump start time and animation durations. Timed follow-up steps, such as returning to
 * Stand after a jump or after standing up, run as one coroutine on GameManager. Every new step
 * cancels the pending one first, so at most one timed step is ever queued. Message listeners added
 * in OnEnable handle sitting, standing up, leaving a channel, scene loads, teleports and the
 * gender setting that changes the sit and stand durations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Messages;
using FrameWork;

namespace HotFix_Project
{
    public class AvatarActionAgent : HFGenerateBase
    {
        /// <summary>
        /// Message name that OnSitOnChair listens for; its data must be the chair GameObject.
        /// </summary>
        public static string SelfSitOnChairCommand = "SelfSitOnChairCommand";
        /// <summary>
        /// Message name that OnStandUpFromChair listens for. PreCheckAction and OnSelfPlayceChange
        /// also send it.
        /// </summary>
        public static string SelfStandUpFromChair = "SelfStandUpFromChair";

        /// <summary>
        /// Animation durations in seconds, keyed by AvatarActionState name. The table is static, so
        /// all instances share it, and each Awake clears and refills it.
        /// </summary>
        private static Dictionary<string, float> dicActionTimer = new Dictionary<string, float>();
        /// <summary>
        /// Playback speed per state name. GetAnimationTimer divides the duration by this, so a
        /// speed of 1 leaves the duration unchanged.
        /// </summary>
        private static Dictionary<string, float> dicActionSpeed = new Dictionary<string, float>();

        /// <summary>
        /// The single pending timed step, started on GameManager rather than on this object, so it
        /// has to be stopped through GameManager.
        /// </summary>
        Coroutine delayNextStepCoroutine;

        /// <summary>
        /// Real time (Time.realtimeSinceStartup) at which the last jump began, or 0 when no jump is
        /// in progress.
        /// </summary>
        float jumptimer;
        GameObject actorMoveControl;
        /// <summary>
        /// Active state of actorMoveControl in the previous Update, kept so Update can detect the
        /// frame it becomes inactive.
        /// </summary>
        bool actorMoveControlActive;




        public override void Awake()
        {
            base.Awake();

            // Clearing first lets a second Awake refill the shared tables without Add throwing on
            // a duplicate key.
            dicActionTimer.Clear();
            dicActionSpeed.Clear();
            dicActionTimer.Add(AvatarActionController.AvatarActionState.Jump.ToString(), 8.767f);
            dicActionTimer.Add(AvatarActionController.AvatarActionState.DoubleJump.ToString(), 1.033333f);
            dicActionTimer.Add(AvatarActionController.AvatarActionState.JumpEnd.ToString(), 0.667f);
            dicActionTimer.Add(AvatarActionController.AvatarActionState.MaleJumpStart.ToString(), 1.27f);
            // SitDown and StandUp start at the same duration here; OnCheckAavatarSex later
            // overwrites both together.
            dicActionTimer.Add(AvatarActionController.AvatarActionState.SitDown.ToString(), 2.267f);
            dicActionTimer.Add(AvatarActionController.AvatarActionState.StandUp.ToString(), 2.267f);

            dicActionSpeed.Add(AvatarActionController.AvatarActionState.Jump.ToString(), 1.0f);
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.DoubleJump.ToString(), 1.0f);
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.JumpEnd.ToString(), 1.0f);
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.MaleJumpStart.ToString(), 1.0f);
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.SitDown.ToString(), 1.0f);
            dicActionSpeed.Add(AvatarActionController.AvatarActionState.StandUp.ToString(), 1.0f);

        }

        public override void Start()
        {
            base.Start();
            // The move-control object is optional. Without ExtralDatas it stays null and Update
            // skips its checks.
            if(this.BaseMono.ExtralDatas.Length!=0)
            {
                this.actorMoveControl = this.BaseMono.ExtralDatas[0].Target.gameObject;
            }
            // From here on, AvatarActionController consults PreCheckAction before each directional
            // action and runs DoDirectAction for it.
            AvatarActionController.Instance.SetPreCheckFun(PreCheckAction);
            AvatarActionController.Instance.SetDoDirectAction(DoDirectAction);
        }

        public override void OnEnable()
        {
            base.OnEnable();
            MessageDispatcher.AddListener(SelfSitOnChairCommand, OnSitOnChair);
            MessageDispatcher.AddListener(SelfStandUpFromChair, OnStandUpFromChair);
            MessageDispatcher.AddListener(VrDispMessageType.vrLeaveChannel.ToString(), OnUserLeaveChanel);
            MessageDispatcher.AddListener("SceneAssetLoadEnd", OnUserLeaveScene);
            MessageDispatcher.AddListener(VrDispMessageType.SelfPlayceTo.ToString(), SelfPlaceTo);
            MessageDispatcher.AddListener(VrDispMessageType.TELEPORT_TO_MESH.ToString(), TelePortToMesh);
            MessageDispatcher.AddListener(VrDispMessageType.CheckAavatarSex.ToString(), OnCheckAavatarSex);
        }
        public override void OnDisable()
        {
            base.OnDisable();
            MessageDispatcher.RemoveListener(SelfSitOnChairCommand, OnSitOnChair);
            MessageDispatcher.RemoveListener(SelfStandUpFromChair, OnStandUpFromChair);
            MessageDispatcher.RemoveListener(VrDispMessageType.vrLeaveChannel.ToString(), OnUserLeaveChanel);
            MessageDispatcher.RemoveListener("SceneAssetLoadEnd", OnUserLeaveScene);
            MessageDispatcher.RemoveListener(VrDispMessageType.SelfPlayceTo.ToString(), SelfPlaceTo);
            MessageDispatcher.RemoveListener(VrDispMessageType.TELEPORT_TO_MESH.ToString(), TelePortToMesh);
            MessageDispatcher.RemoveListener(VrDispMessageType.CheckAavatarSex.ToString(), OnCheckAavatarSex);

            // The coroutine lives on GameManager, so disabling this object would not stop it.
            // Stopping it here keeps a late step from changing lpose while the agent is disabled.
            if (delayNextStepCoroutine != null)
            {
                GameManager.Instance.StopCoroutine(delayNextStepCoroutine);
                delayNextStepCoroutine = null;
            }
        }

        public override void Update()
        {
            base.Update();

            if(this.actorMoveControl!=null)
            {
                // Runs only on the frame the move control goes from active to inactive. Unless the
                // avatar is sitting, the pose is forced to Stand and sent out at once.
                if(this.actorMoveControlActive && !this.actorMoveControl.gameObject.activeInHierarchy && CommonVREventController.I.lpose != (int)AvatarActionController.AvatarActionState.Sitting)
                {
                    CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.Stand;
                    SycnAvatarStateImmediately();
                }
                // While the move control is hidden, a jump still flagged on the jump button's axis
                // is given gravity here.
                if (!this.actorMoveControl.gameObject.activeInHierarchy && ThirdPersionController.Instance.jumpbutton.axis.isJump)
                {
                    ThirdPersionController.Instance.jumpbutton.axis.DoGravity();
                }  
                // Stored last so the next frame compares against this frame's state.
                this.actorMoveControlActive = this.actorMoveControl.gameObject.activeInHierarchy;  
            }
        }

        void OnCheckAavatarSex(IMessage msg)
        {
            // The stored value is compared against "0" only. Any other value, including a missing
            // key, selects the second pair of durations.
            string glbgender = PlayerPrefs.GetString("ChooseGlbGender");
            Debug.Log("OnCheck glbgender "+ glbgender);
           
            if(glbgender == "0")
            {
                // SitDown and StandUp always get the same duration, and it drives how long
                // OnStandUpFromChair waits before returning to Stand.
                dicActionTimer[AvatarActionController.AvatarActionState.SitDown.ToString()] = 3.133f;
                dicActionTimer[AvatarActionController.AvatarActionState.StandUp.ToString()] = 3.133f;
            }
            else
            {
                dicActionTimer[AvatarActionController.AvatarActionState.SitDown.ToString()] = 2.267f;
                dicActionTimer[AvatarActionController.AvatarActionState.StandUp.ToString()] = 2.267f;
            }
        }

        /// <summary>
        /// Puts the pose back to Stand with no jump in progress and re-enables the
        /// CharacterController that OnSitOnChair disables.
        /// </summary>
        void ResetLposeState()
        {
            jumptimer = 0;
            CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.Stand;

            CharacterController cter = mStaticThings.I.MainVRROOT.GetComponent<CharacterController>();
            if (cter!=null)
            {
                cter.enabled = true;
            }
            
        }

        /// <summary>
        /// Leaving a channel and finishing a scene asset load both reset the pose the same way, so
        /// no sit or jump state carries over.
        /// </summary>
        void OnUserLeaveChanel(IMessage msg)
        {
            this.ResetLposeState();
        }
        void OnUserLeaveScene(IMessage msg)
        {
            this.ResetLposeState();
        }

        /// <summary>
        /// -1 不做处理  0 需要继续往下执行
        /// </summary>
        /// <param name="directAction"></param>
        /// <returns></returns>
        int PreCheckAction(int directAction)
        {
            // When the app is a VR app, SelfUseAvatarAnimation is false and every action is let
            // through unchanged.
            if(!AvatarAnimationController.Instance.SelfUseAvatarAnimation())
            {
                return  0;
            }

            int ret = 0;

            ETCAxis.DirectAction cur = (ETCAxis.DirectAction)directAction;

            if (CommonVREventController.I.lpose == (int)AvatarActionController.AvatarActionState.Sitting)
            {
                // While sitting, every action except Rotate and RotateLocal is blocked (-1).
                if (cur != ETCAxis.DirectAction.Rotate && cur != ETCAxis.DirectAction.RotateLocal)
                {
                    // 当前坐在座位上，只响应旋转动作
                    ret = -1;
                }
                // A translate is still blocked, but it also requests a stand-up.
                // OnStandUpFromChair then starts the StandUp animation.
                if (cur == ETCAxis.DirectAction.Translate || cur == ETCAxis.DirectAction.TranslateLocal)
                {
                    // 移动时离开座位
                    MessageDispatcher.SendMessage(SelfStandUpFromChair, 0);
                }

            }
            else if (CommonVREventController.I.lpose == (int)AvatarActionController.AvatarActionState.StandUp)
            {
                // 正在从坐下状态切换站立状态过程中，这里就直接不做处理
                ret = -1;
            }
            else if (CommonVREventController.I.lpose == (int)AvatarActionController.AvatarActionState.Jump)
            {
                // While already jumping, only a repeated Jump is blocked; translate and other
                // actions pass on to DoDirectAction.
                if (cur == ETCAxis.DirectAction.Jump)
                {
                    ret = -1;
                }
            }

            return ret;
        }


        /// <summary>
        /// Called after PreCheckAction has let the action through. It updates lpose from the action
        /// and the time since the jump started; Rotate actions leave the pose unchanged.
        /// </summary>
        void DoDirectAction(int directaction, Vector3 direct)
        {
            if (!AvatarAnimationController.Instance.SelfUseAvatarAnimation())
            {
                return;
            }

            ETCAxis.DirectAction axis = (ETCAxis.DirectAction)directaction;

            if (axis == ETCAxis.DirectAction.Jump)
            {
                // Starting a jump cancels any pending step, publishes Jump at once and schedules
                // the return to Stand after the MaleJumpStart duration (1.27 s at speed 1).
                this.StopNextStepAction();
                CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.Jump;
                this.jumptimer = Time.realtimeSinceStartup;
                this.SycnAvatarStateImmediately();
                this.DelayDoNextStepAction(AvatarActionController.AvatarActionState.MaleJumpStart);
            }
            else if (axis == ETCAxis.DirectAction.Translate || axis == ETCAxis.DirectAction.TranslateLocal)
            {
                // Seconds since the jump started. With jumptimer at 0 this is the whole time since
                // startup, which is usually far past any jump window.
                float curTimer = Time.realtimeSinceStartup - this.jumptimer;
                float timer = this.GetAnimationTimer(AvatarActionController.AvatarActionState.MaleJumpStart.ToString());
                // The last fifth of the jump-start animation counts as landing. With a duration of
                // 1.27 s, the window runs from 1.016 s to 1.27 s after the jump.
                bool inSecondStep = curTimer >= (timer * 0.8f) && curTimer <= timer;
                // Moving switches to Move unless a jump is under way outside that window. For
                // example, a translate 0.5 s into a jump keeps Jump, while one at 1.1 s ends it.
                // The non-short-circuit | evaluates both sides, and both are plain bools.
                bool toGround = CommonVREventController.I.lpose != (int)AvatarActionController.AvatarActionState.Jump | inSecondStep;
                if (toGround)
                {
                    this.StopNextStepAction();
                    CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.Move;
                    this.jumptimer = 0;
                    // Only a move that cuts a jump short is published at once; an ordinary switch
                    // to Move is not synced here.
                    if (inSecondStep)
                    {
                        this.SycnAvatarStateImmediately();
                    }

                }
            }
            else if (axis != ETCAxis.DirectAction.Rotate && axis != ETCAxis.DirectAction.RotateLocal
                && CommonVREventController.I.lpose != (int)AvatarActionController.AvatarActionState.Sitting
                && CommonVREventController.I.lpose != (int)AvatarActionController.AvatarActionState.StandUp)
            {
                // For other non-rotate actions, the pose stays Jump while still inside the
                // jump-start duration. Once that has passed, or when no jump is running, it drops
                // to Stand and clears the pending step.
                float curTimer = Time.realtimeSinceStartup - this.jumptimer;
                float timer = this.GetAnimationTimer(AvatarActionController.AvatarActionState.MaleJumpStart.ToString());
                if (curTimer < timer)
                {
                    CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.Jump;
                }
                else
                {
                    this.StopNextStepAction();
                    CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.Stand;
                    this.jumptimer = 0;
                }
            }


        }

        /// <summary>
        /// Schedules the step that follows an animation: both MaleJumpStart and StandUp return to
        /// Stand after their duration. Any other state only cancels the pending step.
        /// </summary>
        void DelayDoNextStepAction(AvatarActionController.AvatarActionState cur)
        {
            // The duration is read before the switch. For StandUp it reflects the last
            // OnCheckAavatarSex call, either 2.267 s or 3.133 s.
            float timer = this.GetAnimationTimer(cur.ToString());
            this.StopNextStepAction();
            switch (cur)
            {
                case AvatarActionController.AvatarActionState.MaleJumpStart:
                    {
                        this.delayNextStepCoroutine = GameManager.Instance.StartCoroutine(this.DelayDoAction(timer, (int)AvatarActionController.AvatarActionState.Stand));
                    }
                    break;
                case AvatarActionController.AvatarActionState.StandUp:
                    {
                        this.delayNextStepCoroutine = GameManager.Instance.StartCoroutine(this.DelayDoAction(timer, (int)AvatarActionController.AvatarActionState.Stand));
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called before setting any new pose, so an older timer cannot overwrite it later.
        /// </summary>
        void StopNextStepAction()
        {
            if (this.delayNextStepCoroutine!=null)
            {
                GameManager.Instance.StopCoroutine(this.delayNextStepCoroutine);
                this.delayNextStepCoroutine = null;
            }
        }


        /// <summary>
        /// Waits the given seconds, then sets lpose to the given value and publishes it.
        /// </summary>
        IEnumerator DelayDoAction(float timer, int value)
        {
            yield return new WaitForSeconds(timer);
            CommonVREventController.I.lpose = value;
            this.SycnAvatarStateImmediately();
        }
        /// <summary>
        /// Sends the current avatar frame as a SyncAllData_Jian message and also feeds the same
        /// frame back to the local avatarManager, so the local avatar updates without waiting for a
        /// round trip.
        /// </summary>
        void SycnAvatarStateImmediately()
        {
            OneParamMsg.AutoAllocate((int)MBMsgCmd.SyncAllData_Jian, GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
            GameManager.Instance.avatarManager.RecieveWsAvatar(GameManager.Instance.avatarManager.GetCurrentAvatarFrameJian());
        }

        /// <summary>
        /// Returns duration divided by speed for a state name. For example, SitDown at 2.267 s and
        /// speed 1.0 gives 2.267 s.
        /// </summary>
        float GetAnimationTimer(string aniname)
        {
            float timer = 0;
            dicActionTimer.TryGetValue(aniname, out timer);

            float speed = 0;
            dicActionSpeed.TryGetValue(aniname, out speed);

            return timer / speed;
        }



        /// <summary>
        /// Seats the local player on the chair in msg.Data. The chair needs an AvatarChairMark
        /// component, because its ForwardTransform supplies both the seat position and the facing
        /// direction.
        /// </summary>
        void OnSitOnChair(IMessage msg)
        {
            GameObject chair = msg.Data as GameObject;
            if (chair != null)
            {
                var chairMark = chair.GetComponent<AvatarChairMark>();
                CharacterController cter = mStaticThings.I.MainVRROOT.GetComponent<CharacterController>();
                // The CharacterController is turned off before the root is moved directly, and
                // stays off until stand-up or a pose reset turns it back on.
                if (cter != null)
                {
                    cter.enabled = false;
                }

                Vector3 pos = chairMark.ForwardTransform.transform.position;
                mStaticThings.I.MainVRROOT.position = pos;

                // Facing is taken from the seat's forward vector, with the default up axis.
                var look = Quaternion.LookRotation(chairMark.ForwardTransform.transform.forward);
                mStaticThings.I.MainVRROOT.rotation = look;

                this.StopNextStepAction();
                CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.Sitting;
                // The avatar manager gets the same rotation as the root, so the seated avatar
                // faces the seat.
                GameManager.Instance.avatarManager.SetSelfAvatarSitRotation(look);

                // The visible body is moved to the seat as well, when GetAvatarBody(false) returns
                // one.
                Transform mtr = ThirdPersionController.Instance.GetAvatarBody(false);
                if (mtr!=null)
                {
                    mtr.position = pos;
                    mtr.rotation = look;
                }

                // Published at once so other clients see the Sitting pose without waiting for the
                // next regular sync.
                this.SycnAvatarStateImmediately();
            }

        }


        void OnStandUpFromChair(IMessage msg)
        {
            // Ignored unless currently Sitting, so repeated stand-up messages, such as one per
            // translate input, do nothing after the first.
            if (CommonVREventController.I.lpose == (int)AvatarActionController.AvatarActionState.Sitting)
            {
                CommonVREventController.I.lpose = (int)AvatarActionController.AvatarActionState.StandUp;
                this.SycnAvatarStateImmediately();
                // Stays in StandUp for the stand-up duration, during which PreCheckAction blocks
                // every action, then returns to Stand.
                this.DelayDoNextStepAction(AvatarActionController.AvatarActionState.StandUp);

                CharacterController cter = mStaticThings.I.MainVRROOT.GetComponent<CharacterController>();
                if (cter != null)
                {
                    cter.enabled = true;
                }
            }
        }

        /// <summary>
        /// Fills dicActionTimer from the clip lengths of the default animator, keyed by clip name.
        /// It does nothing when the table already holds entries.
        /// </summary>
        void SetAnimationTimer()
        {
            if (dicActionTimer.Count > 0)
                return;

            var animator = AvatarActionController.Instance.GetDefaultAnimator();
            if (animator != null)
            {
                var animasset = animator.runtimeAnimatorController;
                if (null != animasset && animasset.animationClips != null)
                {
                    for (int i = 0; i < animasset.animationClips.Length; i++)
                    {
                        var clip = animasset.animationClips[i];
                        if (null != clip && !dicActionTimer.ContainsKey(clip.name))
                        {
                            dicActionTimer.Add(clip.name, clip.length);

                            Debug.Log("SetAnimationTimer name = " + clip.name + " length = " + clip.length);
                            // A SitDown clip also supplies the StandUp duration, so both keep the
                            // same length.
                            if (clip.name == AvatarActionController.AvatarActionState.SitDown.ToString())
                            {
                                dicActionTimer.Add(AvatarActionController.AvatarActionState.StandUp.ToString(), clip.length);
                            }
                        }
                    }
                }
            }
        }


        void SelfPlaceTo(IMessage msg)
        {
            this.OnSelfPlayceChange();
        }
        void TelePortToMesh(IMessage msg)
        {
            this.OnSelfPlayceChange();
        }
        /// <summary>
        /// Teleporting or being placed elsewhere while seated triggers a stand-up and then shortens
        /// the wait. Any pending step, including one the stand-up handler may have started, is
        /// replaced by a 0.1 s return to Stand.
        /// </summary>
        void OnSelfPlayceChange()
        {
            if (CommonVREventController.I.lpose == (int)AvatarActionController.AvatarActionState.Sitting)
            {
                MessageDispatcher.SendMessage(SelfStandUpFromChair, 0);
                this.StopNextStepAction();
                this.delayNextStepCoroutine = GameManager.Instance.StartCoroutine(this.DelayDoAction(0.1f, (int)AvatarActionController.AvatarActionState.Stand));
            }
        }
    }

}
