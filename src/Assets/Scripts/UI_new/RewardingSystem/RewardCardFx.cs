/*
 * Controls a reward card's visual effects. Three particle systems play or stop, and two animators
 * receive bool parameters ("Opened", "Bright", "Shining", "Enabled"). RewardCardUi's animation
 * callbacks call StartShine, StartReflection and StartGlare, while Close and Select set the card's
 * final look.
 */
using UnityEngine;

namespace Assets.Scripts.UI_new.RewardingSystem
{
    public class RewardCardFx : MonoBehaviour
    {
        #region Components

        #region Particle systems
        [Header("Particle systems")]
        [Tooltip("Свечение за картой")]
        [SerializeField]
        private ParticleSystem _particleSystemGlow;
        [Tooltip("Яркая вспышка на карте")]
        [SerializeField]
        private ParticleSystem _particleSystemGlare;
        [Tooltip("Взрыв во время получения карты")]
        [SerializeField]
        private ParticleSystem _particleSystemCollect;
        #endregion

        #region Animators
        /// <summary>
        /// The shine animator holds the "Opened", "Bright" and "Shining" flags; the reflection
        /// animator holds only "Enabled".
        /// </summary>
        [Header("Animators")]
        [SerializeField]
        private Animator _animatorShine;
        [SerializeField]
        private Animator _animatorReflection;
        #endregion
        #endregion

        /// Сбрасывает fx карты
        public void Reset()
        {
            _animatorShine.SetBool("Opened", false);
        }

        /// Показывает fx карты
        public void Appear()
        {
            _animatorShine.SetBool("Opened", true);
        }

        /// Закрывает fx карты
        public void Close()
        {
            // The card is brightened and its shine stopped before the "Opened" flag drops.
            SetCardBright();
            _animatorShine.SetBool("Opened", false);
        }

        /// Выбрать карту
        public void Select()
        {
            // Brightens the card and stops reflection and glare; the collect particles are left as
            // they are.
            SetCardBright();
            StopReflection();
            StopGlare();
        }

        /// Запускает fx сбора награды
        public void PlayFxCollect()
        {
            _particleSystemCollect.Play();
        }

        /// Останавливает fx сбора награды
        public void StopFxCollect()
        {
            _particleSystemCollect.Stop();
        }

        /// Начинает анимацию блика на карте
        public void StartShine()
        {
            // Called from RewardCardUi.OnWiggleStart; SetCardBright later turns "Shining" off.
            _animatorShine.SetBool("Shining", true);
        }

        /// <summary>
        /// Counterpart of SetCardBright: drops both "Bright" and "Shining".
        /// </summary>
        private void SetCardDark()
        {
            _animatorShine.SetBool("Bright", false);
            _animatorShine.SetBool("Shining", false);
        }

        private void SetCardBright()
        {
            _animatorShine.SetBool("Bright", true);
            _animatorShine.SetBool("Shining", false);
        }

        /// Запускает анимацию отблеска эффекта свечения
        public void StartReflection()
        {
            _animatorReflection.SetBool("Enabled", true);
        }

        /// Останавливает анимацию отблеска эффекта свечения
        private void StopReflection()
        {
            _animatorReflection.SetBool("Enabled", false);
        }

        /// Включает вспышку на карте
        public void StartGlare()
        {
            _particleSystemGlare.Play();
        }

        /// Выключает вспышку на карте
        private void StopGlare()
        {
            _particleSystemGlare.Stop();
        }
    }
}
