/*
 * Gives each test its own launcher environment and drives the launcher frame by frame until a
 * condition holds. A temporary HOME and console capture are set up once per process. Each instance
 * gets a fresh persistent data path, a free loopback port and, when online, a server on that port,
 * all published through environment variables. Load clears the assembly's static fields and
 * reloads the main menu, so each call behaves like a new process. Run and Wait pump frames, and
 * the other helpers prepare installed games, files, accounts and HTTP calls. All of this state is
 * static or process-wide, so test parallelization is turned off.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Le launcher tel que le démarrage le joint : scènes de l'exemple, serveur stand-in sur un port libre,
// nouveaux persistentDataPath et HOME, frames jouées jusqu'au résultat
public sealed class Launcher : IDisposable
{
    /// <summary>
    /// Created once per process and shared by every instance; the constructor deletes only its
    /// top-level files, so subdirectories survive between tests.
    /// </summary>
    private static readonly string home = Directory.CreateTempSubdirectory("home").FullName;
    private static readonly StringWriter output = new();
    private static readonly string serverData = Path.Combine(AppContext.BaseDirectory, "Data");
    /// <summary>
    /// A new directory per instance, so installed games never leak from one test to the next.
    /// </summary>
    public readonly string DataPath = Directory.CreateTempSubdirectory("darklauncher").FullName;
    public readonly string WebHost;
    private readonly StubServer server;

    static Launcher()
    {
        // The static constructor runs once, before the first instance, so HOME and the console
        // redirect hold for the whole run.
        Environment.SetEnvironmentVariable("HOME", home);
        Console.SetOut(TextWriter.Synchronized(output));
        Program.Register();
    }

    public Launcher(bool online = true, string launcherVersion = "Alpha 1.0", bool debugBuild = false)
    {
        Player.Reset();
        foreach (var file in Directory.GetFiles(home)) File.Delete(file);
        // Log and this clear both lock the StringWriter, so earlier tests' output never reaches
        // this test's failure messages.
        lock (output) output.GetStringBuilder().Clear();
        // Binding port 0 makes the OS pick a free port; the listener is stopped right away so the
        // server can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        WebHost = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        Environment.SetEnvironmentVariable("UNITY_WEB_HOST", WebHost);
        // Null removes the variable, so a non-debug run leaves it unset rather than set to "0".
        Environment.SetEnvironmentVariable("UNITY_DEBUG_BUILD", debugBuild ? "1" : null);
        // Offline, server stays null; Dispose tolerates that through the null-conditional call.
        if (!online) return;
        server = new StubServer(new Uri(WebHost).Port, launcherVersion, serverData);
        server.Start();
    }

    public static string Log
    {
        get { lock (output) return output.ToString(); }
    }

    public static string Shown => Player.Show();

    // Démarre (ou redémarre, comme un nouveau processus) et attend la fin du chargement
    public Launcher Load()
    {
        Player.Reset();
        ResetStatics();
        SceneManager.LoadScene("MainMenu");
        // Loading counts as finished once the loading screen exists and its Image has been
        // disabled.
        Run(() => LoadingScreen.Instance && !LoadingScreen.Instance.GetComponent<Image>().enabled);
        return this;
    }

    private static void ResetStatics()
    {
        // Open generic types are skipped because their static fields cannot be read or set.
        // Writable fields go back to their defaults: zero through Activator for value types, null
        // for references. Readonly fields are only emptied when they hold an IList, and any other
        // readonly value is kept.
        foreach (var type in typeof(GameManager).Assembly.GetTypes())
        foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            if (field.IsLiteral || type.ContainsGenericParameters) continue;
            else if (!field.IsInitOnly) field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            else if (field.GetValue(null) is IList list) list.Clear();
    }

    public static void Run(Func<bool> done, double seconds = 15)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!done() && DateTime.UtcNow < until) Player.Frame();
        // done is checked once more after the loop, so a condition met on the final frame still
        // passes; on timeout the assertion includes the captured log.
        Assert.True(done(), "Résultat pas atteint. Journal :\n" + Log);
    }

    public static void Wait(double seconds)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < until) Player.Frame();
    }

    public static string Do(string command) => Player.Command(command);

    public static GameLink Tile(string name) => GameManager.Instance.FindGameLink(GameManager.Instance.FindGameData(name));

    // Un clic de joueur : seulement sur un bouton visible et interactable
    public static void Click(Button button)
    {
        // Asserts rather than skipping, so a test fails when a hidden or disabled button would
        // block a real player.
        Assert.True(button.gameObject.activeInHierarchy && button.interactable, button.name + " n'est pas cliquable");
        button.onClick.Invoke();
    }

    /// <summary>
    /// For example, PathOf("A", "A 1.0") gives DataPath/A/A 1.0.
    /// </summary>
    public string PathOf(params string[] parts) => Path.Combine(DataPath, Path.Combine(parts));

    // Un jeu déjà installé : l'archive du serveur extraite à sa place
    public void Install(string name, string version) =>
        ZipFile.ExtractToDirectory(Path.Combine(serverData, name, $"{name} {version}.zip"), PathOf(name, $"{name} {version}"));

    public void CopyFromServer(params string[] files)
    {
        foreach (var file in files)
        {
            // Parent folders are created first because File.Copy does not create them.
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(file)));
            File.Copy(Path.Combine(serverData, file), PathOf(file));
        }
    }

    public string Api(HttpMethod method, string path, string json = null)
    {
        using var client = new HttpClient();
        var request = new HttpRequestMessage(method, WebHost + path);
        if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        // Sends synchronously and returns the body whatever the status code, because Send does not
        // throw on error statuses.
        return client.Send(request).Content.ReadAsStringAsync().Result;
    }

    // Un compte sur le serveur, et son code gardé comme après une connexion
    public void SignIn(string username, string password)
    {
        var hashCode = AccountManager.GenerateHashCode(username, password);
        Api(HttpMethod.Post, "/api/Accounts/create", $"{{\"username\":\"{username}\",\"password\":\"{password}\",\"hashCode\":\"{hashCode}\"}}");
        // Saving the same hash code locally lets the launcher find an account that already exists
        // on the server.
        AccountManager.SaveHashCode(hashCode);
    }

    public void Dispose()
    {
        Player.Reset();
        server?.Stop();
    }
}
