/*
 * Fetches files from GameManager.BaseDownloadUrl into Application.persistentDataPath/<subdir>,
 * extracting .zip archives into a sibling folder. It also answers questions about installed games
 * from the folder names there. DownloadInstantData is a short untracked fetch, while DownloadGame
 * adds a DownloadData and its UI row to the shared static list. While polling, DownloadGame feeds
 * progress and speed samples to the row, the summary slider and the speed graph, then saves,
 * extracts and leaves the list. Both run as coroutines on GameManager.Instance and refresh its
 * view at the end; IsDownloaded and DeleteGame read and prune folders under persistentDataPath.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public static class Download
{
    /// <summary>
    /// Lists the games currently downloading. Its count decides when the summary slider resets,
    /// when the dropdown hides and which row skips its fade; GetDownloadSum averages over it.
    /// </summary>
    private static readonly List<DownloadData> downloadDatas = new();
    private static readonly int Downloading = Animator.StringToHash("isDownloading");

    /// <summary>
    /// Shape of the launcher status reply; JsonUtility fills success from a matching "success" key.
    /// </summary>
    [System.Serializable]
    public class ServerResponse
    {
        public bool success;
    }
    
    /// <summary>
    /// Fetches a small file without a progress row; onCompleted gets a file path for .zip, .png and
    /// .exe, and the file's text otherwise.
    /// </summary>
    public static void DownloadInstantData(string subdir, string fileName, System.Action<string> onCompleted = null)
    {
        GameManager.Instance.StartCoroutine(IDownloadInstantData(subdir, fileName, onCompleted));
    }
    
    private static IEnumerator IDownloadInstantData(string subdir, string fileName, System.Action<string> onCompleted)
    {
        // BaseDownloadUrl is concatenated directly, so it must already end with the separator that
        // precedes subdir.
        var url = $"{GameManager.BaseDownloadUrl}{subdir}/{fileName}";
        using (var webRequest = UnityWebRequest.Get(url))
        {
            // Three-second limit on the whole request.
            webRequest.timeout = 3;
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            var operation = webRequest.SendWebRequest();
            
            // Yielding the operation resumes once it completes; the loop only guards against
            // resuming early.
            while (!operation.isDone)
                yield return operation;

            switch (webRequest.result)
            {
                // Network and HTTP failures are not reported; the copy saved by an earlier
                // successful call is used instead. File.ReadAllText throws if no such copy exists.
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.ProtocolError:
                    yield return null;
                    // Le fichier gardé sur le disque : son chemin pour une archive, une image ou un exe, son texte sinon
                    var localPath = Path.Combine(Application.persistentDataPath, subdir, fileName);
                    onCompleted?.Invoke(Path.GetExtension(fileName).ToLower() is ".zip" or ".png" or ".exe" ? localPath : File.ReadAllText(localPath));
                    break;
                default:
                    // The remaining non-success result, a data processing error, is logged and
                    // reported through Utilities.Error, and onCompleted is not called.
                    if (webRequest.result != UnityWebRequest.Result.Success)
                    {
                        Debug.LogError($"Erreur lors du téléchargement: {webRequest.error}");
                        Debug.LogError($"subdir -> {subdir}");
                        Debug.LogError($"fileName -> {fileName}");
                        Debug.LogError($"onCompleted -> {onCompleted?.Method.Name ?? "null"}");
                        Utilities.Error(webRequest.error, new []
                        {
                            $"<b>IDownloadData()</b>",
                            $"<u>url:</u> `{url}`",
                            $"<u>error:</u> {webRequest.error}",
                            $"<u>subdir:</u> {subdir}",
                            $"<u>fileName:</u> {fileName}",
                            $"<u>onCompleted:</u> {onCompleted?.Method.Name ?? "null"}",
                        });
                    }
                    else
                    {
                        // Binary types are written as raw bytes; everything else goes through the
                        // text decoder.
                        if (Path.GetExtension(fileName).ToLower() == ".zip" || 
                            Path.GetExtension(fileName).ToLower() == ".png" ||
                            Path.GetExtension(fileName).ToLower() == ".exe")
                        {
                            yield return null;
                            SaveToFile(webRequest.downloadHandler.data, subdir, fileName);
                            // The callback receives the zip path before extraction; UnzipFile then
                            // extracts beside it and deletes the zip.
                            onCompleted?.Invoke(Path.Combine(Application.persistentDataPath, subdir, fileName));

                            if (Path.GetExtension(fileName).ToLower() == ".zip")
                            {
                                yield return null;
                                // Extracts synchronously on the main thread, unlike the task-based
                                // variant used for game downloads.
                                UnzipFile(Path.Combine(Application.persistentDataPath, subdir, fileName));
                            }
                        }
                        else
                        {
                            yield return null;
                            var text = webRequest.downloadHandler.text;
                            // The text is saved before the callback, so the error branch can read
                            // it on a later call.
                            SaveToFile(text, subdir, fileName);
                            onCompleted?.Invoke(text);
                        }
                    }

                    break;
            }
        }
        
        // Runs after every outcome, so the view reflects whatever was written.
        GameManager.Instance.RefreshView();
    }

    /// <summary>
    /// Starts a tracked download with its own progress row, speed-graph samples and share of the
    /// summary progress.
    /// </summary>
    public static void DownloadGame(string subdir, string fileName, GameData gameData, System.Action<string> onCompleted = null)
    {
        GameManager.Instance.StartCoroutine(IDownloadGame(subdir, fileName, gameData, onCompleted));
    }

    private static IEnumerator IDownloadGame(string subdir, string fileName, GameData gameData, System.Action<string> onCompleted = null)
    {
        // The row is created first, so it shows before any bytes arrive.
        var downloadDataObject = Object.Instantiate(GameManager.Instance.downloadDataPrefab, GameManager.Instance.downloadDataContainer);
        var downloadDataLink = downloadDataObject.GetComponent<DownloadDataLink>();

        var downloadData = new DownloadData
        {
            downloadGameData = gameData,
            downloadDataLink = downloadDataLink
        };
        // Setup fills in the name and image; the image may itself start a DownloadInstantData
        // request.
        downloadData.Setup();
        
        downloadDatas.Add(downloadData);
        
        Debug.Log("Added");
        GameManager.Instance.downloadButton.interactable = true;
        GameManager.Instance.SetDownloadDropdown(true);
        GameManager.Instance.downloadDropdownAnim.SetBool(Downloading, true);

        // The count already includes this download, so the summary slider resets only when it is
        // the sole active one.
        if (downloadDatas.Count <= 1)
        {
            GameManager.Instance.downloadSumSlider.value = 0;
            GameManager.Instance.targetValue = 0;
        }

        var startTime = Time.time;

        var url = $"{GameManager.BaseDownloadUrl}{subdir}/{fileName}";
        using (var webRequest = UnityWebRequest.Get(url))
        {
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            var operation = webRequest.SendWebRequest();
            
            var totalSize = 0L;
            var lastBytes = 0L;
            var lastTime = Time.time;
            while (!operation.isDone)
            {
                // Content-Length is read once, after the first bytes show the headers have
                // arrived. Until then, or if the header is missing or unparsable, progress stays
                // 0.
                if (webRequest.downloadedBytes > 0 && totalSize == 0)
                {
                    var contentLength = webRequest.GetResponseHeader("Content-Length");
                    if (long.TryParse(contentLength, out var size))
                    {
                        totalSize = size;
                    }
                }
                
                var downloadedBytes = (long)webRequest.downloadedBytes;

                // Percent in the range 0 to 100, e.g. 25,000,000 of 100,000,000 bytes gives 25.
                var progress = totalSize > 0 ? ((float)downloadedBytes / totalSize) * 100f : 0;
                
                downloadData.SetProgress(progress);
                // Time.time is constant within a frame, so this skips samples that would divide by
                // zero.
                if (Time.time > lastTime)
                {
                    // Bytes per second since the last sample, e.g. 500,000 bytes over 0.5 s gives
                    // 1,000,000.
                    GameManager.Instance.downloadSpeedGraph.AddSpeedPoint((downloadedBytes - lastBytes) / (Time.time - lastTime));
                    lastBytes = downloadedBytes;
                    lastTime = Time.time;
                }
                // A rate of 0 takes a sample every frame; otherwise that many seconds pass between
                // samples.
                yield return GameManager.Instance.downloadProgressUpdateRate == 0 ? null : new WaitForSeconds(GameManager.Instance.downloadProgressUpdateRate);
            }
            
            Debug.Log("Temps écoulé : " + (Time.time - startTime) + " secondes");
            yield return new WaitForEndOfFrame();
            
            // As in DownloadInstantData, network and HTTP failures just hand back the expected
            // local path, without saving or reporting anything.
            if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                yield return null;
                onCompleted?.Invoke(Path.Combine(Application.persistentDataPath, subdir, fileName));
            }
            else if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Erreur lors du téléchargement: {webRequest.error}");
                Debug.LogError($"subdir -> {subdir}");
                Debug.LogError($"fileName -> {fileName}");
                Debug.LogError($"onCompleted -> {onCompleted?.Method.Name ?? "null"}");
                Utilities.Error(webRequest.error, new []
                {
                    $"<b>IDownloadData()</b>",
                    $"<u>url:</u> `{url}`",
                    $"<u>error:</u> {webRequest.error}",
                    $"<u>subdir:</u> {subdir}",
                    $"<u>fileName:</u> {fileName}",
                    $"<u>onCompleted:</u> {onCompleted?.Method.Name ?? "null"}",
                });
            }
            else
            {
                if (Path.GetExtension(fileName).ToLower() == ".zip" || 
                    Path.GetExtension(fileName).ToLower() == ".png" ||
                    Path.GetExtension(fileName).ToLower() == ".exe")
                {
                    yield return null;
                    SaveToFile(webRequest.downloadHandler.data, subdir, fileName);
                    
                    yield return null;
                    // As on the instant path, the callback gets the zip path before extraction,
                    // and extraction deletes the zip afterwards.
                    onCompleted?.Invoke(Path.Combine(Application.persistentDataPath, subdir, fileName));
                    
                    yield return null;
                    if (Path.GetExtension(fileName).ToLower() == ".zip")
                    {
                        yield return null;
                        var filePath = Path.Combine(Application.persistentDataPath, subdir, fileName);
                        // Extraction runs through Task.Run; the coroutine polls the task each
                        // frame, so frames keep rendering meanwhile.
                        var unzipTask = UnzipFileAsync(filePath);

                        while (!unzipTask.IsCompleted)
                        {
                            yield return null;
                        }

                        // Exceptions thrown during extraction, such as an existing file in the
                        // target folder, arrive wrapped in the task's AggregateException.
                        if (unzipTask.IsFaulted)
                        {
                            var unzipError = unzipTask.Exception.InnerException.Message;
                            Utilities.Error(unzipError, new []
                            {
                                $"<b>IDownloadGame()</b>",
                                $"<u>url:</u> `{url}`",
                                $"<u>error:</u> {unzipError}",
                                $"<u>filePath:</u> {filePath}",
                            });
                        }
                        else
                        {
                            // The count is taken before this download leaves the list, so true
                            // means no other download is running and the row is kept without a
                            // fade.
                            downloadDataLink.StartDestroy(downloadDatas.Count <= 1);
                        }
                    }
                }
                else
                {
                    yield return null;
                    var text = webRequest.downloadHandler.text;
                    SaveToFile(text, subdir, fileName);
                    onCompleted?.Invoke(text);
                    
                    downloadDataLink.StartDestroy(downloadDatas.Count <= 1);
                }
            }
        }

        // Removal happens on every path, including errors, so IsDownloading and the dropdown state
        // follow the list.
        downloadDatas.Remove(downloadData);

        Debug.Log("Removed");
        yield return new WaitForEndOfFrame();
        
        // The button and dropdown are switched off only once the last active download has
        // finished.
        if (downloadDatas.Count <= 0)
        {
            GameManager.Instance.downloadButton.interactable = false;
            GameManager.Instance.SetDownloadDropdown(false);
            GameManager.Instance.downloadDropdownAnim.SetBool(Downloading, false);
        }

        GameManager.Instance.RefreshView();
    }

    /// <summary>
    /// Creates the subfolder on first use and overwrites any existing file of the same name.
    /// </summary>
    private static void SaveToFile(byte[] data, string subdir, string fileName)
    {
        var saveDir = Path.Combine(Application.persistentDataPath, subdir);
        if (!Directory.Exists(saveDir))
        {
            Directory.CreateDirectory(saveDir);
        }
            
        var filePath = Path.Combine(saveDir, fileName);
        File.WriteAllBytes(filePath, data);
    }
    private static void SaveToFile(string data, string subdir, string fileName)
    {
        var saveDir = Path.Combine(Application.persistentDataPath, subdir);
        if (!Directory.Exists(saveDir))
        {
            Directory.CreateDirectory(saveDir);
        }

        var filePath = Path.Combine(saveDir, fileName);
        File.WriteAllText(filePath, data);
    }

    /// <summary>
    /// Extracts into a folder named after the archive beside it, e.g. a/b.zip goes to a/b/, then
    /// deletes the archive. If extraction throws, the archive stays on disk.
    /// </summary>
    private static void UnzipFile(string zipPath)
    {
        if (File.Exists(zipPath))
        {
            var parentDir = Path.GetDirectoryName(zipPath);
            var folderName = Path.GetFileNameWithoutExtension(zipPath);

            if (parentDir != null)
            {
                var extractPath = Path.Combine(parentDir, folderName);

                Directory.CreateDirectory(extractPath);
                ZipFile.ExtractToDirectory(zipPath, extractPath);
            }

            File.Delete(zipPath);
        }
        else
        {
            Debug.LogError("Le fichier zip n'existe pas : " + zipPath);
        }
    }

    /// <summary>
    /// Same steps as UnzipFile, but extraction runs through Task.Run, so callers can poll the
    /// returned task.
    /// </summary>
    private static async Task UnzipFileAsync(string zipPath)
    {
        if (File.Exists(zipPath))
        {
            var parentDir = Path.GetDirectoryName(zipPath);
            var folderName = Path.GetFileNameWithoutExtension(zipPath);

            if (parentDir != null)
            {
                var extractPath = Path.Combine(parentDir, folderName);
                Directory.CreateDirectory(extractPath);

                await Task.Run(() => { ZipFile.ExtractToDirectory(zipPath, extractPath); });
            }

            File.Delete(zipPath);
        }
        else
        {
            Debug.LogError("Le fichier zip n'existe pas : " + zipPath);
        }
    }

    /// <summary>
    /// Returns the state, the installed version and the requested version, in that order.
    /// </summary>
    public static System.Tuple<State, string, string> IsDownloaded(GameData game)
    {
        return IsDownloaded(game.name, game.version);
    }
    
    /// <summary>
    /// Scans two folder levels under persistentDataPath for a name of the form "&lt;name&gt;
    /// &lt;word&gt; &lt;word&gt;"; e.g. "Racer beta 2" gives name "Racer" and version "beta 2". The
    /// first matching name decides: NoNeed when its version equals the lower-cased requested
    /// version, NeedUpdate otherwise. With no match the result is NeedDownload with an empty
    /// installed version.
    /// </summary>
    private static System.Tuple<State, string, string> IsDownloaded(string gameName, string gameVersion)
    {
        var directories = Directory.GetDirectories(Application.persistentDataPath);

        foreach (var directory in directories)
        {
            var subdirs = Directory.GetDirectories(directory);
            foreach (var subdir in subdirs)
            {
                var nameParts = Path.GetFileName(subdir).Split(" ");
                // Folders with fewer than three space-separated parts are skipped; any parts
                // beyond the third are ignored.
                if (nameParts.Length < 3) continue;
                var name = nameParts[0];
                var version = $"{nameParts[1]} {nameParts[2]}";
                
                if (name == gameName)
                {
                    return System.Tuple.Create(version == gameVersion.ToLower() ? State.NoNeed : State.NeedUpdate, version, gameVersion);
                }
            }
        }
        return System.Tuple.Create(State.NeedDownload, "", gameVersion);
    }

    private static bool haveCheckedLauncherVersion;
    private static bool isUpToDate;
    
    /// <summary>
    /// Asks the launcher status endpoint whether this build's version is current; debug builds
    /// always count as current.
    /// </summary>
    public static bool IsLauncherUpToDate()
    {
        if (Debug.isDebugBuild)
            return true;
        
        // Only a successful answer is cached; a failed request returns false, and the next call
        // asks again.
        if (haveCheckedLauncherVersion)
        {
            return isUpToDate;
        }
        // Spaces in the version are percent-encoded because the version becomes a path segment.
        var url = $"https://launcher-server.example/api/Launcher/status/{Application.version.Replace(" ", "%20")}";
        using (var webRequest = UnityWebRequest.Get(url))
        {
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SendWebRequest();
            
            // Spins until the request completes, blocking the calling thread and the current frame
            // for the whole round trip.
            while(!webRequest.isDone){}
            
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Erreur lors du téléchargement: {webRequest.error}");
                Utilities.Error(webRequest.error, new []
                {
                    $"<b>IsLauncherUpToDate()</b>",
                    $"<u>url:</u> {url}",
                    $"<u>error:</u> {webRequest.error}",
                });
                return false;
            }
            
            // A reply without a "success" key leaves the default false.
            var response = JsonUtility.FromJson<ServerResponse>(webRequest.downloadHandler.text);
            isUpToDate = response.success;
            haveCheckedLauncherVersion = true;
            return response.success;
        }
    }

    /// <summary>
    /// Takes the first space-separated word of the last segment of filePath as the game name. In
    /// each top-level folder whose first word matches it, every file except "&lt;name&gt;.png" and
    /// "&lt;name&gt; big.png" is deleted, and every subfolder is removed with its contents.
    /// </summary>
    public static void DeleteGame(string filePath)
    {
        var directories = Directory.GetDirectories(Application.persistentDataPath);
        
        foreach (var directory in directories)
        {
            var directoryNameParts = Path.GetFileName(directory).Split(" ");
            var folderNameParts = Path.GetFileName(filePath).Split(" ");
            
            if (directoryNameParts[0] != folderNameParts[0]) continue;
            
            foreach (var file in Directory.GetFiles(directory))
            {
                var fileName = Path.GetFileName(file);
                var gameName = folderNameParts[0];
                var fileWithPng = $"{gameName}.png";
                var fileWithPngBig = $"{gameName} big.png";
                
                if (fileName != fileWithPng && fileName != fileWithPngBig)
                    File.Delete(file);
            }
            
            foreach (var subdir in Directory.GetDirectories(directory))
            {
                Directory.Delete(subdir, true);
            }
        }

        GameManager.Instance.RefreshView();
    }
    
    /// <summary>
    /// True from the moment DownloadGame adds this game until that download is removed from the
    /// list.
    /// </summary>
    public static bool IsDownloading(GameData gameData)
    {
        return downloadDatas.Any(downloadData => downloadData.downloadGameData == gameData);
    }

    /// <summary>
    /// Plain average of each download's percentage, e.g. 20 and 60 give 40; with no downloads the
    /// float division gives NaN.
    /// </summary>
    public static float GetDownloadSum()
    {
        var progress = 0.0f;
        
        foreach (var downloadData in downloadDatas)
        {
            progress += downloadData.downloadValue;
        }

        return progress / downloadDatas.Count;
    }
}

/// <summary>
/// Links one game to its UI row and keeps its latest percentage for the summary average.
/// </summary>
public class DownloadData
{
    public GameData downloadGameData;
    public DownloadDataLink downloadDataLink;

    public float downloadValue;

    public void Setup()
    {
        // Without game data, the row keeps the prefab's name and image.
        if (downloadGameData == null) return;
        
        downloadDataLink.downloadGameName.text = downloadGameData.display_name;
            
        // The icon lives at <persistentDataPath>/<name>/<name>.png. When missing, it is fetched
        // into that same place, and SetupImage then receives the saved path.
        var filePath = Path.Combine(Application.persistentDataPath, downloadGameData.name, $"{downloadGameData.name}.png");
        
        if (File.Exists(filePath))
        {
            SetupImage(filePath);
        }
        else
        {
            Download.DownloadInstantData(downloadGameData.name,  $"{downloadGameData.name}.png", SetupImage);
        }
    }
    
    public void SetProgress(float value)
    {
        downloadValue = value;
        downloadDataLink.SetProgress(value);
        // Every progress update recomputes the average over all active downloads as the summary
        // slider's target.
        GameManager.Instance.targetValue = Download.GetDownloadSum();
    }
    
    public void SetProgressInstantly(float value)
    {
        downloadValue = value;
        downloadDataLink.SetProgressInstantly(value);
        GameManager.Instance.targetValue = Download.GetDownloadSum();
    }

    private void SetupImage(string filePath)
    {
        Utilities.LoadImage(filePath, downloadDataLink.downloadGameImage);
    }
}
