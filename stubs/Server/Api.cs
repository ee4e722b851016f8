// Stands in for the app's HTTP API (login, registration, groups, rooms, avatars, share codes, voice keys, SN info) over data.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

static class Api
{
    class Pending
    {
        public string Code;
        public DateTime Time;
        public int Tries;
    }

    public static readonly object Sync = new object();
    public static readonly JsonSerializerOptions Out = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public static JsonObject Data;
    static readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
    static readonly Dictionary<string, (string code, DateTime time)> imgcodes = new Dictionary<string, (string, DateTime)>();
    static readonly Dictionary<string, Pending> pendings = new Dictionary<string, Pending>();
    static readonly Regex RegPhone = new Regex(@"^1[3456789]\d{9}$");
    static readonly Regex RegEmail = new Regex(@"^[A-Za-z0-9-._+]+@[a-zA-Z0-9-._]+(\.[a-zA-Z0-9-._]+)+$");

    static IEnumerable<JsonObject> List(string name) => Data[name].AsArray().Select(n => n.AsObject());
    public static string S(JsonNode o, string key) => o?[key] == null ? "" : o[key].ToString();
    static JsonObject Info(string info) => new JsonObject { ["info"] = info };
    static JsonObject Rows(string info, IEnumerable<JsonObject> rows) => new JsonObject { ["info"] = info, ["data"] = new JsonArray(rows.Select(r => (JsonNode)r.DeepClone()).ToArray()) };
    public static string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
    static string Random(string chars, int n) => new string(Enumerable.Range(0, n).Select(i => chars[RandomNumberGenerator.GetInt32(chars.Length)]).ToArray());

    public static void Load(string path)
    {
        Data = JsonNode.Parse(File.ReadAllText(path)).AsObject();
        foreach (JsonObject user in List("users"))
        {
            user["passmd5"] = Md5(S(user, "password"));
        }
        foreach (JsonObject room in List("rooms"))
        {
            foreach (var kv in Data["roomdefaults"].AsObject())
            {
                if (room[kv.Key] == null) room[kv.Key] = kv.Value.DeepClone();
            }
            JsonObject scene = List("scenes").FirstOrDefault(s => S(s, "vr_scenes_id") == S(room, "vr_scenes_id"));
            if (scene != null)
            {
                foreach (var kv in scene) room[kv.Key] = kv.Value.DeepClone();
            }
        }
    }

    public static JsonObject Room(string key, string value) => List("rooms").FirstOrDefault(r => S(r, key) == value);

    // The user an apitoken/apikey pair belongs to (apikey is md5 of the phone), or null.
    public static JsonObject UserOf(string apitoken, string apikey)
    {
        if (apitoken == null || !sessions.TryGetValue(apitoken, out string id)) return null;
        JsonObject user = List("users").FirstOrDefault(u => S(u, "vr_user_id") == id);
        return user != null && string.Equals(Md5(S(user, "vr_user_phone")), apikey, StringComparison.OrdinalIgnoreCase) ? user : null;
    }

    public static JsonObject Answer(string name, Func<string, string> p)
    {
        lock (Sync)
        {
            switch (name)
            {
                case "usertklogin": return Login(p("phone"), p("pass"), p("token"));
                case "userregister": return Register(p("username"), p("regcode"), p("imgcode"));
                case "userregistercheck": return RegisterCheck(p("username"), p("code"), p("password"), p("nickname"));
            }
            JsonObject user = UserOf(p("apitoken"), p("apikey"));
            switch (name)
            {
                case "getgroup":
                case "getgrouprooms":
                case "getselfrooms":
                case "getpublicrooms":
                case "getavatars":
                case "getsingleroom":
                case "getsingleroomkey":
                case "getsharerooms":
                case "sharerooms":
                case "closerooms":
                    if (user == null) return Info("tokenerror");
                    break;
                default:
                    return null;
            }
            switch (name)
            {
                case "getgroup": return GetGroup(p("userid"));
                case "getgrouprooms": return Rows("ok", List("rooms").Where(r => S(r, "vr_rooms_groupid") == p("groupid")));
                case "getselfrooms": return Rows("ok", List("rooms").Where(r => S(r, "vr_rooms_userid") == p("userid")));
                case "getpublicrooms": return Rows("ok", List("rooms").Where(r => S(r, "vr_rooms_public") == "1"));
                case "getavatars": return Rows("ok", List("avatars").Where(a => S(a, "vr_avatars_groupid") == "0" || S(a, "vr_avatars_groupid") == p("groupid")));
                case "getsingleroom":
                    {
                        JsonObject room = Room("vr_rooms_id", p("roomid"));
                        return room == null ? Rows("noroom", new JsonObject[0]) : Rows("sucess", new[] { room });
                    }
                case "getsingleroomkey": return RoomKey(p("roomid"), p("fullroomind"), p("userid"));
                case "getsharerooms":
                    {
                        string code = p("token").Trim();
                        JsonObject room = code == "" ? null : List("rooms").FirstOrDefault(r => string.Equals(S(r, "vr_rooms_token"), code, StringComparison.OrdinalIgnoreCase));
                        return room == null ? Info("noroom") : Rows("ok", new[] { room });
                    }
                case "sharerooms": return Share(p("roomid"), p("token"));
                default:
                    {
                        JsonObject room = Room("vr_rooms_id", p("roomid"));
                        if (room == null) return Info("noroom");
                        room["vr_rooms_token"] = "";
                        return Info("ok");
                    }
            }
        }
    }

