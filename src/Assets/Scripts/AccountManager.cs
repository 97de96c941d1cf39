/*
 * Wraps the launcher's web API and a local credential file in static coroutines and helpers. Each
 * network method builds a UnityWebRequest, yields until it finishes, then reports through a
 * callback, so callers must run it with StartCoroutine and act in the callback rather than on
 * return. GenerateHashCode derives a hash code from username and password, and SaveHashCode and
 * LoadHashCode keep it on disk. The friend methods read identity from the shared clientAccount
 * field, which must be set first.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public static class AccountManager
{
    /// <summary>
    /// Base for the account and friend endpoints; each path is appended after a slash.
    /// </summary>
    private const string ApiBaseUrl = "https://api-server.example/api";
    public const string PingUrl = "https://api-server.example/api/DarkLauncher/ping";
    /// <summary>
    /// Built from the user profile folder plus a backslash-separated relative path, so it resolves
    /// under LocalLow in the Windows folder layout.
    /// </summary>
    private static readonly string hashCodeFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "AppData\\LocalLow\\ZendeRen\\Account\\hash_code.touchepas");
    /// <summary>
    /// Shared current account; AddFriend, GetFriends and RemoveFriend dereference it while building
    /// their requests, so it must be non-null before they start.
    /// </summary>
    public static Account clientAccount;

    /// <summary>
    /// Reports reachability as one bool; the callback is invoked directly, so it must not be null.
    /// </summary>
    public static IEnumerator PingServer(System.Action<bool> callback)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(PingUrl))
        {
            // Timeout is in seconds, so a server slower than 3 s is reported as unreachable.
            webRequest.timeout = 3;
            Debug.Log("Pinging server...");
            yield return webRequest.SendWebRequest();

            // Any result other than Success, including protocol and data-processing errors, counts
            // as a failed ping.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log("Ping failed: " + webRequest.error);
                callback(false);
            }
            else
            {
                Debug.Log("Ping successful!");
                callback(true);
            }
        }
    }

    /// <summary>
    /// Posts the new account as JSON and reports success plus a French message for display; a null
    /// callback is tolerated.
    /// </summary>
    public static IEnumerator CreateAccount(string username, string password, string hashCode, System.Action<bool, string> callback)
    {
        // Anonymous property names become the JSON keys verbatim: username, password, hashCode.
        var accountData = new { username, password, hashCode };
        string jsonString = JsonConvert.SerializeObject(accountData);
        byte[] jsonToSend = Encoding.UTF8.GetBytes(jsonString);

        using (UnityWebRequest webRequest = new UnityWebRequest($"{ApiBaseUrl}/Accounts/create", "POST"))
        {
            webRequest.uploadHandler = new UploadHandlerRaw(jsonToSend);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");

            yield return webRequest.SendWebRequest();

            // Only connection errors and HTTP error codes take this branch; every other result
            // goes on to parse the body.
            if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log("Error creating account: " + webRequest.error);
                callback?.Invoke(false, "Erreur de connection");
            }
            else
            {
                // Désérialisation personnalisée pour gérer le type bool
                var jsonObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(webRequest.downloadHandler.text); // Utilisation de Dictionary pour accéder directement aux clés
                                                                                                                          // Vérifier si le statut est "true"
                if (jsonObj.TryGetValue("status", out object status) && status is bool && (bool)status)
                {
                    // Reached only when the reply has a status key holding a JSON boolean true; a
                    // string "true" or a missing key falls to the else branch.
                    callback?.Invoke(true, "Compte créé avec succès");
                }
                else
                {
                    // Every non-true status is reported as a taken username, whatever the server's
                    // actual reason.
                    callback?.Invoke(false, "Un compte utilise déjà ce pseudo");
                }
            }
        }
    }

    /// <summary>
    /// Looks up an account by hash code, sent both in the URL path and as a JSON body; onResult
    /// gets the response text, or null on connection or protocol errors, and must not be null.
    /// </summary>
    public static IEnumerator GetAccount(string hashCode, System.Action<string> onResult)
    {
        var accountDataRequest = new { hashCode };
        string jsonString = JsonConvert.SerializeObject(accountDataRequest);
        byte[] jsonToSend = Encoding.UTF8.GetBytes(jsonString);

        using (UnityWebRequest webRequest = new UnityWebRequest($"{ApiBaseUrl}/Accounts/get/{hashCode}", "GET"))
        {
            webRequest.uploadHandler = new UploadHandlerRaw(jsonToSend);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");
            // Five-second timeout; a timeout surfaces as a connection error and so gives a null
            // result.
            webRequest.timeout = 5;

            yield return webRequest.SendWebRequest();

            if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log("Error retrieving account: " + webRequest.error);
                onResult(null);
            }
            else
            {
                // The body text is handed over as-is, with no parsing or status check.
                string username = webRequest.downloadHandler.text;
                onResult(username);
            }
        }
    }

    public static void SaveHashCode(string hashCode)
    {
        // Creates every missing folder in the path first, since WriteAllText throws when the
        // folder does not exist; an existing file is overwritten.
        Directory.CreateDirectory(Path.GetDirectoryName(hashCodeFilePath));
        File.WriteAllText(hashCodeFilePath, hashCode);
    }

    public static string LoadHashCode()
    {
        if (File.Exists(hashCodeFilePath))
        {
            return File.ReadAllText(hashCodeFilePath);
        }
        // A missing file yields null rather than an empty string.
        return null;
    }

    /// <summary>
    /// Hashes "username:password" as UTF-8 with SHA-256 and returns the 32-byte digest as lowercase
    /// hex, so the result is always 64 characters; for example "bob" and "pw" hash the string
    /// "bob:pw".
    /// </summary>
    public static string GenerateHashCode(string username, string password)
    {
        string combinedString = username + ":" + password;
        using (SHA256 sha256 = SHA256.Create())
        {
            byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(combinedString));
            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes)
            {
                // x2 gives two lowercase hex digits per byte with a leading zero, so byte 10
                // becomes "0a".
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }
    }


    /// <summary>
    /// Posts the current user's name and hash code with the friend's name; as in CreateAccount,
    /// only a boolean true status counts as success.
    /// </summary>
    public static IEnumerator AddFriend(string friendUsername, System.Action<bool, string> onResult)
    {
        // Throws before any request is sent if clientAccount is null.
        var addFriendData = new
        {
            username = clientAccount.username,
            hashid = clientAccount.hash_code,
            friendUsername = friendUsername
        };

        string jsonString = JsonConvert.SerializeObject(addFriendData);
        byte[] jsonToSend = Encoding.UTF8.GetBytes(jsonString);

        using (UnityWebRequest webRequest = new UnityWebRequest($"{ApiBaseUrl}/Friends/add", "POST"))
        {
            webRequest.uploadHandler = new UploadHandlerRaw(jsonToSend);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");

            yield return webRequest.SendWebRequest();

            if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log("Error adding friend: " + webRequest.error);
                onResult?.Invoke(false, "Erreur de connection");
            }
            else
            {
                // Désérialisation personnalisée pour gérer le type bool
                var jsonObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(webRequest.downloadHandler.text);

                // Vérifier si le statut est "true"
                if (jsonObj.TryGetValue("status", out object status) && status is bool && (bool)status)
                {
                    onResult?.Invoke(true, "Ami ajouté avec succès");
                }
                else
                {
                    onResult?.Invoke(false, "Erreur lors de l'ajout d'ami");
                }
            }
        }
    }

    /// <summary>
    /// Fetches the current user's friends by username in the URL; onResult gets the raw body, or
    /// null on connection or protocol errors, and must not be null.
    /// </summary>
    public static IEnumerator GetFriends(System.Action<string> onResult)
    {
        // No upload handler is set, so this GET carries no body.
        using (UnityWebRequest webRequest = new UnityWebRequest($"{ApiBaseUrl}/Friends/get/{clientAccount.username}", "GET"))
        {
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");
            webRequest.timeout = 5;

            yield return webRequest.SendWebRequest();

            if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log("Error retrieving friends: " + webRequest.error);
                onResult(null);
            }
            else
            {
                string responseData = webRequest.downloadHandler.text;
                onResult(responseData);
            }
        }
    }

    /// <summary>
    /// Same flow as AddFriend but with the DELETE verb carrying a JSON body; success again requires
    /// a boolean true status.
    /// </summary>
    public static IEnumerator RemoveFriend(string friendUsername, System.Action<bool, string> onResult)
    {
        var removeFriendData = new
        {
            username = clientAccount.username,
            hashid = clientAccount.hash_code,
            friendUsername = friendUsername
        };

        string jsonString = JsonConvert.SerializeObject(removeFriendData);
        byte[] jsonToSend = Encoding.UTF8.GetBytes(jsonString);

        using (UnityWebRequest webRequest = new UnityWebRequest($"{ApiBaseUrl}/Friends/remove", "DELETE"))
        {
            webRequest.uploadHandler = new UploadHandlerRaw(jsonToSend);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");

            yield return webRequest.SendWebRequest();

            if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log("Error removing friend: " + webRequest.error);
                onResult?.Invoke(false, "Erreur de connection");
            }
            else
            {
                // Désérialisation personnalisée pour gérer le type bool
                var jsonObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(webRequest.downloadHandler.text);

                // Vérifier si le statut est "true"
                if (jsonObj.TryGetValue("status", out object status) && status is bool && (bool)status)
                {
                    onResult?.Invoke(true, "Ami supprimé avec succès");
                }
                else
                {
                    onResult?.Invoke(false, "Erreur lors de la suppression d'ami");
                }
            }
        }
    }
}
