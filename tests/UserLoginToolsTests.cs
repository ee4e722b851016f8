// J13: UserLoginTools' calls, run in this process on the main app's own objects and frame runner.
using System.Collections.Generic;
using Main_UI;
using UnityEngine;
using Xunit;

public class UserLoginToolsTests
{
    class Recorder : MsgHandler
    {
        public List<object> Got = new List<object>();

        public override void HandleMsg(int msgId, object data)
        {
            Got.Add(((FrameWork.OneParamMsg)data).data1);
        }
    }

    [Fact]
    public void CleanLoginCacheForgetsTheUserAndAStandAloneRoomConnectsWithoutServer()
    {
        Application.persistentDataPath = AppRun.NewDataDir();
        PlayerPrefs.SetString("nowphone", "13800000001");
        PlayerPrefs.SetString("nowpass", "123456");
        UserLoginTools.CleanLoginCache();
        Assert.False(PlayerPrefs.HasKey("nowphone"));
        Assert.False(PlayerPrefs.HasKey("nowpass"));

        new GameObject("Static").AddComponent<mStaticThings>().nowRoomServerGetUrl = "http://127.0.0.1/room";
        new GameObject("GUI").AddComponent<GUIManager>();
        Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
        recorder.InitMsg(new List<int> { 809 });
        UserLoginTools.ConnectWSRoom(false);
        for (int i = 0; i < 5 && recorder.Got.Count == 0; i++)
        {
            FrameRunner.Tick();
        }
        Assert.Equal(new object[] { false }, recorder.Got);
    }
}
