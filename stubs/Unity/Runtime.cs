// Stand-in de Unity (UnityEngine) : Debug, Application, Time, Input, Screen, GUILayout,
// et le lecteur (Player) qui fait tourner les frames et lit les commandes de la console
// à la place de l'écran, de la souris et du clavier.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        private static readonly object sync = new();

        // Réglage : UNITY_DEBUG_BUILD=1 pour un « Development Build »
        public static bool isDebugBuild => Environment.GetEnvironmentVariable("UNITY_DEBUG_BUILD") == "1";

        /// <summary>
        /// These three pass an empty stack trace to logMessageReceived, while Unity passes the
        /// caller's stack trace for these log types by default.
        /// </summary>
        public static void Log(object message) => Write(message?.ToString(), "", LogType.Log);
        public static void LogWarning(object message) => Write(message?.ToString(), "", LogType.Warning);
        public static void LogError(object message) => Write(message?.ToString(), "", LogType.Error);
        public static void LogException(Exception exception) => Write($"{exception.GetType().Name}: {exception.Message}", exception.StackTrace, LogType.Exception);

        private static void Write(string message, string stackTrace, LogType type)
        {
            lock (sync)
            {
                Console.WriteLine(type == LogType.Log ? message : type == LogType.Exception ? $"[{type}] {message}\n{stackTrace}" : $"[{type}] {message}");
                // The event fires synchronously on whichever thread logged, unlike Unity, which
                // raises logMessageReceived only on the main thread.
                Application.Raise(message, stackTrace ?? "", type);
            }
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        /// <summary>
        /// Setting this only stores the value, whereas in Unity it changes the window mode.
        /// </summary>
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void Raise(string message, string stackTrace, LogType type) => logMessageReceived?.Invoke(message, stackTrace, type);

        // Réglage : UNITY_PERSISTENT_DATA_PATH, sinon le dossier de l'utilisateur comme Unity sous Linux
        public static string persistentDataPath => Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") is { Length: > 0 } path
            ? path
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "ZendeRen", "DarkLauncher");

        // Posée par le démarrage, comme les Player Settings
        public static string version { get; set; } = "";

        public static void Quit()
        {
            foreach (var behaviour in Lifecycle.Running()) Lifecycle.Call(behaviour, "OnApplicationQuit");
            Player.quitting = true;
        }

        // Pas de bureau ici : l'URL est écrite dans le journal
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static float startedAt, lastFrame;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        internal static void Tick()
        {
            var now = (float)clock.Elapsed.TotalSeconds - startedAt;
            deltaTime = Math.Min(now - lastFrame, 1f / 3f);
            lastFrame = time = now;
        }

        internal static void Reset()
        {
            startedAt = (float)clock.Elapsed.TotalSeconds;
            time = lastFrame = deltaTime = 0;
        }
    }

    /// <summary>
    /// Only these three keys exist, so "key" with any other name fails in Enum.Parse, unlike
    /// Unity's KeyCode, which lists every key.
    /// </summary>
    public enum KeyCode { None, Escape, F1 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new();
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    }

    public static class GUILayout
    {
        internal static readonly List<string> labels = new();
        /// <summary>
        /// Label only records the text for Show's "[OnGUI]" lines. Nothing is laid out or drawn,
        /// unlike Unity.
        /// </summary>
        public static void Label(string text) => labels.Add(text);
    }

    // Stand-in : le lecteur Unity, avec une console à la place de l'écran et des périphériques
    public static class Player
    {
        public static bool quitting { get; internal set; }
        private static readonly ConcurrentQueue<string> commands = new();
        private static readonly Stopwatch pacing = Stopwatch.StartNew();
        private static List<string> lastLabels = new();
        private static float waitUntil;

        // Fait tourner les frames (environ 60 par seconde) jusqu'à Application.Quit, en appliquant les commandes lues
        public static void Run(TextReader input)
        {
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) commands.Enqueue(line);
            }) { IsBackground = true }.Start();
            while (!quitting)
            {
                while (Time.time >= waitUntil && commands.TryDequeue(out var line))
                {
                    var output = Command(line);
                    if (output.Length > 0) Console.WriteLine(output);
                }
                Frame();
            }
        }

        public static void Frame()
        {
            var sleep = 16 - (int)pacing.ElapsedMilliseconds;
            if (sleep > 0) Thread.Sleep(sleep);
            pacing.Restart();
            Time.Tick();
            SceneManager.LoadPending();

            List<MonoBehaviour> toStart;
            while ((toStart = Lifecycle.Running().Where(b => !b.started).ToList()).Count > 0)
                foreach (var behaviour in toStart)
                {
                    behaviour.started = true;
                    if (Lifecycle.Call(behaviour, "Start") is System.Collections.IEnumerator routine) behaviour.StartCoroutine(routine);
                }

            foreach (var behaviour in Lifecycle.Running())
                if (behaviour) Lifecycle.Call(behaviour, "Update");
            StepCoroutines(false);
            Animator.RunEvents();

            GUILayout.labels.Clear();
            foreach (var behaviour in Lifecycle.Running())
                if (behaviour) Lifecycle.Call(behaviour, "OnGUI");
            lastLabels = GUILayout.labels.ToList();

            StepCoroutines(true);
            foreach (var obj in Lifecycle.toDestroy.ToList()) Lifecycle.DestroyNow(obj);
            Lifecycle.toDestroy.Clear();
            Lifecycle.coroutines.RemoveAll(coroutine => !coroutine.Alive);
            Input.pressed.Clear();
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (var coroutine in Lifecycle.coroutines.ToList())
                if (coroutine.Alive && coroutine.Ready(endOfFrame)) coroutine.Step();
        }

        // Pour les tests : oublie tout, comme un nouveau processus
        public static void Reset()
        {
            foreach (var behaviour in Lifecycle.created) Lifecycle.Call(behaviour, "OnApplicationQuit");
            foreach (var root in Lifecycle.objects.Where(go => !go.transform.parent).ToList()) Lifecycle.DestroyNow(root);
            Lifecycle.created.Clear();
            Lifecycle.coroutines.Clear();
            Lifecycle.toDestroy.Clear();
            Animator.pending.Clear();
            SceneManager.pending = null;
            quitting = false;
            waitUntil = 0;
            Time.Reset();
        }

        // Une commande de la console : click, type, set, key, enter, exit, show, wait, quit
        public static string Command(string line)
        {
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            var argument = words.Length > 1 ? words[1] : "";
            try
            {
                switch (words[0])
                {
                    case "show": return Show();
                    case "quit": Application.Quit(); return "";
                    case "wait": waitUntil = Time.time + float.Parse(argument, System.Globalization.CultureInfo.InvariantCulture); return "";
                    case "key": Input.pressed.Add(Enum.Parse<KeyCode>(argument)); return "";
                    case "click":
                        var button = Find<Button>(argument);
                        if (!button.interactable) return $"{argument} : non interactable";
                        button.onClick.Invoke();
                        return "";
                    case "enter":
                    case "exit":
                        foreach (var component in Find<Component>(argument).gameObject.components)
                            if (words[0] == "enter") (component as IPointerEnterHandler)?.OnPointerEnter(new PointerEventData());
                            else (component as IPointerExitHandler)?.OnPointerExit(new PointerEventData());
                        return "";
                }
                var parts = argument.Split(' ', 2);
                var value = parts.Length > 1 ? parts[1] : "";
                switch (words[0])
                {
                    case "type": Find<TMP_InputField>(parts[0]).text = value; return "";
                    case "set":
                        var target = Find<Component>(parts[0]).gameObject;
                        if (target.GetComponent<Slider>() is { } slider) slider.value = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                        else if (target.GetComponent<Toggle>() is { } toggle) toggle.isOn = bool.Parse(value);
                        else target.GetComponent<TMP_Dropdown>().value = int.Parse(value);
                        return "";
                }
                return "Commandes : click <objet> [n], type <objet> <texte>, set <objet> <valeur>, key <touche>, enter <objet>, exit <objet>, show, wait <secondes>, quit";
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return "";
            }
        }

        // Un objet actif par son nom ou la fin de son chemin ; « nom 2 » prend le deuxième
        private static T Find<T>(string name)
        {
            var index = 1;
            var space = name.LastIndexOf(' ');
            if (space > 0 && int.TryParse(name[(space + 1)..], out var n)) (index, name) = (n, name[..space]);
            var found = Lifecycle.objects.Where(go => go.activeInHierarchy && (go.name == name || go.Path().EndsWith("/" + name)))
                .Select(go => go.GetComponent<T>()).Where(component => component != null).ToList();
            if (found.Count < index) throw new ArgumentException($"Aucun objet actif « {name} » ({typeof(T).Name})");
            return found[index - 1];
        }

        // Ce que montrerait l'écran : chaque objet actif avec son texte, sa valeur, son image et son état
        public static string Show()
        {
            var screen = new StringBuilder();
            foreach (var go in Lifecycle.objects.Where(go => go.activeInHierarchy))
            {
                var parts = go.components.Select(Describe).Where(part => part != null).ToList();
                if (parts.Count > 0) screen.AppendLine($"{go.Path()} {string.Join(" ", parts)}");
            }
            foreach (var label in lastLabels) screen.AppendLine("[OnGUI] " + label);
            return screen.ToString().TrimEnd();
        }

        private static string Describe(Component component) => component switch
        {
            TMP_Text text => $"text=\"{text.text}\"" + (text.enableVertexGradient ? " gradient" : "") + $" fontSize={text.fontSize:0.##}",
            TMP_InputField input => $"input=\"{input.text}\"",
            TMP_Dropdown dropdown => $"value={dropdown.value}",
            Slider slider => $"value={slider.value:0.##}",
            Toggle toggle => $"isOn={toggle.isOn}",
            Button button => button.interactable ? "button" : "button(non interactable)",
            Image image => image.sprite ? $"sprite={image.sprite.name}" + (image.enabled ? "" : " (masquée)") + $" size={image.rectTransform.sizeDelta}" : image.enabled ? null : "(masquée)",
            Animator animator => animator.State(),
            CanvasGroup group => $"alpha={group.alpha:0.##}",
            ScrollRect scroll => $"content.y={scroll.content.anchoredPosition.y:0.##}",
            GridLayoutGroup grid => $"cellSize={grid.cellSize}",
            CanvasScaler scaler => $"referenceResolution={scaler.referenceResolution}",
            _ => null
        };
    }
}
