/*
 * Declares two separate angle update events and the current unityAngle value.
 */
using UnityEngine;

namespace LorbeRen
{
    public interface IAngleUpdater
    {
        event AngleUpdateDelegate AngleUpdate_subscription1;
        event AngleUpdateDelegate AngleUpdate_subscription2;

        float unityAngle { get; }
    }
}
