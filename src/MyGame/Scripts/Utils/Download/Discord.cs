/*
 * Sends a bug report to a Discord webhook as one red embed built from groups of text lines.
 * BugReport copies the caller's line groups and starts IBugReport on the ErrorData instance. That
 * coroutine turns <b>, <i> and <u> tags into Discord markdown, adds a divider field and a titled
 * field for each group, serializes the result with Newtonsoft.Json and posts it. The nested Embed
 * classes and WebhookBody only carry the JSON shape. The completion callback runs once the request
 * has ended, whatever its outcome.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public static class Discord
{
    /// <summary>
    /// Opening and closing tags map to the same marker, so "&lt;b&gt;url&lt;/b&gt;" becomes
    /// "**url**"; tags not listed here are left as they are.
    /// </summary>
    private static readonly Dictionary<string, string> DiscordFormat = new()
    {
        { "<b>", "**" },
        { "</b>", "**" },
        { "<i>", "*" },
        { "</i>", "*" },
        { "<u>", "__" },
        { "</u>", "__" }
    };
    
    /// <summary>
    /// Each inner array is one report section whose first entry is its title, so every inner array
    /// needs at least one entry. ErrorData.Instance must already exist, since it hosts the
    /// coroutine.
    /// </summary>
    public static void BugReport(string[][] messages, System.Action onCompleted)
    {         
        // The coroutine rewrites lines in place, so it works on copies and the caller's arrays
        // keep their tags.
        var messagesCopy = new string[messages.Length][];
        
        for (var i = 0; i < messages.Length; i++)
        {
            messagesCopy[i] = new string[messages[i].Length];
            System.Array.Copy(messages[i], messagesCopy[i], messages[i].Length);
        }
        
        ErrorData.Instance.StartCoroutine(IBugReport(messagesCopy, onCompleted));
    }
    
    private static IEnumerator IBugReport(string[][] messages, System.Action onCompleted)
    {
        // Formatting runs before the embed is built, so both field names and field values carry
        // markdown.
        foreach (var message in messages)
        {
            for (var i = 0; i < message.Length; i++)
            {
                message[i] = ApplyDiscordFormat(message[i]);
            }
        }
        
        // Le format de ton message
        var embed = new Embed
        {
            title = "Auto Bug Report",
            color = 0xFF0000,
            fields = new List<EmbedField>(),
            footer = new EmbedFooter
            {
                text = $"Error time: {System.DateTime.Now:yyyy-MM-dd HH:mm:ss}",
            }
        };
        
        // Each section gives two fields: an unnamed divider line, then the section itself. For
        // example, {"<b>IDownloadData()</b>", "a", "b"} gives name "**IDownloadData()**" and value
        // "a\nb".
        foreach (var message in messages)
        {
            embed.fields.Add(new EmbedField
            {
                name = "",
                value = $"──────────────────────────────",
                inline = false
            });
            embed.fields.Add(new EmbedField
            {
                name = message[0],
                value =string.Join("\n", WithoutHeader(message)),
                inline = false
            });
        }

        // The embed is wrapped in a one-element array, so the serialized body holds a single
        // embed.
        var json = new WebhookBody<Embed[]>(
            new [] { embed }
        );

        // Sérialiser en JSON
        var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(json);
        
        var request = new UnityWebRequest(GameManager.BugReportWebhookUrl, "POST");
        var bodyRaw = new UTF8Encoding().GetBytes(jsonData);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        // The coroutine resumes here only after the POST has completed or failed.
        yield return request.SendWebRequest();

        switch (request.result)
        {
            case UnityWebRequest.Result.ConnectionError:
            case UnityWebRequest.Result.ProtocolError:
                Debug.LogError("Erreur en envoyant le message à Discord : " + request.error);
                break;
            default:
            {
                // A successful webhook post answers 204 No Content, so any other status on a
                // non-error result is logged along with the response body.
                if (request.responseCode != 204)
                    Debug.LogError("Erreur en envoyant le message à Discord : " + request.downloadHandler.text);
                else
                    if (!Debug.isDebugBuild) Debug.Log("Message envoyé à Discord avec succès !");
                break;
            }
        }
        
        // Runs on every path, including failures, so callers continue whether or not the report
        // was delivered.
        onCompleted?.Invoke();
    }
    
    
    /// <summary>
    /// Each replacement is applied over the whole string. No key contains another, so iteration
    /// order does not change the result.
    /// </summary>
    private static string ApplyDiscordFormat(string input)
    {
        foreach (var pair in DiscordFormat)
        {
            input = input.Replace(pair.Key, pair.Value);
        }

        return input;
    }
    
    /// <summary>
    /// Drops the title entry; a one-entry section gives an empty array, and its field value becomes
    /// "".
    /// </summary>
    private static string[] WithoutHeader(string[] message)
    {
        var result = new string[message.Length - 1];
        System.Array.Copy(message, 1, result, 0, message.Length - 1);
        return result;
    }
    
    /// <summary>
    /// Lowercase property names become the JSON keys of the embed. The color is the RGB value as an
    /// integer, so 0xFF0000 is red.
    /// </summary>
    [System.Serializable]
    public class Embed
    {
        public string title { get; set; }
        public int color { get; set; }
        public List<EmbedField> fields { get; set; }
        public EmbedFooter footer { get; set; }
    }

    [System.Serializable]
    public class EmbedField
    {
        public string name { get; set; }
        public string value { get; set; }
        public bool inline { get; set; }
    }

    [System.Serializable]
    public class EmbedFooter
    {
        public string text { get; set; }
    }
}

// Corps du webhook : Discord attend {"embeds": [...]}
[System.Serializable]
public class WebhookBody<T>
{
    public T embeds { get; set; }

    public WebhookBody(T embeds)
    {
        this.embeds = embeds;
    }
}