    static JsonObject Login(string phone, string pass, string token)
    {
        if (!Regex.IsMatch(token ?? "", "^[A-Za-z0-9]{8}$")) return Info("tokenerror");
        JsonObject user = List("users").FirstOrDefault(u => S(u, "vr_user_phone") == phone);
        if (user == null && Regex.IsMatch(phone, @"^guestusr_\d{6}$"))
        {
            user = AddUser(phone, pass.ToLowerInvariant(), phone, "guestgroups");
        }
        if (user == null) return Info("nouser");
        if (!string.Equals(S(user, "passmd5"), pass, StringComparison.OrdinalIgnoreCase)) return Info("forbidden");
        string apitoken = Random("0123456789abcdef", 32);
        sessions[apitoken] = S(user, "vr_user_id");
        JsonObject row = user.DeepClone().AsObject();
        row.Remove("password");
        row.Remove("passmd5");
        return new JsonObject { ["info"] = "pass", ["data"] = new JsonArray(row), ["apitoken"] = apitoken };
    }

    static JsonObject AddUser(string phone, string passmd5, string nickname, string groupsKey)
    {
        int id = List("users").Max(u => int.Parse(S(u, "vr_user_id"))) + 1;
        JsonObject user = new JsonObject { ["vr_user_id"] = id.ToString(), ["vr_user_phone"] = phone, ["passmd5"] = passmd5, ["vr_user_nickname"] = nickname, ["vr_user_sex"] = "0", ["vr_user_admin"] = "0" };
        Data["users"].AsArray().Add(user);
        foreach (JsonNode g in Data[groupsKey].AsArray())
        {
            Data["usergroups"].AsArray().Add(new JsonObject { ["user_id"] = id.ToString(), ["group_id"] = g.ToString(), ["user_group_enabled"] = "0", ["user_group_single"] = "1", ["user_group_name"] = "", ["user_group_pass"] = "", ["user_group_enhide"] = "0" });
        }
        Console.WriteLine("[users] new user " + id + ": " + phone + " (" + nickname + ")");
        return user;
    }

    static JsonObject GetGroup(string userid)
    {
        List<JsonObject> rows = new List<JsonObject>();
        foreach (JsonObject ug in List("usergroups").Where(ug => S(ug, "user_id") == userid))
        {
            JsonObject group = List("groups").FirstOrDefault(g => S(g, "vr_group_id") == S(ug, "group_id"));
            if (group == null) continue;
            JsonObject row = group.DeepClone().AsObject();
            foreach (var kv in ug) row[kv.Key] = kv.Value.DeepClone();
            rows.Add(row);
        }
        return Rows(rows.Count > 0 ? "ok" : "nogroup", rows);
    }

    static JsonObject RoomKey(string roomid, string channel, string userid)
    {
        JsonObject room = Room("vr_rooms_id", roomid);
        if (room == null || !channel.StartsWith(S(room, "vr_rooms_gmeroomid"))) return Info("noroom");
        string key = "006" + S(room, "vr_rooms_gmeappid") + Md5(S(room, "vr_rooms_gmeappid") + channel + userid + DateTime.UtcNow.Ticks);
        return new JsonObject { ["info"] = "sucess", ["data"] = key };
    }

    static JsonObject Share(string roomid, string code)
    {
        JsonObject room = Room("vr_rooms_id", roomid);
        if (room == null) return Info("noroom");
        if (!Regex.IsMatch(code, "^[0-9a-z]{6}$")) return Info("codewrong");
        if (List("rooms").Any(r => r != room && string.Equals(S(r, "vr_rooms_token"), code, StringComparison.OrdinalIgnoreCase))) return Info("codeused");
        room["vr_rooms_token"] = code;
        return Info("ok");
    }

    // The group file server's (KOD) login with the user's group account: an access token, or code false.
    public static JsonObject KodLogin(string name, string pass)
    {
        lock (Sync)
        {
            if (name == "" || !List("usergroups").Any(ug => S(ug, "user_group_name") == name && S(ug, "user_group_pass") == pass)) return new JsonObject { ["code"] = false, ["data"] = "password error" };
            Console.WriteLine("[kod] " + name + " logged in");
            // The token is a fresh random string that is stored nowhere, so no later call checks
            // it, unlike a real file server login, whose token the server then accepts.
            return new JsonObject { ["code"] = true, ["data"] = Random("0123456789abcdef", 32) };
        }
    }

