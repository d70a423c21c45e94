/*
 * Declares an integer direction and an update event that carries no arguments.
 */
using UnityEngine;

namespace LorbeRen
{
    public interface IDirectionUpdater
    {
        event DirectionUpdateDelegate DirectionUpdate_subscription;

        int direction { get; }
    }
}
