/*
 * Holds the tunable timings and sizes for a health bar's stretch-on-damage, delayed shrink and
 * highlight fade, serialized so they can be edited in the Unity inspector. The Range attributes
 * only limit what the inspector lets a designer enter.
 */
using UnityEngine;

namespace LorbeRen
{
    [System.Serializable]
    public class HBAnimParams
    {
        /// <summary>
        /// These integer fields are excluded from serialization, so they are never loaded from a
        /// saved asset and start at zero.
        /// </summary>
        [System.NonSerialized]
        public int intExpandTime;
        [System.NonSerialized]
        public int intShrinkDelay;
        [System.NonSerialized]
        public int intShrinkTime;
        [System.NonSerialized]
        public int intHighlightTime;

        [Tooltip("Длительность процесса растяжения Health Bar при нанесении урона.")]
        [Range(0.01f, 2.0f)]
        public float ExpandTime = 1.0f;

        [Tooltip("Максимальное увеличение ширины (дельта) при растяжении Health Bar в юнити-клетках.")]
        [Range(0.0f, 1.0f)]
        public float ExpandSize = 0.2f;

        /// <summary>
        /// Zero is allowed, which the inspector permits as a stretch with no wobbles.
        /// </summary>
        [Tooltip("Кол-во покачиваний Health Bar при растяжении.")]
        [Range(0, 10)]
        public int ExpandWaves = 4;

        [Space(8)]
        [Tooltip("Задержка сворачивания Health Bar после нанесения урона.")]
        [Range(0.0f, 5.0f)]
        public float ShrinkDelay = 3.5f;

        [Tooltip("Длительность сворачивания Health Bar.")]
        [Range(0.01f, 2.0f)]
        public float ShrinkTime = 0.5f;

        [Space(8)]
        [Tooltip("Продолжительность подсветки элементов (время затухания).")]
        [Range(0.01f, 2.0f)]
        public float HighlightTime = 0.5f;
    }
}
