// Stand-in for the cross-promo server: an HTTP server on 127.0.0.1 (a free port) with the endpoints
// CrossPromo's RestAPI calls, answering in its envelope (status, code, message, data) over the
// plain in-memory campaigns, tasks and reminders the host or a test gives it. Every endpoint checks
// the API token; the banner images are blank PNGs of the size in their path ("images/800x400.png").
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public sealed class CrossPromoServer : IDisposable
{
    /// <summary>A campaign shows its banner in the source game and promotes the destination game;
    /// a click on a launchable banner launches the destination game.</summary>
    public class Campaign
    {
        public int campaign_id;
        public string campaign_name;
        public int source_game_id;
        public int destination_game_id;
        public bool launchable = true;
        public string banner_url, target = "_blank", game_url, mobile_url, mobile_bundle, source_game_url, source_mobile_url, source_mobile_bundle;
    }

    /// <summary>A player's task: achieved (status 1) in the promoted game by its key, confirmed
    /// (reward_received 1) in the game it is kept for (game_id).</summary>
    public class Task
    {
        public string player_id;
        public int game_id;
        public int campaign_id;
        public string task_key;
        public int status;
        public int reward_received;
        public string date;
        public string banner_url;
    }

    public class Remind
    {
        public string player_id;
        public int game_id;
        public string name;
        public string end_date;
    }

    readonly HttpListener m_listener = new HttpListener();
    readonly string m_token;

    public readonly List<Campaign> Campaigns = new List<Campaign>();
    public readonly List<Task> Tasks = new List<Task>();
    public readonly List<Remind> Reminders = new List<Remind>();
    /// <summary>The forms posted to "promotion" (players recorded) and "campaign-info/create" (clicked
    /// campaigns stored for their destination game), as sent.</summary>
    public readonly List<Dictionary<string, string>> Records = new List<Dictionary<string, string>>();
    public readonly List<Dictionary<string, string>> StoredCampaigns = new List<Dictionary<string, string>>();

    public CrossPromoServer(string token)
    {
        m_token = token;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        m_listener.Prefixes.Add(Url);
        m_listener.Start();
        System.Threading.Tasks.Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await m_listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception e) { Send(context, 500, null, e.Message); }
            }
        });
    }

    /// <summary>The API URL, ending with "/".</summary>
    public string Url { get; }

    public string Image(int width, int height) => Url + "images/" + width + "x" + height + ".png";

    public void Dispose() => m_listener.Close();

    void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var path = request.Url.AbsolutePath.Trim('/');
        if (path.StartsWith("images/"))
        {
            var size = path.Substring(7).Replace(".png", "").Split('x');
            var png = Png(int.Parse(size[0]), int.Parse(size[1]));
            context.Response.ContentType = "image/png";
            context.Response.OutputStream.Write(png, 0, png.Length);
            context.Response.Close();
            return;
        }
        if (request.QueryString["token"] != m_token)
        {
            Send(context, 401, null, "Invalid token");
            return;
        }
        var body = new StreamReader(request.InputStream).ReadToEnd();
        Console.WriteLine("(cross-promo server: " + request.HttpMethod + " " + path + " " + body + ")");
        var posted = System.Web.HttpUtility.ParseQueryString(body);
        var form = posted.AllKeys.ToDictionary(k => k, k => posted[k]);
        var player = request.QueryString["playerId"] ?? posted["player_id"];
        var game = request.QueryString["gameId"] ?? posted["login_game_id"];
        Task task;
        switch (path)
        {
            case "campaign-info":
                var stored = StoredCampaigns.LastOrDefault(c => c["player_id"] == player && c["game_id"] == game);
                if (stored == null)
                {
                    Send(context, 404, null, "No campaign info");
                    return;
                }
                var info = JObject.FromObject(stored);
                info["campaign_name"] = Campaigns.FirstOrDefault(c => c.campaign_id.ToString() == stored["campaign_id"])?.campaign_name;
                Send(context, 200, info);
                return;
            case "campaign-info/create":
                StoredCampaigns.Add(form);
                Send(context, 200, form);
                return;
            case "promotion":
                Records.Add(form);
                Send(context, 200, new
                {
                    tasks = Tasks.Where(t => t.player_id == player && t.game_id.ToString() == game),
                    remind = Reminders.Where(r => r.player_id == player && r.game_id.ToString() == game)
                });
                return;
            case "banner":
                var campaign = Campaigns.FirstOrDefault(c => c.source_game_id.ToString() == game);
                if (campaign == null)
                {
                    Send(context, 404, null, "No campaign");
                    return;
                }
                var banner = JObject.FromObject(campaign);
                banner["token"] = Guid.NewGuid().ToString("N");
                Send(context, 200, banner, "OK", campaign.launchable ? 1 : 0);
                return;
            case "task/confirm":
                task = Tasks.FirstOrDefault(t => t.player_id == player && t.game_id.ToString() == game && t.task_key == form["key"] && t.status == 1);
                if (task != null)
                    task.reward_received = 1;
                Send(context, task == null ? 404 : 200, task == null ? null : "Task confirmed");
                return;
            case "task/achieve":
                task = Tasks.FirstOrDefault(t => t.player_id == player && t.task_key == form["key"]);
                if (task != null)
                {
                    task.status = 1;
                    task.date = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                }
                Send(context, task == null ? 404 : 200, task);
                return;
            default:
                Send(context, 404, null, "Unknown endpoint");
                return;
        }
    }

    static void Send(HttpListenerContext context, int status, object data, string message = "OK", int code = 0)
    {
        var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { status, code, message, data }));
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    /// <summary>A blank (black, 8-bit grey) PNG.</summary>
    static byte[] Png(int width, int height)
    {
        var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            zlib.Write(new byte[(width + 1) * height], 0, (width + 1) * height);
        var header = BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 0, 0, 0, 0 }).ToArray();
        return new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }
            .Concat(Chunk("IHDR", header)).Concat(Chunk("IDAT", pixels.ToArray())).Concat(Chunk("IEND", new byte[0])).ToArray();
    }

    static IEnumerable<byte> Chunk(string type, byte[] data)
    {
        var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        uint crc = 0xFFFFFFFF;
        foreach (var b in body)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        return BigEndian(data.Length).Concat(body).Concat(BigEndian((int)~crc));
    }

    static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
}
