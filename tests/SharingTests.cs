// Screen, game, PC window and camera shares on the big screen and the whiteboard, in rooms reached as a user reaches them.
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Tests that send share orders to members in rooms 2102 and 2004 and read the big screen's
/// whiteboard state after each step.
/// </summary>
public class SharingTests
{
    const string Screen = "show BigscreenCanvas\n";
    const string Shown = "+ WhiteBoard\n";
    const string Hidden = "- WhiteBoard\n";

    // logs in (a user of several groups picks "group") and enters the room with the first avatar: 2102 is an Agora room on the room server, 2004 a stand-alone GME room
    static string Enter(string room, string user = "13800000001 123456", string group = "2")
    {
        // "user" is "phone password" split at the space. An empty group skips the group click,
        // which the single-group user 13800000003 needs.
        string[] u = user.Split(' ');
        return "click LanguagePanel/EnterBtn\ntype LoginPanel/Phone " + u[0] + "\ntype LoginPanel/Password " + u[1] + "\nclick LoginPanel/LoginBtn\n"
            + (group == "" ? "" : "wait click Groups/" + group + "\n") + "wait click Buttons/GroupRooms\nwait click Rooms/" + room
            + "\nwait click SetAvatar/SelectAvatarBtn\nwait click SelectAvatarPanel/EnterBtn\nwait 2.5\n";
    }

    static string Run(string commands, params string[] settings)
    {
        return AppRun.Run(AppRun.NewDataDir(), commands, settings);
    }

    // the big screen's whiteboard state at each "show BigscreenCanvas", as a string of + and -
    static string States(string output)
    {
        // The character two places before "WhiteBoard\n" is the "+" or "-" of the show line. For
        // example, output holding "+ WhiteBoard\n" and then "- WhiteBoard\n" gives "+-".
        string states = "";
        for (int i = output.IndexOf("WhiteBoard\n"); i >= 0; i = output.IndexOf("WhiteBoard\n", i + 1))
        {
            states += output[i - 2];
        }
        return states;
    }

    [Fact]
    public void ScreenShareStringShowsTheSharerInTheChannelOrOneself()
    {
        string output = Run(Enter("2102") + "send InitWhightBoad \"a,t,c,1001,50,2,\"\nwait 0.5\n" + Screen
            + "send InitWhightBoad \"a,t,c,9001,50,2,sub9\"\nwait 0.5\n" + Screen
            + "send InitWhightBoad \"a,t,c\"\nwait 0.5\n" + Screen
            + "send InitWhightBoad \"a,t,c,9001,50,2,\"\nwait 0.5\n" + Screen
            + "send AgoraEvent \"user,2102,9001,true\"\nwait 0.5\n" + Screen
            + "send AgoraEvent \"user,2102,9001,false\"\nwait 0.5\n" + Screen
            + "send VrSynInitScreenShare WsMediaFile{\"ext\":\"screen\",\"url\":\"https://files.example/files/screenshare.txt\",\"isupdate\":false}\nwait 1\n" + Screen
            + "send AgoraEvent \"user,2102,9001,true\"\nwait 0.5\n" + Screen);
        // The eight states follow from the orders in turn. They are the own id 1001 "+", 9001 with
        // sub-room "sub9" "+", a string with only three fields "-", and 9001 without a sub-room
        // "-". Then come 9001 joining "+", 9001 leaving "-", the synced screen-share file "-", and
        // 9001 joining again "+".
        Assert.Equal("++--+--+", States(output));
        Assert.Contains("[INFO white] Connect Screen", output);
        Assert.Contains("[INFO white] Screen Share OFF", output);
    }

