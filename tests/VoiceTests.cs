// Agora voice, GME voice and the broadcast channel, in rooms reached as a user reaches them.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

public class VoiceTests
{
    /// <summary>
    /// Language 0 is chosen each time, since every run starts from a new data directory.
    /// </summary>
    const string Login = "select LanguagePanel/Language 0\nclick LanguagePanel/EnterBtn\ntype LoginPanel/Phone 13800000001\ntype LoginPanel/Password 123456\nclick LoginPanel/LoginBtn\n";
    /// <summary>
    /// Rooms are given as "group list room", the form Enter splits.
    /// </summary>
    const string Agora = "1 GroupRooms 2002";
    const string Gme = "1 GroupRooms 2005";

    // logs in and enters the room ("group list room") with the first avatar
    static string Enter(string where)
    {
        // For Agora the parts are "1", "GroupRooms" and "2002", which become clicks on Groups/1,
        // Buttons/GroupRooms and Rooms/2002.
        string[] w = where.Split(' ');
        // Only room 2005 needs a click on Pages/Next before its room button can be clicked.
        string next = w[2] == "2005" ? "wait click Pages/Next\n" : "";
        return Login + "wait click Groups/" + w[0] + "\nwait click Buttons/" + w[1] + "\n" + next + "wait click Rooms/" + w[2]
            + "\nwait click SetAvatar/SelectAvatarBtn\nwait click SelectAvatarPanel/EnterBtn\nwait 2.5\n";
    }

    static string Run(string commands, params string[] settings)
    {
        // The settings strings are passed through unchanged.
        return AppRun.Run(AppRun.NewDataDir(), commands, settings);
    }

    // each "show GME" as "mic± speak± <mic text> <speaker text>"
    static List<string> Marks(string output)
    {
        List<string> marks = new List<string>();
        // Group 1 is the sign before micon and group 2 the sign before speakon; the lines between
        // them are skipped. Then come the digits of mictxt and speaktxt, so a block turns into
        // e.g. "mic- speak+ 50 50".
        foreach (Match m in Regex.Matches(output, "\\+ GME\n  (.) micon\n.*\n.*\n.*\n  (.) speakon\n.*\n  \\+ mictxt \"(\\d+)\"\n  \\+ speaktxt \"(\\d+)\""))
        {
            marks.Add("mic" + m.Groups[1].Value + " speak" + m.Groups[2].Value + " " + m.Groups[3].Value + " " + m.Groups[4].Value);
        }
        return marks;
    }

    static int Count(string output, string text)
    {
        // Escaping makes "[", "]" and "+" in texts such as "[INFO blue] 3D voice connected" match
        // literally.
        return Regex.Matches(output, Regex.Escape(text)).Count;
    }

