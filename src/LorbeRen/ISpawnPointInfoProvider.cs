/*
 * Returns the logical position of a spawn point, and pointID defaults to 0 when it is omitted.
 */
using UnityEngine;

namespace LorbeRen
{
    public interface ISpawnPointInfoProvider
    {
        Vector3 GetSpawnPointLogicalPosition(int pointID = 0);
    }
}
