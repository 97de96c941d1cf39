/*
 * Controls one game tile. It shows the title, description and images for its GameData and picks
 * which action buttons are visible from the game's state, download status and online status.
 * Button clicks are forwarded to launch, download, update, delete and open-folder actions. The
 * background image is scaled to cover the tile and rescaled whenever the tile is re-enabled, and
 * hovering toggles an animator flag.
 */
using System.Diagnostics;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class GameLink : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    static readonly int IsOver = Animator.StringToHash("isOver");
    
    [Space(10)]
    public TMP_Text[] gameTitles;
    public TMP_Text gameDescription;

    [Space(10)]
    public Image gameImage;
    public Image gameBigImage;
    public Image gameState;

    [Space(10)]
    public Button gamePlay;
    public Button gameDelete;
    public Button gameFolder;
    public Button gameDownload;
    public Button gameUpdate;
    public Button gameDownloading;
    
    /// <summary>
    /// Set by whoever creates the tile; every button action reads the name and version from it.
    /// </summary>
    [HideInInspector] public GameData gameData;
    Animator anim;
    
    void Start()
    {
        anim = GetComponent<Animator>();
    }
    
    #region Visual methods

    public void SetGameTitleText(string title)
    {
        foreach (var gameTitle in gameTitles)
        {
            gameTitle.text = title;
        }
    }

    public void SetGameTitleColor(Color color)
    {
        foreach (var gameTitle in gameTitles)
        {
            gameTitle.color = color;
        }
    }

    /// <summary>
    /// A null state matches no case, so only the downloading button can show. For example,
    /// NeedUpdate while offline and not downloading shows play, delete and folder but not update;
    /// the same state online shows delete, folder and update.
    /// </summary>
    public void SetGameState(State? state)
    {
        var downloading = Download.IsDownloading(gameData);
        
        gamePlay.gameObject.SetActive(state == State.NoNeed && !downloading || state == State.NeedUpdate && !downloading && !GameManager.IsOnline);
        gameDelete.gameObject.SetActive(state is State.NoNeed or State.NeedUpdate && !downloading || state == State.NeedUpdate && !downloading && !GameManager.IsOnline);
        gameFolder.gameObject.SetActive(state is State.NoNeed or State.NeedUpdate && !downloading || state == State.NeedUpdate && !downloading && !GameManager.IsOnline);
        gameDownload.gameObject.SetActive(state == State.NeedDownload && !downloading && GameManager.IsOnline);
        gameUpdate.gameObject.SetActive(state == State.NeedUpdate && !downloading && GameManager.IsOnline);
        gameDownloading.gameObject.SetActive(downloading);
    }

    public void SetBackgroundImage(string filePath)
    {
        var sprite = Utilities.GetSprite(filePath);
        gameBigImage.sprite = sprite;
        UpdateBackgroundImage(sprite);
    }

    void UpdateBackgroundImage(Sprite sprite)
    {
        // Covers the tile while keeping the sprite's aspect ratio: the side with the smaller
        // overshoot fits exactly and the other overflows. For example, a 400x200 tile with an
        // 800x800 sprite gives ratios 2 and 4, so the width fits and the size becomes 400x400.
        var anchorSize = GetComponent<RectTransform>().rect.size;
        
        var widthRatio = sprite.rect.width / anchorSize.x;
        var heightRatio = sprite.rect.height / anchorSize.y;

        if (widthRatio <= heightRatio)
        {
            var ratio = anchorSize.x / sprite.rect.width;
            var newHeight = sprite.rect.height * ratio;
            gameBigImage.rectTransform.sizeDelta = new Vector2(anchorSize.x, newHeight);
        }
        else
        {
            var ratio = anchorSize.y / sprite.rect.height;
            var newWidth = sprite.rect.width * ratio;
            gameBigImage.rectTransform.sizeDelta = new Vector2(newWidth, anchorSize.y);
        }

        // Resets the offset so the image sits at its anchors after resizing.
        gameBigImage.rectTransform.anchoredPosition = Vector2.zero;
    }

    #endregion

    #region Button methods
    public void PlayGame()
    {
        // Builds persistentDataPath/name/"name version" with the version lowercased, then appends
        // each exe_path segment. For example, name Foo, version V2 and exe_path [bin, foo.exe]
        // give .../Foo/Foo v2/bin/foo.exe.
        string finalPathExe = Path.Combine(Application.persistentDataPath, gameData.name, gameData.name + " " + gameData.version.ToLower());

        foreach (var path in gameData.exe_path)
        {
            finalPathExe = Path.Combine(finalPathExe, path);
        }
        
        // If the process could not be started, the launcher stays as it is.
        if (!Utilities.StartProcessAsAdmin(finalPathExe, ""))
        {
            return;
        }
        
        // A setting of 0 closes the launcher after the game starts; any other value minimizes it.
        if (SettingsManager.Instance.GetSettingValue<int>("afterGameStart") == 0)
        {
            Application.Quit();
        }
        else
        {
            Utilities.MinimizeWindow();
        }
    }

    public void UpdateGame()
    {
        // Removes the installed version first; the zip name is the folder name PlayGame expects,
        // plus .zip.
        DeleteGame();
        Download.DownloadGame(gameData.name, gameData.name + " " + gameData.version.ToLower() + ".zip", gameData);
        // The shown state is set at once, but SetGameState still shows the downloading button
        // while Download reports this game as downloading.
        SetGameState(State.NoNeed);
    }
    
    public void DownloadGame()
    {
        Download.DownloadGame(gameData.name, gameData.name + " " + gameData.version.ToLower() + ".zip", gameData);
        SetGameState(State.NoNeed);
    }

    public void DeleteGame()
    {
        Download.DeleteGame(gameData.name + " " + gameData.version.ToLower());
        SetGameState(State.NeedDownload);
    }

    public void OpenGameFolder()
    {
        Utilities.OpenFolder(gameData.name + " " + gameData.version.ToLower());
    }

    public void OpenGamePage()
    {
        GameManager.Instance.SetGamePage(gameData);
        MenuManager.Instance.OpenMenu("GamePage");
    }
    
    #endregion

    #region Vfx

    public void OnPointerEnter(PointerEventData eventData)
    {
        anim.SetBool(IsOver, true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        anim.SetBool(IsOver, false);
    }
    
    #endregion

    void OnEnable()
    {
        if (!gameBigImage.sprite)
        {
            return;
        }
        // Forces a layout pass so the tile's rect size is current before the image is measured.
        Canvas.ForceUpdateCanvases();
        UpdateBackgroundImage(gameBigImage.sprite);
    }
}

public enum State
{
    NeedDownload,
    NoNeed,
    NeedUpdate
}
