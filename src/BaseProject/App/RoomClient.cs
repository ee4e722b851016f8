// The main app's room client: joins the hot-fix code's room messages to the room server (WebSocket) or, for a 127.0.0.1 room, to a room kept in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using com.ootii.Messages;
using FrameWork;

/// <summary>
/// Listens on two sides: framework message ids for join, leave and the own frame, and
/// MessageDispatcher types for relays, asks and saves. Every room answer, from the socket or the
/// in-process room, goes through FrameRunner.Post to Handle, which drops it unless its session
/// number still matches.
/// </summary>
public class RoomClient : MsgHandler
{
    /// <summary>
    /// IncludeFields makes public fields of the data classes serialize, not only properties.
    /// </summary>
    static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

    // messages relayed to the members: the type the sender uses -> the type and data class the members receive
    static readonly Dictionary<string, KeyValuePair<string, Type>> relays = new Dictionary<string, KeyValuePair<string, Type>>
    {
        { WsMessageType.WsSendMsgType.ToString(), new KeyValuePair<string, Type>(WsMessageType.OnChangeData.ToString(), typeof(WsChangeInfo)) },
        { WsMessageType.VISWEB_C_CHANGEOBJ.ToString(), new KeyValuePair<string, Type>(WsMessageType.VISPLAYER_C_CHANGEOBJ_INFO.ToString(), typeof(WsCChangeInfo)) },
    };

    // questions for one key of the room data -> the answer's type
    static readonly Dictionary<string, string> asks = new Dictionary<string, string>
    {
        { WsMessageType.VIS_GETCOMMONDATA.ToString(), WsMessageType.V_PushData_20004.ToString() },
        { WsMessageType.MultiPlayer_GetAgentData.ToString(), WsMessageType.MultiPlayer_GetAgentRes.ToString() },
    };

    /// <summary>
    /// Room data writes; each carries a VRSaveRoomData that Save turns into a set.
    /// </summary>
    static readonly string[] saves =
    {
        WsMessageType.Setroomdata.ToString(),
        WsMessageType.VRSaveRoomData.ToString(),
        WsMessageType.UpdateVRSaveRoom.ToString(),
        WsMessageType.MultiPlayer_SaveAgentData.ToString(),
    };

    ClientWebSocket ws;
    bool local;
    bool joined;
    /// <summary>
    /// Raised by each Drop; every answer carries the number that was current when its request or
    /// connection started.
    /// </summary>
    int session;
    string room;
    /// <summary>
    /// Tail of the send chain: each send waits for the one before, since a ClientWebSocket allows
    /// one send at a time.
    /// </summary>
    Task sending = Task.CompletedTask;
    List<WsAvatarFrame> members = new List<WsAvatarFrame>();
    /// <summary>
    /// Asks waiting for a data answer, oldest first; each data answer takes the oldest.
    /// </summary>
    Queue<KeyValuePair<string, string>> pending = new Queue<KeyValuePair<string, string>>();
    // the stand-alone rooms' data, kept for the session
    Dictionary<string, JsonObject> localData = new Dictionary<string, JsonObject>();

