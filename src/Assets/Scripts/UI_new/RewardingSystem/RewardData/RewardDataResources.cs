/*
 * Shows a resource reward (coins, premium or oil): its localized name, icon and amount. `Init`
 * stores the reward and type and fills the UI for that type. `MoveResources`, called after it,
 * hides the static group and flies a copy of it to a target rect, then reports back through a
 * callback.
 */
using DG.Tweening;
using SmartLocalization;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Shared;
using Assets.Scripts.System.RewardingSystem;

namespace Assets.Scripts.UI_new.RewardingSystem.RewardData
{
    public class RewardDataResources : MonoBehaviour
    {
        #region Fields

        #region Serialize

        [SerializeField]
        private TextMeshProUGUI _resourcesName;
        [SerializeField]
        private TextMeshProUGUI _countTaked;

        [SerializeField]
        private Image _imageResource;
        [SerializeField]
        private TextMeshProUGUI _textResourcesCount;
        [SerializeField]
        private RectTransform _resourcesGroup;

        [Header("Flying resources")]
        [SerializeField]
        private RectTransform _flyingResourcesGroup;
        [SerializeField]
        private TextMeshProUGUI _textFlyingResourcesCount;
        [SerializeField]
        private Image _imageFlyingResource;
        [SerializeField]
        private LayoutElement _layoutElementFlyingResource;
        [SerializeField]
        private HorizontalLayoutGroup _layoutFlyingGroup; 

        [Header("Data")]
        [SerializeField]
        private Vector2 _resourcesGroupDefaultPos;
        [SerializeField]
        private Vector2 _resourcesGroupDefaultSize;
        [SerializeField]
        private float _defaultFontSize;

        [SerializeField]
        private Sprite _spriteCoin;
        [SerializeField]
        private Sprite _spritePremium;
        [SerializeField]
        private Sprite _spriteOil;

        #endregion

        /// <summary>
        /// Only its `ResourcesDelta` is read, for the amount of the chosen resource.
        /// </summary>
        private Reward _reward;
        private RewardType _rewardType;

        private const string LocalizationKeyCoins = "ResourcesCoins";
        private const string LocalizationKeyPremium = "ResourcesPremium";
        private const string LocalizationKeyOil = "ResourcesOil";

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Must run before `MoveResources`, which copies the amount text that `InitUi` writes.
        /// </summary>
        public void Init(Reward reward, RewardType rewardType)
        {
            _reward = reward;
            _rewardType = rewardType;
            InitUi();
        }

        /// <summary>
        /// The flying copy starts over `_resourcesGroup`, matching its size, position, font size
        /// and text. The original is hidden, so only the copy moves.
        /// </summary>
        public void MoveResources(RectTransform targetTransform, Vector3 scale, float fontSize, Action callback)
        {
            _flyingResourcesGroup.localScale = Vector3.one;
            _flyingResourcesGroup.sizeDelta = _resourcesGroup.sizeDelta;
            _flyingResourcesGroup.position = _resourcesGroup.position;
            _textFlyingResourcesCount.fontSizeMax = _textResourcesCount.fontSizeMax;
            _textFlyingResourcesCount.text = _textResourcesCount.text;

            // Starting layout values. They tween down to a 31 width and 7 spacing during the move.
            _layoutElementFlyingResource.preferredWidth = 60;
            _layoutFlyingGroup.spacing = 10;

            _flyingResourcesGroup.gameObject.SetActive(true);
            _resourcesGroup.gameObject.SetActive(false);

            // All six tweens last 0.3 s and end together. Only this position tween's completion
            // calls `OnResourceMoved`.
            DOTween.To(() => _flyingResourcesGroup.position,
                   x => _flyingResourcesGroup.position = x,
                   targetTransform.position, 0.3f)
                .OnComplete(() =>
                {
                    OnResourceMoved(callback);
                });

            DOTween.To(() => _flyingResourcesGroup.sizeDelta,
                                    x => _flyingResourcesGroup.sizeDelta = x,
                                    targetTransform.sizeDelta, 0.3f);

            DOTween.To(() => _flyingResourcesGroup.localScale,
                                    x => _flyingResourcesGroup.localScale = x,
                                    scale, 0.3f);

            DOTween.To(() => _textFlyingResourcesCount.fontSizeMax,
                                    x => _textFlyingResourcesCount.fontSizeMax = x,
                                    fontSize, 0.3f);

            DOTween.To(() => _layoutElementFlyingResource.preferredWidth,
                                    x => _layoutElementFlyingResource.preferredWidth = x,
                                     31, 0.3f);

            DOTween.To(() => _layoutFlyingGroup.spacing,
                                    x => _layoutFlyingGroup.spacing = x,
                                    7, 0.3f);
        }
        #endregion

        #region Private

        #region UI

        /// <summary>
        /// Fills the name, both icons and the amount for the chosen type. For any other type these
        /// fields keep their earlier values.
        /// </summary>
        private void InitUi()
        {
            switch(_rewardType)
            {
                case RewardType.Coins:
                    _resourcesName.text = LanguageManager.Instance.GetTextValue(LocalizationKeyCoins);
                    _imageResource.sprite = _spriteCoin;
                    _imageFlyingResource.sprite = _spriteCoin;
                    _countTaked.text = _reward.ResourcesDelta.Coins.ToString();
                    break;
                case RewardType.Premium:
                    _resourcesName.text = LanguageManager.Instance.GetTextValue(LocalizationKeyPremium);
                    _imageResource.sprite = _spritePremium;
                    _imageFlyingResource.sprite = _spritePremium;
                    _countTaked.text = _reward.ResourcesDelta.Premium.ToString();
                    break;
                case RewardType.Oil:
                    _resourcesName.text = LanguageManager.Instance.GetTextValue(LocalizationKeyOil);
                    _imageResource.sprite = _spriteOil;
                    _imageFlyingResource.sprite = _spriteOil;
                    _countTaked.text = _reward.ResourcesDelta.Oil.ToString();
                    break;
            }

            // The count shown in the group, and later copied to the flying text, mirrors the
            // "taken" amount just set.
            _textResourcesCount.text = _countTaked.text;

            // Restores the static group and hides the flying copy, which a previous
            // `MoveResources` may have left changed.
            _flyingResourcesGroup.gameObject.SetActive(false);
            _resourcesGroup.gameObject.SetActive(true);
        }
        #endregion
        /// <summary>
        /// The callback runs while the flying copy is still visible. The copy is hidden only after
        /// the callback returns.
        /// </summary>
        private void OnResourceMoved(Action callback)
        {
            callback();
            _flyingResourcesGroup.gameObject.SetActive(false);
        }

        #endregion

        #endregion

    }
}
