// Stand-in for Photon PUN classic's PhotonHandler, for running the game's scripts off-engine:
// the hidden object whose Update hands out the client's callbacks, a frame after the calls that caused them.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PhotonHandler : Photon.MonoBehaviour
{
    public static bool AppQuits;

    static PhotonHandler instance;
    static readonly Queue<Action> pending = new Queue<Action>();

    internal static void Later(Action callback)
    {
        if (instance == null)
            instance = new GameObject("PhotonMono").AddComponent<PhotonHandler>();
        pending.Enqueue(callback);
    }

    internal static void Clear()
    {
        pending.Clear();
    }

    void Update()
    {
        while (pending.Count > 0)
            pending.Dequeue()();
    }

    void OnApplicationQuit()
    {
        AppQuits = true;
    }
}
