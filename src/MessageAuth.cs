/*
 * Defines authentication messages, each storing its constructor arguments in public lower-case
 * fields.
 */
using System;
using System.Runtime.InteropServices;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Messages;

/// <summary>
/// Pairs a LoginType with a string id.
/// </summary>
public class MessageAuthData : Message
{
    public LoginType type;
    public string id;
    public MessageAuthData(Header header, LoginType type, string id) : base(header) 
    {
        this.type = type;
        this.id = id;
    }
}
public class MessageAuthResolve : Message
{
    /// <summary>
    /// A single raw byte that the constructor stores as given.
    /// </summary>
    public byte useNewUid;
    public MessageAuthResolve(Header header, byte useNewUid) : base(header)
    {
        this.useNewUid = useNewUid;
    }
}
public class MessageAuthDiscrepancy : Message
{
    /// <summary>
    /// The Guid is nullable, so the message can carry a name and rank with no id.
    /// </summary>
    public Guid? guid;
    public string name;
    public ushort rank;
    public MessageAuthDiscrepancy(Header header, Guid? guid, string name, ushort rank) : base(header)
    {
        this.guid = guid;
        this.name = name;
        this.rank = rank;
    }
}
/// <summary>
/// Carries only a header, so its type alone carries its meaning.
/// </summary>
public class MessageAuthDiscrepancyResolved : Message
{
    public MessageAuthDiscrepancyResolved(Header header) : base(header)
    {
    }
}
/// <summary>
/// Records the ResetAuthCauseType given to the constructor.
/// </summary>
public class MessageAuthReset : Message
{
    public ResetAuthCauseType cause;
    public MessageAuthReset(Header header, ResetAuthCauseType cause) : base(header)
    {
        this.cause = cause;
    }
}
