/*
 * Drives one avatar's Animator from network frames of type WsAvatarFrameJian. Create finds the
 * parent of the bone named AnimationRoot, makes sure an Animator sits there and gives it a
 * controller chosen by gender. OnFrameChange maps each frame's lp pose to an animation state.
 * PlayAni writes that state to the "PlayParam" integer and plays or triggers the matching state.
 * Update re-derives rotate and walk states from the last frame on every tick, and replays that
 * frame when the model becomes visible again. The resume time from OnApplicationPause and the flag
 * from OnReconnected make the next PlayAni call play the state at once instead of skipping it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HotFix_Project
{
    public class AvatarAnimationItem
    {
        /// <summary>
        /// Name of the bone Create searches for; the Animator goes on its parent. It is static, so
        /// every item shares it.
        /// </summary>
        public static string AnimationRoot = "Hips";
        CustomAvatarDriver avatardriver = null;

        Animator avatarAni = null;

        /// <summary>
        /// True while the model is inactive. It starts true, so the first Update that finds the
        /// model visible replays the last frame.
        /// </summary>
        bool bhide = true;

        /// <summary>
        /// Last frame passed to OnFrameChange. Update keeps deriving rotate and walk states from
        /// it, and OnFrameChange compares its lp with the new frame's lp to skip repeats.
        /// </summary>
        WsAvatarFrameJian lastFrameAvatardata = null;
        Coroutine delayPlayAniCoroutine = null;
        /// <summary>
        /// Private copy of the gender override controller made by ChangeDanceAnimation. This item
        /// owns it, and it is destroyed when replaced and in Destroy.
        /// </summary>
        AnimatorOverrideController danceAnimatorController = null;

        /// <summary>
        /// Stays true until the first non-null frame is handled. That frame is forced to replay,
        /// and afterwards the avatar leaves the forced-hide mode that Create may have set.
        /// </summary>
        bool bFirstFrame = true;

        /// <summary>
        /// Value of realtimeSinceStartup when the app resumed. While it is nonzero and less than 1
        /// second old, PlayAni forces the state to play; once it is older, it is reset to 0.
        /// </summary>
        float applicationPauseTime = 0f;

        /// <summary>
        /// Set by OnReconnected and cleared by the next PlayAni call that gets past its null and
        /// state checks, which forces one immediate Play.
        /// </summary>
        bool bReconnected = false;

        public void Awake()
        {

        }

        public void Start()
        {

        }

        public void OnEnable()
        {

        }

        public void OnDisable()
        {

        }

        public void Update()
        {
            // Nothing runs until Create has set a driver and that driver reports a model.
            Transform modeltrans = (avatardriver != null) ? avatardriver.GetAvatarModel() : null;
            if ((avatardriver != null) && (modeltrans != null))
            {
                if (!modeltrans.gameObject.activeInHierarchy)
                {
                    bhide = true;
                }
                else if (bhide && modeltrans.gameObject.activeInHierarchy)
                {
                    bhide = false;

                    // Passes replay=true so a pose whose lp has not changed is still reapplied to
                    // the model, which was hidden in the meantime.
                    OnFrameChange(lastFrameAvatardata, true);
                }

                if (modeltrans.gameObject.activeInHierarchy)
                {
                    // A rotation state takes priority, and the walk state is tried only when
                    // rotation returns 0 or less. Results of 0 or less mean there is nothing to
                    // play, and PlayAni skips a state that is already playing.
                    int playstate = CalRotateAnimationState(lastFrameAvatardata);
                    if (playstate > 0)
                    {
                        PlayAni(playstate, false);
                    }
                    else
                    {
                        playstate = CalWalkAnimation(lastFrameAvatardata);
                        if (playstate > 0)
                        {
                            PlayAni(playstate, false);
                        }
                    }
                }
            }
        }

        public void OnApplicationPause(bool pause)
        {
            // A false argument means the app is resuming, so the resume moment is recorded here.
            if (!pause)
            {
                applicationPauseTime = Time.realtimeSinceStartup;
            }
        }

        public void OnReconnected()
        {
            bReconnected = true;
        }

        public void Create(CustomAvatarDriver avatarctl, bool hidemodel = true)
        {
            // Reset so the next frame is forced to replay and unhides the avatar.
            bFirstFrame = true;

            avatardriver = avatarctl;
            if (hidemodel)
            {
                avatarctl.SetLocalForceAvatarShow(LocalForceShowAvatar.ForceHideAvatar);
            }

            Transform transroot = null;
            // Passing true includes inactive children. The first transform whose name matches
            // wins.
            Transform[] curChildrenComp = avatardriver.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < curChildrenComp.Length; ++i)
            {
                if (curChildrenComp[i].name == AnimationRoot)
                {
                    transroot = curChildrenComp[i].parent;
                    break;
                }
            }
            if (transroot != null)
            {
                avatarAni = transroot.gameObject.GetComponent<Animator>();
                if (avatarAni == null)
                {
                    // An Animator is added when the root has none, so calling Create again reuses
                    // the existing component.
                    avatarAni = transroot.gameObject.AddComponent<Animator>();
                } 
                if (avatarAni != null)
                {
                    // If there is no base controller, the Animator is left without one and the
                    // driver's animator is not enabled.
                    RuntimeAnimatorController animcontroller = AvatarAnimationController.Instance.GetAnimatorController();
                    if (animcontroller != null)
                    {
                        avatarAni.runtimeAnimatorController = animcontroller;
                        AvatarActionController.Instance.SetAvatarAnimatorEnable(avatardriver, true);

                        // The gender-specific controller replaces the base one just assigned. A
                        // gender of "0" selects GetAnimatorFemal, and any other value selects
                        // GetAnimatormale.
                        if (avatardriver.GetAvatarGender() == "0")
                        {
                            avatarAni.runtimeAnimatorController = AvatarAnimationController.Instance.GetAnimatorFemal();
                        }
                        else
                        {
                            avatarAni.runtimeAnimatorController = AvatarAnimationController.Instance.GetAnimatormale();
                        }
                    }
                }
                else
                {
                    Debug.LogError("Avatar add Animator component failed aid = " + avatardriver.GetAvatarAid());
                }
            }
            else
            {
                Debug.LogError("Avatar model not found node Hips ==> aid = " + avatardriver.GetAvatarAid());
            }
        }

        public bool CheckCurPlayState(string aniname)
        {
            return AvatarAnimationCalulate.CheckCurPlayState(ref avatarAni, aniname);
        }

        public void PlayAni(int state, bool replay = false)
        {   
            // When the Animator is missing but a driver exists, Create is run again without hiding
            // the model. This state is dropped, so a later call is the one that plays.
            if (avatarAni == null || avatardriver == null)
            {
                Debug.LogError("AvatarAnimation Play Ani ERROR");
                if (avatardriver != null)
                {
                    Create(avatardriver,false);
                }
                return;
            }
            if (state <= 0) return;

            // Dance states swap in a controller with the right clip before PlayParam is set.
            ChangeDanceAnimation(state);

            AvatarActionController.AvatarActionState animstate = (AvatarActionController.AvatarActionState)state;
            // PlayParam is written before any of the early returns below, so the controller always
            // sees the new state.
            avatarAni.SetInteger("PlayParam", state);
            // Example: resumed at 100.0 and called at 100.4 gives a forced Play. Crouch and Crotch
            // jump to normalized time 1, their end pose, and other states start from 0. A call at
            // 101.2 resets the time to 0 and takes the normal path.
            if (applicationPauseTime > 0)
            {
                if ((Time.realtimeSinceStartup - applicationPauseTime) < 1f)
                {
                    if (animstate == AvatarActionController.AvatarActionState.Crouch ||
                    animstate == AvatarActionController.AvatarActionState.Crotch)
                    {
                        avatarAni.Play(animstate.ToString(), 0, 1f);
                    }
                    else
                    {
                        avatarAni.Play(animstate.ToString(), 0, 0);
                    }
                    return;
                }
                else
                {
                    applicationPauseTime = 0f;
                } 
            }

            if (bReconnected)
            {
                bReconnected = false;
                avatarAni.Play(animstate.ToString(), 0, 0);
                return;
            }

            // When the state is already playing, only Sitting restarts from the beginning; other
            // states are left running.
            if (CheckCurPlayState(animstate.ToString()))
            {
                if (animstate == AvatarActionController.AvatarActionState.Sitting)
                {
                    avatarAni.Play(animstate.ToString(), 0, 0);
                }
                return;
            }
            
            if (replay)
            {
                // On replay, crouch poses jump straight to their end pose, and Sitting for the
                // local avatar (id equal to mStaticThings.I.mAvatarID) does nothing more.
                if (animstate == AvatarActionController.AvatarActionState.Crouch ||
                animstate == AvatarActionController.AvatarActionState.Crotch)
                {
                    avatarAni.Play(animstate.ToString(), 0, 1f);
                    return;
                }
                else if (animstate == AvatarActionController.AvatarActionState.Sitting
                 && avatardriver.GetAvatarId() == mStaticThings.I.mAvatarID)
                {
                    return;
                }

            }

            // Sitting is entered through its trigger. Other states rely on PlayParam alone.
            if (animstate == AvatarActionController.AvatarActionState.Sitting)
            {
                avatarAni.SetTrigger(AvatarActionController.AvatarActionState.Sitting.ToString());
            }
        }

        /// <summary>
        /// For a dance state, copies the gender override controller, puts the state's clip into its
        /// "Dancing" slot and plays Dancing from the start. The previous copy is destroyed first,
        /// so only one copy exists per item.
        /// </summary>
        private void ChangeDanceAnimation(int state)
        {
            if (AvatarDanceActionController.IsAvatarDancing(state))
            {
                AnimatorOverrideController aoc = null;
                if (avatardriver.GetAvatarGender() == "0")
                {
                    aoc = AvatarAnimationController.Instance.GetAnimatorFemal();
                }
                else
                {
                    aoc = AvatarAnimationController.Instance.GetAnimatormale();
                }

                if(aoc != null)
                {
                    GameObject.Destroy(danceAnimatorController);
                    aoc = danceAnimatorController = GameObject.Instantiate<AnimatorOverrideController>(aoc);
                    aoc["Dancing"] = AvatarDanceActionController.GetAvatarDancingAnimation(state);
                    avatarAni.runtimeAnimatorController = aoc;
                    avatarAni.Play(AvatarActionController.AvatarActionState.Dancing.ToString(), 0, 0);
                }
            }
        }

        public void OnFrameChange(WsAvatarFrameJian CurWsAvatarFrame,bool replay = false)
        {
            // A null frame is ignored and leaves lastFrameAvatardata unchanged.
            if (CurWsAvatarFrame == null) return;

            if (bFirstFrame)
            {
                replay = true;
            }
            // The previous lp is read before being overwritten. It is 0 when there was no earlier
            // frame.
            int lastPlayAniState = (lastFrameAvatardata != null) ? lastFrameAvatardata.lp : 0;
            lastFrameAvatardata = CurWsAvatarFrame;
            int CurPlayState = CurWsAvatarFrame.lp;

            // Move is resolved to a concrete walk state. Stand becomes a rotation state when one
            // is nonzero, and otherwise stays Stand.
            if (CurWsAvatarFrame.lp == (int)AvatarActionController.AvatarActionState.Move)
            {
                CurPlayState = CalWalkAnimation(CurWsAvatarFrame);
            }
            else if (CurWsAvatarFrame.lp == (int)AvatarActionController.AvatarActionState.Stand)
            {
                int RotateAni = CalRotateAnimationState(CurWsAvatarFrame);
                if (RotateAni != 0)
                {
                    CurPlayState = RotateAni;
                }
            } 
            else
            {
                // Other poses are skipped when their lp repeats, unless a replay is requested. The
                // first frame always replays, so it is never skipped here.
                if (CurWsAvatarFrame.lp == lastPlayAniState && !replay)
                { 
                    return;
                } 
                else if (CurWsAvatarFrame.lp == (int)AvatarActionController.AvatarActionState.Crotch)
                { 
                    Transform model = avatardriver.GetTransform();
                    // Only horizontal distance counts. Example: frame at (1,0,1) and model at
                    // (1,5,1.2) gives 0.2, which is more than 0.1, so replay makes PlayAni jump
                    // the crouch to its end pose.
                    if (Vector3.Distance(new Vector3(CurWsAvatarFrame.wp.x, 0, CurWsAvatarFrame.wp.z), new Vector3(model.position.x, 0, model.position.z)) > 0.1f)
                    {
                        replay = true;
                    }
                }
            }

            // A walk calculation can yield 0 or less, in which case nothing is played.
            if (CurPlayState > 0)
            {
                PlayAni(CurPlayState, replay);
            }

            if (bFirstFrame)
            {
                // The avatar is shown only after its first pose has been applied.
                avatardriver.SetLocalForceAvatarShow(LocalForceShowAvatar.ForceOnvideAvatar);
                bFirstFrame = false;
            }
        }

        private int CalWalkAnimation(WsAvatarFrameJian CurWsAvatarFrame)
        {
            // Passing the avatardriver field by ref lets the callee reassign this item's driver.
            return AvatarAnimationCalulate.CalWalkAnimation(ref CurWsAvatarFrame, ref avatardriver);
        }

        private int CalRotateAnimationState(WsAvatarFrameJian CurWsAvatarFrame)
        {
            return AvatarAnimationCalulate.CalRotateAnimationState(ref CurWsAvatarFrame, ref avatardriver);
        }

        public void Destroy()
        {
            // DestroyImmediate removes the Animator at once. With avatardriver null, Update does
            // nothing, and PlayAni only logs because it has no driver to rebuild from.
            GameObject.DestroyImmediate(avatarAni);
            GameObject.Destroy(danceAnimatorController);
            avatarAni = null;
            avatardriver = null;
            lastFrameAvatardata = null;

            if (delayPlayAniCoroutine != null)
            {
                GameManager.Instance.StopCoroutine(delayPlayAniCoroutine);
                delayPlayAniCoroutine = null;
            }
        }

        private List<AnimationClip> GetAnimationClips(Transform trani)
        {
            List<AnimationClip> listani = new List<AnimationClip>();
            
            return listani;
        }
        
    }
}