    [Fact]
    public void SharesStartAndStopAcrossTheRoomWithExclusion()
    {
        string output = Run(Enter("2102") + "send BroadcastAgoraVideoShare \"1,1,\"\nwait 1\n" + Screen
            + "send BroadcastAgoraVideoShare \"0,1,\"\nwait 1\n" + Screen
            + "send BroadcastAgoraVideoShare \"1,1,1003-1001\"\nwait 1\n" + Screen
            + "send AgoraEvent \"user,2102,9001,true\"\n"
            + "send VISPLAYER_C_CHANGEOBJ_INFO WsCChangeInfo{\"a\":\"SynchroScreenShare\",\"b\":\"1,2,1001\",\"c\":\"9001\",\"d\":\"\"}\nwait 0.5\n" + Screen
            + "send VISPLAYER_C_CHANGEOBJ_INFO WsCChangeInfo{\"a\":\"SynchroScreenShare\",\"b\":\"1,2,1003\",\"c\":\"9001\",\"d\":\"\"}\nwait 0.5\n" + Screen
            + "send VISPLAYER_C_CHANGEOBJ_INFO WsCChangeInfo{\"a\":\"SynchroScreenShare\",\"b\":\"1,2,\",\"c\":\"9002\",\"d\":\"sub9\"}\nwait 0.5\n" + Screen
            + "send VISPLAYER_C_CHANGEOBJ_INFO WsCChangeInfo{\"a\":\"SynchroScreenShare\",\"b\":\"0,2,\",\"c\":\"9001\",\"d\":\"\"}\nwait 0.5\n" + Screen);
        // The seven states are a broadcast start "+", a broadcast stop "-", and a start whose list
        // holds 1003 and 1001 "-". Then the sync naming 1001 "-", the sync naming 1003 "+", the
        // one from 9002 in "sub9" "+", and the stop from 9001 "-".
        Assert.Equal("+---++-", States(output));
        // The own share is saved under key vr_screenshare_ with ",,vsvr,1001,90,1,"; the other log
        // line names the own camera share ending for 1001.
        Assert.Contains("保存分享数据到服务端 param = ,,vsvr,1001,90,1, key = vr_screenshare_", output);
        Assert.Contains("结束分享摄像头 1001", output);
    }

    [Fact]
    public async Task RejoiningVoiceGetsTheSavedShareBack()
    {
        // The sharer 13800000003 shares at once and stays 18 s, and the second member starts 6 s
        // later while that share is still saved.
        Task<string> sharer = Task.Run(() => Run(Enter("2102", "13800000003 pico123", "") + "send BroadcastAgoraVideoShare \"1,1,\"\nwait 18"));
        await Task.Delay(6000);
        string output = Run(Enter("2102") + "send AgoraEvent \"user,2102,1003,true\"\nwait 1\n" + Screen + "send VRResetVoice\n" + Screen + "wait 1.5\n" + Screen);
        Assert.Contains("[INFO white] Connect Screen", await sharer);
        Assert.Contains("ShareScreen RecieveGetData key = vr_screenshare_ value = ,,vsvr,1003,90,1,", output);
        // The whiteboard is shown when 1003 joins, hidden right after VRResetVoice, and shown
        // again 1.5 s later, once the saved value ",,vsvr,1003,90,1," is read back.
        Assert.Equal("+-+", States(output));
    }

    [Fact]
    public void LoggingOutStopsTheOwnShareForMembersWhoJoinLater()
    {
        // The sharer's run ends with a logout before the joiner's run starts, so the two runs do
        // not overlap.
        string sharer = Run(Enter("2102", "13800000003 pico123", "") + "send BroadcastAgoraVideoShare \"1,1,\"\nwait 1\nsend VrSerialOrder \"logout\"\nwait 1");
        string output = Run(Enter("2102") + Screen);
        Assert.Contains("[INFO white] Connect Screen", sharer);
        Assert.Contains("ShareScreen RecieveGetData key = vr_screenshare_ value = \n", output);
        // The joiner reads an empty saved value and sees the whiteboard hidden.
        Assert.Equal("-", States(output));
    }

    [Fact]
    public void OwnShareSurvivesLeavingWhileAnotherPausesSharing()
    {
        string output = Run(Enter("2102") + "send Agora_StartShareCamera\nwait 1\n"
            + "send VISPLAYER_C_CHANGEOBJ_INFO WsCChangeInfo{\"a\":\"SynchroShareOperaPause\",\"b\":\"1\",\"c\":\"9001\",\"d\":\"1\"}\nsend UserLeaveChannel\nwait 0.5\n" + Screen
            + "send VISPLAYER_C_CHANGEOBJ_INFO WsCChangeInfo{\"a\":\"SynchroShareOperaPause\",\"b\":\"1\",\"c\":\"9001\",\"d\":\"0\"}\nsend UserLeaveChannel\nwait 0.5\n" + Screen);
        // After a pause order with d "1" and UserLeaveChannel the board is still shown, and after
        // d "0" and UserLeaveChannel it is hidden.
        Assert.Equal("+-", States(output));
    }

    [Fact]
    public void GameScreenShareOnMobile()
    {
        string output = Run(Enter("2102") + "send Agora_StartShareScreen\nwait 2\nsend Agora_StopShareScreen true\nwait 2", "ismobile=true", "platform=Android");
        // Android with "ismobile=true" logs a share of type 2, saves ",,vsvr,1001,90,2,", logs its
        // end and never logs Connect Screen.
        Assert.Contains("开始分享 player = 1001 type =  2", output);
        Assert.Contains("保存分享数据到服务端 param = ,,vsvr,1001,90,2, key = vr_screenshare_", output);
        Assert.Contains("结束分享游戏画面 1001", output);
        Assert.DoesNotContain("Connect Screen", output);
    }

