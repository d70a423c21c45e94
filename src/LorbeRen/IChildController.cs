/*
 * Declares one read-only property that exposes a ChildController.
 */
using UnityEngine;

namespace LorbeRen
{
    public interface IChildController
    {
        ChildController childController { get; }
    }
}
