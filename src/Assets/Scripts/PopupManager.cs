/*
 * Shows a queue of game names as a confirmation popup, one at a time. Nothing appears until
 * StartShowingPopup has set activated, and isShowingPopup stops a second popup from replacing the
 * one on screen. The download state of the head game decides the text and which of play, update or
 * download is offered. Each action, and cancelling, calls the game's link and then moves the queue
 * on through NextPopup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopupManager : MonoBehaviour
{
    [Space(10)] public List<string> gamesPopups;

    [Header("References")]
    public Image gameIconImage;
    public TMP_Text gameNameText;
    public TMP_Text popupDescriptionText;
    public Button playButton;
    public Button updateButton;
    public Button downloadButton;
    
    [Space(10)] public Animator anim;
    
    private GameData actualGameData;
    
    private static readonly int Show = Animator.StringToHash("show");
    private static readonly int Hide = Animator.StringToHash("hide");
    
    private bool activated;
    private bool isShowingPopup;

    public void AddPopup(string gameName)
    {
        gamesPopups.Add(gameName);
        
        ShowPopup();
    }
    
    public void StartShowingPopup()
    {
        if (activated) return;
        
        activated = true;
        
        ShowPopup();
    }

    private void ShowPopup()
    {
        // A popup is shown only when the queue has an entry, none is on screen, and
        // StartShowingPopup has been called.
        if (gamesPopups.Count <= 0 || isShowingPopup || !activated) return;

        string gameName = gamesPopups[0];
        
        GameData gameData = GameManager.Instance.FindGameData(gameName);
        // The head game stays queued. Since StartShowingPopup returns early once activated, only a
        // later AddPopup runs this check again.
        if (Download.IsDownloading(gameData)) return;

        Debug.Log("Popup.");
        
        Utilities.FocusUnityWindow();
        
        isShowingPopup = true;
        anim.SetTrigger(Show);
        
        actualGameData = gameData;
        
        Utilities.LoadImage(Path.Combine(Application.persistentDataPath, gameData.name, $"{gameData.name}.png"), gameIconImage);
        gameNameText.text = gameData.display_name;

        Tuple<State, string, string> state = Download.IsDownloaded(gameData);
        
        // NoNeed asks to play, NeedUpdate asks to update, and any other state asks to download.
        string action = state.Item1 == State.NoNeed ? "jouer au" : state.Item1 == State.NeedUpdate ? "mettre à jour le" : "télécharger le";
        popupDescriptionText.text = $"Voulez-vous vraiment {action} jeu ?";
        
        // Offline with an update pending still offers play. Offline with NeedDownload shows none
        // of the three buttons.
        playButton.gameObject.SetActive(state.Item1 == State.NoNeed || (state.Item1 == State.NeedUpdate && !GameManager.IsOnline));
        updateButton.gameObject.SetActive(state.Item1 == State.NeedUpdate && GameManager.IsOnline);
        downloadButton.gameObject.SetActive(state.Item1 == State.NeedDownload && GameManager.IsOnline);
    }

    /// <summary>
    /// Removes the shown game, then the hide trigger runs. If more games are queued, ShowPopup runs
    /// at once and sets the show trigger for the next one.
    /// </summary>
    private void NextPopup()
    {
        gamesPopups.RemoveAt(0);
        
        anim.SetTrigger(Hide);
        
        if (gamesPopups.Count <= 0)
        {
            isShowingPopup = false;
            return;
        }
        
        isShowingPopup = false;
        ShowPopup();
    }

    public void PlayGame()
    {
        GameManager.Instance.FindGameLink(actualGameData).PlayGame();
        NextPopup();
    }

    public void UpdateGame()
    {
        GameManager.Instance.FindGameLink(actualGameData).UpdateGame();
        NextPopup();
    }

    public void DownloadGame()
    {
        GameManager.Instance.FindGameLink(actualGameData).DownloadGame();
        NextPopup();
    }
    
    public void CancelGame() => NextPopup();
}
