/*
 * Runs the account panel of the menu. OnPingFinished hides all four panels, then either starts
 * AutoLogin with the hash code that AccountManager has stored or shows the not-connected panel.
 * Login, Register and AutoLogin all go through AccountManager coroutines and finish in callbacks.
 * A login counts as successful only when three checks pass in turn: the response is non-empty, it
 * has no literal "data":null, and the parsed username is non-empty. On success the result is
 * stored in AccountManager.clientAccount. Every login attempt, and every friend added or removed,
 * fetches the friends list again and rebuilds the friend rows under friendsContainer. Progress for
 * the profile and friends steps is reported through GameManager's two progress texts.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LoginManager : MonoBehaviour
{
    /// <summary>
    /// Awake assigns this, so it points at the most recently awakened LoginManager and is null
    /// before any Awake has run.
    /// </summary>
    public static LoginManager Instance;
    [Header("References")]
    public GameObject connectedMenu;
    /// <summary>
    /// DisplayUsername writes the same string to every entry, either the account username or the
    /// not-connected placeholder.
    /// </summary>
    public TMP_Text[] usernameDisplays;
    [Space(5)] public Transform friendsContainer;
    public GameObject friendPrefab;
    public TMP_InputField friendUsernameInput;
    [Space(10)] public GameObject notConnectedMenu;
    [Space(10)] public GameObject loginMenu;
    public TMP_InputField loginUsernameInput;
    public TMP_InputField loginPasswordInput;
    public TMP_Text loginErrorText;
    [Space(10)] public GameObject registerMenu;
    public TMP_InputField registerUsernameInput;
    public TMP_InputField registerPasswordInput;
    public TMP_InputField registerConfirmPasswordInput;
    public TMP_Text registerErrorText;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// All four panels are turned off first, so only the branch taken below turns one back on.
    /// Without a stored session, both progress texts are marked failed at once. With one, AutoLogin
    /// sets their final state later, once the server has answered.
    /// </summary>
    public void OnPingFinished()
    {
        GameManager.Instance.SetProgressText(GameManager.Instance.profilConnexionText, 0, 1,
            "connexion au profile");
        
        connectedMenu.SetActive(false);
        notConnectedMenu.SetActive(false);
        loginMenu.SetActive(false);
        registerMenu.SetActive(false);

        // An empty string counts as "no session", and OnDisconnectButtonPressed logs out by saving
        // an empty string.
        string hashCode = AccountManager.LoadHashCode();
        if(!string.IsNullOrEmpty(hashCode))
        {
            GameManager.Instance.SetProgressText(GameManager.Instance.friendsDownloadText, 0, 1,
                "récupération des amis");
            StartCoroutine(AutoLogin(hashCode));
        }
        else
        {
            GameManager.Instance.SetProgressText(GameManager.Instance.profilConnexionText, 1, 1,
                "connexion au profile <b>(échouée)</b>");
            
            DisplayUsername("<i>Non connecté</i>");
            notConnectedMenu.SetActive(true);
            
            GameManager.Instance.SetProgressText(GameManager.Instance.friendsDownloadText, 1, 1,
                "récupération des amis <b>(échouée)</b>");
        }
    }
    
    public void OnLoginButtonPressed()
    {
        notConnectedMenu.SetActive(false);
        loginMenu.SetActive(true);
        loginErrorText.text = "";
    }

    public void OnRegisterButtonPressed()
    {
        notConnectedMenu.SetActive(false);
        registerMenu.SetActive(true);
        registerErrorText.text = "";
    }
    
    /// <summary>
    /// Only empty fields are rejected here; Login checks the credentials against the server.
    /// </summary>
    public void OnLoginSubmitButtonPressed()
    {
        string username = loginUsernameInput.text;
        string password = loginPasswordInput.text;

        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            loginErrorText.text = "Please enter both username and password.";
            return;
        }

        StartCoroutine(Login(username, password));
    }

    public void OnLoginBackButtonPressed()
    {
        loginMenu.SetActive(false);
        notConnectedMenu.SetActive(true);
    }

    public void OnDisconnectButtonPressed()
    {
        // Saving an empty hash code makes the next OnPingFinished take the not-connected branch
        // instead of auto-logging in.
        AccountManager.SaveHashCode("");
        AccountManager.clientAccount = null;
        DisplayUsername("<i>Non connecté</i>");
        connectedMenu.SetActive(false);
        notConnectedMenu.SetActive(true);
    }

    /// <summary>
    /// The callback runs once AccountManager.GetAccount has a response. clientAccount is assigned
    /// as soon as the JSON parses, before the username check. So a parsed reply with an empty
    /// username still replaces clientAccount, even though the failure path below runs.
    /// </summary>
    IEnumerator Login(string username, string password)
    {
        loginErrorText.text = "Logging in...";

        string hashCode = AccountManager.GenerateHashCode(username, password);
        yield return StartCoroutine(AccountManager.GetAccount(hashCode, (accountInfo) =>
        {
            if (!string.IsNullOrEmpty(accountInfo))
            {
                // This substring test runs on the raw response text before parsing. For example, a
                // body of {"data":null} stops here and falls through to the error message.
                if (!accountInfo.Contains("\"data\":null"))
                {
                    AccountManager.clientAccount = JsonUtility.FromJson<AccountData>(accountInfo).data;
                    if (!string.IsNullOrEmpty(AccountManager.clientAccount.username))
                    {
                        AccountManager.SaveHashCode(hashCode);
                        DisplayUsername(AccountManager.clientAccount.username);

                        loginMenu.SetActive(false);
                        registerMenu.SetActive(false);
                        connectedMenu.SetActive(true);

                        // Friends are requested only after the panels have switched to the
                        // connected view.
                        StartCoroutine(GetFriends());

                        return;
                    }
                }
            }

            // Reached whenever any of the three checks fails. The friends list is still fetched,
            // and the "Logging in..." text is replaced by the error.
            StartCoroutine(GetFriends());
            loginErrorText.text = "Nom d'utilisateur ou mot de passe incorrect";
        }));
    }

    public void OnRegisterSubmitButtonPressed()
    {
        string username = registerUsernameInput.text;
        string password = registerPasswordInput.text;
        string confirmPassword = registerConfirmPasswordInput.text;

        // Checks run in order: empty fields first, then the confirmation. For example, password
        // "a" with confirmation "b" gets the mismatch message, while an empty username gets the
        // first message whatever the passwords are.
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            registerErrorText.text = "Veuillez entrer un nom d'utilisateur et un mot de passe";
            return;
        }

        if (password != confirmPassword)
        {
            registerErrorText.text = "Les deux mots de passe ne correspondent pas";
            return;
        }

        StartCoroutine(Register(username, password));
    }

    public void OnRegisterBackButtonPressed()
    {
        registerMenu.SetActive(false);
        notConnectedMenu.SetActive(true);
    }
    
    /// <summary>
    /// On success this chains straight into Login with the same credentials. Login writes its
    /// progress and errors to loginErrorText, not registerErrorText, and on success it turns off
    /// registerMenu itself.
    /// </summary>
    IEnumerator Register(string username, string password)
    {
        registerErrorText.text = "Registering...";
        
        // CreateAccount receives this hash code, and Login computes it again from the same
        // username and password.
        string hashCode = AccountManager.GenerateHashCode(username, password);
        yield return StartCoroutine(AccountManager.CreateAccount(username, password, hashCode, (success, message) =>
        {
            if (success)
            {
                StartCoroutine(Login(username, password));
            }
            else
            {
                registerErrorText.text = message;
            }
        }));
    }
    
    /// <summary>
    /// Makes the same three checks as Login, but it does not save the hash code again. On failure
    /// it marks the profile step failed and shows the not-connected panel instead of writing an
    /// error text. Friends are fetched on both paths.
    /// </summary>
    IEnumerator AutoLogin(string hashCode)
    {
        yield return StartCoroutine(AccountManager.GetAccount(hashCode, (accountInfo) =>
        {
            if (!string.IsNullOrEmpty(accountInfo))
            {
                if (!accountInfo.Contains("\"data\":null"))
                {
                    AccountManager.clientAccount = JsonUtility.FromJson<AccountData>(accountInfo).data;
                    if (!string.IsNullOrEmpty(AccountManager.clientAccount.username))
                    {
                        GameManager.Instance.SetProgressText(GameManager.Instance.profilConnexionText, 1, 1,
                            "connexion au profil");
                        
                        DisplayUsername(AccountManager.clientAccount.username);
                        connectedMenu.SetActive(true);
                        StartCoroutine(GetFriends());
                        return;
                    }
                }
            }
            
            GameManager.Instance.SetProgressText(GameManager.Instance.profilConnexionText, 1, 1,
                "connexion au profile <b>(échouée)</b>");

            DisplayUsername("<i>Non connecté</i>");
            notConnectedMenu.SetActive(true);
            StartCoroutine(GetFriends());
        }));
    }
    
    /// <summary>
    /// The friends progress text is marked successful only when parsing gives a non-null data
    /// array; that path returns early. Every other path shows an empty list and falls through to
    /// the failed text at the end.
    /// </summary>
    IEnumerator GetFriends()
    {
        yield return StartCoroutine(AccountManager.GetFriends(friendsInfo =>
        {
            if (friendsInfo != null)
            {
                try
                {
                    FriendsData friendsData = JsonUtility.FromJson<FriendsData>(friendsInfo);

                    if (friendsData != null && friendsData.data != null)
                    {
                        GameManager.Instance.SetProgressText(GameManager.Instance.friendsDownloadText, 1, 1,
                            "récupération des amis");
                        DisplayFriends(friendsData.data);
                        return;
                    }
                    else
                    {
                        Debug.Log("No friends data found.");
                        // There is no return here, so control leaves the try and reaches the
                        // failed progress text below.
                        DisplayFriends(Array.Empty<string>());
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("Failed to parse friends data: " + ex.Message);
                    DisplayFriends(Array.Empty<string>());
                }
            }
            else
            {
                Debug.LogError("Failed to retrieve friends.");
                DisplayFriends(Array.Empty<string>());
            }
            
            GameManager.Instance.SetProgressText(GameManager.Instance.friendsDownloadText, 1, 1,
                "récupération des amis <b>(échouée)</b>");
        }));
    }

    private void DisplayUsername(string username)
    {
        foreach (var usernameDisplay in usernameDisplays)
        {
            usernameDisplay.text = username;
        }
    }
    
    /// <summary>
    /// Destroy takes effect at the end of the frame, so removing children while looping over
    /// friendsContainer does not skip any. For that frame, the old rows still exist beside the new
    /// ones.
    /// </summary>
    private void DisplayFriends(string[] friends)
    {
        foreach (Transform child in friendsContainer)
        {
            Destroy(child.gameObject);
        }
        
        foreach (var friend in friends)
        {
            // Each prefab instance takes its name text from its first TMP_Text child and its
            // remove action from its first Button child.
            var friendObj = Instantiate(friendPrefab, friendsContainer);
            friendObj.GetComponentInChildren<TMP_Text>().text = friend;
            
            var removeButton = friendObj.GetComponentInChildren<Button>();
            // A foreach variable is new on each pass, so every button's lambda removes its own
            // friend's name.
            removeButton.onClick.AddListener(() => RemoveFriend(friend));
        }
    }
    
    private void RemoveFriend(string friendUsername)
    {
        // The result arguments are discarded; the list is fetched again whether or not the removal
        // succeeded.
        StartCoroutine(AccountManager.RemoveFriend(friendUsername, (_, _) =>
        {
            StartCoroutine(GetFriends());
        }));
    }

    public void AddFriend()
    {
        // The input text is sent as it is, including an empty string, and the field is left
        // filled.
        StartCoroutine(AccountManager.AddFriend(friendUsernameInput.text, (_, _) =>
        {
            StartCoroutine(GetFriends());
        }));
    }
}
