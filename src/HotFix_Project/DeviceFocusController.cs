/*
 * Provides an empty ScriptStart entry point; calling it registers no listeners and changes no
 * state.
 */
using System;
using com.ootii.Messages;
using HotFix_Project;
using ICSharpCode.SharpZipLib.Zip;
using LitJson;
using MELTAVIA.Net;
using TencentMobileGaming;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using MELTAVIA;
using File = System.IO.File;

namespace HotFix_Project
{
    public class DeviceFocusController
    { 
        public static void ScriptStart()
        {

        }

    }

}
