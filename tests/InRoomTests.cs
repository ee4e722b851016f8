// In the room (app reactions, pause and quit, admin avatar panel, control panel, PDF and stream on the big screen, scene loading), through the program.
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Each test builds a newline-separated command script, runs it in its own data directory through
/// Run and asserts on the text the run prints; the async tests start a second run on another task
/// so that two members share one room.
/// </summary>
public class InRoomTests
{
    /// <summary>
    /// Script fragment that sends a KODGetOnePDF message with a WsMediaFile payload and then waits
    /// 2; the PDF tests append it right after Enter.
    /// </summary>
    const string Pdf = "send KODGetOnePDF WsMediaFile{\"url\":\"https://files.example/files/sample.pdf\",\"name\":\"sample.pdf\",\"fileMd5\":\"\",\"mtime\":\"1\"}\nwait 2\n";
    /// <summary>
    /// The vr_scenes_urls value is a JSON array held inside a JSON string, so its quotes are
    /// escaped twice; its one entry is for "windows", which the "sceneprefix=i" test depends on,
    /// and the gallery test rewrites the id, name and "wclassroom" file name with Replace, so those
    /// substrings must stay exactly as written here.
    /// </summary>
    const string Scene = "JsonData{\"vr_scenes_id\":\"1\",\"vr_scenes_name\":\"Classroom\",\"vr_scenes_icon\":\"\",\"vr_scenes_loadicon\":\"https://files.example/files/room_blue.png\",\"vr_scenes_crypt\":\"\",\"vr_scenes_ckind\":\"0\","
        + "\"vr_scenes_urls\":\"[{\\\"type\\\":\\\"windows\\\",\\\"version\\\":\\\"1.0.0\\\",\\\"fileUrl\\\":\\\"https://files.example/files/scenes/wclassroom.bundle\\\"}]\"}";

    // logs in, picks the group (users of one group are taken to it), opens the category's room list (its next page when asked) and enters the room
    static string Enter(string room, string user = "13800000001", string pass = "123456", string group = "1", string list = "GroupRooms", bool next = false)
    {
        // The group click is added only for 13800000001; any other user goes straight to the list
        // button. For example, Enter("3004", "13800000002", "abc123", list: "PublicRooms") logs
        // in, waits to click Buttons/PublicRooms, then Rooms/3004, then the two avatar buttons,
        // and ends with "wait 4".
        return "click LanguagePanel/EnterBtn\ntype LoginPanel/Phone " + user + "\ntype LoginPanel/Password " + pass + "\nclick LoginPanel/LoginBtn\n"
            + (user == "13800000001" ? "wait click Groups/" + group + "\n" : "") + "wait click Buttons/" + list + "\n" + (next ? "wait click RoomListPanel/Pages/Next\n" : "")
            + "wait click Rooms/" + room + "\nwait click SetAvatar/SelectAvatarBtn\nwait click SelectAvatarPanel/EnterBtn\nwait 4\n";
    }

    static string Run(string commands, params string[] settings)
    {
        // A new data directory for every call keeps saved state from one run out of the next;
        // settings pass through as "key=value" strings such as "ismobile=true".
        return AppRun.Run(AppRun.NewDataDir(), commands, settings);
    }

