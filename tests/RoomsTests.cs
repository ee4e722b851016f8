// Choosing a group, room lists, room info, sharing, joining by code, choosing an avatar and entering a room, through the program's own scene.
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Tests that drive the program's own scene from the language page through login, groups, room
/// lists and room info, sharing, join-by-code and avatar choice, and check what the scene shows.
/// </summary>
public class RoomsTests
{
    const string Language = "select LanguagePanel/Language 0\nclick LanguagePanel/EnterBtn\n";
    const string Teacher = "type LoginPanel/Phone 13800000001\ntype LoginPanel/Password 123456\nclick LoginPanel/LoginBtn\n";
    const string Enter = "wait click RoomInfoPanel/Enter\nwait click SelectAvatarPanel/EnterBtn\nwait 3\n";
    // the own avatar (1001) is among the room's avatars
    const string Inside = "\\+ AvatarRoot\n(  .*\n)*?  \\+ 1001\n";
    const string BackToList = "click SelectAvatarPanel/Back\nwait click RoomInfoPanel/Back\n";

    // the teacher (three groups) on group g's room page
    static string InGroup(string g)
    {
        // Group g has to be clicked because this teacher's login is followed by a group choice.
        return Language + Teacher + "wait click Groups/" + g + "\n";
    }

    static string RoomInfo(string g, string room)
    {
        // The 1.5 s wait leaves the room info page time to fill before the next command.
        return InGroup(g) + "wait click Buttons/GroupRooms\nwait click Rooms/" + room + "\nwait 1.5\n";
    }

    static string Run(string commands)
    {
        // Each run gets a new data directory; only the avatar test reuses one, to check what is
        // kept between runs.
        return AppRun.Run(AppRun.NewDataDir(), commands);
    }

    [Fact]
    public void SeveralGroupsGiveAButtonEachAndTheClickedOneOpensItsRoomPage()
    {
        string output = Run(Language + Teacher + "wait 3\nshow Groups\nclick Groups/1\nwait 2.5\nshow SelectGroupPanel\nshow SelectRoomPanel");
        // The three group names must appear in this order, each two lines below the one before.
        Assert.Matches("Groups\n.*\n.*\"Demo School\"\n.*\n.*\"Meeting Center\"\n.*\n.*\"Auto Hall\"\n", output);
        Assert.Contains("- SelectGroupPanel\n", output);
        // "0" is the button that the join-by-code tests click before typing a code.
        foreach (string button in new[] { "0", "GroupRooms", "PublicRooms", "MyRooms", "ResourceBtn" })
        {
            Assert.Contains("+ " + button + "\n", output);
        }
    }

    [Fact]
    public void ASingleGroupIsTakenDirectly()
    {
        // This user gets no group click, and the room page must open anyway, without the resource
        // button.
        string output = Run(Language + "type LoginPanel/Phone 13800000002\ntype LoginPanel/Password abc123\nclick LoginPanel/LoginBtn\nwait 4\nshow SelectGroupPanel\nshow SelectRoomPanel");
        Assert.Contains("- SelectGroupPanel\n", output);
        Assert.Contains("+ SelectRoomPanel\n", output);
        Assert.Contains("+ MyRooms\n", output);
        Assert.Contains("- ResourceBtn\n", output);
    }

