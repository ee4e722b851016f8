// Stands in for the app's HTTP servers, its file host (files.example, vr-api.example) and its room server: one program on http://localhost:PORT.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

string port = Environment.GetEnvironmentVariable("VR_SERVER_PORT");
if (string.IsNullOrEmpty(port)) port = "5080";
string dataPath = Environment.GetEnvironmentVariable("VR_SERVER_DATA");
if (string.IsNullOrEmpty(dataPath)) dataPath = Path.Combine(AppContext.BaseDirectory, "data.json");
string filesDir = Path.Combine(AppContext.BaseDirectory, "files") + Path.DirectorySeparatorChar;
Api.Load(dataPath);

WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.UseUrls("http://localhost:" + port);
WebApplication app = builder.Build();
app.UseWebSockets();
app.Run(Handle);
app.Start();
Console.WriteLine("VR server stand-in on http://127.0.0.1:" + port + " (data " + dataPath + ")");
app.WaitForShutdown();

async Task Handle(HttpContext ctx)
{
    if (ctx.WebSockets.IsWebSocketRequest)
    {
        await RoomServer.Serve(await ctx.WebSockets.AcceptWebSocketAsync());
        return;
    }
    HttpRequest req = ctx.Request;
    IFormCollection form = req.HasFormContentType ? await req.ReadFormAsync() : null;
    Func<string, string> p = k => req.Query.ContainsKey(k) ? req.Query[k].ToString() : form != null && form.ContainsKey(k) ? form[k].ToString() : "";
    string[] parts = req.Path.Value.Trim('/').Split('/');
    string path = req.Path.Value;
    if (parts[^1] == "avatars")
    {
        lock (Api.Sync)
        {
            if (Api.UserOf(p("apitoken"), p("apikey")) == null)
            {
                ctx.Response.StatusCode = 403;
                return;
            }
        }
        await Json(ctx, RoomServer.Avatars(p("room")));
    }
    else if (path == "/index.php" && req.Query.ContainsKey("user/loginSubmit"))
    {
        await Json(ctx, Api.KodLogin(p("name"), p("password")));
    }
    else if (path == "/index.php" && req.Query.ContainsKey("user/publicLink"))
    {
        await SendFile(ctx, p("file_name"));
    }
    else if (path.StartsWith("/files/"))
    {
        await SendFile(ctx, path.Substring("/files/".Length));
    }
    else if (path == "/api/open/sn/getSnInfo" && req.Method == "POST")
    {
        string body = await new StreamReader(req.Body).ReadToEndAsync();
        string sn;
        try
        {
            sn = Api.S(JsonNode.Parse(body), "sn");
        }
        catch
        {
            sn = "";
        }
        await Json(ctx, Api.SnInfo(sn));
    }
    else if (parts.Length >= 2 && parts[^1] == "usergetregisterimg" && p("regcode") != "")
    {
        Api.NewImageCode(p("regcode"));
        await SendFile(ctx, "imgcode.png");
    }
    else if (parts.Length >= 2 && Api.Answer(parts[^1], p) is JsonObject answer)
    {
        await Json(ctx, answer);
    }
    else
    {
        ctx.Response.StatusCode = 404;
    }
}

Task Json(HttpContext ctx, JsonNode node)
{
    ctx.Response.ContentType = "application/json; charset=utf-8";
    return ctx.Response.WriteAsync(node.ToJsonString(Api.Out), Encoding.UTF8);
}

Task SendFile(HttpContext ctx, string name)
{
    string full = Path.GetFullPath(Path.Combine(filesDir, name.TrimStart('/')));
    if (!full.StartsWith(filesDir) || !System.IO.File.Exists(full))
    {
        ctx.Response.StatusCode = 404;
        return Task.CompletedTask;
    }
    string ext = Path.GetExtension(full);
    ctx.Response.ContentType = ext == ".png" ? "image/png" : ext == ".pdf" ? "application/pdf" : ext == ".json" ? "application/json" : "application/octet-stream";
    return ctx.Response.SendFileAsync(full);
}
