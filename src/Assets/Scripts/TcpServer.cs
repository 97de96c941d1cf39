/*
 * Runs a TCP listener on the loopback address, port 5000, in a background thread. Each accepted
 * client is handled on the thread pool. Its first read, up to 1024 bytes, is decoded as UTF-8 and,
 * if it has the form "start/<game>", passed to PopupManager.AddPopup on the main thread through
 * UnityMainThreadDispatcher. OnApplicationQuit clears isRunning and stops the listener, which ends
 * the blocking accept, then waits for the thread to finish.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PimDeWitte.UnityMainThreadDispatcher;
using UnityEngine;

public class TcpServer : MonoBehaviour
{
    private TcpListener listener;
    private Thread listenerThread;
    public PopupManager popupManager;

    /// <summary>
    /// Written on the main thread and read by the listener thread, so it is volatile.
    /// </summary>
    private volatile bool isRunning = true;

    void Start()
    {
        try
        {
            Debug.Log("Initialisation du serveur...");
            listenerThread = new Thread(ListenForClients) { IsBackground = true };
            listenerThread.Start();
            // This is logged as soon as the thread starts, before the listener has bound. A
            // binding error appears later, from the catch blocks in ListenForClients.
            Debug.Log($"Serveur TCP démarré sur IP : {IPAddress.Loopback} et port : 5000");
        }
        catch (Exception e)
        {
            Debug.LogError($"Erreur lors de l'initialisation du serveur : {e.Message}");
        }
    }

    void OnApplicationQuit()
    {
        try
        {
            Debug.Log("Fermeture du serveur...");
            isRunning = false;
            
            // The listener is created on the other thread, so it may still be null here.
            listener?.Stop();
            
            if (listenerThread != null && listenerThread.IsAlive)
            {
                listenerThread.Join(); 
            }

            Debug.Log("Thread du serveur arrêté proprement.");
        }
        catch (Exception e)
        {
            Debug.LogError($"Erreur lors de la fermeture du serveur : {e.Message}");
        }
    }

    private void ListenForClients()
    {
        try
        {
            listener = new TcpListener(IPAddress.Loopback, 5000);
            listener.Start();
            Debug.Log("En attente de connexions clients...");
            
            while (isRunning)
            {
                // This call blocks. listener.Stop makes it throw, usually a SocketException, which
                // ends the loop.
                TcpClient client = listener.AcceptTcpClient();
                
                // A client accepted after shutdown has started is not passed on.
                if (isRunning)
                {
                    Debug.Log($"Nouvelle connexion client acceptée : {client.Client.RemoteEndPoint}");
                    ThreadPool.QueueUserWorkItem(HandleClientComm, client);
                }
            }
        }
        catch (SocketException se)
        {
            Debug.Log($"Arrêt du serveur en cours (SocketException) : {se.Message}");
        }
        catch (Exception ex)
        {
            Debug.LogError($"Erreur dans ListenForClients : {ex.Message}");
        }
    }

    private void HandleClientComm(object clientObj)
    {
        TcpClient client = (TcpClient)clientObj;
        try
        {
            NetworkStream stream = client.GetStream();
            Debug.Log("Lecture des données depuis le client...");

            byte[] buffer = new byte[1024];
            // Only one Read is made: longer messages are cut at 1024 bytes, and a message split
            // across packets is read in part.
            int bytesRead = stream.Read(buffer, 0, buffer.Length);

            if (bytesRead > 0)
            {
                string data = Encoding.UTF8.GetString(buffer, 0, bytesRead);
                Debug.Log($"Message reçu du client : {data}");

                AddPopupOnMainThread(data);
            }
            else
            {
                Debug.LogWarning("Aucune donnée reçue du client.");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Erreur lors de la gestion du client : {ex.Message}");
        }
        finally
        {
            Debug.Log("Fermeture de la connexion client.");
            client.Close();
        }
    }

    private void AddPopupOnMainThread(string message)
    {
        try
        {
            // "start/chess" gives "chess", "start/a/b" gives "a", and a trailing newline stays in
            // the name, so "start/chess\n" gives "chess\n".
            var parts = message.Split('/');
            if (parts.Length > 1 && parts[0] == "start")
            {
                Debug.Log($"Ajout d'un popup pour le jeu : {parts[1]}");
                // AddPopup works on Unity objects, so it is queued to run on the main thread
                // instead of on this pool thread.
                UnityMainThreadDispatcher.Instance().Enqueue(() => { popupManager.AddPopup(parts[1]); });
            }
            else
            {
                Debug.LogWarning($"Message reçu dans un format inattendu : {message}");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Erreur lors de l'ajout du popup : {ex.Message}");
        }
    }
}
