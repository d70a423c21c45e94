/*
 * Delegate type for handlers that take a Unity Vector3 logical position and return nothing.
 */
using UnityEngine;

namespace LorbeRen
{
    public delegate void PositionUpdateDelegate(Vector3 logicalPosition);
}
