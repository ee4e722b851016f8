// Avatars shown and hidden, members' animation, own jump/move/chairs, dance, avatar config and VR controller buttons, through the program.
using System.Threading.Tasks;
using Xunit;

public class AvatarTests
{
    // Log in as a person does, choose the group (when there are several), the room and the avatar, and enter.
    static string Enter(string phone, string pass, string room, string aid, bool chooseGroup = true)
    {
        // "wait click" lines go to Session.ClickWhenReady, which retries until the button can be
        // clicked, so no fixed waits are needed between pages. The final "wait 3" lets the room
        // load.
        return "select LanguagePanel/Language 0\nclick LanguagePanel/EnterBtn\ntype LoginPanel/Phone " + phone + "\ntype LoginPanel/Password " + pass +
            "\nclick LoginPanel/LoginBtn\n" + (chooseGroup ? "wait click Groups/1\n" : "") + "wait click Buttons/GroupRooms\nwait click Rooms/" + room +
            "\nwait click SelectAvatarBtn\nwait click Avatars/" + aid + "\nclick SelectAvatarPanel/EnterBtn\nwait 3\n";
    }

    static string Alone(string commands, params string[] settings)
    {
        // The first account, alone in room 2004 with avatar 1. The settings are passed through
        // unchanged.
        return AppRun.Run(AppRun.NewDataDir(), Enter("13800000001", "123456", "2004", "1") + commands, settings);
    }

    // Teacher Li (A) and Student Wang (B, avatar 2, female) in room 2001 with its listed member 9001; returns A's output.
    static string WithMember(string a, string b)
    {
        // B runs on the thread pool at the same time as A, each with its own data folder. B's
        // script keeps it in the room while A shows its trees.
        Task<string> other = Task.Run(() => AppRun.Run(AppRun.NewDataDir(), Enter("13800000002", "abc123", "2001", "2", false) + b));
        string output = AppRun.Run(AppRun.NewDataDir(), Enter("13800000001", "123456", "2001", "1") + a);
        other.Wait();
        return output;
    }

    // The shown avatar trees, in order.
    static string[] Shows(string output)
    {
        // The element before the first "+ AvatarRoot" is dropped. shows[i] holds the i-th shown
        // tree plus any output up to the next one, and a hidden root is not counted.
        string[] parts = output.Split("+ AvatarRoot\n");
        return parts[1..];
    }

    [Fact]
    public void ShowAndHideMessagesSetEachMembersShowState()
    {
        // In order: hide all, show all, hide all but the admin, hide all and then show only
        // "1002", and show avatars. Each is followed by one show.
        string[] shows = Shows(WithMember("wait 1\nsend HideAllAvatars\nwait 0.2\nshow AvatarRoot\nsend ShowAllAvatars\nwait 0.2\nshow AvatarRoot\n" +
            "send HideAvatarsExeptAdmin\nwait 0.2\nshow AvatarRoot\nsend HideAllAvatars\nsend ShowSelectAvatar [\"1002\"]\nwait 0.2\nshow AvatarRoot\n" +
            "send ShowAvatars\nwait 0.2\nshow AvatarRoot", "wait 12"));
        Assert.Contains("- 1 {Male Stand}", shows[0]);
        Assert.Contains("- 2 {Female Stand}", shows[0]);
        Assert.Contains("+ 1 {Male Stand}", shows[1]);
        Assert.Contains("+ 2 {Female Stand}", shows[1]);
        Assert.Contains("- model", shows[1]);
        Assert.Contains("- 1 {Male Stand}", shows[2]);
        Assert.Contains("- 2 {Female Stand}", shows[2]);
        Assert.Contains("- 1 {Male Stand}", shows[3]);
        Assert.Contains("+ 2 {Female Stand}", shows[3]);
        Assert.Contains("+ 1 {Male Stand}", shows[4]);
    }

