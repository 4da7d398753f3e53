// Stand-in for Photon PUN 1's PhotonView, PhotonStream, [PunRPC] and the sync views (online-play library; the real one can't be had here).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public partial class PunRPC : Attribute
{
}

/// <summary>Implemented by components that write and read their state in a PhotonStream.</summary>
public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

/// <summary>
/// The values one OnPhotonSerializeView writes and another reads back, in order (a queue).
/// </summary>
public partial class PhotonStream
{
    private readonly bool write;
    private readonly Queue<object> data;

    public bool isWriting
    {
        get { return write; }
    }

    public void SendNext(object obj)
    {
        if (!write)
        {
            Debug.LogError("Error: you cannot write/send to a stream that is set to read");
            return;
        }
        data.Enqueue(obj);
    }

    public object ReceiveNext()
    {
        if (write)
        {
            Debug.LogError("Error: you cannot read this stream that you are writing!");
            return null;
        }
        return data.Dequeue();
    }
}

/// <summary>Who sent an RPC or an instantiation, when, and through which view.</summary>
public partial struct PhotonMessageInfo
{
    private readonly int timeInt;
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, int timestamp, PhotonView view)
    {
        sender = player;
        timeInt = timestamp;
        photonView = view;
    }

    public double timestamp
    {
        get { return (uint)timeInt / 1000.0; }
    }

    public override string ToString()
    {
        return string.Format("[PhotonMessageInfo: Sender='{1}' Senttime={0}]", timestamp, sender);
    }
}

/// <summary>
/// Identifies a networked object by its viewID (ownerId * 1000 + n) and tells whether the local
/// player owns it. Views with a viewID are found by PhotonView.Find.
/// </summary>
public partial class PhotonView : MonoBehaviour
{
    public int ownerId;
    public int instantiationId;
    private int viewIdField;
    [NonSerialized] private object[] instantiationDataField;
    [NonSerialized] private bool registered;

    public int viewID
    {
        get { return viewIdField; }
        set
        {
            PhotonNetwork.UnregisterView(this);
            ownerId = value / PhotonNetwork.MAX_VIEW_IDS;
            viewIdField = value;
            if (value != 0)
            {
                PhotonNetwork.RegisterView(this);
            }
        }
    }

    internal bool Registered
    {
        get { return registered; }
        set { registered = value; }
    }

    public object[] instantiationData
    {
        get { return instantiationDataField; }
        set { instantiationDataField = value; }
    }

    /// <summary>The owning player, or null for a scene view or a player not in this room.</summary>
    public PhotonPlayer owner
    {
        get { return PhotonNetwork.FindPlayer(ownerId); }
    }

    private bool isOwnerActive
    {
        get { return ownerId != 0 && owner != null; }
    }

    /// <summary>True for the local player's views, and for views without an active owner on the master client.</summary>
    public bool isMine
    {
        get { return ownerId == PhotonNetwork.player.ID || (!isOwnerActive && PhotonNetwork.isMasterClient); }
    }

    public void TransferOwnership(PhotonPlayer newOwner)
    {
        TransferOwnership(newOwner.ID);
    }

    public void TransferOwnership(int newOwnerId)
    {
        ownerId = newOwnerId;
    }

    /// <summary>Calls the [PunRPC] method on this GameObject's components when the targets include the local player.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, null, parameters);
    }

    /// <summary>Calls the [PunRPC] method here when targetPlayer is the local player.</summary>
    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, PhotonTargets.Others, targetPlayer, parameters);
    }

    public static PhotonView Find(int viewID)
    {
        return PhotonNetwork.FindView(viewID);
    }

    private void Awake()
    {
        if (viewIdField != 0)
        {
            PhotonNetwork.RegisterView(this);
        }
    }

    private void OnDestroy()
    {
        PhotonNetwork.UnregisterView(this);
    }

    public override string ToString()
    {
        return string.Format("View ({0}) {1} (owner {2})", viewIdField, gameObject != null ? gameObject.name : "GO==null", ownerId);
    }
}

/// <summary>Settings of one PhotonTransformView channel.</summary>
public partial class PhotonTransformViewPositionModel
{
    public bool SynchronizeEnabled;
}

public partial class PhotonTransformViewRotationModel
{
    public bool SynchronizeEnabled;
}

/// <summary>Synchronises a transform over the network; offline it only keeps its settings.</summary>
public partial class PhotonTransformView : MonoBehaviour
{
    public PhotonTransformViewPositionModel m_PositionModel = new PhotonTransformViewPositionModel();
    public PhotonTransformViewRotationModel m_RotationModel = new PhotonTransformViewRotationModel();
}

/// <summary>Synchronises a Rigidbody2D's velocities; offline it only keeps its switch.</summary>
public partial class PhotonRigidbody2DView : MonoBehaviour
{
    public bool syncEnabled = true;

    public void EnableSync(bool enable)
    {
        syncEnabled = enable;
    }
}

namespace Photon
{
    /// <summary>Base class for components that take PUN's callbacks; the callbacks are found by name.</summary>
    public partial class PunBehaviour : UnityEngine.MonoBehaviour
    {
    }
}
