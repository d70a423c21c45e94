/*
 * Describes a spawner in read-only form: every member is a getter, an event or the single
 * RespawnEvent method. It pairs a parameterless stop event with a stopped flag, and gives angle
 * and direction each with its own updater object. It also exposes the Unity transform and game
 * object, a name hash, a charge updater and projectile fly values.
 */
using System;
using UnityEngine;

namespace LorbeRen
{
    public interface ISpawner: ILoggable, IPositionable
    {
        event Action SpawnerWasStopped_subscription;
        bool             isSpawnerStopped { get; }

        float            angle            { get; }
        IAngleUpdater    angleUpdater     { get; }

        int              direction        { get; }
        IDirectionUpdater directionUpdater { get; }

        ISpawnPointInfoProvider spawnPointInfoProvider { get; }

        Transform      transform  { get; }
        GameObject      gameObject { get; }
        int              objectNameHash  { get; }

        void RespawnEvent(SpawnEvent spawnEvent);

        IChargeUpdater chargeUpdater { get; }


        int projectileFlyTime { get; }
        float projectileFlySpeed { get; }
    }
}
