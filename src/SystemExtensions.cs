using System;
using UnityEngine;

/// <summary>
/// Marker attribute only. The constructor ignores its type argument, so it carries no data.
/// </summary>
public sealed class MonoPInvokeCallbackAttribute : Attribute
{
    public MonoPInvokeCallbackAttribute(Type type) { }
}


/// <summary>Provides common and useful GameObject extension methods.</summary>
static public class GameObjectExtensions
{

    /// <summary>> Deprecated. This is the same as using gameObject.activeInHierarchy</summary>
    static public bool GetActive(this GameObject target)
    {
        // True only when the object and all of its parents are active.
        return target.activeInHierarchy;
    }
}


/// <summary>
/// Used to store info about a friend's online state and in which room he/she is.
/// </summary>
/// <remarks>Use with PhotonNetwork.Friends.</remarks>
public class FriendInfo
{
    [Obsolete("Use UserId.")]
    public string Name { get { return this.UserId; } }

    /// <summary>Unique User ID (in Photon).</summary>
    public string UserId { get; protected internal set; }

    /// <summary>True if this user is currently online.</summary>
    public bool IsOnline { get; protected internal set; }

    /// <summary>The room this user is in. Null if not known / not online.</summary>
    public string Room { get; protected internal set; }

    /// <summary>If InRoom is true, this can be false when the user is in a private room.</summary>
    public bool IsInRoom { get { return this.IsOnline && !string.IsNullOrEmpty(this.Room); } }

    public override string ToString()
    {
        // Example: an online user with a room gives "id\t is: playing", online without a room
        // gives "on master", and offline gives "offline".
        return string.Format("{0}\t is: {1}", this.UserId, !this.IsOnline?"offline":this.IsInRoom?"playing":"on master");
    }
}