    [Fact]
    public void MemberAvatarLoadsAndPlaysItsFramesThenGoes()
    {
        // B sits, sends an emoji, dances with 2, stops with 0, walks nine steps, then turns nine
        // times. A's shows at about 4, 11, 16.3, 21.8 and 30.8 s fall inside these phases.
        string b = "wait 2\nsend SelectorTrigger\nsend SelectorPointClick\nwait 3.5\nsend UserMouseDwonEmoji\nwait 3.5\nsend AvatarDancingReq 2\nwait 4\n" +
            "send AvatarDancingReq 0\nwait 1\n" + string.Concat(System.Linq.Enumerable.Repeat("key W\nwait 0.5\n", 9)) + "wait 1\n" +
            string.Concat(System.Linq.Enumerable.Repeat("key E\nwait 0.5\n", 9)) + "wait 1";
        string output = WithMember("wait 4\nshow AvatarRoot\nwait 7\nshow AvatarRoot\nwait 5.3\nshow AvatarRoot\nwait 5.5\nshow AvatarRoot\nwait 9\nshow AvatarRoot", b);
        string[] shows = Shows(output);
        Assert.Contains("AvatarAnimation Create Animation avatar id = 1002", output);
        Assert.Contains("{Female Sitting}", shows[0]);
        Assert.Contains("{Female(Clone) 1001}", shows[1]);
        Assert.Contains("WalkForward}", shows[2]);
        Assert.Contains("TurnRight}", shows[3]);
        // By the last show B has quit, so id 1002 is gone from A's tree and its animation was
        // destroyed.
        Assert.DoesNotContain("1002", shows[4]);
        Assert.Contains("AvatarAnimationDestory id = 1002", output);
    }

    [Fact]
    public void OwnJumpThenChairOutOfReachThenInReachThenStandUpByMoving()
    {
        // After the jump, the first chair click comes after a turn and finds the chair out of
        // reach. Two steps forward bring it in reach, and the avatar sits at (3, 0, 0). A step
        // then plays StandUp in place, and 2.5 s later the avatar stands.
        string[] shows = Shows(Alone("key Space\nwait 0.3\nshow AvatarRoot\nwait 1.5\nshow AvatarRoot\n" +
            "key E\nwait 1.3\nsend SelectorTrigger\nwait 0.2\nsend SelectorPointClick\nwait 0.5\nshow AvatarRoot\n" +
            "key W\nwait 1.2\nkey W\nwait 1.2\nsend SelectorPointClick\nwait 0.5\nshow AvatarRoot\nkey W\nwait 0.3\nshow AvatarRoot\nwait 2.5\nshow AvatarRoot"));
        Assert.Contains("{Male Jump}", shows[0]);
        Assert.Contains("{Male Stand}", shows[1]);
        Assert.Contains("{Male Stand}", shows[2]);
        Assert.Contains("+ 1001 @(3.0, 0.0, 0.0)", shows[3]);
        Assert.Contains("{Male Sitting}", shows[3]);
        Assert.Contains("{Male StandUp}", shows[4]);
        Assert.Contains("+ 1001 @(3.0, 0.0, 0.0)", shows[4]);
        Assert.Contains("{Male Stand}", shows[5]);
    }

    [Theory]
    [InlineData("send UserMouseDwonEmoji", "StandUp")]
    [InlineData("send PlaycePortTrigger\nwait 0.2\nsend LinePointTrigger", "Stand")]
    public void AnEmojiOrATeleportGetsTheAvatarUpFromItsChair(string command, string soon)
    {
        // "soon" is the state 0.5 s after the command: an emoji plays StandUp, while a teleport
        // goes straight to Stand.
        string[] shows = Shows(Alone("send SelectorTrigger\nwait 0.2\nsend SelectorPointClick\nwait 0.5\nshow AvatarRoot\n" + command +
            "\nwait 0.5\nshow AvatarRoot\nwait 2.5\nshow AvatarRoot"));
        Assert.Contains("{Male Sitting}", shows[0]);
        Assert.Contains("{Male " + soon + "}", shows[1]);
        Assert.Contains("{Male Stand}", shows[2]);
    }

    [Fact]
    public void LeavingTheRoomGetsTheAvatarUpFromItsChair()
    {
        // The "logout" order leaves the room; pressing EnterBtn again returns to it standing.
        string[] shows = Shows(Alone("send SelectorTrigger\nwait 0.2\nsend SelectorPointClick\nwait 0.5\nshow AvatarRoot\nsend VrSerialOrder \"logout\"\nwait 2\n" +
            "click SelectAvatarPanel/EnterBtn\nwait 3\nshow AvatarRoot"));
        Assert.Contains("{Male Sitting}", shows[0]);
        Assert.Contains("{Male Stand}", shows[1]);
    }

