/*
 * Forces remote avatars visible or hidden in response to dispatcher messages. It calls
 * SetLocalForceAvatarShow on each child of the avatar root that has a CustomAvatarDriver, matching
 * child names against avatar ids. Both hide handlers copy the live distance limits from
 * mStaticThings into this class's fields and set the live values to -1. ShowAllAvatars puts the
 * saved values back and resets avatars to normal. Hiding can switch the local sender to its
 * phoneframe setting through SetTempFrameSend, and showing calls SetBackFrameSend.
 */
using System;
using System.Collections.Generic;
using com.ootii.Messages;
using System.Linq;
using HotFix_Project;
using MELTAVIA;
using MELTAVIA.Net;
using UnityEngine;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;


namespace HotFix_Project
{
    public class AvatarShowAndHideController
    {
        /// <summary>
        /// Saved copies of the distance limits; -1 means nothing is saved.
        /// </summary>
        static float MaxHideDistance = -1;
        static float MaxAvatarMeshHideDistance = -1;

        public static void ScriptStart()
        {
            MessageDispatcher.AddListener("HideAvatarsExeptAdmin", HideAvatarsExeptAdmin);
            MessageDispatcher.AddListener("HideAllAvatars", HideAllAvatars);
            MessageDispatcher.AddListener("ShowAllAvatars", ShowAllAvatars);
            MessageDispatcher.AddListener("ShowSelectAvatar", ShowSelectAvatars);
      
            // Passing null works because ShowAllAvatars does not read its message.
            MessageDispatcher.AddListener(VrDispMessageType.ShowAvatars.ToString(), (IMessage msg) =>
            {
                ShowAllAvatars(null);
            });

        }
        static void HideAvatarsExeptAdmin(IMessage msg)
        {
            var avatarroot = GameManager.Instance.avatarManager.GetAvatarRoot().transform;

            // Saving only when the live value is not -1 keeps a second hide from overwriting the
            // saved limits with -1.
            if (mStaticThings.I.MaxHideDistance != -1)
            {
                MaxHideDistance = mStaticThings.I.MaxHideDistance;
                MaxAvatarMeshHideDistance = mStaticThings.I.MaxAvatarMeshHideDistance;
            }
           
            mStaticThings.I.MaxHideDistance = -1;
            mStaticThings.I.MaxAvatarMeshHideDistance = -1;

            // AllStaticAvatarList[0] is the avatar that stays visible. If that avatar is the local
            // user, the sender setting is left unchanged.
            if (mStaticThings.AllStaticAvatarList[0] != mStaticThings.I.mAvatarID)
            {
                GameManager.Instance.ovrAvatarWSSender.SetTempFrameSend(GameManager.Instance.ovrAvatarWSSender.phoneframe);
            }


            for (int i = 0; i < avatarroot.childCount; i++)
            {
                var ch = avatarroot.GetChild(i);
                var cad = ch.GetComponent<CustomAvatarDriver>();
                if (cad != null)
                {

                    // Every other child is hidden, including children whose names are not in the
                    // list.
                    if (ch.name == mStaticThings.AllStaticAvatarList[0])
                    {
                        cad.SetLocalForceAvatarShow(LocalForceShowAvatar.show);
                    }
                    else
                    {
                        cad.SetLocalForceAvatarShow(LocalForceShowAvatar.hide);
                    }

                }
            }
        }

        static void HideAllAvatars(IMessage msg)
        {
            var avatarroot = GameManager.Instance.avatarManager.GetAvatarRoot().transform;

            if (mStaticThings.I.MaxHideDistance != -1)
            {
                MaxHideDistance = mStaticThings.I.MaxHideDistance;
                MaxAvatarMeshHideDistance = mStaticThings.I.MaxAvatarMeshHideDistance;
            }

            mStaticThings.I.MaxHideDistance = -1;
            mStaticThings.I.MaxAvatarMeshHideDistance = -1;


            for (int i = 0; i < avatarroot.childCount; i++)
            {
                var ch = avatarroot.GetChild(i);
                var cad = ch.GetComponent<CustomAvatarDriver>();
                if (cad != null)
                {        
                    cad.SetLocalForceAvatarShow(LocalForceShowAvatar.hide);
                }
            }

            // Unlike HideAvatarsExeptAdmin, this switches the sender for every user, including the
            // first avatar in the list.
            GameManager.Instance.ovrAvatarWSSender.SetTempFrameSend(GameManager.Instance.ovrAvatarWSSender.phoneframe);
        }
        static void ShowAllAvatars(IMessage msg)
        {
            var avatarroot = GameManager.Instance.avatarManager.GetAvatarRoot().transform;

            // Limits are restored only if a hide saved them; otherwise the live values are left as
            // they are.
            if (MaxHideDistance != -1)
            {
                mStaticThings.I.MaxHideDistance = MaxHideDistance;
                mStaticThings.I.MaxAvatarMeshHideDistance = MaxAvatarMeshHideDistance;
            }

            for (int i = 0; i < avatarroot.childCount; i++)
            {
                var ch = avatarroot.GetChild(i);
                var cad = ch.GetComponent<CustomAvatarDriver>();
                if (cad != null)
                {
                    cad.SetLocalForceAvatarShow(LocalForceShowAvatar.normal);
          

                }
            }
            GameManager.Instance.ovrAvatarWSSender.SetBackFrameSend();
            // Clearing the saved values lets the next hide capture fresh limits.
            MaxHideDistance = -1;
            MaxAvatarMeshHideDistance = -1;
        }
        /// <summary>
        /// Data is a list of avatar ids to force visible. Avatars not in the list keep their
        /// current forced state, and distance limits are not restored. The local user gets
        /// SetBackFrameSend only if its own id is listed.
        /// </summary>
        static void ShowSelectAvatars(IMessage msg)
        {
            var list = msg.Data as List<string>;
            var avatarroot = GameManager.Instance.avatarManager.GetAvatarRoot().transform;
            if (list.Contains(mStaticThings.I.mAvatarID))
            {
                GameManager.Instance.ovrAvatarWSSender.SetBackFrameSend();
            }
          
            for (int i = 0; i < avatarroot.childCount; i++)
            {
                if (list.Contains(avatarroot.GetChild(i).name))
                {
                    var cad = avatarroot.GetChild(i).GetComponent<CustomAvatarDriver>();
                    if (cad != null)
                    {
                        cad.SetLocalForceAvatarShow(LocalForceShowAvatar.show);
            

                    }
                }
            }
        }

    


    }

}
