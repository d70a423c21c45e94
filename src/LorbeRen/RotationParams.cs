/*
 * Serializable settings for RotationController: how the angle is set once at Play, how it is
 * updated afterward, and the values each method reads.
 */
using UnityEngine;

namespace LorbeRen
{
    [System.Serializable]
    public class RotationParams
    {
        /// <summary>
        /// RotationController.Initialize returns false while this is off.
        /// </summary>
        [Tooltip("Включить управление вращением.")]
        [HideInInspector]
        public bool enabled;

        //---------------------------------------------------
        [Tooltip("Cпособ начальной установки угла вращения (применяется при инстанцировании объекта).")]
        public RotationSetupMethods SetupMethod;
        /// <summary>
        /// Initialize also refuses these params when both this and SetupMethod are Disabled.
        /// </summary>
        [Tooltip("Способ обновления угла вращения объекта.")]
        public RotationUpdateMethods UpdateMethod;
        

        //---------------------------------------------------
        [Tooltip("Фиксированный угол.")]
        [Range(-360, 360)]
        public float FixedAngle;

        
        //---------------------------------------------------
        [Tooltip("Угол для каждого из направлений.")]
        public float[] AnglePerDirection;


        //---------------------------------------------------
        [Tooltip("Смещение относительно текущего угла ориентации объекта.")]
        [Range(-360, 360)]
        public float RelativeAngle;


        //---------------------------------------------------
        [Tooltip("Количество оборотов в секунду. Положительное значение задаёт вращение против часовой стрелки.")]
        public float TurnsPerSecond;


        //---------------------------------------------------
        [Tooltip("Амплитуда волны в градусах.")]
        [Range(-360, 360)]
        public float WaveAmplitude;
        /// <summary>
        /// Multiplied by 360 degrees in radians and divided by AATime.ToInt(1) to give the sine
        /// phase per integer time unit.
        /// </summary>
        [Tooltip("Количество волн в секунду.")]
        public float WavesPerSecond;
    }
}