    [Fact]
    public void PcWindowShareFromTheChoosePanel()
    {
        string output = Run(Enter("2102") + "send Agora_StartShareScreen\nwait 0.5\nshow ChooseScreenPanel\nclick Windows/1,2\nwait 1\n" + Screen
            + "send Agora_StopShareScreen true\nwait 1\n" + Screen
            + "send Agora_ShareDefaultScreen 1\nwait 1\n" + Screen
            + "send Agora_ShareDefaultScreen 0\nwait 1\n" + Screen
            + "send Agora_StopShareScreen true\nwait 1\nsend Agora_StartShareScreen\nwait click Windows/1,1\nwait 2\n" + Screen
            + "send Agora_StartShareScreen\nwait click ChooseScreenPanel/ReturnBtn\nshow ChooseScreenPanel");
        // The window list shows 1,1 as "vrclass" and 1,2 as "Slides", with 0,3 hidden.
        Assert.Contains("+ ChooseScreenPanel\n  + Windows\n    + 1,1\n      + Text \"vrclass\"\n    + 1,2\n      + Text \"Slides\"\n    - 0,3\n", output);
        // The five states are window 1,2 "+", stop "-", ShareDefaultScreen 1 "-",
        // ShareDefaultScreen 0 "+", and a restart with window 1,1 "-".
        Assert.Equal("+--+-", States(output));
        Assert.Contains("开始分享游戏画面 1001", output);
        // ReturnBtn closes the choose panel without a share.
        Assert.Contains("- ChooseScreenPanel\n", output);
    }

    [Fact]
    public void CameraShareOnPcAndAfterThePermissionOnAndroid()
    {
        string commands = "send Agora_StartShareCamera\nwait 1\n" + Screen + "show SwitchCameraBtn\nsend Agora_StopShareCamera true\nwait 1\n" + Screen;
        string pc = Run(Enter("2102") + commands);
        Assert.Equal("+-", States(pc));
        Assert.Contains("- SwitchCameraBtn", pc);

        // The Substring keeps the shared commands from the first Screen on, so the Android run
        // shows the board before the pause and resume and again after them, before stopping.
        string android = Run(Enter("2102") + "send Agora_StartShareCamera\nwait 1\n" + Screen + "pause true\nwait 0.5\npause false\nwait 3\n" + commands.Substring(commands.IndexOf(Screen)),
            "ismobile=true", "platform=Android");
        Assert.Contains("摄像头权限请求 1001", android);
        // On Android the camera permission is asked for, and the board stays hidden until the
        // pause and resume, giving "-+-". The switch-camera button is shown here, but hidden on
        // PC.
        Assert.Equal("-+-", States(android));
        Assert.Contains("+ SwitchCameraBtn", android);
    }

    [Theory]
    [InlineData("None", "send Agora_StartShareScreen\nwait click Windows/1,2\nwait 1\n")]
    [InlineData("off", "send Agora_StartShareCamera\nwait 1\n")]
    [InlineData("Next2Private", "send Agora_StartShareGameScreen\nwait 2\n")]
    public void NetworkStateRefusesTheShare(string state, string start)
    {
        string output = Run(Enter("2102") + start + Screen, "networkstate=" + state);
        // Each network state keeps the board hidden and no share start is logged.
        Assert.Equal("-", States(output));
        Assert.DoesNotContain("开始分享 player", output);
    }

    [Fact]
    public void WhiteboardInAStandAloneRoomFollowsTheSharer()
    {
        string output = Run(Enter("2004", group: "1") + "send UpdateShareMedia WsMediaFile{\"ext\":\"screen\",\"url\":\"https://files.example/files/screenshare.txt\",\"isupdate\":false}\nwait 1\n"
            + "send AgoraEvent \"user,wb1,9001,true\"\nwait 0.5\n" + Screen + "send AgoraEvent \"user,wb1,9001,false\"\nwait 0.5\n" + Screen
            + "send InitWhightBoad \"bad\"\nwait 0.5\nsend InitWhightBoad \"app1,null,wb2,9002,60\"\nwait 0.5\nsend AgoraEvent \"user,wb2,9002,true\"\nwait 0.5\n" + Screen
            + "send InitWhightBoad \"app1,null,wb2,9002,60\"\nwait 0.5\n" + Screen + "send AgoraScreenDisconnect\nwait 0.5\n" + Screen);
        Assert.Contains("[INFO green] Connect PC Screen : wb1", output);
        Assert.Contains("[INFO green] Screen Format OFF", output);
        Assert.Contains("[INFO green] Connect PC Screen : wb2", output);
        // wb1 joining "+", wb1 leaving "-", wb2 joining after its init "+", the repeated init "+",
        // and the screen disconnect "-".
        Assert.Equal("+-++-", States(output));
    }
}
