/*
 * Shows the face of a reward card: an icon and closed or opened backgrounds chosen by reward type
 * (card or resource) and card type (loyalty or expedition). Init caches the controller data and
 * sets the sprites. ShowIcon and HideIcon then switch between the two backgrounds, and ShowIcon
 * greys the images out while the controller is available. The card's Animator stays disabled
 * except between PlayWiggle and StopWiggle. Its animation callbacks start shine, reflection and
 * glare through RewardCardFx, and glare plays only when the icon is shown. ShowIcon and
 * SetResizableBack read cached fields, so Init must come first.
 */
using Assets.Scripts.Cards;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Data;
using Assets.Scripts.System.RewardingSystem;

using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.RewardingSystem
{
    public class RewardCardUi : MonoBehaviour
    {
        #region Components

        #region Icons
        [Header("Icons")]
        [SerializeField]
        private Image _imageCardIcon;
        [SerializeField]
        private Image _imageControllerBackground;
        [SerializeField]
        private Image _imageBackgroundClosed;
        /// <summary>
        /// Its sprite is set by SetIcons and can be replaced by SetResizableBack.
        /// </summary>
        [SerializeField]
        public Image _imageBackgroundOpened;
        #endregion

        #region Components
        [Header("Component")]
        [SerializeField]
        private RewardCardFx _rewardCardFx;
        public RectTransform RectTransform { get; private set; }
        #endregion

        #region Shadow
        [Header("Shadow")]
        [SerializeField]
        private Image[] _imagesForGrayScale;
        [SerializeField]
        private Material _grayScaleMat;
        #endregion
        #endregion

        #region Cache data
        private Reward _reward;
        private RewardType _rewardType;
        private RewardCardType _rewardCardtype;
        private UserCard _userCard;
        private RewardCardController _rewardCardController;

        /// <summary>
        /// Set by ShowIcon and HideIcon; OnWiggleMiddle reads it to decide whether to play the
        /// glare.
        /// </summary>
        private bool _isOpened;

        // Временно
        private Animator _animator;
        #endregion

        private void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
            _animator = GetComponent<Animator>();
            // Disabled from the start so that the card does not wiggle until PlayWiggle.
            _animator.enabled = false;
        }

        public void Init(RewardCardController rewardcardController)
        {
            _reward = rewardcardController.Reward;
            _rewardType = rewardcardController.RewardType;
            _rewardCardtype = rewardcardController.Type;
            _userCard = rewardcardController.UserCard;
            _rewardCardController = rewardcardController;

            SetIcons();
        }


        /// <summary>
        /// Сбрасывает
        /// </summary>
        public void Reset()
        {
            _reward = null;
            _userCard = null;
            _rewardCardController = null;
	        // Only references and the animator are reset; both reward types keep their cached
	        // values.
	        _animator.enabled = false;
        }

        public void SetResizableBack()
        {
            // Only card rewards switch to the rarity background; resource rewards keep the one
            // from SetIcons.
            if (_rewardType == RewardType.Card)
            {
                _imageBackgroundOpened.sprite = CardGraphicDataStorage.GetCardBackGroundByRarity(_userCard.CardData.Rarity);
            }
        }

        /// Флаг для определения что значёк карты виден
        public void ShowIcon()
        {
            // Reads _rewardCardController, so it needs Init first and fails after Reset.
            SetUiVisibilityState();
            _imageBackgroundClosed.gameObject.SetActive(false);
            _imageBackgroundOpened.gameObject.SetActive(true);
            _isOpened = true;
        }

        /// Флаг для определения что значёк карты скрыт
        public void HideIcon()
        {
            _imageBackgroundClosed.gameObject.SetActive(true);
            _imageBackgroundOpened.gameObject.SetActive(false);
            _isOpened = false;
        }

        /// Покачивание карт
        public void PlayWiggle()
        {
            // The controller background is hidden while wiggling and restored by StopWiggle.
            _imageControllerBackground.gameObject.SetActive(false);
            _animator.enabled = true;
            // The animator is enabled before the restart so that the call acts on a running
            // animator.
            Utils.RestartCurrentStateWIthRandomSpeedAndShift(_animator);
        }

        public void StopWiggle()
        {
            _imageControllerBackground.gameObject.SetActive(true);
            _animator.enabled = false;
        }

        /// Устанавливает graphics для карты
        private void SetIcons()
        {
            // For card rewards, the closed background depends on the card type, while the opened
            // one is always the rarity expedition background. Reward types outside these switches
            // keep their current sprites.
            if (_rewardType == RewardType.Card)
            {
                _imageCardIcon.sprite = CardGraphicDataStorage.GetCardIconByCardId(_userCard.CardId);

                switch (_rewardCardtype)
                {
                    case RewardCardType.Loyalty:
                        _imageBackgroundClosed.sprite = CardGraphicDataStorage.GetLoyaltyCardClosedBackground();
                        break;
                    case RewardCardType.Expedition:
                        _imageBackgroundClosed.sprite = CardGraphicDataStorage.GetCardExpeditionBackGroundByRarity(_userCard.CardData.Rarity);
                        break;
                }

                _imageBackgroundOpened.sprite = CardGraphicDataStorage.GetCardExpeditionBackGroundByRarity(_userCard.CardData.Rarity);
            }
            else
            {
                switch (_rewardType)
                {
                    case RewardType.Oil:
                        _imageCardIcon.sprite = CardGraphicDataStorage.GetResourceRewardIcon(ResourceTypeEnum.Oil);
                        break;
                    case RewardType.Coins:
                        _imageCardIcon.sprite = CardGraphicDataStorage.GetResourceRewardIcon(ResourceTypeEnum.Coins);
                        break;
                    case RewardType.Premium:
                        _imageCardIcon.sprite = CardGraphicDataStorage.GetResourceRewardIcon(ResourceTypeEnum.Premium);
                        break;
                }

                switch (_rewardCardtype)
                {
                    case RewardCardType.Loyalty:
                        _imageBackgroundClosed.sprite = CardGraphicDataStorage.GetLoyaltyCardClosedBackground();
                        break;
                    case RewardCardType.Expedition:
                        _imageBackgroundClosed.sprite = CardGraphicDataStorage.GetExpeditionResourceCardBackground();
                        break;
                }

                _imageBackgroundOpened.sprite = CardGraphicDataStorage.GetExpeditionResourceCardBackground();
            }
        }

        /// <summary>
        /// Устанавливает состояние кнопки в зависимости 
        /// </summary>
        private void SetUiVisibilityState()
        {
            if (_rewardCardController.IsAvailable)
            {
                foreach (Image image in _imagesForGrayScale)
                {
                    // Setting the material to null in the else branch gives each image its default
                    // UI material again.
                    image.material = _grayScaleMat;
                }
            }
            else
            {
                foreach (Image image in _imagesForGrayScale)
                {
                    image.material = null;
                }
            }
        }
        #region Animation Callback
        /// <summary>
        /// Animation callback that starts the shine on the FX component.
        /// </summary>
        private void OnWiggleStart()
        {
            _rewardCardFx.StartShine();
        }

        private void OnWiggleMiddle()
        {
            // Reflection always starts; glare only once ShowIcon has marked the card as opened.
            _rewardCardFx.StartReflection();

            if (_isOpened)
            {
                _rewardCardFx.StartGlare();
            }
        }
        #endregion
    }
}