    [Fact]
    public void AgoraRoomJoinsVoiceAndMutesMicAndSpeaker()
    {
        string output = Run(Enter(Agora) + "show GME\nsend VRVoiceMuteMicEvent false\nwait 0.3\nshow GME\nsend VRVoiceMuteMicEvent true\nsend VRVoiceMuteSpkEvent true\nwait 0.3\nshow GME\n"
            + "send VRVoiceMuteSpkEvent false\nwait 0.3\nshow GME\n"
            + "send AgoraEvent \"error,1108\"\nsend AgoraEvent \"error,17\"\nwait 0.5");
        Assert.Contains("Agora JoinRoom Success + user = 1001", output);
        Assert.Contains("[INFO blue] 3D voice connected", output);
        // Mic starts off and speaker on. Unmuting the mic gives mic+, muting both gives mic-
        // speak-, and unmuting the speaker gives speak+ again; the volumes stay at 50 throughout.
        Assert.Equal(new[] { "mic- speak+ 50 50", "mic+ speak+ 50 50", "mic- speak- 50 50", "mic- speak+ 50 50" }, Marks(output));
        Assert.Contains("[INFO white] audio error ： 1108", output);
        // Error 1108 must be reported, but error 17 must produce no message.
        Assert.DoesNotContain("audio error ： 17", output);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void GmeRoomEntersVoiceAndMutesMic()
    {
        // a config whose init fails, twice: the second tries the init again
        string config = "VRVoiceInitConfig{\"appid\":\"\",\"userid\":\"1001\",\"roomid\":\"2005\",\"appkey\":\"Z23xHCJzfN0bm3W8\"}";
        string output = Run(Enter(Gme) + "show GME\nsend SetVoiceMicOrSpeak false\nwait 0.3\nshow GME\nsend ClearVoiceConfig true\nwait 0.3\nshow GME\nsend VRResetVoice\nwait 0.5\nshow GME\n"
            + "send SetVoiceInitConfig " + config + "\nwait 0.3\nsend SetVoiceInitConfig " + config + "\nwait 0.3");
        Assert.Equal(2, Count(output, "[INFO blue] 3D voice connected"));
        // One failure is expected for each of the two SetVoiceInitConfig sends.
        Assert.Equal(2, Count(output, "init gme error"));
        Assert.Equal(new[] { "mic- speak+ 50 50", "mic+ speak+ 50 50", "mic- speak- 50 50", "mic- speak+ 50 50" }, Marks(output));
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void BroadcastChannelAsListenerThenPublisherThenEnded()
    {
        // The _1_0_0_0 form joins as a listener and _1_1_1_1 as a publisher. "expire" triggers a
        // token refresh, and ending the channel rejoins the main voice room.
        string output = Run(Enter(Agora) + "send StartBroadcastVoice \"RADIO_1_0_0_0\"\nwait 1\nshow GME\nsend StartBroadcastVoice \"RADIO_1_1_1_1\"\nwait 1\nshow GME\n"
            + "send AgoraEvent \"expire\"\nwait 1\nsend MENU_LIFEMODE true\nsend EndBroadcastVoice\nwait 1.5\nshow GME");
        // The channel id is the room id joined to the name, 2002_RADIO. The first join fetches a
        // token; the second, within 10 s, uses the cached one.
        Assert.Contains("广播 Token 加入 channelid = 2002_RADIO ret = 0", output);
        Assert.Contains("广播 CacheToken 加入 channelid = 2002_RADIO ret = 0", output);
        Assert.Equal(2, Count(output, "加入广播频道成功 channelname = 2002_RADIO"));
        Assert.Contains("BroadCastToken refreshed", output);
        Assert.Contains("广播者退出广播 重新连接主语音频道", output);
        Assert.Contains("Joinchannel :2002\n", output);
        // The main room is joined twice: on entering, and again after the broadcast ends.
        Assert.Equal(2, Count(output, "Agora JoinRoom Success + user = 1001"));
        // In order: listener with mic off, publisher with mic on, then mic off again back in the
        // main voice.
        Assert.Equal(new[] { "mic- speak+ 50 50", "mic+ speak+ 50 50", "mic- speak+ 50 50" }, Marks(output));
    }

    // moving to another channel and back within 10 s (the cached token); the speaker's channel is saved once its token came
    // (asking for it joins it as a listener); ending it rejoins the main voice
    [Fact]
    public void BroadcastChannelMovesAndBackThenEnds()
    {
        string output = Run(Enter(Agora) + "send StartBroadcastVoice \"RADIO_1_1_1_1\"\nwait 1\nsend StartBroadcastVoice \"MUSIC_1_1_1_1\"\nwait 1\n"
            + "send EditObjectDialog_OnClickSaveButton\nwait 1\nsend StartBroadcastVoice \"RADIO_1_1_1_1\"\nwait 1\nsend EndBroadcastVoice\nwait 1.5");
        Assert.Contains("广播 CacheToken 加入 channelid = 2002_MUSIC ret = 0", output);
        Assert.Contains("广播 CacheToken 加入 channelid = 2002_RADIO ret = 0", output);
        // Four channel joins: RADIO, MUSIC, the saved channel asked for by the save event, and
        // RADIO again.
        Assert.Equal(4, Count(output, "加入广播频道成功"));
        Assert.Contains("广播者退出广播 重新连接主语音频道", output);
        Assert.Equal(2, Count(output, "Agora JoinRoom Success + user = 1001"));
        Assert.DoesNotContain("Exception", output);
    }

    // a stand-alone room (voice type "1") enters its Tencent GME room
    [Fact]
    public void StandAloneRoomEntersGmeVoice()
    {
        string output = Run(Enter("1 GroupRooms 2004") + "show GME");
        Assert.Contains("[INFO blue] 3D voice connected", output);
        Assert.Equal(new[] { "mic- speak+ 50 50" }, Marks(output));
    }

    // the volumes move by the step and stop at 10..200 (shown halved)
    [Theory]
    [InlineData(Agora, "VRVoiceModifyVolEvent", "VRVoiceModifySpekVolEvent", "mic- speak+ 100 50", "mic- speak+ 100 5")]
    [InlineData(Gme, "SetVoiceVolum", "SetVoiceVolum", "mic- speak+ 100 50", "mic- speak+ 5 50")]
    public void VolumesStopAtTheirBounds(string room, string up, string down, string high, string low)
    {
        // The shown 50 is 100 stored; three +60 steps give 160, 220 capped to 200, shown as 100.
        // Then -500 stops at 10, shown as 5. In the Agora row the down event moves the speaker
        // volume, while for GME the same event moves the mic volume both times.
        string output = Run(Enter(room) + "send " + up + " 60\nsend " + up + " 60\nsend " + up + " 60\nwait 0.3\nshow GME\nsend " + down + " -500\nwait 0.3\nshow GME");
        Assert.Equal(new[] { high, low }, Marks(output));
    }

    [Fact]
    public void SubRoomTokenIsFetchedOnceThenCachedAndRenewedBeforeItExpires()
    {
        // A and B are fetched fresh; the return to A uses the cached token, and "expire" renews
        // the token of 2002A.
        string output = Run(Enter(Agora) + "send VRVoicechangeroomevent \"A\"\nwait 1\nsend VRVoicechangeroomevent \"B\"\nwait 1\nsend VRVoicechangeroomevent \"A\"\nwait 1\n"
            + "send AgoraEvent \"expire\"\nwait 1\nsend VRVoiceExitEvent true\nwait 0.3\nsend VRResetVoice\nwait 1");
        Assert.Contains("Joinchannel :2002A\n", output);
        Assert.Contains("Joinchannel :2002B\n", output);
        // Only the second visit to A joins from the cache.
        Assert.Equal(1, Count(output, "Joinchannel by CacheToken"));
        Assert.Contains("RenewToken :2002A", output);
        Assert.Contains("ReinitAgora JoinChannel", output);
        Assert.Equal(5, Count(output, "Agora JoinRoom Success + user = 1001"));
        Assert.Equal(4, Count(output, "[INFO blue] 3D voice connected (sub-room)"));
        Assert.DoesNotContain("[INFO red]", output);
    }

    [Fact]
    public void BroadcastTokenIsFetchedAgainAfterTenSeconds()
    {
        // The second start falls within 10 s and uses the cache; the third comes after 10.5 s more
        // and fetches again. That makes two fresh joins and one cached join.
        string output = Run(Enter(Agora) + "send StartBroadcastVoice \"RADIO_1_0_0_0\"\nwait 1\nsend StartBroadcastVoice \"RADIO_1_0_0_0\"\nwait 10.5\nsend StartBroadcastVoice \"RADIO_1_0_0_0\"\nwait 1");
        Assert.Equal(2, Count(output, "广播 Token 加入 channelid = 2002_RADIO ret = 0"));
        Assert.Equal(1, Count(output, "广播 CacheToken 加入 channelid = 2002_RADIO ret = 0"));
    }

    // "name_sub_pub_leave_broadcaster": leaving the main voice (the default) makes the member a speaker of the channel
    [Theory]
    [InlineData("TALK_1_0_0_0", false, "mic- speak+ 50 50")]
    [InlineData("TALK", true, "mic+ speak+ 50 50")]
    public void BroadcastChannelStringSetsTheRole(string channel, bool leavesVoice, string marks)
    {
        // A bare "TALK" takes the defaults, leaving the main voice and publishing with the mic on.
        string output = Run(Enter(Agora) + "send StartBroadcastVoice \"" + channel + "\"\nwait 1\nshow GME");
        Assert.Contains("加入广播频道成功 channelname = 2002_TALK", output);
        Assert.Equal(leavesVoice, output.Contains("AgoraUserLeaveChannel 玩家自己离开"));
        Assert.Equal(new[] { marks }, Marks(output));
    }

    // a speaker's channel is saved as agent data of the room until it ends; a member asking for it joins as a listener
    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void SavedBroadcastChannelIsRejoined(bool ended, bool rejoined)
    {
        string room = "1 PublicRooms 3004";
        // The first run makes the member a speaker of HALL and may end it.
        Run(Enter(room) + "send StartBroadcastVoice \"HALL_1_0_0_0\"\nwait 1\nsend StartBroadcastVoice \"HALL_1_1_1_1\"\nwait 1\n" + (ended ? "send EndBroadcastVoice\nwait 1" : ""));
        // A second run with its own data directory sends the save event; the test expects it to
        // join 3004_HALL only when the first run left the channel running.
        string output = Run(Enter(room) + "send EditObjectDialog_OnClickSaveButton\nwait 1.5");
        Assert.Equal(rejoined, output.Contains("加入广播频道成功 channelname = 3004_HALL"));
    }

    // each 10th frame a member in the voice channel and the room is heard only within the room's voice range (20)
    [Fact]
    public void RemoteMemberIsHeardOnlyWithinReach()
    {
        // The avatar list maps 1001 to the local user and 9001 to the remote one. The local avatar
        // is teleported to x=50 and then to x=15, and the second teleport must bring the
        // subscription back.
        string output = Run(Enter(Agora) + "send AvatarListChange WsAvatarFrameList{\"alist\":[{\"id\":\"1001\",\"aid\":\"1\"},{\"id\":\"9001\",\"aid\":\"2\"}]}\n"
            + "send AgoraEvent \"user,2002,9001,true\"\nwait 0.5\n"
            + "send OnChangeData WsChangeInfo{\"name\":\"WsTeleportAvatars\",\"a\":\"1001\",\"b\":\"50,0,0\"}\nwait 0.5\n"
            + "send OnChangeData WsChangeInfo{\"name\":\"WsTeleportAvatars\",\"a\":\"1001\",\"b\":\"15,0,0\"}\nwait 0.5\n"
            + "send AgoraEvent \"user,2002,9001,false\"\nwait 0.5", "platform=WindowsEditor");
        int subscribe = output.IndexOf("增加订阅：9001");
        int far = output.IndexOf("距离远 取消订阅：9001");
        // The search starts after the unsubscribe, so the subscription found is the one restored
        // by the move to x=15.
        int again = output.IndexOf("增加订阅：9001", far + 1);
        int left = output.IndexOf("用户退出 取消订阅：9001");
        // Together the indexes prove the order: subscribe, drop for distance, resubscribe, drop on
        // leaving. The output is the failure message.
        Assert.True(subscribe >= 0 && far > subscribe && again > far && left > again, output);
        // There are exactly two subscriptions, so nothing subscribes again after the user leaves.
        Assert.Equal(2, Count(output, "增加订阅：9001"));
    }
}
