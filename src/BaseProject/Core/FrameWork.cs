// The main app's FrameWork messages: numbered messages sent at once to every MsgHandler registered for the id, the id enums the code names, and Tools.
using System;
using System.Collections.Generic;

namespace FrameWork
{
    // Ids by hundreds per module. 100 (login page, bool) and 103 (room-choice page, bool) are used as numbers: GUIManager shows/hides the pages.
    public enum MsgEnum_LoginUI
    {
        logout = 201,
        OnAutoLoginChange = 202,
        OnPhoneChange = 203,
        OnPassChange = 204,
        forcegoto_register = 205,
        forcegoto_forgetpassword = 206,
        LoginSuccess = 207,
    }

    // ChannelPanel's ids; MsgEnum_RoomSelectUI names two of them as its senders see them.
    public enum MsgEnum_ChannelUI
    {
        GetGroups = 301,
        GetRemoteAvatars = 302,
        SelectGroup = 303,
        SelectRoom = 304,
    }

    public enum MsgEnum_RoomSelectUI
    {
        SetGroup = MsgEnum_ChannelUI.GetGroups,
        Exit = MsgEnum_ChannelUI.SelectRoom,
    }

    // Values are ControlPanel's ExtralDatas order for ShowPanelType's data: 0 PDF, 1 web, 2 native video, 3 stream, 4 YouTube.
    public enum MsgEnum_ControlPanel
    {
        ShowPanelType = 601,
        RefreshControlPanel = 602,
    }

    // 709 loads a scene (FiveParamMsg), 810 leaves the room server: both used as numbers.
    public enum MBMsgCmd
    {
        SyncAllData_Jian = 807,
    }

    public enum MsgEnum_Root
    {
        StartServerProcDone = 809,
    }

    public class SingleMsg
    {
        public static void AutoAllocate(int msgId)
        {
            MsgHandler.SendMsg(msgId, new SingleMsg());
        }
    }

    public class OneParamMsg
    {
        public object data1;

        public static void AutoAllocate(int msgId, object data1)
        {
            MsgHandler.SendMsg(msgId, new OneParamMsg() { data1 = data1 });
        }
    }

    public class FiveParamMsg
    {
        public object data1;
        public object data2;
        public object data3;
        public object data4;
        public object data5;

        public static void AutoAllocate(int msgId, object data1, object data2, object data3, object data4, object data5)
        {
            MsgHandler.SendMsg(msgId, new FiveParamMsg() { data1 = data1, data2 = data2, data3 = data3, data4 = data4, data5 = data5 });
        }
    }

    public static class Tools
    {
        public static List<int> EnumToList(Type enumType)
        {
            List<int> list = new List<int>();
            foreach (object v in Enum.GetValues(enumType))
            {
                list.Add(Convert.ToInt32(v));
            }
            return list;
        }
    }
}