    // what each "show" printed under the line head (its indented lines)
    static string[] Blocks(string output, string head)
    {
        // "\r" is removed so the "\n" in the pattern matches either line ending, and Multiline
        // lets "^" anchor at each line start; the capture takes the run of two-space-indented
        // lines right after the head. For example, "+ AvatarRoot\n  + 1001\n  + 9101\n+ X\n" gives
        // "  + 1001\n  + 9101\n", and a head followed straight by an unindented line gives "",
        // which is how the tests see an empty avatar root.
        return Regex.Matches(output.Replace("\r", ""), "^" + Regex.Escape(head) + "\n((?:  .*\n)*)", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
    }

    [Fact]
    public void SerialOrdersShowMemoryAndLogOutOfTheRoom()
    {
        // The first show comes after the gcon/gcoff orders and the second after logout, so the two
        // AvatarRoot blocks are a before-and-after pair.
        string output = Run(Enter("2004") + "send VrSerialOrder \"gcon\"\nwait 1\nsend VrSerialOrder \"gcoff\"\n"
            + "show AvatarRoot\nsend VrSerialOrder \"logout\"\nwait 1\nshow AvatarRoot");
        Assert.Contains("[INFO white] Memory (100 KB): ", output);
        Assert.DoesNotContain("! ", output);
        // shows[0] must still hold the own avatar 1001, and shows[1], printed after the logout
        // order, must be empty.
        string[] shows = Blocks(output, "+ AvatarRoot");
        Assert.Contains("  + 1001", shows[0]);
        Assert.Equal("", shows[1]);
    }

    [Fact]
    public void RoomExceptionLeavesTheRoomAndEnteringAgainRejoins()
    {
        // The first show comes after the room exception and must be empty; after the avatar
        // panel's Enter is clicked again, the second show must list both 9101 and 1001.
        string output = Run(Enter("2101", group: "2") + "send VrConnectWSRoomException\nwait 2\nshow AvatarRoot\nclick SelectAvatarPanel/EnterBtn\nwait 5\nshow AvatarRoot");
        string[] shows = Blocks(output, "+ AvatarRoot");
        Assert.Equal("", shows[0]);
        Assert.Contains("  + 9101", shows[1]);
        Assert.Contains("  + 1001", shows[1]);
    }

    [Theory]
    [InlineData("w", 20)]
    [InlineData("a", 8)]
    public void AvatarMeshesFollowTheRoomSettingOfTheScenePrefix(string prefix, int meshes)
    {
        string output = Run(Enter("2101", group: "2") + "wait 2\nshow AvatarRoot", "sceneprefix=" + prefix);
        // Only "+ Hips" lines with exactly six leading spaces are counted, so Hips nodes at any
        // other depth of the printed tree are ignored; prefix "w" must give 20 and "a" 8.
        Assert.Equal(meshes, Regex.Matches(output, "^      \\+ Hips$", RegexOptions.Multiline).Count);
    }

    [Fact]
    public async Task PauseOnMobileLeavesTheRoomAndResumeRejoins()
    {
        // The other member takes 24 snapshots about a second apart, and the 1 s delay lets it
        // start before the mobile run that pauses.
        Task<string> other = Task.Run(() => Run(Enter("3004", "13800000002", "abc123", list: "PublicRooms") + string.Concat(Enumerable.Repeat("show AvatarRoot\nwait 1\n", 24))));
        await Task.Delay(1000);
        string output = Run("click AgreementPanel/Agree\n" + Enter("3004", list: "PublicRooms") + "wait 3\npause true\nwait 6\npause false\nwait 5\nclick RoomUICanvas/QuitBtn\nwait 1", "ismobile=true");
        Assert.Contains("[INFO white] QuitAPP", output);
        // Each snapshot becomes "1" when it holds 1001 and "0" otherwise. A string such as
        // "0011100111000" matches "1+0+1+0+$": seen, gone during the pause, back after the resume,
        // and gone again after the quit until the last snapshot. Leading zeros are allowed because
        // the pattern is not anchored at the start.
        string seen = string.Concat(Blocks(await other, "+ AvatarRoot").Select(s => s.Contains("  + 1001") ? "1" : "0"));
        Assert.Matches("1+0+1+0+$", seen);
    }

    [Fact]
    public void AdminPanelListsSearchesAndCommandsSelectedMembers()
    {
        string output = Run(Enter("2101", group: "2") + "click AvatorPanel/AllBtn\nwait 1\nshow AvatorPanel/Avatars\nclick Pages/P2\nwait 1\nshow AvatorPanel/Avatars\n"
            + "type AvatorPanel/Search Member 2\nclick AvatorPanel/SearchBtn\nwait 1\nshow AvatorPanel/Avatars\nclick Avatars/9120\nclick Avatars/9126\nwait 0.5\nshow Controls/KickOut\n"
            + "click Controls/MicOff\nsend SpeakStatusChange@\"9120\" false\nwait 0.5\nshow Controls/MicOn\nshow Avatars/9120\nclick Controls/KickOut\nwait 0.5\nshow Controls/KickOut");
        // lists[0] is page 1, lists[1] is page 2 after P2, and lists[2] is the search result for
        // "Member 2". That is 20 and 6 members on the two pages, and 7 names that begin with
        // "Member 2".
        string[] lists = Blocks(output, "+ Avatars");
        Assert.Equal(20, Regex.Matches(lists[0], "\\+ Name \"Member").Count);
        Assert.Equal(6, Regex.Matches(lists[1], "\\+ Name \"Member").Count);
        Assert.Equal(7, Regex.Matches(lists[2], "\\+ Name \"Member 2").Count);
        Assert.Contains("+ KickOut\n", output);
        Assert.Contains("\n+ MicOn\n  + Text \"Mic on\"", output);
        // After MicOff and the false SpeakStatusChange, 9120 stays selected, with MicOn hidden and
        // MicOff shown.
        Assert.Contains("+ 9120\n  + Name \"Member 20\"\n  + Selected\n  - MicOn\n  + MicOff", output);
        // Cutting the output at the last "Kick out" text line leaves the KickOut header of the
        // final show as its tail, so the assertion checks that KickOut is disabled after it has
        // been clicked.
        Assert.EndsWith("+ KickOut (disabled)\n", output.Substring(0, output.LastIndexOf("  + Text \"Kick out\"")));
    }

    [Fact]
    public void MutedMemberStaysMutedWhenItsPageIsShownAgain()
    {
        string output = Run(Enter("2101", group: "2") + "click AvatorPanel/AllBtn\nwait 1\nsend SpeakStatusChange@\"9101\" false\nclick Pages/P2\nwait 1\nclick Pages/P1\nwait 1\nshow Avatars/9101");
        // 9101 was muted on page 1, and after the panel goes to page 2 and back it must still show
        // MicOff and not MicOn.
        Assert.Contains("+ 9101\n  + Name \"Member 01\"\n  - Selected\n  - MicOn\n  + MicOff", output);
    }

    [Fact]
    public async Task AdminOrderReachesTheSelectedMember()
    {
        // The member being commanded takes 8 snapshots 2 s apart, and the 3 s delay lets it enter
        // before the admin selects its avatar 1002; only this member's output is checked.
        Task<string> other = Task.Run(() => Run(Enter("3004", "13800000002", "abc123", list: "PublicRooms") + string.Concat(Enumerable.Repeat("wait 2\nshow AvatarRoot\n", 8))));
        await Task.Delay(3000);
        Run(Enter("3004", list: "PublicRooms") + "click AvatorPanel/AllBtn\nwait click Avatars/1002\nwait 0.5\nclick Controls/HeightUp\nwait 6\nclick Controls/KickOut\nwait 3");
        string seen = await other;
        Assert.Contains("[INFO red] You have been kicked out", seen);
        // After HeightUp, the member's own avatar line carries the position (0.0, 0.1, 0.0).
        Assert.Contains("+ 1002 @(0.0, 0.1, 0.0)", seen);
    }

    [Theory]
    [InlineData("13800000001", "123456", "- PDF Web NativeVideo Stream Youtube - - Youtube")]
    [InlineData("13800000002", "abc123", "- - - - - - - - -")]
    public void ControlPanelShowsThePanelOfEachIndexToAdmins(string user, string pass, string expected)
    {
        string show = "show RoomUICanvas\n";
        string output = Run(Enter("2004", user, pass) + show + "msg 601 0\n" + show + "msg 601 1\n" + show + "msg 601 2\n" + show + "msg 601 3\n" + show + "msg 601 4\n" + show
            + "send UseDef\n" + show + "msg 602\n" + show + "msg 601 4\nsend UseDef\nmsg 601 4\nmsg 602\n" + show);
        // The text is split at each RoomUICanvas show, and Skip(1) drops what comes before the
        // first one; each show is reduced to the one panel whose Controls child is shown, or "-"
        // if there is none.
        string[] shown = output.Split("+ RoomUICanvas\n").Skip(1)
            .Select(s => Regex.Match(s, "^  \\+ (PDF|Web|NativeVideo|Stream|Youtube)Panel\\n    \\+ Controls$", RegexOptions.Multiline).Groups[1].Value)
            .Select(p => p == "" ? "-" : p).ToArray();
        // The nine shows come first, then after msg 601 with 0 to 4, then after UseDef, then after
        // msg 602, then after the final sequence. For the admin this gives "-", PDF, Web,
        // NativeVideo, Stream, Youtube, "-", "-", Youtube, and for the other user nine "-".
        Assert.Equal(expected, string.Join(" ", shown));
    }

    [Fact]
    public void PdfOnTheBigScreenPagesUpDownAndByNumber()
    {
        string num = "show PDFPanel/Controls/PageNum\n";
        string output = Run(Enter("2004") + Pdf + "show PDFPanel\nshow BigScreenController\nclick PDFPanel/Controls/Down\nwait 1\n" + num + "click PDFPanel/Controls/Up\nwait 1\n" + num
            + "type PDFPanel/Controls/Page 3\nclick PDFPanel/Controls/GoBtn\nwait 1\n" + num + "click PDFPanel/Controls/Down\nwait 1\n" + num
            + "type PDFPanel/Controls/Page 0\nclick PDFPanel/Controls/GoBtn\nwait 1\n" + num + "send BigScreenRecieveRTSP \"rtsp://cam.example/live/hall\"\nwait 1\nshow PDFPanel/Controls");
        Assert.Contains("+ PDFPanel\n  + Controls\n", output);
        Assert.Contains("+ Name \"sample.pdf\"", output);
        Assert.Contains("+ screenimg <595x842>", output);
        // The seven PageNum values come from the first PDFPanel show (1/3), then Down to 2/3, Up
        // to 1/3, Go to 3 giving 3/3, Down on the last page staying at 3/3, Go to 0 giving 1/3,
        // and the Controls show after the stream starts (1/3).
        Assert.Equal(new[] { "1 / 3", "2 / 3", "1 / 3", "3 / 3", "3 / 3", "1 / 3", "1 / 3" }, Regex.Matches(output, "PageNum \"(.*)\"").Select(m => m.Groups[1].Value).ToArray());
        // Once the RTSP stream starts, the PDF controls are printed as hidden.
        Assert.Contains("- Controls\n  + Up", output);
    }

    [Fact]
    public async Task PdfPageReachesEveryMemberAndIsRestoredForOneWhoJoinsLater()
    {
        // The sharer opens the PDF, pages Down to 2, waits 14 s and pages Down to 3. The joiner
        // starts 12 s in, so it enters while page 2 is current and sees page 3 arrive within its 8
        // s wait.
        Task<string> first = Task.Run(() => Run(Enter("3004", list: "PublicRooms") + Pdf + "wait click PDFPanel/Controls/Down\nwait 14\nclick PDFPanel/Controls/Down\nwait 3"));
        await Task.Delay(12000);
        string output = Run(Enter("3004", "13800000002", "abc123", list: "PublicRooms") + "show PDFPanel/Controls/PageNum\nwait 8\nshow PDFPanel/Controls/PageNum");
        await first;
        Assert.Equal(new[] { "2 / 3", "3 / 3" }, Regex.Matches(output, "PageNum \"(.*)\"").Select(m => m.Groups[1].Value).ToArray());
    }

    [Fact]
    public void StreamPlaysWithItsNameChangesVolumeWithinBoundsAndStops()
    {
        string output = Run(Enter("2004") + "send BigScreenRecieveRTSP \"rtsp://cam.example/live/hall\"\nwait 1\nshow StreamPanel\nshow BigScreenController\n"
            + "click StreamPanel/Controls/VolUp\nwait 0.3\nshow StreamPanel/Controls/VolumeText\nshow StreamPanel/Controls/Volume\nshow StreamPanel/Controls/Progress\nclick StreamPanel/Controls/VolUp\nwait 0.3\nclick StreamPanel/Controls/VolUp\nwait 0.3\nshow StreamPanel/Controls/VolumeText\n"
            + string.Concat(Enumerable.Repeat("click StreamPanel/Controls/VolDown\nwait 0.2\n", 19)) + "show StreamPanel/Controls/VolumeText\n"
            + "click StreamPanel/Controls/VolOff\nwait 0.3\nshow StreamPanel/Controls/VolOn\nclick StreamPanel/Controls/Stop\nwait 0.5\nshow StreamPanel/Controls/Name\nshow BigScreen/VideoProgress");
        Assert.Contains("+ StreamPanel\n  + Controls\n    + Progress =0\n    + Name \"hall\"", output);
        Assert.Contains("    + VolumeText \"90%\"\n    + Volume =0.9\n", output);
        Assert.Contains("+ Volume =0.95\n+ Progress =0\n", output);
        Assert.Contains("+ screenimg <1920x1080>", output);
        // Volume starts at 90% and the first VolUp gives 95%. Two more VolUp clicks give 100%, not
        // 105%, and 19 VolDown clicks from 100% at 5% each would reach 5% but stop at 10%.
        Assert.Equal(new[] { "90%", "95%", "100%", "10%" }, Regex.Matches(output, "VolumeText \"(.*)\"").Select(m => m.Groups[1].Value).ToArray());
        Assert.Contains("+ VolOn\n", output);
        // After Stop, the stream name is empty and the video progress is hidden.
        Assert.Contains("+ Name \"\"\n- VideoProgress", output);
    }

    [Fact]
    public void SceneFromTheListDownloadsWithProgressAndLoadsOnce()
    {
        string output = Run(Enter("2004") + "send UpdateSceneNetwork@false " + Scene + "\nwait 3\nsend UpdateSceneNetwork@false " + Scene + "\nwait 2");
        Assert.Contains("[INFO cyan] Downloading Classroom: ", output);
        // The same scene is sent twice, but only one SceneAssetLoadEnd may be logged, while the
        // Downloading info shows that the first one was fetched with progress.
        Assert.Single(Regex.Matches(output, "SceneAssetLoadEnd, "));
    }

    [Fact]
    public void AnotherSceneOfTheSameVersionIsNotTakenFromTheCache()
    {
        // Same JSON with id 2, name Gallery and file "wgallery", so only the scene, not the
        // version, differs from Scene.
        string gallery = Scene.Replace("\"1\",\"vr_scenes_name\":\"Classroom\"", "\"2\",\"vr_scenes_name\":\"Gallery\"").Replace("wclassroom", "wgallery");
        string output = Run(Enter("2004") + "send UpdateSceneNetwork@false " + Scene + "\nwait 3\nsend UpdateSceneNetwork@false " + gallery + "\nwait 3\nshow AvatarRoot");
        Assert.Contains("[INFO cyan] Downloading Gallery: ", output);
        Assert.Single(Regex.Matches(output, "SceneAssetLoadEnd, "));
        // the gallery's file is not on the file host: the failed load leaves the room
        Assert.Equal("", Blocks(output, "+ AvatarRoot")[0]);
    }

    [Fact]
    public void SceneWithoutAFileForThePlatformIsNotLoaded()
    {
        // Scene has only a "windows" file entry, so the "i" prefix must log the ios failure and
        // never start a download.
        string output = Run(Enter("2004") + "send UpdateSceneNetwork@false " + Scene + "\nwait 2", "sceneprefix=i");
        Assert.Contains("[INFO red] Load Scene Type  ios Faild", output);
        Assert.DoesNotContain("Downloading", output);
    }

    [Fact]
    public void SnDeviceStartLoadsItsSceneLogsInAndJoinsItsRoom()
    {
        // The script only waits; the device type, app name and serial number in the settings have
        // to lead to the login and to a room with avatars 9101 and 1003.
        string output = Run("wait 8\nshow AvatarRoot", "devicetype=PICO", "appname=helloclass", "sn=PA7910MGD1234567");
        Assert.Contains("[INFO green] Logged in: Pico Seat 1", output);
        Assert.Contains("  + 9101", output);
        Assert.Contains("  + 1003", output);
    }

    [Fact]
    public void SnDeviceStartGoesOnWhenTheServerAnswersAnErrorPage()
    {
        // Binding a listener to port 0 gets a free port from the system; it is stopped at once so
        // the HttpListener below can take that port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using (HttpListener web = new HttpListener())
        {
            web.Prefixes.Add("http://localhost:" + port + "/");
            web.Start();
            // Only the first request is answered, with status 502 and an HTML body.
            Task<HttpListenerContext> asked = web.GetContextAsync();
            asked.ContinueWith(t =>
            {
                byte[] page = Encoding.UTF8.GetBytes("<html>502 Bad Gateway</html>");
                t.Result.Response.StatusCode = 502;
                t.Result.Response.OutputStream.Write(page, 0, page.Length);
                t.Result.Response.Close();
            });
            // hostmap sends vr-api.example to the 502 listener and files.example to AppRun.Port,
            // so only the API request gets the error page.
            string output = Run("wait 4", "devicetype=PICO", "appname=helloclass", "sn=PA7910MGD1234567", "hostmap=files.example=http://localhost:" + AppRun.Port + ",vr-api.example=http://localhost:" + port);
            // A completed context shows that the program did send its request to the mapped API
            // host.
            Assert.True(asked.IsCompleted);
            Assert.DoesNotContain("[Exception]", output);
        }
    }

    [Fact]
    public void SubRoomVoiceTokenIsFetchedOnceThenTakenFromTheCache()
    {
        // The sub-room order "_a" goes out twice with the main room ("") in between. That gives
        // two sub-room connections, a join of channel 3004_a, and a second join that uses the
        // cached token.
        string output = Run(Enter("3004", list: "PublicRooms") + "send VRVoicechangeroomevent \"_a\"\nwait 2\nsend VRVoicechangeroomevent \"\"\nwait 2\nsend VRVoicechangeroomevent \"_a\"\nwait 2");
        Assert.Equal(2, Regex.Matches(output, "\\[INFO blue\\] 3D voice connected \\(sub-room\\)").Count);
        Assert.Contains("Joinchannel :3004_a", output);
        Assert.Contains("Joinchannel by CacheToken", output);
    }

    [Fact]
    public void TheQuitButtonQuitsAndRemovesTheOwnAvatar()
    {
        string output = Run(Enter("2004") + "click RoomUICanvas/QuitBtn\nwait 1");
        Assert.Contains("[INFO white] QuitAPP", output);
        // Only the text after QuitAPP is searched, so the own avatar's removal must be logged
        // after the quit.
        Assert.Contains("AvatarDestory id = 1001", output.Substring(output.IndexOf("QuitAPP")));
    }
}
