/*
 * Drives the animated side of a single reward card: its position and scale reset, the wiggle
 * animator, the shine and reflection animators, two particle systems and an upgrade-level badge.
 * The wiggle clips fire OnWiggleStart and OnWiggleMiddle as animation events. These start the
 * shine, then the reflection, and, for an opened reward card, the glare particles. Select ends the
 * effect with the card bright and the reflection and glare stopped. Init replaces the serialized
 * _rectTransform with the RectTransform on this object, which Reset then moves.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards.Cards
{
    /// <summary>
    /// Класс для компонента вложенной в виджет Input Card карточки информации.
    /// Данный класс ответственнен за анимацию карточки и за Particle System, но
    /// не за UI. 
    /// </summary>
    public class InnerCard : MonoBehaviour
    {
        #region Section: constants

        /// <summary>
        /// Trigger names on the main animator for the wiggle of a closed card and of an opened
        /// card.
        /// </summary>
        private const string AnimatorKeyWiggle = "Wiggle";
        private const string AnimatorKeyWiggleOpened = "WiggleOpened";

        #endregion
        

        #region Section: visible fields

        [SerializeField] private RewardCard _rewardCard;
        [SerializeField] private GameObject _background;
        [SerializeField] private RectTransform _rectTransform;

        /// <summary> Animators </summary>
        
        [Header("Animators")]
        [SerializeField] private Animator _animator;
        [SerializeField] private Animator _animatorShine;
        [SerializeField] private Animator _animatorReflection;

        /// <summary> FX </summary>

        [Header("FX")]
        [SerializeField] private ParticleSystem _particleSystemCollect;
        [SerializeField] private ParticleSystem _particleSystemReflection;


        /// <summary> Cards upgrade </summary>


        [Header("Cards upgrade")] 
        [SerializeField] public GameObject _goUpgradeInfo;
        [SerializeField] private TextMeshProUGUI _textUpgradesCount;

        #endregion
        

        #region Section: public methods

        public void Init()
        {
            _rectTransform = GetComponent<RectTransform>();
        }


        /// <summary>
        /// Returns the card to its anchor at unit scale, disables the wiggle animator, clears the
        /// opened shine flag, shows the background and hides the upgrade badge.
        /// </summary>
        public void Reset()
        {
            _rectTransform.anchoredPosition = Vector2.zero;
            _rectTransform.localScale = Vector3.one;
            _animator.enabled = false;
            _animatorShine.SetBool("Opened", false);
            _background.SetActive(true);
            HideUpgradeInfo();
        }


        public void Open()
        {
            // Only the shine animator learns that the card is opened; the glare check in
            // OnWiggleMiddle reads the reward card's own IsOpened.
            _animatorShine.SetBool("Opened", true);
        }


        public void Select()
        {
            // Being bright also clears the shining flag, and the reflection and glare stop
            // together with it.
            SetCardBright();
            StopReflection();
            StopGlare();
        }


        public void PlayFxCollect()
        {
            _particleSystemCollect.Play();
        }


        public void StopFxCollect()
        {
            _particleSystemCollect.Stop();
        }


        /// <summary>
        /// The background is hidden while the card wiggles, and the animator is enabled before the
        /// trigger fires so the trigger is not set on an inactive animator.
        /// </summary>
        public void PlayWiggle()
        {
            _background.SetActive(false);
            _animator.enabled = true;
            _animator.SetTrigger(AnimatorKeyWiggle);
            _animator.RestartCurrentStateWIthRandomSpeedAndShift();
        }


        public void StopWiggle()
        {
            // Disabling the animator leaves the card in whatever pose it last reached.
            _background.SetActive(true);
            _animator.enabled = false;
        }


        /// <summary>
        /// Opened variant; unlike PlayWiggle it does not call the restart helper after setting its
        /// trigger.
        /// </summary>
        public void PlayWiggleOpened()
        {
            _background.SetActive(false);
            _animator.enabled = true;
            _animator.SetTrigger(AnimatorKeyWiggleOpened);
        }

        /// 
        /// Cards upgrades
        /// 


        public void ShowUpgradeInfo(uint level)
        {
            // The level is shown exactly as passed.
            _goUpgradeInfo.SetActive(true);
            _textUpgradesCount.text = level.ToString();
        }


        public void HideUpgradeInfo()
        {
            _goUpgradeInfo.SetActive(false);
        }
        
        #endregion


        #region Section: callbacks
        
        /// <summary>
        /// Animation event at the start of a wiggle.
        /// </summary>
        private void OnWiggleStart()
        {
            StartShine();
        }


        /// <summary>
        /// Animation event in the middle of a wiggle; the reflection always starts here.
        /// </summary>
        private void OnWiggleMiddle()
        {
            StartReflection();

            // Glare particles only play for a card whose reward is already opened.
            if (_rewardCard.IsOpened)
            {
                StartGlare();
                
            }
        }

        #endregion
        

        #region Section: private methods
        
        private void StartShine()
        {
            _animatorShine.SetBool("Shining", true);
        }
        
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


        private void StartReflection()
        {
            _animatorReflection.SetBool("Enabled", true);
        }


        private void StopReflection()
        {
            _animatorReflection.SetBool("Enabled", false);
        }


        private void StartGlare()
        {
            _particleSystemReflection.Play();
        }


        private void StopGlare()
        {
            _particleSystemReflection.Stop();
        }
        
        #endregion
    }
}