    [Theory]
    [InlineData("GroupRooms", "Group rooms", "2001", "2005", true)]
    [InlineData("PublicRooms", "Public rooms", "3001", "3005", false)]
    public void RoomListsShowFourRoomsAPageWithShareMarks(string button, string title, string first, string fifth, bool marks)
    {
        string output = Run(InGroup("1") + "wait click Buttons/" + button + "\nwait 1.5\nshow RoomListPanel\nclick Pages/Next\nwait 0.3\nshow RoomListPanel");
        // pages[0] is the text before the first show, pages[1] is the first list page and pages[2]
        // is the page after Next.
        string[] pages = output.Split("+ RoomListPanel\n");
        Assert.Contains("Title \"" + title + "\"", pages[1]);
        Assert.Contains("+ " + first + "\n", pages[1]);
        Assert.DoesNotContain("+ " + fifth + "\n", pages[1]);
        // With four rooms a page, the first room is on page 1 and the fifth on page 2. Up is
        // hidden and Next shown on page 1, and the other way around on page 2.
        Assert.Matches("- Up\n.*\n.*\\+ Next\n", pages[1]);
        // The Share mark sits on the third line below the room's line: shown for group rooms and
        // hidden for public rooms.
        Assert.Matches(marks ? "\\+ " + first + "\n.*\n.*\n.*\\+ Share\n" : "\\+ " + first + "\n.*\n.*\n.*- Share\n", pages[1]);
        Assert.Contains("+ " + fifth + "\n", pages[2]);
        Assert.DoesNotContain("+ " + first + "\n", pages[2]);
        Assert.Matches("\\+ Up\n.*\n.*- Next\n", pages[2]);
    }

    [Fact]
    public void ARoomWithOnePageHidesThePageButtons()
    {
        string output = Run(Language + "type LoginPanel/Phone 13800000002\ntype LoginPanel/Password abc123\nclick LoginPanel/LoginBtn\nwait click Buttons/MyRooms\nwait 1.5\nshow RoomListPanel");
        Assert.Contains("Name \"Wang's Study\"", output);
        // A list that fits on one page hides the Pages node.
        Assert.Contains("- Pages\n", output);
    }

    [Fact]
    public void ServerRoomInfoShowsMembersTwentyFourAPage()
    {
        string output = Run(RoomInfo("2", "2101") + "show RoomInfoPanel\nclick RoomInfoPanel/Next\nwait 0.3\nshow RoomInfoPanel/Members\nshow RoomInfoPanel/Next\nclick RoomInfoPanel/Back\nwait 0.3\nshow RoomListPanel/Title");
        Assert.Contains("Name \"Meeting Hall\"", output);
        Assert.Matches("Count \"\\d+ / 60\"", output);
        Assert.Contains("\"Member 24\"", output);
        // In the full RoomInfoPanel show, Members is indented, so "+ Members\n  + Member" first
        // matches at the standalone Members show taken after Next.
        string second = output.Substring(output.IndexOf("+ Members\n  + Member"));
        Assert.Contains("\"Member 25\"", second);
        Assert.DoesNotContain("\"Member 24\"", second);
        // With 24 members a page, Member 24 ends page 1 and Member 25 begins page 2. Next is
        // hidden on that last page, and Back returns to the Group rooms list.
        Assert.Contains("- Next\n", second);
        Assert.Contains("Title \"Group rooms\"", second);
    }

    [Fact]
    public void StandAloneRoomInfoShowsNoMemberCount()
    {
        string output = Run(RoomInfo("1", "2004") + "show RoomInfoPanel");
        Assert.Contains("Name \"Stand-alone Studio\"", output);
        Assert.Contains("Count \"\"", output);
        // A stand-alone room prints an empty Count and an empty Members node followed straight by
        // the Up button.
        Assert.Contains("  + Members\n  - Up\n", output);
    }

