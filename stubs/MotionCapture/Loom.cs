// Stand-in for the motion-capture plug-in's Loom: work queued from any thread runs on the main
// thread, in the order it was queued, in the Loom's Update.
using System;
using System.Collections.Concurrent;
using UnityEngine;

public class Loom : MonoBehaviour
{
    public static Loom Instance;

    ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        Action action;
        while (actions.TryDequeue(out action))
        {
            action();
        }
    }

    public void AddEventOnMainThread(Action action)
    {
        actions.Enqueue(action);
    }
}
