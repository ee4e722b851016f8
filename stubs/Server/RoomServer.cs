// Stands in for the app's room server: GET .../avatars (who is in a room) and the WebSocket room protocol.
/*
 Room protocol: one WebSocket per client at the room server address (rooms name it "@/room": ws://<server address>/room;
 any WebSocket path of this server is accepted), JSON text frames. "room" is the room's channel (vr_rooms_firstroom).
   client -> {"op":"join","room":"<roomid>","id":"<avatar id>","info":{...}}
             me     <- {"op":"joined","data":{<saved key/values of the room>},"members":[<info of each member, me included>]}
             others <- {"op":"enter","member":{...}}
             a member's info is the info sent, with "id" set to the avatar id; data.json's roommembers are listed as members too.
             room at capacity (vr_rooms_max + vr_rooms_vip members) -> me <- {"op":"full","max":<n>}, the socket closes.
             joining again (or with an id already in the room) first leaves the old place.
   client -> {"op":"leave"} or the socket closes -> others <- {"op":"left","id":"<avatar id>"}
   client -> {"op":"send","to":"all"|"others"|"<avatar id>","type":"<message type>","data":<any json>}
             each addressed member <- {"op":"recv","from":"<sender id>","type":...,"data":...}   ("all" includes the sender)
   client -> {"op":"set","key":"<k>","value":<any json>}   stores on the room (value null deletes); kept while the server runs
   client -> {"op":"get"}  -> me <- {"op":"data","data":{...}}
   client -> {"op":"frame","data":<json>}  -> others <- {"op":"frame","from":"<id>","data":...}
 GET <room server>/avatars?apitoken=&apikey=&room=<roomid> -> {"alist":[<info of each member now in that room>]}; a bad apitoken/apikey -> HTTP 403.
*/
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