    [Fact]
    public void SharingARoomShowsItsCodeAndStoppingClearsIt()
    {
        // a click within 2 s of the last share or stop is refused with an info: stopping right after sharing, sharing right after stopping
        string output = Run(RoomInfo("1", "2003") + "wait click RoomInfoPanel/OpenShare\nwait click RoomInfoPanel/CloseShare\nshow RoomInfoPanel/ShareBg\nwait 2.5\n"
            + "click RoomInfoPanel/CloseShare\nwait click RoomInfoPanel/OpenShare\nshow RoomInfoPanel/ShareBg\nclick RoomInfoPanel/Back\nwait 0.3\nshow Rooms/2003");
        Assert.Contains("[INFO magenta] Sharing the room, please wait", output);
        Assert.Contains("[INFO green] Room shared", output);
        // A shared room's code is 6 characters drawn from 1-9 and a-y.
        Assert.Matches("\\+ ShareBg\n  \\+ ShareCode \"[1-9a-y]{6}\"", output);
        Assert.Contains("[INFO magenta] Stopping the share, please wait", output);
        Assert.Contains("[INFO green] Room sharing stopped", output);
        // The stop right after sharing is refused, so the code stays shown. After 2.5 s the stop
        // goes through, and the share right after it is refused, leaving ShareBg hidden with an
        // empty code.
        Assert.Contains("- ShareBg\n  + ShareCode \"\"", output);
        // Back in the list, room 2003 shows its Share mark with On hidden and Off shown.
        Assert.Matches("\\+ 2003\n.*\n.*\n.*\\+ Share\n.*- On\n.*\\+ Off\n", output);
    }

    [Fact]
    public void JoinByCodeChecksTheCodeAndOpensTheRoom()
    {
        // "k7m" is too short, and "zzzzzz" has the right length but matches no room; after the 3.5
        // s wait, "k7m 2p9", typed with a space, opens the shared room.
        string output = Run(InGroup("1") + "wait click Buttons/0\ntype JoinRoomPanel/Code k7m\nclick JoinRoomPanel/JoinBtn\ntype JoinRoomPanel/Code zzzzzz\nclick JoinRoomPanel/JoinBtn\n"
            + "wait 3.5\ntype JoinRoomPanel/Code k7m 2p9\nclick JoinRoomPanel/JoinBtn\nwait 1.5\nshow RoomInfoPanel");
        Assert.Contains("[INFO red] The share code needs 6 characters", output);
        Assert.Contains("[INFO red] No room has this share code", output);
        Assert.Contains("+ RoomInfoPanel\n  + Name \"Classroom B (shared)\"", output);
        Assert.Contains(" / 20\"", output);
    }

    [Fact]
    public void AChosenAvatarOnTheSecondPageIsRememberedAfterARestart()
    {
        string dir = AppRun.NewDataDir();
        string choose = "wait click Buttons/GroupRooms\nwait click Rooms/2001\nwait click SetAvatar/SelectAvatarBtn\nwait 0.3\nshow SelectAvatarPanel/Pages\nshow SelectAvatarPanel/Avatars\n";
        // The first run sees page 1/2 with avatar 1 selected, goes to page 2 and selects avatar
        // 12.
        string first = AppRun.Run(dir, InGroup("1") + choose + "click SelectAvatarPanel/Pages/Next\nwait click Avatars/12\nshow SelectAvatarPanel/Avatars");
        Assert.Contains("PageNum \"1/2\"", first);
        Assert.Matches("\\+ 1\n.*\"Business Man\"\n.*\\+ Selected\n", first);
        Assert.Matches("\\+ 12\n.*\"Chef\"\n.*\\+ Selected\n", first);
        // No avatar named Robot may appear on either page.
        Assert.DoesNotContain("Robot", first);

        // The same data directory is reused, and this script leaves out the language step; the
        // avatar page must now open on 2/2 with 12 selected and 11 not.
        string second = AppRun.Run(dir, Teacher + "wait click Groups/1\n" + choose + "show SelectAvatarPanel/Avatars");
        Assert.Contains("PageNum \"2/2\"", second);
        Assert.Matches("\\+ 11\n.*\"Pilot\"\n.*- Selected\n", second);
        Assert.Matches("\\+ 12\n.*\"Chef\"\n.*\\+ Selected\n", second);
    }

