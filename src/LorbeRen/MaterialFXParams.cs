/*
 * Holds the inspector-set look and timing of one material effect. Initialize must run before the
 * integer time fields are read: it records the effect type, rejects timings whose fades don't fit,
 * and converts the times to integers.
 */
using System;
using UnityEngine;

namespace LorbeRen
{
    [Serializable]
    public class MaterialFXParams
    {
        [ReadOnlyAttribute]
        public MaterialFXTypes FXType;

        [Tooltip("Выполнять обводку спрайтов.")]
        public bool OutlineSprites;
        [Tooltip("Цвет подсветки спрайтов. Альфа-канал не используется.")]
        public Color ColorizeSprites;

        [Tooltip("Время отображения эффекта. Это время будет использоваться, если при запуске эффекта в рантайме его длительность не будет задана.")]
        [Range(0.01f, 20f)]
        public float Duration = 1f;
        [Tooltip("Время затухания эффекта, должно быть меньше Duration.")]
        [Range(0.01f, 20f)]
        public float FadeTime = 0.5f;
        [Tooltip("Количество циклов затухания эффекта для создания пульсаций в конце действия эффекта.")]
        [Range(0f, 10f)]
        public int NumFades = 1;
        [Tooltip("Уровень эффекта между циклами затухания (для двух циклов и более).")]
        [Range(0f, 1f)]
        public float InterFadeIntensity = 0.5f;

        /// <summary>
        /// These are not serialized and are set only by a passing Initialize, so they stay zero
        /// until then.
        /// </summary>
        [NonSerialized]
        public int intDuration;
        [NonSerialized]
        public int intFadeTime;
        [NonSerialized]
        public int intTotalFadeTime;

        public bool Initialize(MaterialFXTypes fxType)
        {
            FXType = fxType;
            // With Duration 1 and FadeTime 0.5, NumFades 2 passes (1 < 1 is false) and NumFades 3
            // fails (1 < 1.5). A NumFades of 0 makes the product zero, so a positive Duration
            // always passes.
            if (Duration < FadeTime * NumFades) {
                return AASettings.instance.RaiseError(
                    "Material Effect \"" + FXType + "\" incorrect time settings: Duration < FadeTime * NumFades");
            }
            intDuration = AATime.ToInt(Duration);
            intFadeTime = AATime.ToInt(FadeTime);
            // The total is built from the converted fade time, so it is an exact multiple of
            // intFadeTime rather than a conversion of FadeTime * NumFades.
            intTotalFadeTime = intFadeTime * NumFades;
            return true;
        }
    }
}
