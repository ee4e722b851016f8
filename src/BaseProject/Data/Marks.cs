// The *Mark components: references to the UI children of the panels and prefabs the hot-fix code fills.
using LitJson;
using MELTAVIA.Caches;
using MELTAVIA.Net;
using UnityEngine;
using UnityEngine.UI;

public class GroupSelectButtonMark : MonoBehaviour
{
    public JsonData GroupJsd;
    public Text GroupName;

    public void Init()
    {
        // GroupJsd must be set and hold both keys before Init runs. The game object is renamed to
        // the group id, not to the group name.
        GroupName.text = GroupJsd["vr_group_name"].ToString();
        name = GroupJsd["vr_group_id"].ToString();
    }
}

public class RoomButtonMark : MonoBehaviour
{
    public JsonData roominfo;
    public Text roomname;
    public RawImage roomicon;
    public GameObject ShareRoot;
    public Image ShareOn;
    public Image ShareOff;
    public string maxnumber;
    public string nowtoken;

    // Loads the room's icon (RoomInfo shows it from here).
    public void init()
    {
        // Only icons whose text starts with "http" are fetched; the comparison is case-sensitive.
        // Any other value returns at once and leaves roomicon unchanged.
        string icon = roominfo["vr_rooms_icon"].ToString();
        if (!icon.StartsWith("http"))
        {
            return;
        }
        LocalFileCache.GetLocalPath(icon, icon, VRUtils.GetMD5(icon), delegate (WebResponse res)
        {
            if (res.Error == null)
            {
                WebRequest.GetImg("File://" + res.localpath, delegate (WebResponse res2)
                {
                    if (res2.Error == null)
                    {
                        roomicon.texture = res2.img;
                    }
                }, null, 0);
            }
        }, null, false, false, false, false, 0);
    }
}

public class SelectRoomPanelMark : MonoBehaviour
{
    public Text PanelName;
    public Transform RoomButtonRoot;
    public GameObject pageRoot;
    public Button up_button;
    public Button next_button;
}

public class ShareVRRoomPanelMark : MonoBehaviour
{
    public Text roomname;
    public Text roommax;
    public Text sharecode;
    public RawImage roomicon;
    public Texture2D defaltroomicon;
    public Transform MemberRoot;
    public GameObject memberprefab;
    public GameObject sharePanel;
    public GameObject SetAvatarRoot;
    public Image sharebg;
    public Button btn_next;
    public Button btn_up;
    public Button btn_back;
    public Button openshare;
    public Button closeshare;
    public Button btn_enter;
    public Button btn_Refresh;
    public Button btn_SelctAvatar;
}

public class SelectVRAvatarPanelMark : MonoBehaviour
{
    public Toggle SendAvatar;
    public Button btn_next;
    public Button btn_up;
    public Button btn_back;
    public GameObject pageroot;
    public Text pagenum;
    public Transform AvatarRoot;
    public GameObject SelectAvatarPrefab;
}

public class VRAvatarButtonMark : MonoBehaviour
{
    public JsonData lavatar;
    public string aid;
    public GameObject selectmark;
    public Text avatarname;

    public void Init()
    {
        // The label comes from the JSON, but the object's name comes from aid, so the two can
        // differ if aid is not set to match lavatar.
        avatarname.text = lavatar["vr_avatars_name"].ToString();
        name = aid;
    }
}

// A chair a VR point click can seat the own avatar on.
public class AvatarChairMark : MonoBehaviour
{
    public Transform ForwardTransform;
    public float SitEnableDistance = 1.5f;
    public string AvatarID = "";

    /// <summary>
    /// This only records the id and moves nothing. An empty AvatarID is the initial value.
    /// </summary>
    public void SetAvatarSitOnChair(string id)
    {
        AvatarID = id;
    }
}

// Marks an object the VR selector clicks as a UI element.
public class VRUISelectorMark : MonoBehaviour
{
}
