// Stand-in for Photon PUN classic's PhotonView, Photon.MonoBehaviour and the RPC types, for running the game's scripts off-engine.
// This client is alone in its room: an RPC to Others reaches nobody, any other target runs here at once.
using System;
using System.Reflection;
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public class PhotonStream
{
}

public struct PhotonMessageInfo
{
}

public class PhotonView : Photon.MonoBehaviour
{
    public int viewID;
    public int ownerId;
    public int instantiationId;

    public object[] instantiationData { get { return PhotonNetwork.GetInstantiationData(instantiationId); } }

    // Scene objects (owner 0) belong to the master client.
    public PhotonPlayer owner
    {
        get { return ownerId == 0 ? null : ownerId == PhotonNetwork.player.ID ? PhotonNetwork.player : new PhotonPlayer(ownerId); }
    }

    public bool isMine { get { return ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID; } }

    /// <summary>
    /// Only the local ownerId changes here, while PUN also sends the transfer to the room. A null
    /// owner gives 0 here, where PUN reads its ID.
    /// </summary>
    public void TransferOwnership(PhotonPlayer newOwner)
    {
        ownerId = newOwner != null ? newOwner.ID : 0;
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered)
            return;
        bool found = false;
        foreach (UnityEngine.MonoBehaviour behaviour in GetComponents<UnityEngine.MonoBehaviour>())
        {
            MethodInfo method = FindRpc(behaviour.GetType(), methodName, parameters);
            if (method != null)
            {
                found = true;
                method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, parameters, null);
            }
        }
        if (!found)
            Debug.Log("PhotonView " + viewID + " has no [PunRPC] method " + methodName + " that takes these " + parameters.Length + " argument(s)");
    }

    static MethodInfo FindRpc(Type type, string name, object[] args)
    {
        for (; type != null; type = type.BaseType)
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (method.Name == name && method.IsDefined(typeof(PunRPC), false) && Fits(method.GetParameters(), args))
                    return method;
        return null;
    }

    static bool Fits(ParameterInfo[] parameters, object[] args)
    {
        if (parameters.Length != args.Length)
            return false;
        for (int i = 0; i < args.Length; i++)
            if (args[i] == null ? parameters[i].ParameterType.IsValueType : !parameters[i].ParameterType.IsInstanceOfType(args[i]))
                return false;
        return true;
    }
}
