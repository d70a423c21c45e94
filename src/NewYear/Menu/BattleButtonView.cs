/*
 * Drives a menu battle button. On awake it stops the click particles, lights only the second of
 * two light images, and then swaps the two each time the one-second tick fires. Pressing shows a
 * highlight and plays the particles, and releasing hides the highlight.
 */
using ZergRush.ReactiveUI;
using GeneratedModel;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using Assets.Scripts;
using Assets.Scripts.Shared.EventRaiser;

namespace NewYear.Menu
{
    [RequireComponent(typeof(Button))]
    public class BattleButtonView : ConnectableObject, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private Image highlightedImage;

        [SerializeField] private Image buttonLights1;
        [SerializeField] private Image buttonLights2;

        [SerializeField] private ParticleSystem clickFX;

        [SerializeField] private AudioClip newyearAudioClick;

        void Awake()
        {
            clickFX.Stop();

            buttonLights1.gameObject.SetActive(false);
            buttonLights2.gameObject.SetActive(true);

            StartAnimation();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            clickFX.Play();
            highlightedImage.SetActiveSafe(true);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            highlightedImage.SetActiveSafe(false);
        }

        private void StartAnimation()
        {
            // The tick's count of elapsed seconds is ignored, so a jump of several seconds in one
            // frame still swaps the lights only once; the subscription is kept in collect.
            collect = ApplicationEvents.secondsPassed.Listen(() =>
            {
                var isLights1Enabled = buttonLights1.gameObject.activeSelf;
                buttonLights1.gameObject.SetActive(!isLights1Enabled);
                buttonLights2.gameObject.SetActive(isLights1Enabled);
            });
        }

        private void PlayNewYearSound()
        {
            LorbeRen.SoundManager.PlaySound(LorbeRen.SoundTypes.UI, newyearAudioClick);
        }
    }
}
