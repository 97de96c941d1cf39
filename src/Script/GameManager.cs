/*
 * Builds the launcher's game library screen. Start pings the server, then loads the game list JSON
 * from the server, or from the copy under the persistent data path when offline or when the
 * downloaded text cannot be parsed. The parsed list creates one container and one shortcut button
 * for each distinct category, then one entry for each game, whose state icon and title colour come
 * from Download.IsDownloaded. Each game then loads two images, and both image callbacks count down
 * a shared counter; the last one shows the launcher update banner if needed, sizes a filler and
 * hides the loading screen. The class also handles smooth scrolling to a category, fitting the
 * game page image and the download dropdown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using TMPro;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in both Awake and OnValidate, so the most recently woken instance is the one other
    /// scripts reach through this field.
    /// </summary>
    public static GameManager Instance;

    /// <summary>
    /// Holds one GameLink per entry of gameDataList.games, filled in OnGameDataDownloadComplete.
    /// Lookups match on gameData.name, so games that share a name all receive the same images.
    /// </summary>
    private readonly List<GameLink> gameLinkList = new List<GameLink>();
    /// <summary>
    /// Category names that already have a container and a button, in order of first appearance;
    /// used only to skip repeats.
    /// </summary>
    private readonly List<string> gameCategories = new List<string>();
    /// <summary>
    /// Kept in step with categoryButtonAnims: the same index in both lists belongs to the same
    /// category. CreateEmptyFiller sizes the filler from the last entry.
    /// </summary>
    private readonly List<CategoryLink> gameCategoryLinksContainers = new List<CategoryLink>();
    /// <summary>
    /// Maps normalized scroll time (0 to 1) to interpolation progress in SmoothScrollToPosition.
    /// </summary>
    public AnimationCurve scrollEasingCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    /// <summary>
    /// Kept so OnAestheticEnabledChanged can toggle the gradient on every category button later.
    /// </summary>
    private readonly List<ButtonAnim> categoryButtonAnims = new List<ButtonAnim>();

    public const string BaseDownloadUrl = "https://launcher-server.example/Data/";

    public const string BaseStatusUrl = "https://launcher-server.example/api/DarkLauncher/status/";

    public const string BugReportWebhookUrl =
        "https://discord.com/api/webhooks/WEBHOOK_ID/WEBHOOK_TOKEN";

    //Variables
    public static bool IsOnline;
    /// <summary>
    /// When set, Start skips the ping and takes the offline path straight away.
    /// </summary>
    [Header("Debug")] public bool offlineMode;
    
    /// <summary>
    /// Replaced entirely by the parsed JSON in OnGameDataDownloadComplete; the inspector value only
    /// serves until then.
    /// </summary>
    [Header("Settings")] public GameDataList gameDataList;
    
    /// <summary>
    /// Title colours for each install state; gameDisabled also tints the state icon of disabled
    /// games.
    /// </summary>
    [Space(10f)] public Color gameNoNeed;
    public Color gameNeedUpdate;
    public Color gameNeedDownload;
    public Color gameDisabled;

    [Space(10f)] public Sprite noNeedImage;
    public Sprite needUpdateImage;
    public Sprite needDownloadImage;
    public Sprite disabledImage;

    /// <summary>
    /// SetProgressText samples this at actual/max, so a step at 0 takes the left end of the
    /// gradient and a finished step takes the right end.
    /// </summary>
    [Space(10f)] public Gradient progressColor;
    public TMP_Text pingConnectionTest;
    public TMP_Text profilConnexionText;
    public TMP_Text friendsDownloadText;
    public TMP_Text gamesDataDownloadText;
    public TMP_Text gamesPicturesDownloadText;

    //References
    [Header("References")] public Transform gameCategoryContainer;
    public GameObject gameCategoryPrefab;
    public GameObject gamePrefab;
    public Transform categoryButtonContainer;
    public GameObject categoryButtonPrefab;
    public GameObject emptyFillerPrefab;

    [Space(10f)] public ScrollRect scrollRect;

    [Space(10f)] public GameObject updateCategory;
    public Button updateButton;

    [Space(10f)] public ButtonAnim[] profileHeaders;
    [Space(10f)] public Image gamePageImage;
    public GameObject offlineIndicator;
    
    [Space(10f)]
    public float downloadProgressUpdateRate;
    public GameObject downloadDataPrefab;
    public Transform downloadDataContainer;
    public Button downloadButton;
    public Slider downloadSumSlider;
    public DownloadSpeedGraph downloadSpeedGraph;
    /// <summary>
    /// Update moves the slider lerpSpeed × deltaTime of the remaining gap each frame; for example 5
    /// at 60 fps covers about 8% of the gap per frame.
    /// </summary>
    public float lerpSpeed;
    
    /// <summary>
    /// The value the slider eases toward in Update; nothing in this class writes it.
    /// </summary>
    [HideInInspector]
    public float targetValue;
    
    public Animator downloadDropdownAnim;
    /// <summary>
    /// Hashed once, so SetBool does not hash the parameter name on every call.
    /// </summary>
    private static readonly int IsOpen = Animator.StringToHash("isOpen");
    private bool isDownloadDropdownOpen;
    
    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        Screen.fullScreenMode = FullScreenMode.FullScreenWindow;

        // The update banner's button scrolls the list to the update category.
        updateButton.onClick.AddListener(() => { GoToGameCategory(updateCategory);});
        
        SettingsManager.Instance.SubscribeToSettingChange("aestheticEnabled", OnAestheticEnabledChanged);
        
        // Shows 00/01 for the ping step before the ping is sent.
        SetProgressText(pingConnectionTest, 0, 1, "ping au serveur");

        if (offlineMode)
        {
            OnPingFinished(false);
            return;
        }
        
        // PingServer calls OnPingFinished with the outcome, and that callback continues the
        // loading sequence.
        StartCoroutine(AccountManager.PingServer(OnPingFinished));
    }

    /// <summary>
    /// Caches the local JSON text. OnGameDataDownloadComplete also compares against it to tell when
    /// the local copy itself failed to parse.
    /// </summary>
    private string localData;
    /// <summary>
    /// Number of image callbacks still awaited. It starts at twice the game count because each game
    /// has a small and a big image.
    /// </summary>
    private int remainingGamesToProcess;
    private int totalGamesToProcess;

    /// <summary>
    /// Reads the game list from disk once and caches it. Development builds read the preview file,
    /// the same name OnPingFinished downloads for that build. File.ReadAllText throws when the file
    /// is absent, and nothing here catches it.
    /// </summary>
    private string GetLocalData()
    {
        if (!string.IsNullOrEmpty(localData)) return localData;

        var localDataPath = Path.Combine(Application.persistentDataPath, "darklauncher");
        if (Debug.isDebugBuild)
        {
            Debug.Log("Mode Development Build détecté.");
            localDataPath = Path.Combine(localDataPath, "games_data preview.json");
        }
        else
        {
            Debug.Log("Mode Build normal détecté.");
            localDataPath = Path.Combine(localDataPath, "games_data.json");
        }

        localData = File.ReadAllText(localDataPath);
        return localData;
    }

    /// <summary>
    /// Hides the download button, shows the offline indicator and disables every profile header.
    /// </summary>
    private void SwitchToOfflineMode()
    {
        if (IsOnline) return;
        
        IsOnline = false;
        
        downloadButton.gameObject.SetActive(false);
        offlineIndicator.SetActive(true);

        foreach (var buttonAnim in profileHeaders) buttonAnim.SetInteraction(false);
    }
    
    /// <summary>
    /// On success, marks the launcher online, completes the ping step, notifies LoginManager and
    /// downloads the game list matching the build type; the result arrives in
    /// OnGameDataDownloadComplete. On failure, goes offline and feeds the cached local file to the
    /// same method synchronously.
    /// </summary>
    private void OnPingFinished(bool success)
    {
        if (success)
        {
            IsOnline = true;
            
            SetProgressText(pingConnectionTest, 1, 1, "ping au serveur");
            SetProgressText(gamesDataDownloadText, 0, 1, "données des jeux");
            LoginManager.Instance.OnPingFinished();
            
            if (Debug.isDebugBuild)
            {
                Debug.Log("Mode Development Build détecté.");
                Download.DownloadInstantData("darklauncher", "games_data preview.json", OnGameDataDownloadComplete);
            }
            else
            {
                Debug.Log("Mode Build normal détecté.");
                Download.DownloadInstantData("darklauncher", "games_data.json", OnGameDataDownloadComplete);
            }
            
            return;
        }
        
        SwitchToOfflineMode();
        OnGameDataDownloadComplete(GetLocalData());
    }

    private void Update()
    {
        downloadSumSlider.value = Mathf.Lerp(downloadSumSlider.value, targetValue, lerpSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Keeps Instance set while the component is edited in the editor.
    /// </summary>
    private void OnValidate()
    {
        Instance = this;
    }

    /// <summary>
    /// Formats both counters with two digits: actual 3 and max 12 give "03/12 images des jeux",
    /// coloured at gradient position 0.25.
    /// </summary>
    public void SetProgressText(TMP_Text text, int actual, int max, string description)
    {
        text.text = $"{actual:00}/{max:00} {description}";

        text.color = progressColor.Evaluate((float)actual / max);
    }

    /// <summary>
    /// Hides the update banner and its button before the updater download starts, so it cannot be
    /// triggered twice from them.
    /// </summary>
    public void UpdateLauncher()
    {
        updateCategory.SetActive(false);
        updateButton.gameObject.SetActive(false);
        Download.DownloadGame("darklauncher", "Update DarkLauncher.exe", null, OnUpdateLauncherDownloadComplete);
    }

    /// <summary>
    /// Starts the downloaded updater elevated and passes it the folder above the executable's
    /// folder: for an executable in C:\Games\Launcher, that is C:\Games. The launcher quits only
    /// when StartProcessAsAdmin reports success; otherwise it keeps running.
    /// </summary>
    private static void OnUpdateLauncherDownloadComplete(string filePath)
    {
        string exePath = Process.GetCurrentProcess().MainModule?.FileName;
        string exeDirectory = Path.GetDirectoryName(exePath);
        
        bool success = false;
        
        if (exeDirectory != null)
        {
            // Obtenir le dossier parent en remontant d'un niveau
            DirectoryInfo parentDirectory = Directory.GetParent(exeDirectory);
            if (parentDirectory != null)
            {
                var parentDirectoryPath = parentDirectory.FullName;
                
                // Afficher ou utiliser le chemin du dossier parent
                Debug.Log("Le chemin du dossier parent de l'exécutable est : " + parentDirectoryPath);
            
                // The quotes keep a path that contains spaces as a single argument.
                success = Utilities.StartProcessAsAdmin(filePath, $"\"{parentDirectoryPath}\"");
            }
        }
        
        if(success)
            Utilities.Quit();
    }

    public void RefreshView()
    {
        RefreshVersions();
    }

    /// <summary>
    /// Returns null when no link matches. RefreshVersions uses the result without a check, so every
    /// game in the list must already have a link.
    /// </summary>
    public GameLink FindGameLink(GameData gameData)
    {
        return gameLinkList.FirstOrDefault(gameLink => gameLink.gameData.name == gameData.name);
    }

    public GameData FindGameData(string gameName)
    {
        return gameDataList.games.FirstOrDefault(game => game.name == gameName);
    }

    /// <summary>
    /// Applies the same state mapping as the first build of the list, but only updates the icon,
    /// the title colour and the stored state.
    /// </summary>
    private void RefreshVersions()
    {
        foreach (var gameData in gameDataList.games)
        {
            var gameLink = FindGameLink(gameData);

            if (!gameData.enabled)
            {
                gameLink.gameState.sprite = disabledImage;
                gameLink.SetGameTitleColor(gameDisabled);
                gameLink.SetGameState(null);
                continue;
            }
            
            // Check version
            var state = Download.IsDownloaded(gameData).Item1;
            gameLink.SetGameState(state);

            switch (state)
            {
                case State.NoNeed:
                    gameLink.gameState.sprite = noNeedImage;
                    gameLink.SetGameTitleColor(gameNoNeed);
                    break;
                case State.NeedUpdate:
                    gameLink.gameState.sprite = needUpdateImage;
                    gameLink.SetGameTitleColor(gameNeedUpdate);
                    break;
                case State.NeedDownload:
                    gameLink.gameState.sprite = needDownloadImage;
                    gameLink.SetGameTitleColor(gameNeedDownload);
                    break;
                // Any other state leaves the icon and colour as they were.
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Receives either the downloaded text or the local text. If parsing fails on the local text,
    /// it shows an error and stops. Otherwise it switches offline and calls itself once with the
    /// local copy; that second call then takes the stop branch if the copy also fails, so the
    /// recursion is at most one level deep.
    /// </summary>
    private void OnGameDataDownloadComplete(string data)
    {
        if (IsOnline)
            SetProgressText(gamesDataDownloadText, 1, 1, "données des jeux");

        // Read once here; later changes reach the titles and buttons through
        // OnAestheticEnabledChanged.
        bool aestheticEnabled = SettingsManager.Instance.GetSettingValue<bool>("aestheticEnabled");
        
        try
        {
            // JsonUtility throws on malformed JSON, which sends control to the catch below.
            gameDataList = JsonUtility.FromJson<GameDataList>(data);
        }
        catch (Exception e)
        {
            Debug.Log(e);
            
            // Les données gardées sur le disque sont illisibles elles aussi : rien sur quoi se replier
            if (data == localData)
            {
                Utilities.Error(e.Message, new []
                {
                    "<b>OnGameDataDownloadComplete()</b>",
                    $"<u>error:</u> {e.Message}",
                });
                return;
            }
            
            SwitchToOfflineMode();
            OnGameDataDownloadComplete(GetLocalData());
            return;
        }

        // First pass creates the categories in order of first appearance: games in categories A,
        // B, A give the containers A then B.
        foreach (var gameData in gameDataList.games)
        {
            if (gameCategories.Contains(gameData.category)) continue;

            gameCategories.Add(gameData.category);
            
            // Creation du conteneur de jeux
            var newCategory = Instantiate(gameCategoryPrefab, gameCategoryContainer).transform;
            newCategory.name = gameData.category;

            var categoryLink = newCategory.GetComponent<CategoryLink>();
            categoryLink.categoryTitle.text = gameData.category;

            // The gradient is applied only when categories has an entry with this name; otherwise
            // the title keeps the prefab's colours.
            foreach (var categoryData in gameDataList.categories)
            {
                if (categoryData.name != gameData.category) continue;
                
                // Activation du vertex gradient 
                categoryLink.categoryTitle.enableVertexGradient = aestheticEnabled;
                
                // Application du vertex gradient (Beurkkk)
                categoryLink.categoryTitle.colorGradient = Utilities.ParseVertexGradient(categoryData.colors);
                break;
            }
            
            // Sauvegarde des conteneurs
            gameCategoryLinksContainers.Add(categoryLink);

            //Creation du boutons
            var newButton = Instantiate(categoryButtonPrefab, categoryButtonContainer).transform;
            newButton.name = gameData.category;

            var buttonAnim = newButton.GetComponent<ButtonAnim>();
            
            // The button shows only the first character, so each category name must be non-empty.
            buttonAnim.text.text = gameData.category[0].ToString();

            foreach (var categoryData in gameDataList.categories)
            {
                if (categoryData.name != gameData.category) continue;
                
                // Activation du vertex gradient 
                buttonAnim.text.enableVertexGradient = aestheticEnabled;
                
                // Application du vertex gradient (Beurkkk)
                buttonAnim.text.colorGradient = Utilities.ParseVertexGradient(categoryData.colors);
                break;
            }
            
            // Copied into a local so each listener scrolls to its own container.
            var categoryContainer = newCategory.gameObject;
            buttonAnim.button.onClick.AddListener(() =>
            {
                GoToGameCategory(categoryContainer);
            });
            
            categoryButtonAnims.Add(buttonAnim);
        }

        // For example, 5 games expect 10 image callbacks before loading completes.
        remainingGamesToProcess = gameDataList.games.Length * 2;
        totalGamesToProcess = remainingGamesToProcess;
        if (IsOnline)
            SetProgressText(gamesPicturesDownloadText, 0, totalGamesToProcess, "images des jeux");
        
        foreach (var gameData in gameDataList.games)
        {
            // Matches the container by GameObject name, which was set to the category at creation;
            // the first pass ensures a match exists.
            var categoryContainer = gameCategoryLinksContainers.FirstOrDefault(newContainer => newContainer.name == gameData.category).gameContainer;

            var gameLink = Instantiate(gamePrefab, categoryContainer).GetComponent<GameLink>();
            gameLink.gameData = gameData;
            gameLink.SetGameTitleText(gameData.display_name);
            gameLink.gameDescription.text = gameData.description;
            
            // The update and download buttons only appear when online.
            gameLink.gameUpdate.gameObject.SetActive(IsOnline);
            gameLink.gameDownload.gameObject.SetActive(IsOnline);
            
            if (!gameData.enabled)
            {
                gameLink.gameState.sprite = disabledImage;
                gameLink.gameState.color = gameDisabled;
                gameLink.SetGameTitleColor(gameDisabled);
                gameLink.SetGameState(null);
            }
            else
            {
                var downloadResult = Download.IsDownloaded(gameData);
                gameLink.SetGameState(downloadResult.Item1);

                switch (downloadResult.Item1)
                {
                    case State.NoNeed:
                        gameLink.gameState.sprite = noNeedImage;
                        gameLink.SetGameTitleColor(gameNoNeed);
                        break;
                    case State.NeedUpdate:
                        gameLink.gameState.sprite = needUpdateImage;
                        gameLink.SetGameTitleColor(gameNeedUpdate);
                        break;
                    case State.NeedDownload:
                        gameLink.gameState.sprite = needDownloadImage;
                        gameLink.SetGameTitleColor(gameNeedDownload);
                        break;
                    default:
                        break;
                }
            }
            

            gameLinkList.Add(gameLink);

            // Online, both images download asynchronously. Offline, the callbacks run immediately
            // with the expected paths on disk, so the counter reaches zero inside the last game's
            // iteration.
            if (IsOnline)
            {
                Download.DownloadInstantData(
                    gameData.name, 
                    gameData.name + ".png", 
                    OnGameImageDownloadComplete);
            
                Download.DownloadInstantData(
                    gameData.name, 
                    $"{gameData.name} big.png",
                    OnGameBigImageDownloadComplete);
            }
            else
            {
                OnGameImageDownloadComplete(Path.Combine(
                    Application.persistentDataPath, 
                    gameData.name,
                    $"{gameData.name}.png"));
                
                OnGameBigImageDownloadComplete(Path.Combine(
                        Application.persistentDataPath, 
                        gameData.name,
                        $"{gameData.name} big.png"));
            }
        }
    }

    /// <summary>
    /// The file name without its extension equals the game name. Both image callbacks share the
    /// finishing block, so whichever callback brings the counter to zero runs it, and that happens
    /// only once.
    /// </summary>
    private void OnGameImageDownloadComplete(string filePath)
    {
        var fileName = Path.GetFileNameWithoutExtension(filePath);
        foreach (var gameLink in gameLinkList.Where(gameLink => gameLink.gameData.name == fileName))
            Utilities.LoadImage(filePath, gameLink.gameImage);
            
        remainingGamesToProcess--;
        
        if (IsOnline)
            SetProgressText(gamesPicturesDownloadText, totalGamesToProcess - remainingGamesToProcess, totalGamesToProcess, "images des jeux");
        
        if (remainingGamesToProcess > 0) return;
        
        // add update launcher
        var isLauncherOutdated = !Download.IsLauncherUpToDate();
        updateCategory.SetActive(isLauncherOutdated);
        updateButton.gameObject.SetActive(isLauncherOutdated);
        
        CreateEmptyFiller();
        LoadingScreen.Instance.Hide(false);
    }
    
    private void OnGameBigImageDownloadComplete(string filePath)
    {
        // Drops the trailing word: "Space Game big.png" becomes "Space Game big", then splitting
        // and skipping the last part gives "Space Game".
        var fileName = string.Join(" ",  Path.GetFileNameWithoutExtension(filePath).Split(" ").SkipLast(1));
        foreach (var gameLink in gameLinkList.Where(gameLink => gameLink.gameData.name == fileName))
            gameLink.SetBackgroundImage(filePath);
            
        remainingGamesToProcess--;
        
        if (IsOnline)
            SetProgressText(gamesPicturesDownloadText, totalGamesToProcess - remainingGamesToProcess, totalGamesToProcess, "images des jeux");
        
        if (remainingGamesToProcess > 0) return;
        
        // add update launcher
        var isLauncherOutdated = !Download.IsLauncherUpToDate();
        updateCategory.SetActive(isLauncherOutdated);
        updateButton.gameObject.SetActive(isLauncherOutdated);
        
        // add the last filler
        CreateEmptyFiller();
        LoadingScreen.Instance.Hide(false);
    }

    /// <summary>
    /// Adds a filler below the last category so that category can still scroll to the top. Its
    /// height is the viewport height minus the last container's height minus the layout spacing;
    /// for example 800 − 300 − 20 = 480.
    /// </summary>
    private void CreateEmptyFiller()
    {
        // Forces a layout pass so the rect heights read below reflect the newly built content.
        Canvas.ForceUpdateCanvases();
        //Ajout du dernier conteneur utilisé pour padding content
        var emptyContainerRect = Instantiate(emptyFillerPrefab, gameCategoryContainer).transform.GetComponentInChildren<Image>().GetComponent<RectTransform>();

        float totalContainerHeight = scrollRect.GetComponent<RectTransform>().rect.height;
        float lastContainerHeight = gameCategoryLinksContainers[gameCategoryLinksContainers.Count - 1].GetComponent<RectTransform>().rect.height;

        float dynamicFillerValue = totalContainerHeight - lastContainerHeight - gameCategoryContainer.GetComponent<VerticalLayoutGroup>().spacing;
        emptyContainerRect.sizeDelta = new Vector2(emptyContainerRect.sizeDelta.x, dynamicFillerValue);
    }

    /// <summary>
    /// Ignored while a scroll is running. The target comes from the container's local position:
    /// localPosition.y −600 and height 200 give 600 − 100 − 15 = 485.
    /// </summary>
    private void GoToGameCategory(GameObject categoryContainer)
    {
        if (isScrolling) return;

        Canvas.ForceUpdateCanvases(); // Force la mise à jour du Canvas

        RectTransform contentRect = scrollRect.content;
        RectTransform gameLinkRectTransform = categoryContainer.GetComponent<RectTransform>();

        // Obtenez la position locale du gameLinkRectTransform par rapport au content
        float targetPositionY = -gameLinkRectTransform.localPosition.y - (gameLinkRectTransform.rect.height / 2) - 15;

        StartCoroutine(SmoothScrollToPosition(contentRect, targetPositionY));
    }

    private bool isScrolling = false;

    /// <summary>
    /// Runs for one second of scaled time and eases through scrollEasingCurve. The final assignment
    /// snaps to the exact target, because the last frame overshoots normalizedTime past 1.
    /// </summary>
    private System.Collections.IEnumerator SmoothScrollToPosition(RectTransform contentRect, float targetPositionY)
    {
        isScrolling = true;

        float elapsedTime = 0f;
        float startY = contentRect.anchoredPosition.y;

        while (elapsedTime < 1f)
        {
            elapsedTime += Time.deltaTime;
            float normalizedTime = elapsedTime / 1f;
            float curveValue = scrollEasingCurve.Evaluate(normalizedTime);

            float newY = Mathf.Lerp(startY, targetPositionY, curveValue);
            contentRect.anchoredPosition = new Vector2(contentRect.anchoredPosition.x, newY);
            yield return null;
        }

        contentRect.anchoredPosition = new Vector2(contentRect.anchoredPosition.x, targetPositionY);
        isScrolling = false;
    }


    /// <summary>
    /// Flips the stored state and pushes it to the animator.
    /// </summary>
    public void SwitchDownloadDropdown()
    {
        isDownloadDropdownOpen = !isDownloadDropdownOpen;
        downloadDropdownAnim.SetBool(IsOpen, isDownloadDropdownOpen);
    }
    
    /// <summary>
    /// Sets an explicit state, so callers can force the dropdown open or closed whatever its
    /// current state.
    /// </summary>
    public void SetDownloadDropdown(bool value)
    {
        isDownloadDropdownOpen = value;
        downloadDropdownAnim.SetBool(IsOpen, isDownloadDropdownOpen);
    }

    /// <summary>
    /// Scales the big image so it covers the frame, keeping the aspect ratio, and lets the other
    /// axis overflow. For a 1000×500 frame and a 1920×1080 sprite, the ratios are 1.92 and 2.16, so
    /// the width branch sets 1000×562.5.
    /// </summary>
    public void SetGamePage(GameData gameData)
    {
        var sprite = Utilities.GetSprite(Path.Combine(Application.persistentDataPath, gameData.name, $"{gameData.name} big.png"));
        gamePageImage.sprite = sprite;
        
        var imageSize = gamePageImage.GetComponent<RectTransform>().rect.size;
        var spriteSize = sprite.rect.size;
        var widthRatio = spriteSize.x / imageSize.x;
        var heightRatio = spriteSize.y / imageSize.y;
        
        if (widthRatio <= heightRatio)
        {
            var scale = imageSize.x / sprite.rect.width;
            var newHeight = sprite.rect.height * scale;

            gamePageImage.rectTransform.sizeDelta = new Vector2(imageSize.x, newHeight);
        }
        else
        {
            var scale = imageSize.y / sprite.rect.height;
            var newWidth = sprite.rect.width * scale;

            gamePageImage.rectTransform.sizeDelta = new Vector2(newWidth, imageSize.y);
        }
        
        gamePageImage.rectTransform.anchoredPosition = Vector2.zero;
    }
    
    /// <summary>
    /// The setting value arrives boxed and is cast to bool.
    /// </summary>
    private void OnAestheticEnabledChanged(object value)
    {
        foreach (var buttonAnim in categoryButtonAnims)
            buttonAnim.text.enableVertexGradient = (bool)value;
        
        foreach (var categoryLink in gameCategoryLinksContainers)
            categoryLink.categoryTitle.enableVertexGradient = (bool)value;
    }
    
    public static void Quit() => Utilities.Quit();
}
