/*
 * Serializable switches that choose which particle system modules and values are scaled, together
 * with the factors that make up the scale. By its tooltips, the scale is 1 plus
 * AltitudeScaleFactor times altitude, then multiplied by OverallScale. For example, a factor of
 * 0.2 at altitude 3 gives 1.6, and OverallScale 0.5 turns that into 0.8.
 */
using UnityEngine;

namespace LorbeRen
{
    [System.Serializable]
    public class ParticleScaleParams
    {
        /// <summary>
        /// Hidden from the inspector but still serialized, so it can only be changed from code or
        /// keep its saved value.
        /// </summary>
        [Tooltip("Включить управление масштабированием системы частиц.")]
        [HideInInspector]
        public bool              enabled              = false;
        [Tooltip("Коэффициент для увеличения масштаба системы частиц в зависимости от высоты подъема объекта. При коэффициенте 0.1 и подъеме на 5 логических клеток масштаб увеличится на 0.5 и составит 1+0.5=1.5")]
        public float             AltitudeScaleFactor  = 0.0f;
        /// <summary>
        /// Each module switch defaults to off.
        /// </summary>
        [Space(5)]
        public bool              Emission             = false;
        public bool              Shape                = false;
        public bool              VelocityOverLifetime = false;
        public bool              LimitVelocityOverLifetime = false;
        public bool              InheritVelocity      = false;
        public bool              ForceOverLifetime    = false;
        public bool              SizeOverLifetime     = false;
        public bool              SizeBySpeed          = false;
        public bool              Collision            = false;
        public bool              Trails               = false;

        [Tooltip("Общий масштаб системы частиц. Сначала вычисляется масштаб, зависящий от высоты, после чего он домножается на это значение.")]
        public float             OverallScale      = 1.0f;

        /// <summary>
        /// These three values default to on, unlike the module switches above.
        /// </summary>
        [Header("Масштабируемые параметры:")]
        public bool              Gravity           = true;
        public bool              StartSize         = true;
        public bool              StartSpeed        = true;
    }
}