    public override void Awake()
    {
        base.Awake();
        InitMsg(new List<int> { (int)MBMsgCmd.SyncAllData_Jian, (int)MsgEnum_Root.StartServerProcDone, 810 });
        foreach (string type in relays.Keys)
        {
            MessageDispatcher.AddListener(type, Relay);
        }
        foreach (string type in asks.Keys)
        {
            MessageDispatcher.AddListener(type, Ask);
        }
        foreach (string type in saves)
        {
            MessageDispatcher.AddListener(type, Save);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        foreach (string type in relays.Keys)
        {
            MessageDispatcher.RemoveListener(type, Relay);
        }
        foreach (string type in asks.Keys)
        {
            MessageDispatcher.RemoveListener(type, Ask);
        }
        foreach (string type in saves)
        {
            MessageDispatcher.RemoveListener(type, Save);
        }
        // A destroyed client closes its socket and forgets the room.
        Leave();
    }

    // 809 joins (data1 false or a 127.0.0.1 server: stand-alone), 810 leaves, 807 sends the own frame
    public override void HandleMsg(int msgId, object data)
    {
        if (msgId == (int)MsgEnum_Root.StartServerProcDone)
        {
            Join(!(bool)((OneParamMsg)data).data1 || mStaticThings.I.nowRoomServerGetUrl.Contains("127.0.0.1"));
        }
        else if (msgId == 810)
        {
            // while still joined: the own share stops and the own avatar leaves its seat, and their cleared values are saved
            MessageDispatcher.SendMessage(this, VrDispMessageType.UserLeaveChannel.ToString(), mStaticThings.I.mAvatarID, 0f);
            MessageDispatcher.SendMessage(this, VrDispMessageType.vrLeaveChannel.ToString(), mStaticThings.I.mAvatarID, 0f);
            Leave();
        }
        else if (joined)
        {
            // Any other subscribed id carries the own frame, sent only once joined, so frames
            // before the join answer are dropped.
            Write(new JsonObject { ["op"] = "frame", ["data"] = FrameToJson((WsAvatarFrameJian)((OneParamMsg)data).data1) });
        }
    }

    void Join(bool standalone)
    {
        // Leaving first closes any old socket and raises session, so answers meant for the
        // previous room are ignored.
        Leave();
        local = standalone;
        room = mStaticThings.I.nowRoomChID;
        JsonObject join = new JsonObject
        {
            ["op"] = "join",
            ["room"] = room,
            ["id"] = mStaticThings.I.mAvatarID,
            ["info"] = JsonSerializer.SerializeToNode(Self(), options),
        };
        if (local)
        {
            Write(join);
            return;
        }
        // Taken after that raise, so it matches the session Handle checks.
        int s = session;
        ClientWebSocket socket = ws = new ClientWebSocket();
        Task connect = socket.ConnectAsync(new Uri(mStaticThings.I.nowRoomServerUrl), CancellationToken.None);
        // The join is chained on the connect task, so it is the first message sent once connected
        // and later writes queue behind it.
        sending = connect;
        Write(join);
        // Receiving runs on the thread pool and waits for the same connect before reading.
        Task.Run(() => Receive(socket, s, connect));
    }

    void Leave()
    {
        if (ws != null)
        {
            ClientWebSocket socket = ws;
            // The close is chained behind queued sends so they go out first; socket is captured
            // because ws is cleared right after.
            sending = sending.ContinueWith(t => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None)).Unwrap();
        }
        Drop();
    }

    // forgets the room: later answers of this session are ignored
    void Drop()
    {
        // Raising session makes every later answer or Lost of the old connection a no-op.
        session++;
        ws = null;
        local = false;
        joined = false;
        members.Clear();
        pending.Clear();
        // The flags go offline at once, without waiting for the close to finish.
        GameDataManager.socketIOData.isonline = false;
        GameDataManager.socketIOData.isinroom = false;
        mStaticThings.I.WsAvatarIsReady = false;
    }

    WsAvatarFrame Self()
    {
        // Sent as the join's info; the in-process room answers with it as the only member.
        return new WsAvatarFrame() { id = mStaticThings.I.mAvatarID, aid = mStaticThings.I.aid, name = mStaticThings.I.mNickName, vr = mStaticThings.I.isVRApp, ae = mStaticThings.I.SendAvatar };
    }

    // also while the connection is made (it goes after the join, as a socket.io client buffers it)
    void Relay(IMessage msg)
    {
        if (joined || ws != null || local)
        {
            Write(new JsonObject { ["op"] = "send", ["to"] = "all", ["type"] = relays[msg.Type].Key, ["data"] = JsonSerializer.SerializeToNode(msg.Data, msg.Data.GetType(), options) });
        }
    }

    void Save(IMessage msg)
    {
        VRSaveRoomData save = (VRSaveRoomData)msg.Data;
        if (joined)
        {
            // A cleared entry goes out as a null value, which the in-process room treats as
            // removing the key.
            Write(new JsonObject { ["op"] = "set", ["key"] = save.key, ["value"] = save.isclear ? null : save.value });
        }
    }

    void Ask(IMessage msg)
    {
        if (joined)
        {
            // The whole room data is requested and the key remembered; Handle's data case answers
            // with only that key. Example: a VIS_GETCOMMONDATA ask for key k is answered as
            // V_PushData_20004 carrying {k: value}, or an empty dictionary if k is not set.
            pending.Enqueue(new KeyValuePair<string, string>(asks[msg.Type], ((VRSaveRoomData)msg.Data).key));
            Write(new JsonObject { ["op"] = "get" });
        }
    }

