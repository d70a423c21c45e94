/*
 * Chooses which reward panel to show and drives the show/hide animation. `Show` passes the reward
 * to the card panel for card rewards, or to the resource panel for coins, premium and oil; reward
 * types outside these leave both panels as they were. The Animator's "Show" bool plays the show
 * and hide states. A second `Hide` during a running hide speeds the animation up.
 */
using Assets.Scripts.Shared;
using UnityEngine;
using Assets.Scripts.System.RewardingSystem;

namespace Assets.Scripts.UI_new.RewardingSystem.RewardData
{
    [RequireComponent(typeof(Animator))]
    public class RewardDataController : MonoBehaviour
    {
        #region Fields
        [Header("Reward data")]
        [SerializeField]
        private RewardDataResources _rewardDataResources;
        [SerializeField]
        private RewardDataCard _rewardDataCard;

        /// <summary>
        /// The required Animator on this object, fetched in `Awake`.
        /// </summary>
        private Animator _animator;

        private const string AnimatorKeyShow = "Show";
        private const string AnimatorKeyHideSpeed = "HideSpeed";
        private const float AnimatorDefaultHideSpeed = 1;
        private const float AnimatorHighHideSpeed = 5;

        /// <summary>
        /// Set by the first `Hide`. It is cleared only by `Init` on the next `Show`.
        /// </summary>
        private bool _hideInProcess;

        #endregion

        #region Methods

        #region Unity

        /// <summary>
        /// Both panels start hidden and the animator starts in its hidden state until `Show`
        /// chooses a panel.
        /// </summary>
        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _animator.SetBool(AnimatorKeyShow, false);
            _rewardDataResources.gameObject.SetActive(false);
            _rewardDataCard.gameObject.SetActive(false);
        }

        #endregion

        #region Public

        public void Show(RewardCardController rewardCardContoller)
        {
            Init(rewardCardContoller.Reward, rewardCardContoller.RewardType);
            _animator.SetBool(AnimatorKeyShow, true);
        }

        /// <summary>
        /// The first call starts the hide. Any later call before the next `Show` raises `HideSpeed`
        /// from 1 to 5 instead of starting the hide again.
        /// </summary>
        public void Hide()
        {
            if(_hideInProcess)
            {
                _animator.SetFloat(AnimatorKeyHideSpeed, AnimatorHighHideSpeed);
            }
            else
            {
                _hideInProcess = true;
                _animator.SetBool(AnimatorKeyShow, false);
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// Resets the hide speed and the hide flag so a new show is not affected by a hide that was
        /// sped up before.
        /// </summary>
        private void Init(Reward reward, RewardType rewardType)
        {
            _animator.SetFloat(AnimatorKeyHideSpeed, AnimatorDefaultHideSpeed);
            _hideInProcess = false;
            switch (rewardType)
            {
                case RewardType.Card:
                    _rewardDataCard.gameObject.SetActive(true);
                    _rewardDataResources.gameObject.SetActive(false);

                    _rewardDataCard.Init(reward);
                    break;
                case RewardType.Coins:
                case RewardType.Premium:
                case RewardType.Oil:
                    _rewardDataCard.gameObject.SetActive(false);
                    _rewardDataResources.gameObject.SetActive(true);

                    _rewardDataResources.Init(reward, rewardType);
                    break;
            }
        }

        #endregion

        #endregion

    }
}