    [Fact]
    public void DanceMessagesWrapAndStopAndAltKeysDance()
    {
        // The log lines show that 2 selects dance index 1 and 5 wraps to index 0, while 0 stops
        // the dance. LeftAlt+H starts one of the dances, and LeftAlt+J stops it.
        string output = Alone("send AvatarDancingReq 2\nwait 0.3\nshow AvatarRoot\nsend AvatarDancingReq 5\nwait 0.3\nshow AvatarRoot\n" +
            "send AvatarDancingReq 0\nwait 0.3\nshow AvatarRoot\nkey LeftAlt+H\nwait 0.3\nshow AvatarRoot\nkey LeftAlt+J\nwait 0.3\nshow AvatarRoot");
        string[] shows = Shows(output);
        Assert.Contains("{Male(Clone) 1001}", shows[0]);
        Assert.Contains("GetAvatarDancingAnimation Dancing = 1001 index = 1", output);
        Assert.Contains("{Male(Clone) Dancing}", shows[1]);
        Assert.Contains("GetAvatarDancingAnimation Dancing = 1000 index = 0", output);
        Assert.Contains("{Male(Clone) Stand}", shows[2]);
        Assert.Matches("{Male\\(Clone\\) (Dancing|1001|1002)}", shows[3]);
        Assert.Contains("{Male(Clone) Stand}", shows[4]);
    }

    [Fact]
    public void DancingIsKeptWhileTurningAndEndedByWalking()
    {
        // A turn keeps the dance, while a step forward ends it.
        string[] shows = Shows(Alone("send AvatarDancingReq 1\nwait 0.3\nkey E\nwait 1.5\nshow AvatarRoot\nkey W\nwait 1.5\nshow AvatarRoot"));
        Assert.Contains("{Male(Clone) Dancing}", shows[0]);
        Assert.Contains("{Male(Clone) Stand}", shows[1]);
    }

    [Theory]
    [InlineData("w", "+ 1 {Male Stand}")]
    [InlineData("b", "+ 1\n")]
    public void AvatarConfigOfTheScenePrefixDecidesTheAnimation(string prefix, string model)
    {
        // With prefix "w", avatar 1 shows the Male Stand state. With "b" it has no state at all,
        // and neither prefix logs a download error.
        string output = Alone("show AvatarRoot", "sceneprefix=" + prefix);
        Assert.Contains(model, Shows(output)[0]);
        Assert.DoesNotContain("DownLoad file Error", output);
    }

    [Fact]
    public void AFailedConfigDownloadLogsAnError()
    {
        // files.example is mapped to the refused port, yet the error names the configured address.
        string output = AppRun.Run(AppRun.NewDataDir(), "wait 1", "hostmap=files.example=http://localhost:1");
        Assert.Contains("DownLoad file Error https://files.example/index.php?user/publicLink&fid=YOUR_FILE_ID&file_name=/avatarconfig.json", output);
    }

    [Fact]
    public void ControllerButtonsTeleportCancelPhotographAndCloseTheMenu()
    {
        string dir = AppRun.NewDataDir();
        // Escape cancels the first teleport, so MainVRROOT stays without a position suffix. The
        // second teleport moves it to (0, 0, 3), and the camera button writes a photo into the
        // data folder.
        string output = AppRun.Run(dir, Enter("13800000001", "123456", "2004", "1") +
            "send PlaycePortTrigger\nkey Escape\nwait 0.2\nsend LinePointTrigger\nwait 0.2\nshow MainVRROOT\n" +
            "send PlaycePortTrigger\nwait 0.2\nsend LinePointTrigger\nwait 0.3\nshow MainVRROOT\nsend CameraButtonClick\nwait 0.3\n" +
            "send SystemMenuClick\nwait 0.2\nshow PCUI_sys");
        Assert.Contains("+ MainVRROOT\n", output);
        Assert.Contains("+ MainVRROOT @(0.0, 0.0, 3.0)\n", output);
        Assert.Contains("- LoginUICanvas", output);
        Assert.NotEmpty(System.IO.Directory.GetFiles(dir, "photo_*.png"));
    }

    [Fact]
    public void InVRTheSystemMenuAndDoubleBToggleTheMenu()
    {
        string output = Alone("send SystemMenuClick\nwait 0.2\nshow LoginUICanvas\nsend SystemMenuClick\nwait 0.2\nshow LoginUICanvas\n" +
            "send SelectorTrigger\nsend SelectorTrigger\nwait 0.5\nshow LoginUICanvas", "isVRApp=true");
        // Multiline with "^" counts only lines starting with the sign. The expected order is
        // hidden, shown, hidden.
        System.Text.RegularExpressions.MatchCollection shown = System.Text.RegularExpressions.Regex.Matches(output, "^([+-]) LoginUICanvas", System.Text.RegularExpressions.RegexOptions.Multiline);
        Assert.Equal("-+-", string.Concat(System.Linq.Enumerable.Select(shown, m => m.Groups[1].Value)));
    }
}