    // to the server, or to the in-process room, which answers as the server would for a room of one
    void Write(JsonObject msg)
    {
        if (!local)
        {
            ClientWebSocket socket = ws;
            // Encoded now, so later changes to msg do not alter what is sent; socket is captured
            // so a later Join does not redirect this send.
            byte[] bytes = Encoding.UTF8.GetBytes(msg.ToJsonString());
            sending = sending.ContinueWith(t => socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();
            return;
        }
        // The in-process data is kept per room id and outlives Drop, so rejoining the same room in
        // one session finds its saved values.
        if (!localData.TryGetValue(room, out JsonObject data))
        {
            data = new JsonObject();
            localData[room] = data;
        }
        JsonObject answer = null;
        switch ((string)msg["op"])
        {
            case "join":
                // Nodes are cloned because a JsonNode can have only one parent; the members list
                // holds just this member.
                JsonObject info = msg["info"].DeepClone().AsObject();
                answer = new JsonObject { ["op"] = "joined", ["data"] = data.DeepClone(), ["members"] = new JsonArray(info) };
                break;
            case "send":
                // A relayed message comes straight back to this member as received from itself.
                answer = new JsonObject { ["op"] = "recv", ["from"] = mStaticThings.I.mAvatarID, ["type"] = msg["type"].DeepClone(), ["data"] = msg["data"]?.DeepClone() };
                break;
            case "set":
                // A set gets no answer.
                if (msg["value"] == null) data.Remove((string)msg["key"]);
                else data[(string)msg["key"]] = msg["value"].DeepClone();
                break;
            case "get":
                // A get answers with the whole data; frame and any other op get no answer.
                answer = new JsonObject { ["op"] = "data", ["data"] = data.DeepClone() };
                break;
        }
        if (answer != null)
        {
            // Posted rather than handled here, like server answers, and dropped if the room was
            // left before it runs.
            int s = session;
            FrameRunner.Post(() => Handle(s, answer));
        }
    }

    async Task Receive(ClientWebSocket socket, int s, Task connect)
    {
        try
        {
            await connect;
            byte[] buffer = new byte[8192];
            MemoryStream ms = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult r = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }
                // Fragments gather in ms until the message ends, so messages longer than the
                // 8192-byte buffer are joined before parsing, and SetLength(0) empties it for the
                // next one.
                ms.Write(buffer, 0, r.Count);
                if (r.EndOfMessage)
                {
                    JsonObject msg = JsonNode.Parse(ms.ToArray()).AsObject();
                    ms.SetLength(0);
                    FrameRunner.Post(() => Handle(s, msg));
                }
            }
        }
        catch (Exception)
        {
        }
        // A close, a failed connect and any read or parse error all end here; Lost ignores it once
        // Leave or a new Join has raised the session.
        FrameRunner.Post(() => Lost(s));
    }

    void Handle(int s, JsonObject msg)
    {
        if (s != session)
        {
            return;
        }
        switch ((string)msg["op"])
        {
            case "joined":
                // The join answer puts the client online; the member list is replaced by the
                // answer's, and each member, this one included, gets EnterRoom before the list
                // goes out.
                joined = true;
                GameDataManager.socketIOData.isonline = true;
                GameDataManager.socketIOData.isinroom = true;
                mStaticThings.I.WsAvatarIsReady = true;
                members = new List<WsAvatarFrame>();
                foreach (JsonNode m in msg["members"].AsArray())
                {
                    members.Add(m.Deserialize<WsAvatarFrame>(options));
                }
                foreach (WsAvatarFrame m in members)
                {
                    MessageDispatcher.SendMessage(this, VrDispMessageType.EnterRoom.ToString(), m, 0f);
                }
                SendMembers();
                MessageDispatcher.SendMessage(this, VrDispMessageType.LoginToRoom.ToString(), room, 0f);
                // The saved room data, flattened by ToDict, goes out as one ConnectAvatars under
                // several types.
                ConnectAvatars saved = new ConnectAvatars() { chdata = ToDict(msg["data"]) };
                MessageDispatcher.SendMessage(this, VrDispMessageType.ConnectAvatars.ToString(), saved, 0f);
                MessageDispatcher.SendMessage(this, VrDispMessageType.Setnoderoomdata.ToString(), saved, 0f);
                // while a scene loads, SceneAssetManager sends it at the end with this data
                if (!GameManager.Instance.sceneLoader.isSceneLoading)
                {
                    MessageDispatcher.SendMessage(this, VrDispMessageType.VrScenePrefabLoadEnd.ToString(), saved, 0f);
                }
                MessageDispatcher.SendMessage(this, "SendNewAvatarSelfToServer", mStaticThings.I.mAvatarID, 0f);
                break;
            case "enter":
                WsAvatarFrame frame = msg["member"].Deserialize<WsAvatarFrame>(options);
                // A member entering again replaces its old entry, so the list keeps one per id.
                members.RemoveAll(m => m.id == frame.id);
                members.Add(frame);
                MessageDispatcher.SendMessage(this, VrDispMessageType.EnterRoom.ToString(), frame, 0f);
                SendMembers();
                break;
            case "left":
                members.RemoveAll(m => m.id == (string)msg["id"]);
                SendMembers();
                break;
            case "recv":
                foreach (KeyValuePair<string, Type> relay in relays.Values)
                {
                    // The type is matched against the receiving side of relays, and the data is
                    // read back into that entry's class.
                    if (relay.Key == (string)msg["type"])
                    {
                        object data = msg["data"].Deserialize(relay.Value, options);
                        MessageDispatcher.SendMessage(this, relay.Key, data, 0f);
                        // a member's change info is also heard under its own name
                        if (data is WsChangeInfo) MessageDispatcher.SendMessage(this, WsMessageType.WsChangeInfo.ToString(), data, 0f);
                    }
                }
                break;
            case "data":
                // Answers pair with asks by order only, so gets must be answered in the order they
                // were sent.
                KeyValuePair<string, string> ask = pending.Dequeue();
                Dictionary<string, string> all = ToDict(msg["data"]);
                Dictionary<string, string> answer = new Dictionary<string, string>();
                if (all.ContainsKey(ask.Value))
                {
                    answer[ask.Value] = all[ask.Value];
                }
                MessageDispatcher.SendMessage(this, ask.Key, answer, 0f);
                break;
            case "frame":
                // Other members' frames go straight to the avatar manager; the in-process room
                // sends none.
                GameManager.Instance.avatarManager.RecieveWsAvatar(FrameFromJson(msg["data"]));
                break;
            case "full":
                // A full room drops the session, shows the room's max member count and hides the
                // loading panel.
                Drop();
                GameManager.Instance.infoController.InfoLog(LanguageDataBase.GetLanguageString("WsSocketIOController", "UserLoginController_2") + mStaticThings.I.nowRoomMaxCount.ToString(), InfoColor.white, 6f);
                MessageDispatcher.SendMessage(this, VrDispMessageType.ResetWSRoom.ToString(), mStaticThings.I.nowRoomServerUrl, 0f);
                GameManager.Instance.userLoginController.SetLoadingPanelEnabled(false);
                break;
        }
    }

    // the connection ended without a leave (or never opened)
    void Lost(int s)
    {
        if (s != session)
        {
            return;
        }
        Drop();
        MessageDispatcher.SendMessage(this, VrDispMessageType.MainDisConnet.ToString(), mStaticThings.I.nowRoomServerUrl, 0f);
        MessageDispatcher.SendMessage(this, VrDispMessageType.DisConncetNode.ToString(), mStaticThings.I.nowRoomServerUrl, 0f);
        MessageDispatcher.SendMessage(this, VrDispMessageType.VrConnectWSRoomException.ToString(), mStaticThings.I.nowRoomServerUrl, 0f);
    }

    void SendMembers()
    {
        MessageDispatcher.SendMessage(this, VrDispMessageType.AvatarListChange.ToString(), new WsAvatarFrameList() { alist = new List<WsAvatarFrame>(members) }, 0f);
    }

    // room data as the code reads it: strings as they are, other values as json
    static Dictionary<string, string> ToDict(JsonNode data)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        foreach (KeyValuePair<string, JsonNode> kv in data.AsObject())
        {
            if (kv.Value != null)
            {
                // Example: {"a":"x","b":3,"c":{"d":1},"e":null} gives a as x, b as 3, c as its
                // json text {"d":1}, and leaves out e.
                dict[kv.Key] = kv.Value.GetValueKind() == JsonValueKind.String ? (string)kv.Value : kv.Value.ToJsonString();
            }
        }
        return dict;
    }

    static JsonObject FrameToJson(WsAvatarFrameJian f)
    {
        // Vectors go out as arrays: wp and ws as x, y, z, and wr as x, y, z, w; FrameFromJson
        // reads them back in the same order.
        return new JsonObject
        {
            ["id"] = f.id,
            ["lp"] = f.lp,
            ["wp"] = new JsonArray(f.wp.x, f.wp.y, f.wp.z),
            ["wr"] = new JsonArray(f.wr.x, f.wr.y, f.wr.z, f.wr.w),
            ["ws"] = new JsonArray(f.ws.x, f.ws.y, f.ws.z),
        };
    }

    static WsAvatarFrameJian FrameFromJson(JsonNode n)
    {
        float[] p = n["wp"].Deserialize<float[]>();
        float[] r = n["wr"].Deserialize<float[]>();
        float[] sc = n["ws"].Deserialize<float[]>();
        return new WsAvatarFrameJian()
        {
            id = (string)n["id"],
            lp = (int)n["lp"],
            wp = new Vector3(p[0], p[1], p[2]),
            wr = new Quaternion(r[0], r[1], r[2], r[3]),
            ws = new Vector3(sc[0], sc[1], sc[2]),
        };
    }
}