    // The register image: a new 4-character code for this regcode, printed on the console.
    public static void NewImageCode(string regcode)
    {
        lock (Sync)
        {
            string code = Random("ABCDEFGHJKLMNPQRSTUVWXY3456789", 4);
            imgcodes[regcode] = (code, DateTime.UtcNow);
            Console.WriteLine("[register] image code for regcode " + regcode + ": " + code);
        }
    }

    static JsonObject Register(string username, string regcode, string imgcode)
    {
        if (List("users").Any(u => S(u, "vr_user_phone") == username)) return Info("hasuser");
        if (!imgcodes.TryGetValue(regcode, out var ic)) return Info("tokenerror");
        imgcodes.Remove(regcode);
        if (DateTime.UtcNow - ic.time > TimeSpan.FromMinutes(5)) return Info("apitimeup");
        if (!string.Equals(ic.code, imgcode, StringComparison.OrdinalIgnoreCase)) return Info("imgcodewrong");
        if (pendings.TryGetValue(username, out Pending old) && DateTime.UtcNow - old.Time < TimeSpan.FromSeconds(120)) return Info("markon");
        bool phone = RegPhone.IsMatch(username);
        if (!phone && (!RegEmail.IsMatch(username) || username.EndsWith(".invalid"))) return Info(username.Contains('@') ? "sendmailfail" : "senderror");
        Pending pd = new Pending { Code = Random("0123456789", 6), Time = DateTime.UtcNow };
        pendings[username] = pd;
        // Nothing is sent: the SMS or e-mail verification code is only written to the console,
        // where the real service would deliver it to the phone or address being registered.
        Console.WriteLine("[register] " + (phone ? "SMS" : "e-mail") + " code for " + username + ": " + pd.Code);
        return Info("sucess");
    }

    static JsonObject RegisterCheck(string username, string code, string passmd5, string nickname)
    {
        if (!pendings.TryGetValue(username, out Pending pd) || DateTime.UtcNow - pd.Time > TimeSpan.FromMinutes(10)) return Info("nopass");
        if (List("users").Any(u => S(u, "vr_user_phone") == username) || !Regex.IsMatch(passmd5, "^[0-9a-fA-F]{32}$")) return Info("nopass");
        if (pd.Code != code.Trim())
        {
            pd.Tries++;
            if (pd.Tries < 5) return Info("codenopass");
            pendings.Remove(username);
            return Info("overrun");
        }
        pendings.Remove(username);
        AddUser(username, passmd5.ToLowerInvariant(), nickname, "newusergroups");
        return Info("sucess");
    }

    // POST /api/open/sn/getSnInfo {"sn":...}: the device's scene and the user it logs in as.
    public static JsonObject SnInfo(string sn)
    {
        lock (Sync)
        {
            JsonObject entry = List("sn").FirstOrDefault(e => S(e, "sn") == sn);
            JsonObject user = entry == null ? null : List("users").FirstOrDefault(u => S(u, "vr_user_id") == S(entry, "userid"));
            JsonObject room = entry == null ? null : Room("vr_rooms_id", S(entry, "roomid"));
            JsonObject scene = entry == null ? null : List("scenes").FirstOrDefault(s => S(s, "vr_scenes_id") == S(entry, "sceneid"));
            if (user == null || room == null || scene == null) return new JsonObject { ["status"] = 1, ["info"] = "nosn", ["data"] = null };
            JsonNode file = JsonNode.Parse(S(scene, "vr_scenes_urls")).AsArray().First();
            return new JsonObject
            {
                ["status"] = 0,
                ["info"] = "ok",
                ["data"] = new JsonObject
                {
                    ["scene"] = new JsonObject { ["url"] = S(file, "fileUrl"), ["encryption"] = int.Parse(S(scene, "vr_scenes_ckind")), ["iconwait"] = S(scene, "vr_scenes_loadicon"), ["key"] = S(scene, "vr_scenes_crypt"), ["md5"] = Md5(S(file, "fileUrl") + S(file, "version")) },
                    ["user"] = new JsonObject { ["gender"] = int.Parse(S(user, "vr_user_sex")), ["roomid"] = S(room, "vr_rooms_id"), ["password"] = S(user, "password"), ["voiceid"] = S(room, "vr_rooms_gmeroomid"), ["avatarid"] = S(entry, "avatarid"), ["nickname"] = S(user, "vr_user_nickname"), ["teachercode"] = S(entry, "teachercode"), ["username"] = S(user, "vr_user_phone") }
                }
            };
        }
    }
}