static class RoomServer
{
    class Member
    {
        public WebSocket Ws;
        public string Id;
        public JsonObject Info;
        public Room Room;
        public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);
    }

    class Room
    {
        public readonly List<Member> Members = new List<Member>();
        public JsonObject Data = new JsonObject();
    }

    static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

    static Room Get(string id)
    {
        if (!rooms.TryGetValue(id, out Room room))
        {
            room = new Room();
            JsonNode saved = Api.Data["roomdata"]?[id];
            if (saved != null) room.Data = saved.DeepClone().AsObject();
            rooms[id] = room;
        }
        return room;
    }

    // Members listed in data.json (present without a socket) followed by the connected ones.
    static List<JsonNode> Infos(string id)
    {
        List<JsonNode> list = new List<JsonNode>();
        JsonNode fixedMembers = Api.Data["roommembers"]?[id];
        if (fixedMembers != null) list.AddRange(fixedMembers.AsArray().Select(m => m.DeepClone()));
        list.AddRange(Get(id).Members.Select(m => m.Info.DeepClone()));
        return list;
    }

    public static JsonObject Avatars(string room)
    {
        lock (Api.Sync)
        {
            return new JsonObject { ["alist"] = new JsonArray(Infos(room).ToArray()) };
        }
    }

    public static async Task Serve(WebSocket ws)
    {
        Member me = new Member { Ws = ws };
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                string text = await Receive(ws);
                if (text == null) break;
                JsonObject msg;
                try
                {
                    msg = JsonNode.Parse(text).AsObject();
                }
                catch
                {
                    continue;
                }
                await Handle(me, msg);
            }
        }
        catch (WebSocketException)
        {
        }
        catch (IOException)
        {
        }
        await Leave(me);
    }

    static async Task<string> Receive(WebSocket ws)
    {
        byte[] buffer = new byte[8192];
        using MemoryStream ms = new MemoryStream();
        while (true)
        {
            WebSocketReceiveResult r = await ws.ReceiveAsync(buffer, CancellationToken.None);
            if (r.MessageType == WebSocketMessageType.Close)
            {
                await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                return null;
            }
            ms.Write(buffer, 0, r.Count);
            if (r.EndOfMessage) return Encoding.UTF8.GetString(ms.ToArray());
        }
    }

    static async Task Handle(Member me, JsonObject msg)
    {
        string op = Api.S(msg, "op");
        List<(Member to, JsonObject msg)> outbox = new List<(Member, JsonObject)>();
        bool full = false;
        if (op == "join")
        {
            await Leave(me);
            lock (Api.Sync)
            {
                string roomid = Api.S(msg, "room");
                Room room = Get(roomid);
                JsonObject info = msg["info"] is JsonObject o ? o.DeepClone().AsObject() : new JsonObject();
                info["id"] = Api.S(msg, "id");
                Member same = room.Members.FirstOrDefault(m => m.Id == Api.S(msg, "id"));
                if (same != null)
                {
                    room.Members.Remove(same);
                    same.Room = null;
                    outbox.AddRange(room.Members.Select(m => (m, new JsonObject { ["op"] = "left", ["id"] = same.Id })));
                }
                JsonObject def = Api.Room("vr_rooms_firstroom", roomid);
                int max = def == null ? int.MaxValue : int.Parse(Api.S(def, "vr_rooms_max")) + int.Parse(Api.S(def, "vr_rooms_vip"));
                if (Infos(roomid).Count >= max)
                {
                    outbox.Add((me, new JsonObject { ["op"] = "full", ["max"] = max }));
                    full = true;
                }
                else
                {
                    outbox.AddRange(room.Members.Select(m => (m, new JsonObject { ["op"] = "enter", ["member"] = info.DeepClone() })));
                    me.Id = Api.S(msg, "id");
                    me.Info = info;
                    me.Room = room;
                    room.Members.Add(me);
                    outbox.Add((me, new JsonObject { ["op"] = "joined", ["data"] = room.Data.DeepClone(), ["members"] = new JsonArray(Infos(roomid).ToArray()) }));
                }
            }
        }
        else if (op == "leave")
        {
            await Leave(me);
            return;
        }
        else
        {
            lock (Api.Sync)
            {
                Room room = me.Room;
                if (room == null) return;
                switch (op)
                {
                    case "send":
                        {
                            string to = Api.S(msg, "to");
                            JsonObject recv = new JsonObject { ["op"] = "recv", ["from"] = me.Id, ["type"] = msg["type"]?.DeepClone(), ["data"] = msg["data"]?.DeepClone() };
                            foreach (Member m in room.Members.Where(m => to == "all" || (to == "others" && m != me) || m.Id == to))
                            {
                                outbox.Add((m, recv.DeepClone().AsObject()));
                            }
                            break;
                        }
                    case "set":
                        {
                            string key = Api.S(msg, "key");
                            if (msg["value"] == null) room.Data.Remove(key);
                            else room.Data[key] = msg["value"].DeepClone();
                            break;
                        }
                    case "get":
                        outbox.Add((me, new JsonObject { ["op"] = "data", ["data"] = room.Data.DeepClone() }));
                        break;
                    case "frame":
                        outbox.AddRange(room.Members.Where(m => m != me).Select(m => (m, new JsonObject { ["op"] = "frame", ["from"] = me.Id, ["data"] = msg["data"]?.DeepClone() })));
                        break;
                }
            }
        }
        foreach (var item in outbox)
        {
            await Send(item.to, item.msg);
        }
        if (full)
        {
            await me.Ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "full", CancellationToken.None);
        }
    }

    static async Task Leave(Member me)
    {
        List<Member> others;
        lock (Api.Sync)
        {
            if (me.Room == null || !me.Room.Members.Remove(me))
            {
                me.Room = null;
                return;
            }
            others = me.Room.Members.ToList();
            me.Room = null;
        }
        foreach (Member m in others)
        {
            await Send(m, new JsonObject { ["op"] = "left", ["id"] = me.Id });
        }
    }

    static async Task Send(Member to, JsonObject msg)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(msg.ToJsonString(Api.Out));
        await to.SendLock.WaitAsync();
        try
        {
            if (to.Ws.State == WebSocketState.Open) await to.Ws.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (WebSocketException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
        finally
        {
            to.SendLock.Release();
        }
    }
}
