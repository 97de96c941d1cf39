using UnityEngine;

public class CommandLineHandler : MonoBehaviour
{

    /// <summary>
    /// Must be assigned, since the start command hands the game name to it.
    /// </summary>
    public PopupManager popupManager;

    void Start()
    {
        // Récupère les arguments de ligne de commande
        string[] args = System.Environment.GetCommandLineArgs();

        // Ajoute un log pour afficher les arguments reçus dans la console
        Debug.Log("Arguments de ligne de commande : " + string.Join(", ", args));

        // Si des arguments sont présents, effectue une action
        if (args.Length > 1)
        {
            string command = args[1]; // Le premier argument est souvent l'exécutable lui-même, on prend donc l'argument suivant
            Debug.Log("Argument reçu : " + command);

            // Traitement en fonction de l'argument reçu
            ParseAndHandleCommand(command);
        }
        else
        {
            Debug.Log("Aucun argument reçu.");
        }
    }

    // Méthode pour analyser et gérer l'argument
    void ParseAndHandleCommand(string command)
    {
        // Vérification du préfixe "darklauncher://"
        if (command.StartsWith("darklauncher://"))
        {
            // Extraction de la commande et des arguments
            string[] commandParts = command.Substring("darklauncher://".Length).Split('/');

            if (commandParts.Length > 0)
            {
                // Premier argument : "start"
                if (commandParts[0] == "start")
                {
                    // Deuxième argument : jeu à ouvrir
                    if (commandParts.Length > 1)
                    {
                        StartCommand(commandParts[1]);
                        Debug.Log("Téléchargement du jeu : " + commandParts[1]);
                    }
                    else
                    {
                        Debug.Log("Aucun jeu spécifié pour le téléchargement.");
                    }
                }
            }
            else
            {
                Debug.Log("Commande vide après darklauncher://.");
            }
        }
        else
        {
            Debug.Log("Commande invalide : " + command);
        }
    }

    // Méthode pour gérer la commande "start"
    void StartCommand(string gameName)
    {
        // The game name is forwarded exactly as it appeared in the link.
        popupManager.AddPopup(gameName);
    }
}
