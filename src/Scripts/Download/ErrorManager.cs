/*
 * Drives the error screen: Start fills the title and debug text from ErrorData, and for some
 * network errors disables the update button. A self-repeating ping coroutine then enables that
 * button only while the server answers. Pressing update starts a coroutine that downloads a file
 * into persistent data while feeding a progress row and the dropdown. It then saves the file, runs
 * the completion callback and unzips zip files. The launcher completion runs the downloaded file
 * elevated with the install folder and then quits; the downloading flag blocks overlapping
 * downloads until the coroutine ends.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class ErrorManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; a later instance overwrites it.
    /// </summary>
    public static ErrorManager Instance;
    
    [Header("References")]
    public TMP_Text titleErrorText;
    public TMP_Text debugErrorText;
    public ButtonAnim updateButton;
    /// <summary>
    /// Hashed once so animator parameters are set by id instead of by string on each call.
    /// </summary>
    static readonly int IsOpen = Animator.StringToHash("isOpen");
    static readonly int Downloading = Animator.StringToHash("isDownloading");
    
    [Space(10)]
    public float downloadProgressUpdateRate;
    public GameObject downloadDataPrefab;
    public Transform downloadDataContainer;
    public Button downloadButton;
    public Slider downloadSumSlider;
    public float lerpSpeed;
    /// <summary>
    /// Value the summary slider eases toward in Update; reset to 0 when a download starts.
    /// </summary>
    [HideInInspector] public float targetValue;
    public Animator downloadDropdownAnim;
    bool isDownloadDropdownOpen;
    /// <summary>
    /// True from UpdateLauncher until the download coroutine finishes, whether it succeeded or
    /// failed, so repeated clicks are ignored.
    /// </summary>
    bool downloading;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        debugErrorText.text = String.Join("\n", ErrorData.Instance.errorMessages);
        // Appends the raw error, quoted and in italics, before any explanation the switch adds.
        titleErrorText.text += "\"<i>" + ErrorData.Instance.networkError + "</i>\"";
        
        // Only exact matches of these strings add an explanation. The two server-unreachable cases
        // also disable updating, while any other error leaves the button unchanged until the ping
        // decides.
        switch (ErrorData.Instance.networkError)
        {
            case "Cannot connect to destination host":
                titleErrorText.text += "\nLe serveur est soit inaccessible, soit éteint.\nVérifiez votre connexion internet.";
                updateButton.SetInteraction(false);
                break;
            case "HTTP/1.1 503 Service Unavailable":
                titleErrorText.text += "\nLe serveur est soit inaccessible, soit éteint.";
                updateButton.SetInteraction(false);
                break;
            case "HTTP/1.1 403 Forbidden":
                titleErrorText.text += "\nVous essayez d'accéder à un fichier soit inaccessible, soit inexistant.";
                break;
        }
        
        // The ping loop runs for the lifetime of this object and controls the update button's
        // interactable state from here on.
        StartCoroutine(PingServer());
        LoadingScreen.Instance.Hide();
    }
    
    void Update()
    {
        // Moves a fraction lerpSpeed * deltaTime of the remaining gap each frame. For example,
        // lerpSpeed 5 at 60 fps closes about 8% per frame, which gives an easing curve rather than
        // jumps.
        downloadSumSlider.value = Mathf.Lerp(downloadSumSlider.value, targetValue, lerpSpeed * Time.deltaTime);
    }
    
    IEnumerator PingServer()
    {
        using (UnityWebRequest request = UnityWebRequest.Get("https://launcher-server.example/api/DarkLauncher/ping"))
        {
            // Timeout in seconds; an unreachable server counts as a connection error after 3 s.
            request.timeout = 3;
            
            Debug.Log("Pinging server...");
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError || request.result == UnityWebRequest.Result.DataProcessingError)
            {
                Debug.Log("Ping failed: " + request.error);
                updateButton.SetInteraction(false);
                // On failure the next ping starts without waiting, so retries are paced by the 3 s
                // timeout.
                StartCoroutine(PingServer());
            }
            else
            {
                Debug.Log("Ping successful!");
                updateButton.SetInteraction(true);
                // Waits before the next ping; each ping starts a new coroutine, and this one ends
                // once it has done so.
                yield return new WaitForSeconds(3);
                StartCoroutine(PingServer());
            }
        }
    }

    public void UpdateLauncher()
    {
        if (downloading)
        {
            return;
        }
        
        downloading = true;
        // Null game data means this download is tied to no game; the callback receives the saved
        // file path.
        DownloadLauncherUpdate("darklauncher", "Update DarkLauncher.exe", null, OnUpdateLauncherDownloadComplete);
    }
    
    public void RestartLauncher()
    {
        SceneManager.LoadScene("MainMenu");
    }

    static void OnUpdateLauncherDownloadComplete(string filePath)
    {

        // MainModule can be null, in which case the directory is null and nothing is launched.
        var currentDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName);
        bool result = false;
        
        if (currentDir != null)
        {
            // The parent of the executable's folder is the install folder handed to the downloaded
            // file.
            var darkLauncherDir = Directory.GetParent(currentDir);
            if (darkLauncherDir != null)
            {
                string launcherPath = darkLauncherDir.FullName;
                Debug.Log("Le chemin du dossier parent de l'exécutable est : " + launcherPath);
                
                // Quotes the path so that a path with spaces stays a single argument.
                result = Utilities.StartProcessAsAdmin(filePath, "\"" + launcherPath + "\"");
            }
        }
        
        // Quits only after the process started; if it failed, the launcher stays open on this
        // screen.
        if (result)
            Utilities.Quit();
    }
    
    public void SwitchDownloadDropdown()
    {
        isDownloadDropdownOpen = !isDownloadDropdownOpen;
        downloadDropdownAnim.SetBool(IsOpen, isDownloadDropdownOpen);
    }
    
    void SetDownloadDropdown(bool value)
    {
        isDownloadDropdownOpen = value;
        downloadDropdownAnim.SetBool(IsOpen, isDownloadDropdownOpen);
    }
    
    void DownloadLauncherUpdate(string subdir, string fileName, GameData gameData, Action<string> onCompleted = null)
    {
        StartCoroutine(IDownloadLauncherUpdate(subdir, fileName, gameData, onCompleted));
    }
    
    IEnumerator IDownloadLauncherUpdate(string subdir, string fileName, GameData gameData, Action<string> onCompleted = null)
    {
        // Each download gets one row in the dropdown; here the row is destroyed only for zip
        // files.
        var obj = Instantiate(downloadDataPrefab, downloadDataContainer);
        var downloadDataLink = obj.GetComponent<DownloadDataLink>();
        
        var downloadData = new DownloadData
        {
            downloadGameData = gameData,
            downloadDataLink = downloadDataLink
        };
        downloadData.Setup();

        Debug.Log("Added");

        // Enables the dropdown button and opens the dropdown in downloading state. All of this is
        // reset after the using block, whatever the result.
        downloadButton.interactable = true;
        SetDownloadDropdown(true);
        downloadDropdownAnim.SetBool(Downloading, true);
        downloadSumSlider.value = 0;
        targetValue = 0;
        
        // subdir is appended directly, so the base URL must end with a path separator.
        var url = GameManager.BaseDownloadUrl + subdir + "/" + fileName;
        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            var operation = webRequest.SendWebRequest();
            
            long totalSize = 0;
            
            // Polls the request instead of yielding on it, so the row can be updated while bytes
            // arrive.
            while (!operation.isDone)
            {
                // Content-Length is read once, after the first bytes arrive, and then kept; if it
                // is missing or cannot be parsed, progress stays 0.
                if (webRequest.downloadedBytes > 0 && totalSize == 0 && 
                    long.TryParse(webRequest.GetResponseHeader("Content-Length"), out long parsedSize))
                {
                    totalSize = parsedSize;
                }
                
                var downloadedBytes = (long)webRequest.downloadedBytes;
                // Progress is a percentage; for example, 512 of 2048 bytes gives 25.
                var progress = totalSize > 0 ? ((float)downloadedBytes / totalSize * 100f) : 0f;
                downloadData.SetProgress(progress);

                if (downloadProgressUpdateRate == 0)
                    yield return null;
                else
                    yield return new WaitForSeconds(downloadProgressUpdateRate);
            }
            
            // Any non-success result is reported through Utilities.Error with the request details,
            // and nothing is saved.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Erreur lors du téléchargement: " + webRequest.error);
                Debug.LogError("subdir -> " + subdir);
                Debug.LogError("fileName -> " + fileName);
                Debug.LogError("onCompleted -> " + (onCompleted != null ? onCompleted.Method.Name : "null"));
                Utilities.Error(webRequest.error,
                    new[]
                    {
                        "<b>IDownloadData()</b>",
                        $"<u>url:</u> `{url}`",
                        $"<u>error:</u> {webRequest.error}",
                        $"<u>subdir:</u> {subdir}",
                        $"<u>fileName:</u> {fileName}",
                        $"<u>onCompleted:</u> {(onCompleted != null ? onCompleted.Method.Name : "null")}"
                    });
            }
            else
            {
                // Waits one frame before writing the file.
                yield return null;
                SaveToFile(webRequest.downloadHandler.data, subdir, fileName);
                // The callback runs before any unzip and receives the path of the saved file.
                onCompleted?.Invoke(Path.Combine(Application.persistentDataPath, subdir, fileName));

                if (Path.GetExtension(fileName).ToLower() == ".zip")
                {
                    yield return null;
                    // Extracts next to the archive into a folder named after it, then deletes the
                    // archive.
                    UnzipFile(Path.Combine(Application.persistentDataPath, subdir, fileName));
                    Destroy(downloadDataLink.gameObject);
                }
            }
        }

        downloadButton.interactable = false;
        SetDownloadDropdown(false);
        downloadDropdownAnim.SetBool(Downloading, false);
        downloading = false;
    }
    
    static void SaveToFile(byte[] data, string subdir, string fileName)
    {
        // Files land in persistentDataPath/subdir/fileName, overwriting any existing file of that
        // name.
        string savePath = Path.Combine(Application.persistentDataPath, subdir);
        if (!Directory.Exists(savePath))
        {
            Directory.CreateDirectory(savePath);
        }
        
        string filePath = Path.Combine(savePath, fileName);
        File.WriteAllBytes(filePath, data);
    }
    
    static void UnzipFile(string zipPath)
    {
        if (File.Exists(zipPath))
        {
            var currentDir = Path.GetDirectoryName(zipPath);
            // For example, .../Foo/Foo v1.zip extracts into .../Foo/Foo v1.
            var extractDir = Path.GetFileNameWithoutExtension(zipPath);

            if (currentDir != null)
            {
                var fileDir = Path.Combine(currentDir, extractDir);
            
                Directory.CreateDirectory(fileDir);
                ZipFile.ExtractToDirectory(zipPath, fileDir);
            }
            // The archive is deleted even when currentDir was null and nothing was extracted.
            File.Delete(zipPath);
        }
        else
        {
            Debug.LogError("Le fichier zip n'existe pas : " + zipPath);
        }
    }
}
