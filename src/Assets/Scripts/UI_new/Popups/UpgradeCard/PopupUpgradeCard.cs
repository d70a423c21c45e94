/*
 * Runs the card upgrade popup as a chain of steps. OnInit loads the user card, the upgrade data
 * for the current and next level, and the card's stats in upgrade mode, then fills the header,
 * progress bar and one DataField row per upgradable stat. OnCardOpened starts the progress bar.
 * When the bar raises Upgraded, the rows count up one after another, each row's Upraded event
 * opening the next unfinished one until none are left. The state moves from Opening to
 * UpgradingProgressBar to UpgradingDataFields to Upgraded. The first click on the popup switches
 * to the fast timings and skips the current row; a second click closes it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

using Assets.Scripts.Cards;
using Assets.Scripts.System.Data;
using Assets.Scripts.UI_new.Popups.CardInfo;
using Assets.Scripts.Tutor;

namespace Assets.Scripts.UI_new.Popups.UpgradeCard
{
    public class PopupUpgradeCard : PopupBase
    {
        [Header("UI")]
        [SerializeField]
        private TextMeshProUGUI _textCardName;
        [SerializeField]
        private Image _imageCardIcon;
        [SerializeField]
        private Image _imageCardBack;

        [Header("Components")]
        [SerializeField]
        private ProgressController _progressController;
        [SerializeField]
        private Transform _dataFieldsPivot;
        [SerializeField]
        private float _fieldsHeightDelta;
        [SerializeField]
        private DataField _dataFieldPrefab;

        [Header("FX")]
        [SerializeField]
        private Animator _animatorShine;
        [SerializeField]
        private Animator _animatorReflection;
        [SerializeField]
        private ParticleSystem _glare;

        /// <summary>
        /// Tracks which step of the sequence is running; ClickOnPopup reads it to decide whether to
        /// skip a row or close.
        /// </summary>
        private PopupStateEnum _state;

        private readonly List<DataField> _dataFields = new List<DataField>();
        private UserCard _userCard;
        private CardUpgradingData _cardUpgradingData;
        private CardUpgradingData _cardUpgradingDataNext;
        private CardInfoDataStorage.CardInfoData _cardInfoData;
        private Animator _animator;

        /// <summary>
        /// Normal and fast timings; the first click swaps the current values from the normal pair
        /// to the fast pair.
        /// </summary>
        private const float FieldUpgradeTime = 1f;
        private const float FieldFastUpgradeTime = 0.1f;
        private const float AnimatorMultiplier = 1f;
        private const float AnimatorFastMultiplier = 3f;

        /// <summary>
        /// OpenDataField reads these, so rows opened after a click use the fast timings.
        /// </summary>
        private float _currentFieldUpgradeTime;
        private float _currentAnimatorMultiplier;
        /// <summary>
        /// Only the values 0 and 1 trigger an action in ClickOnPopup; later clicks only increase
        /// the count.
        /// </summary>
        private int _clicksOnPopup = 0;
        private DataField _currentDataField;

        protected override void OnInit(PopupInitArgs args)
        {
            // Arguments of any other type leave the popup unfilled.
            var initArgs = args as PopupUpgradeCardInitArgs;
            if (initArgs != null)
            {
                _userCard = GameCore.Instance.CardManager.GetUserCardDataById(initArgs.CardId);
                _cardUpgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(_userCard.Level, _userCard.CardData.Rarity);
                // Next-level data is null at the top level, and UpdateUi then passes -1 to the
                // progress bar.
                _cardUpgradingDataNext =
                    GameCore.Instance.DataStorage.GetCardUpgradingData((byte)(_userCard.Level + 1), _userCard.CardData.Rarity);
                _cardInfoData = CardInfoDataStorage.GetCardInfoData(_userCard.CardId, _userCard.Level, 
                    isUpgradeMode: true);
                _currentFieldUpgradeTime = FieldUpgradeTime;
                _currentAnimatorMultiplier = AnimatorMultiplier;
                _animator = GetComponent<Animator>();
                _state = PopupStateEnum.Opening;
                UpdateUi();

                if (Tutor.Tutor.isTutorActive)
                {
                    Tutor.Tutor.instance.SendTutorCustomMessage("popup_upgrade_card_opened");
                }
            }
        }

        protected override void SelfClose()
        {
            if (Tutor.Tutor.isTutorActive)
            {
                Tutor.Tutor.instance.SendTutorCustomMessage("card_upgrade_animation_finished");
            }
        }

        public void ClickOnPopup()
        {
            // Once every row is done, a click closes the popup; the click-count switch below still
            // runs for the same click.
            if (_state == PopupStateEnum.Upgraded)
            {
                Close();
            }

            switch (_clicksOnPopup)
            {
                // First click: the animator runs threefold, rows opened later count in 0.1 s, and
                // a row already counting is skipped.
                case 0:
                    _animator.SetFloat("Speed", AnimatorFastMultiplier);
                    _currentFieldUpgradeTime = FieldFastUpgradeTime;
                    _currentAnimatorMultiplier = AnimatorFastMultiplier;
                    if (_state == PopupStateEnum.UpgradingDataFields && _currentDataField != null)
                    {
                        _currentDataField.InstantlyUpgrade();
                    }
                    break;
                case 1:
                    Close();
                    break;
            }

            _clicksOnPopup++;
        }

        private void UpdateUi()
        {
            _textCardName.text = GameCore.Instance.LanguageManager.GetTextValue("CardName_" + (int)_userCard.CardId);
            _imageCardIcon.sprite = CardGraphicDataStorage.GetCardIconByCardId(_userCard.CardId);
            _imageCardBack.sprite = CardGraphicDataStorage.GetCardBackGroundByRarity(_userCard.CardData.Rarity);
            // Example: 25 cards owned, 20 needed now and 50 for the next level give a bar at
            // 25/20, with 50 kept for after the level-up.
            _progressController.SetData((uint)_userCard.FullQuantity, (int)_cardUpgradingData.CardsCount,
                _cardUpgradingDataNext == null ? -1 : (int)_cardUpgradingDataNext.CardsCount, _userCard.Level, _userCard.CardId);

            // Left-column rows are made first, so they count first, and the row offset carries on
            // across both columns.
            SetFieldsData(_cardInfoData.LeftColumn);
            SetFieldsData(_cardInfoData.RightColumn);
        }

        private void OnCardOpened()
        {
            // The bar's Upgraded event is what moves the sequence on to the stat rows.
            _progressController.Upgraded += OnProgressBarUpgraded;
            _progressController.Upgrade(_currentFieldUpgradeTime);
            _animatorShine.SetBool("Shining", true);
            _animatorReflection.SetBool("Enabled", true);
            _glare.Play(true);
            _state = PopupStateEnum.UpgradingProgressBar;
        }

        private void OnProgressBarUpgraded(object sender, EventArgs e)
        {
            _state = PopupStateEnum.UpgradingDataFields;
            OpenDataField();
        }

        private void OpenDataField()
        {
            _currentDataField = null;
            // Picks the first row not yet upgraded, in creation order, and subscribes to it only
            // when it is opened.
            for (var i = 0; i < _dataFields.Count; i++)
            {
                if (!_dataFields[i].IsUpgraded)
                {
                    _currentDataField = _dataFields[i];
                    _currentDataField.Upraded += OnDataFieldUpgraded;
                    _currentDataField.Open(_currentAnimatorMultiplier, _currentFieldUpgradeTime);
                    break;
                }
            }
            // No row is left, so the next click closes the popup.
            if (_currentDataField == null)
            {
                _state = PopupStateEnum.Upgraded;
            }
        }

        private void OnDataFieldUpgraded(object sender, EventArgs e)
        {
            OpenDataField();
        }

        private void SetFieldsData(List<CardInfoDataStorage.Parameter> parameters)
        {
            for (int i = 0; i < parameters.Count; i++)
            {
                // Stats with no upgrade value are skipped, and so is DPS. The vertical offset
                // uses the number of fields placed so far, so rows stack without gaps.
                if (string.IsNullOrEmpty(parameters[i].NumericUpgrade) || parameters[i].CaptionKey == "Popup_CardInfo_DPS")
                {
                    continue;
                }
                // With worldPositionStays false, the prefab keeps its local layout under the
                // pivot; example: the third placed row with a 40 height step is moved down by 80.
                var dataField = Instantiate(_dataFieldPrefab, _dataFieldsPivot, false);
                dataField.GetComponent<RectTransform>().anchoredPosition += new Vector2(0, -_dataFields.Count * _fieldsHeightDelta);
                dataField.SetData(parameters[i]);
                _dataFields.Add(dataField);
            }
        }
    }
}
