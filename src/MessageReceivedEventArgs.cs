/*
 * Defines two internal message classes that carry integer values for a finishing process and for
 * its result.
 */
using Assets.Scripts.Network;
using Assets.Scripts.Network.Messages;

class MessageFinishFactoryProcessFinish : Message
{
    /// <summary>
    /// Signed int id stored as the constructor receives it.
    /// </summary>
    public int internalId;

    public MessageFinishFactoryProcessFinish(Header header, int internalId) : base(header)
    {
        this.internalId = internalId;
    }
}
class MessageFinishFactoryProcessFinished : Message
{
    /// <summary>
    /// Three public int fields declared in one statement, each set from the matching constructor
    /// argument.
    /// </summary>
    public int internalId,
               premiumCost,
               result;

    public MessageFinishFactoryProcessFinished(Header header, int internalId, int premiumCost, int result) : base(header)
    {
        this.internalId = internalId;
        this.premiumCost = premiumCost;
        this.result = result;
    }
}
