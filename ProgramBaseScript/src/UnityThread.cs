/*
 * Other threads enqueue actions under a lock; the single instance made by initUnityThread runs
 * them in Update in arrival order. Until that instance exists, actions just wait.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs actions handed over from other threads in the main thread's Update.
/// </summary>
public class UnityThread : MonoBehaviour
{
    private static UnityThread instance;
    private static readonly Queue<Action> actions = new Queue<Action>();

    public static void initUnityThread()
    {
        if (instance == null)
        {
            instance = new GameObject("UnityThread").AddComponent<UnityThread>();
        }
    }

    public static void ExecuteInUpdate(Action action)
    {
        lock (actions)
        {
            actions.Enqueue(action);
        }
    }

    void Update()
    {
        while (true)
        {
            Action action;
            lock (actions)
            {
                if (actions.Count == 0) return;
                action = actions.Dequeue();
            }
            // Runs outside the lock, so an action may enqueue more, which run in this same Update.
            action();
        }
    }
}