    [Fact]
    public void EnteringARoomWithRoomJoinsItAndAFullRoomSaysSo()
    {
        // The teacher enters 2002 and comes back out, opens 2002 again to see its members and
        // click Enter, and then tries 2003.
        string output = Run(RoomInfo("1", "2002") + Enter + "show AvatarRoot\n" + BackToList + "wait click Rooms/2002\nwait 1.5\nshow RoomInfoPanel/Members\nclick RoomInfoPanel/Enter\n"
            + BackToList + "wait click Rooms/2003\n" + Enter);
        Assert.Matches(Inside, output);
        Assert.Contains("\"Teacher Li\"", output);
        // Entering 2002 a second time is refused because Teacher Li is listed there, and 2003 is
        // refused as full at 3 members.
        Assert.Contains("[INFO red] Teacher Li is already in this room", output);
        Assert.Contains("[INFO white] The room is full, max members: 3", output);
    }

    [Theory]
    [InlineData("2102", "", true)]
    [InlineData("2104", "", true)]
    [InlineData("2105", "[INFO white] Room server not reachable", false)]
    [InlineData("2004", "", true)]
    public void RoomServerAddressFormsReachTheRoom(string room, string info, bool entered)
    {
        // 2004 is in group 1, and the other rooms in group 2. Room 2105 is on the second list
        // page, so Next is clicked first.
        string group = room == "2004" ? "1" : "2";
        string next = room == "2105" ? "wait click Pages/Next\n" : "";
        string output = Run(InGroup(group) + "wait click Buttons/GroupRooms\n" + next + "wait click Rooms/" + room + "\n" + Enter + "show AvatarRoot");
        // With an empty info, Contains always passes, so those rows check only whether the room
        // was entered.
        Assert.Contains(info, output);
        Assert.Equal(entered, Regex.IsMatch(output, Inside));
    }

    [Fact]
    public void JoiningByCodeAddsTheVipPlacesToTheLimit()
    {
        string listed = Run(RoomInfo("2", "2103") + Enter + "show AvatarRoot");
        // Listed in group 2, room 2103 is full at 2 members, so the own avatar never appears.
        Assert.Contains("[INFO white] The room is full, max members: 2", listed);
        Assert.DoesNotMatch(Inside, listed);

        // The same group, reached through the code vip234, lets the teacher in without the
        // full-room info.
        string byCode = Run(InGroup("2") + "wait click Buttons/0\ntype JoinRoomPanel/Code vip234\nclick JoinRoomPanel/JoinBtn\n" + Enter + "show AvatarRoot");
        Assert.DoesNotContain("The room is full", byCode);
        Assert.Matches(Inside, byCode);
    }

    [Fact]
    public void LoggingOutFromTheAvatarPageLeavesNoSubPageForTheNextLogin()
    {
        // msg 201 is sent while the avatar page is open; the teacher then logs in again and picks
        // group 2.
        string output = Run(RoomInfo("1", "2004") + "wait click SetAvatar/SelectAvatarBtn\nwait 1\nmsg 201 \"\"\nwait 0.5\n" + Teacher + "wait click Groups/2\nwait 2.5\nshow ChannelPanel");
        Assert.Contains("  + SelectRoomPanel\n", output);
        Assert.Contains("  - RoomInfoPanel\n", output);
        // After the new login, only the room page is shown, with the room info and avatar pages
        // hidden.
        Assert.Contains("  - SelectAvatarPanel\n", output);
    }

    [Fact]
    public void BackFromARoomListAndFromTheCodePageReturnsToTheRoomPage()
    {
        string output = Run(InGroup("1") + "wait click Buttons/GroupRooms\nwait 1.5\nclick RoomListPanel/Back\nclick Buttons/PublicRooms\nwait 1.5\nshow RoomListPanel/Title\n" +
            "click RoomListPanel/Back\nclick Buttons/0\nclick JoinRoomPanel/Back\nclick SelectRoomPanel/SignOutBtn\nwait 1\nshow Login");
        Assert.Contains("Title \"Public rooms\"", output);
        Assert.Contains("+ Login\n  + LoginPanel\n", output);
        // Back from the Group rooms list, then Public rooms, then Back, the code page and its
        // Back, and finally sign out must end on the login panel with no "! " line.
        Assert.DoesNotContain("! ", output);
    }
}
