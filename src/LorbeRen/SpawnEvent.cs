/*
 * Serializable description of one timed spawn: the prefab, its point in the normalized play
 * interval, the spawn point, the action on direction change and the spawn options. It also holds
 * runtime-only fields that are not serialized.
 */
using UnityEngine;

namespace LorbeRen
{
    [System.Serializable]
    public class SpawnEvent
    {
        [HideInInspector]
        public string Name;
        public GameObject Prefab;

        [Tooltip("Нормализованное время в интервале [0..1], в которое должен произойти спавн. Реальная длительность интервала Play Time задается в компоненте AATransform.")]
        [Range(0, 1)]
        public float SpawnTime;
        [Tooltip("Время спавна в секундах (для справки). Длительность интервала Play Time задается в компоненте AATransform.")]
        [ReadOnly]
        public float SpawnInSeconds;
        /// <summary>
        /// Fields marked NonSerialized are not saved by Unity and start at their defaults after
        /// each load.
        /// </summary>
        [System.NonSerialized]
        public int ActualSpawnTime;
        [System.NonSerialized]
        public int NextSpawnTime;

        [Tooltip("Номер точки спавна, определенной в компоненте AATransform. Если задана -1 или несуществующий номер точки, то спавн произойдет в текущей позиции трансформа.")]
        public int SpawnPointID;
        [Tooltip("При изменении направления в компоненте AATransform можно переместить инстанцированный объект в новую позицию точки спавна или уничтожить объект и сразу инстанцировать в новой позиции.")]
        public OnDirChangeActions OnDirChange;

        [Label("Options")]
        public SpawnParams SpawnParams;

        [System.NonSerialized]
        public AASpawnedObject instanceAASpawnedObject;
        [System.NonSerialized]
        public float SpawnAltitudeOffset;
        [System.NonSerialized]
        public int SpawnCounter;
    }
}
