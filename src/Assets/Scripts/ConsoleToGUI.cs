using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConsoleToGUI : MonoBehaviour
{
    private string logText = "";
    private bool showGUI = false;
    /// <summary>
    /// Keeps every message received while enabled. The displayed text is rebuilt from the whole
    /// queue on each new message.
    /// </summary>
    private readonly Queue logQueue = new();

    void OnEnable()
    {
        // Paired with the removal in OnDisable so the static event does not keep calling a
        // disabled or destroyed object.
        Application.logMessageReceived += HandleLogMessage;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLogMessage;
    }

    void Update()
    {
        // F1 toggles the overlay. Messages are still collected while it is hidden.
        if (Input.GetKeyDown(KeyCode.F1))
        {
            showGUI = !showGUI;
        }
    }

    void HandleLogMessage(string message, string stackTrace, LogType logType)
    {
        // Ajouter une marque au début du message pour indiquer le type
        string formattedMessage = $"\n [{logType}] : {message}";

        // Ajout du message dans la queue avec indication de type
        logQueue.Enqueue(formattedMessage);

        // Si le message est une exception, ajouter aussi la stack trace
        if (logType == LogType.Exception)
        {
            // The stack trace is queued as its own entry right after its message.
            formattedMessage = $"\n{stackTrace}";
            logQueue.Enqueue(formattedMessage);
        }

        // Concaténer tous les messages pour les afficher dans l'ordre
        logText = string.Empty;
        foreach (string log in logQueue)
        {
            logText += log;
        }
    }

    void OnGUI()
    {
        if (showGUI)
        {
            // Afficher les logs avec les marques dans l'interface utilisateur
            GUILayout.Label(logText);
        }
    }

   
}
