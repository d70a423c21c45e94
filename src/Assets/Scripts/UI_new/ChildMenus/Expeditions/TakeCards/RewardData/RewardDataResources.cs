/*
 * Shows a coins or premium reward with its localized name, icon and amount, and can later fly a
 * copy of the amount to a target transform. Init stores the reward and redraws the view.
 * MoveResources swaps the static group for a flying copy, tweens it and invokes its callback when
 * the move ends.
 */
using Assets.Scripts.System.Expeditions.ExpeditionRewards;
using DG.Tweening;
using SmartLocalization;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Shared;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards.RewardData
{
    public class RewardDataResources : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _resourcesName = null;
        [SerializeField] private TextMeshProUGUI _countTaked = null;
        [SerializeField] private Image _imageResource = null;
        [SerializeField] private TextMeshProUGUI _textResourcesCount = null;
        [SerializeField] private RectTransform _resourcesGroup = null;

        [Header("Flying resources")]
        [SerializeField] private RectTransform _flyingResourcesGroup = null;
        [SerializeField] private TextMeshProUGUI _textFlyingResourcesCount = null;
        [SerializeField] private Image _imageFlyingResource = null;
        [SerializeField] private LayoutElement _layoutElementFlyingResource = null;
        [SerializeField] private HorizontalLayoutGroup _layoutFlyingGroup = null;

        [Header("Data")]
        [SerializeField] private Vector2 _resourcesGroupDefaultPos = default;
        [SerializeField] private Vector2 _resourcesGroupDefaultSize = default;
        [SerializeField] private float _defaultFontSize = default;
        [SerializeField] private Sprite _spriteCoin = null;
        [SerializeField] private Sprite _spritePremium = null;

        private ExpeditionReward _reward = null;

        private const string LocalizationKeyCoins = "ResourcesCoins";
        private const string LocalizationKeyPremium = "ResourcesPremium";

        public void Init(ExpeditionReward reward)
        {
            _reward = reward;

            InitUi();
        }

        /// <summary>
        /// Only Coins and Premium set the name and sprites; any other type keeps what was shown
        /// before.
        /// </summary>
        private void InitUi()
        {
            switch (_reward.RewardType)
            {
                case ExpeditionRewardTypeEnum.Coins:
                    _resourcesName.text = LanguageManager.Instance.GetTextValue(LocalizationKeyCoins);
                    _imageResource.sprite = _spriteCoin;
                    _imageFlyingResource.sprite = _spriteCoin;
                    break;
                case ExpeditionRewardTypeEnum.Premium:
                    _resourcesName.text = LanguageManager.Instance.GetTextValue(LocalizationKeyPremium);
                    _imageResource.sprite = _spritePremium;
                    _imageFlyingResource.sprite = _spritePremium;
                    break;
            }

            // This copy runs before _countTaked is updated, so _textResourcesCount receives the
            // text _countTaked held before this Init, not the new reward count.
            _textResourcesCount.text = _countTaked.text;

            // Resets the view after an earlier MoveResources, which hid the static group.
            _flyingResourcesGroup.gameObject.SetActive(false);
            _resourcesGroup.gameObject.SetActive(true);

            _countTaked.text = _reward.Count.ToString();
        }

        /// <summary>
        /// Copies the static group's position, size, font size and text onto the flying group and
        /// swaps the two. It then tweens position, size, scale, font size, icon width and spacing
        /// toward the target values over 0.3 s.
        /// </summary>
        public void MoveResources(RectTransform targetTransform, Vector3 scale, float fontSize, Action callback)
        {
            _flyingResourcesGroup.localScale = Vector3.one;

            _flyingResourcesGroup.sizeDelta = _resourcesGroup.sizeDelta;
            _flyingResourcesGroup.position = _resourcesGroup.position;
            _textFlyingResourcesCount.fontSizeMax = _textResourcesCount.fontSizeMax;
            _textFlyingResourcesCount.text = _textResourcesCount.text;

            // Starting icon width and spacing for the flight; they shrink to 31 and 7.
            _layoutElementFlyingResource.preferredWidth = 60f;
            _layoutFlyingGroup.spacing = 10;

            _flyingResourcesGroup.gameObject.SetActive(true);
            _resourcesGroup.gameObject.SetActive(false);

            // Only the position tween carries the completion handler; the others run for the same
            // 0.3 s.
            DOTween.To(() => _flyingResourcesGroup.position, x => _flyingResourcesGroup.position = x, targetTransform.position, 0.3f).OnComplete(() => OnResourceMoved(callback));
            DOTween.To(() => _flyingResourcesGroup.sizeDelta, x => _flyingResourcesGroup.sizeDelta = x, targetTransform.sizeDelta, 0.3f);
            DOTween.To(() => _flyingResourcesGroup.localScale, x => _flyingResourcesGroup.localScale = x, scale, 0.3f);
            DOTween.To(() => _textFlyingResourcesCount.fontSizeMax, x => _textFlyingResourcesCount.fontSizeMax = x, fontSize, 0.3f);
            DOTween.To(() => _layoutElementFlyingResource.preferredWidth, x => _layoutElementFlyingResource.preferredWidth = x, 31, 0.3f);
            DOTween.To(() => _layoutFlyingGroup.spacing, x => _layoutFlyingGroup.spacing = x, 7, 0.3f);
        }

        #region Callbacks
        /// <summary>
        /// The callback runs before the flying group is hidden, so it runs while the copy is still
        /// shown at the target.
        /// </summary>
        private void OnResourceMoved(Action callback)
        {
            callback.Invoke();
            _flyingResourcesGroup.gameObject.SetActive(false);
        }
        #endregion
    }
}
