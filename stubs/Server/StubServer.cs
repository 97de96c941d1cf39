// Stand-in des serveurs du launcher (API des comptes et des amis, serveur de fichiers, statut du launcher)
// et du webhook Discord, sur 127.0.0.1. Comptes et amis gardés en mémoire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

public class StubServer
{
    private readonly HttpListener listener = new();
    private readonly string launcherVersion;
    private readonly string dataFolder;
    private readonly Dictionary<string, (string password, string hashCode)> accounts = new();
    private readonly Dictionary<string, List<string>> friends = new();

    public StubServer(int port, string launcherVersion, string dataFolder)
    {
        this.launcherVersion = launcherVersion;
        this.dataFolder = dataFolder;
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
    }

    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        var server = new StubServer(port, args.Length > 1 ? args[1] : "Alpha 1.0", Path.Combine(AppContext.BaseDirectory, "Data"));
        server.Start();
        Console.WriteLine($"Serveur sur http://127.0.0.1:{port}/ (Ctrl+C pour arrêter)");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var context = listener.GetContext();
                    new Thread(() =>
                    {
                        try { Answer(context); }
                        catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or IOException) { }
                    }) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or InvalidOperationException)
            {
                // Arrêté
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop() => listener.Close();

    private void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var path = Uri.UnescapeDataString(request.Url!.AbsolutePath).Trim('/').Split('/');
        var body = new StreamReader(request.InputStream).ReadToEnd();
        int status;
        try
        {
            lock (accounts) status = Route(request.HttpMethod, path, body, context.Response);
        }
        catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException or ArgumentException)
        {
            status = 400;
        }
        Console.WriteLine($"[serveur] {request.HttpMethod} {string.Join('/', path)} -> {status}");
        if (path[0] == "api" && path[1] == "webhooks") Console.WriteLine("[serveur] webhook reçu : " + body);
        if (status != 200) context.Response.StatusCode = status;
        context.Response.Close();
    }

    private int Route(string method, string[] path, string body, HttpListenerResponse response)
    {
        JsonElement json = body.Length > 0 ? JsonDocument.Parse(body).RootElement : default;
        switch (method, path)
        {
            case ("GET", ["api", "DarkLauncher", "ping"]):
                return 200;
            case ("POST", ["api", "Accounts", "create"]):
                var username = json.GetProperty("username").GetString();
                var created = !accounts.ContainsKey(username);
                if (created) accounts[username] = (json.GetProperty("password").GetString(), json.GetProperty("hashCode").GetString());
                return Json(response, new { status = created });
            case ("GET", ["api", "Accounts", "get", var hashCode]):
                var account = accounts.FirstOrDefault(pair => pair.Value.hashCode == hashCode);
                return account.Key == null
                    ? Json(response, new { data = (object)null })
                    : Json(response, new { data = new { username = account.Key, hash_code = hashCode } });
            case ("GET", ["api", "Friends", "get", var owner]):
                return Json(response, new { data = friends.GetValueOrDefault(owner) ?? new List<string>() });
            case ("POST", ["api", "Friends", "add"]):
            case ("DELETE", ["api", "Friends", "remove"]):
                var user = json.GetProperty("username").GetString();
                var friend = json.GetProperty("friendUsername").GetString();
                var signedIn = accounts.TryGetValue(user, out var known) && known.hashCode == json.GetProperty("hashid").GetString();
                var list = friends.TryGetValue(user, out var existing) ? existing : friends[user] = new List<string>();
                bool done;
                if (method == "POST")
                {
                    done = signedIn && accounts.ContainsKey(friend) && !list.Contains(friend);
                    if (done) list.Add(friend);
                }
                else done = signedIn && list.Remove(friend);
                return Json(response, new { status = done });
            case ("GET", ["Data", var subdir, var file]):
                var filePath = Path.Combine(dataFolder, subdir, file);
                if (!File.Exists(filePath)) return 404;
                Send(response, File.ReadAllBytes(filePath));
                return 200;
            case ("GET", ["api", "Launcher", "status", var version]):
                return Json(response, new { success = version == launcherVersion });
            case ("POST", ["api", "webhooks", _, _]):
                return 204;
        }
        return 404;
    }

    private static int Json(HttpListenerResponse response, object value)
    {
        response.ContentType = "application/json";
        Send(response, Encoding.UTF8.GetBytes(JsonSerializer.Serialize(value)));
        return 200;
    }

    // Envoie par morceaux, à la vitesse d'une vraie connexion : le launcher voit le téléchargement avancer
    private static void Send(HttpListenerResponse response, byte[] data)
    {
        response.ContentLength64 = data.Length;
        for (var offset = 0; offset < data.Length; offset += 4096)
        {
            response.OutputStream.Write(data, offset, Math.Min(4096, data.Length - offset));
            if (offset + 4096 < data.Length) Thread.Sleep(10);
        }
    }
}
