using System;
using TESTService;
using com.ootii.Messages;
using DG.Tweening;
using EasyMobile;
using Fungus;
using HotFix_Project;
using ICSharpCode.SharpZipLib.Zip;
using KpiAdmin.Win;
using LitJson;
using MiniJSON;
using Net.Benintendo.Utilities;
using MELTAVIA.Net;
using TencentMobileGaming;
using TransAPICSharp;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VirtualFort;
using VRCore;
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
