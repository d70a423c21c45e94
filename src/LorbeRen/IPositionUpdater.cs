/*
 * Declares one position update event of type PositionUpdateDelegate.
 */
using UnityEngine;

namespace LorbeRen
{
    public interface IPositionUpdater
    {
        event PositionUpdateDelegate PositionUpdate_subscription;
    }
}
