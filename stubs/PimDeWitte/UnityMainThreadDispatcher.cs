// Remplaçant du script tiers PimDeWitte.UnityMainThreadDispatcher (aucun registre ne le sert),
// écrit d'après son seul appelant, TcpServer : les actions mises en file depuis n'importe quel fil
// tournent sur le fil principal, dans Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PimDeWitte.UnityMainThreadDispatcher
{
    public class UnityMainThreadDispatcher : MonoBehaviour
    {
        private static readonly Queue<Action> actions = new();
        private static UnityMainThreadDispatcher instance;

        public static UnityMainThreadDispatcher Instance() => instance;

        private void Awake()
        {
            instance = this;
        }

        public void Enqueue(Action action)
        {
            lock (actions) actions.Enqueue(action);
        }

        private void Update()
        {
            while (true)
            {
                Action action;
                lock (actions)
                {
                    if (actions.Count == 0) return;
                    action = actions.Dequeue();
                }
                action();
            }
        }
    }
}
