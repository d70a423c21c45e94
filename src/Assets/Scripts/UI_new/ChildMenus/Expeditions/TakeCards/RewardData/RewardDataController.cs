/*
 * Shows one expedition reward in an animated panel and picks the card view or the coins/premium
 * view by the reward's type. Show initializes the chosen view and sets the Animator's Show flag.
 * Hide clears that flag, or raises HideSpeed when _hideInProcess is set.
 */
using Assets.Scripts.System.Expeditions.ExpeditionRewards;
using Assets.Scripts.Shared;
using UnityEngine;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards.RewardData
{
    [RequireComponent(typeof(Animator))]
    public class RewardDataController : MonoBehaviour
    {
        [Header("Reward data")]
        [SerializeField] private RewardDataResources _rewardDataResources = null;
        [SerializeField] private RewardDataCard _rewardDataCard = null;

        private Animator _animator = null;

        private const string AnimatorKeyShow = "Show";
        private const string AnimatorKeyHideSpeed = "HideSpeed";

        private const float AnimatorDefaultHideSpeed = 1f;
        private const float AnimatorHighHideSpeed = 5f;

        /// <summary>
        /// When set, Hide raises HideSpeed instead of clearing Show; Init clears it.
        /// </summary>
        private bool _hideInProcess = false;


        /// <summary>
        /// Starts hidden with both views inactive until Show picks one.
        /// </summary>
        private void Awake()
        {
            _animator = GetComponent<Animator>();

            _animator.SetBool(AnimatorKeyShow, false);

            _rewardDataResources.gameObject.SetActive(false);
            _rewardDataCard.gameObject.SetActive(false);
        }

        public void Show(ExpeditionReward reward)
        {
            Init(reward);
            _animator.SetBool(AnimatorKeyShow, true);
        }

        public void Hide()
        {
            if (_hideInProcess) // Call in animation
            {
                _animator.SetFloat(AnimatorKeyHideSpeed, AnimatorHighHideSpeed);
            }
            else
            {
                _hideInProcess = false;
                _animator.SetBool(AnimatorKeyShow, false);
            }
        }

        private void Init(ExpeditionReward reward)
        {
            // Resets HideSpeed to 1, since Hide may have left it at 5.
            _animator.SetFloat(AnimatorKeyHideSpeed, AnimatorDefaultHideSpeed);

            _hideInProcess = false;

            // Reward types other than Card, Coins and Premium leave both views as they were.
            switch (reward.RewardType)
            {
                case ExpeditionRewardTypeEnum.Card:
                    _rewardDataCard.gameObject.SetActive(true);
                    _rewardDataResources.gameObject.SetActive(false);

                    // Card rewards are cast to ExpeditionRewardCard, which carries the card id the
                    // card view looks up.
                    _rewardDataCard.Init((ExpeditionRewardCard)reward);

                    break;

                case ExpeditionRewardTypeEnum.Coins:
                case ExpeditionRewardTypeEnum.Premium:
                    _rewardDataCard.gameObject.SetActive(false);
                    _rewardDataResources.gameObject.SetActive(true);

                    _rewardDataResources.Init(reward);

                    break;
            }
        }
    }
}
