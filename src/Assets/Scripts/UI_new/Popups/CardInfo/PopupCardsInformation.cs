/*
 * Shows one card's details, level progress and action buttons, and reports the chosen action
 * through the Changed event. OnInit reads the init args, subscribes to card manager, message and
 * user storage events, and calls SetData. SetData picks the level and quantity, works out the
 * upgrade state and fetches the parameter data, then fills the header, buttons, progress bar and
 * two columns of Field rows. Upgrades either go to the server, with a flag that blocks repeats
 * until the reply, or to the reward exchange manager when the action index is 3. The card
 * manager's upgrade event then redraws the popup.
 */
using Assets.Scripts.Cards;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Cards;
using Assets.Scripts.System.Data;
using Assets.Scripts.System.UserData;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI_new.ChildMenus.Cards.Cards;
using Assets.Scripts.UI_new.Popups.Message;
using Assets.Scripts.UI_new.Popups.SingleShop;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups.CardInfo
{
    public class PopupCardsInformation : PopupBase
    {
        [UnityEngine.Header("Main information")]
        [SerializeField] private TextMeshProUGUI _txtCardName;
        [SerializeField] private TextMeshProUGUI _txtCardRarity;
        [SerializeField] private TextMeshProUGUI _txtCardType;
        [SerializeField] private TextMeshProUGUI _txtCardInfo;

        [UnityEngine.Header("Card icon")]
        [SerializeField] private Image _imgCardIcon;
        [SerializeField] private Image _imgCardBackground;
        [SerializeField] private TextMeshProUGUI _txtCardCost;
        [SerializeField] private GameObject _fuelNode;
        
        [UnityEngine.Header("ProgressBar")]
        [SerializeField] private TextMeshProUGUI _txtCardQuantity;
        [SerializeField] private TextMeshProUGUI _txtCardLevel;
        [SerializeField] private Slider _sliderCardProgress;
        [SerializeField] private Image _sliderLeftPart;
        [SerializeField] private Image _sliderMainPart;

        [UnityEngine.Header("Card data fields")]
        [SerializeField] private GameObject _fieldPrefab;
        [SerializeField] private GameObject _leftFieldsParent;
        [SerializeField] private GameObject _rightFieldsParent;

        /// <summary>
        /// Field rows for each column. InitColumnsData creates them on first use and reuses them on
        /// every later SetData call.
        /// </summary>
        private Field[] _leftColumn;
        private Field[] _rightColumn;

        [UnityEngine.Header("Sprites")]
        [SerializeField] private Sprite _sprtSliderLeftPartDefault;
        [SerializeField] private Sprite _sprtSliderMainPartDefault;
        [SerializeField] private Sprite _sprtSliderLeftPartUpgrade;
        [SerializeField] private Sprite _sprtSliderMainPartUpgrade;

        [UnityEngine.Header("Buttons")]
        [SerializeField] private GameObject _buttonDrop;
        [SerializeField] private GameObject _buttonPick;
        [SerializeField] private GameObject _buttonSwap;
        [SerializeField] private GameObject _buttonUpgrade;
        [SerializeField] private GameObject _buttonExchange;
        
        [SerializeField] private TextMeshProUGUI _txtUpgradeCost;
        [SerializeField] private TextMeshProUGUI _txtMaxLevel;

        [SerializeField] private Image _imgUpgradeBackground;
        [SerializeField] private Image _imgCoin;
        [SerializeField] private Sprite _sprtCanUpgrade;
        [SerializeField] private Sprite _sprtCanNotUpgrade;

        [SerializeField] private Image _imgCardExchange;
        [SerializeField] private TextMeshProUGUI _txtExchangeCost;

        public event EventHandler<PopupCardsInformationEventArgs> Changed;

        private UserCard _userCard;
        private CardData _cardData;

        /// <summary>
        /// Level and quantity the popup is drawn for. These can differ from the stored user card
        /// when SetData received explicit values.
        /// </summary>
        private byte _cardLevel;
        private uint _cardQuantity;
        private CardInfoDataStorage.CardInfoData _cardInfoData;
        private CardUpgradingData _cardUpgradingData;

        private bool _interactable;
        private MenuCardControllerFlat _MenuCardControllerFlat;

        private ButtonUpgradeStateEnum _upgradeState;
        /// <summary>
        /// Selects the extra action button: 0 drop, 1 pick, 2 swap, 3 exchange. Index 3 also sends
        /// upgrades through the reward exchange manager instead of the server.
        /// </summary>
        private int _actionButtonIndex;
        /// <summary>
        /// True from sending an upgrade message until an UpgradeCard reply arrives;
        /// OnButtonUpgradeClick ignores clicks in the meantime.
        /// </summary>
        private bool _waitingAnswerFromServer;

        /// <summary>
        /// _forceUpgrade shows upgrade values in the rows whatever the upgrade state.
        /// _isProducedByAnotherCard hides the fuel node, draws a full progress bar and adds a
        /// suffix to tutorial messages.
        /// </summary>
        private bool _forceUpgrade;
        private bool _isMyCard;
        private bool _isProducedByAnotherCard;

        /// <summary>
        /// Args of the wrong type close the popup at once, before any event is subscribed. The user
        /// card lookup may return null, in which case SetData falls back to level 1 and quantity 0.
        /// The card is marked discovered only when a user card exists and reports itself valid.
        /// </summary>
        protected override void OnInit(PopupInitArgs args)
        {
            var startArgs = args as PopupCardInformationInitArgs;
            if (startArgs == null)
            {
                Close();
                return;
            }

            _cardData = startArgs.CardData;
            _userCard = GameCore.Instance.CardManager.GetUserCardDataById(_cardData.Id);

            _interactable = startArgs.Interactable;
            _actionButtonIndex = startArgs.ActionButtonIndex;
            _MenuCardControllerFlat = startArgs.menuCardControllerShort;
            _isMyCard = startArgs.IsMyCard;
            _isProducedByAnotherCard = startArgs.IsProducedByAnotherCard;
            _forceUpgrade = startArgs.ForceUpgradeMod;
            GameCore.Instance.CardManager.Changed += OnCardUpgraded;
            MessageManager.Instance.MessageReceived += OnMessageManagerReceived;
            GameCore.Instance.UserStorage.Changed += OnUserDataUpdated;

            SetData(startArgs.CardLevel, startArgs.CardQuantity);
            GameCore.Instance.Analytics.LogCardInfoShow(_cardData);

            if (_userCard != null)
                if (_userCard.IsValid())
                    ClientPersistentStorage.data.DiscoverCard(_cardData.Id);
        }

        /// <summary>
        /// While the tutorial is active, tells the tutor that the popup opened, with a suffix when
        /// the card is produced by another card.
        /// </summary>
        protected override void SelfShow()
        {
            if (Tutor.Tutor.isTutorActive)
            {
                var textForSend = "PopupCardsInformation_opened";

                if (_isProducedByAnotherCard)
                    textForSend += "_producedByAnotherCard";

                Tutor.Tutor.instance.SendTutorCustomMessage(textForSend);
            }
        }

        /// <summary>
        /// Removes the three handlers added in OnInit, so a closed popup no longer redraws on card,
        /// message or user data changes.
        /// </summary>
        protected override void SelfClose()
        {
            GameCore.Instance.CardManager.Changed -= OnCardUpgraded;
            MessageManager.Instance.MessageReceived -= OnMessageManagerReceived;
            GameCore.Instance.UserStorage.Changed -= OnUserDataUpdated;

            GameCore.Instance.Analytics.LogCardInfoClose(_cardData);

            if (Tutor.Tutor.isTutorActive)
            {
                var textForSend = "PopupCardsInformation_closed";

                if (_isProducedByAnotherCard)
                    textForSend += "_producedByAnotherCard";

                Tutor.Tutor.instance.SendTutorCustomMessage(textForSend);
            }
        }

        /// <summary>
        /// Repeats the unsubscription so it also happens when the object is destroyed directly.
        /// Removing a handler that is no longer attached has no effect.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            GameCore.Instance.CardManager.Changed -= OnCardUpgraded;
            MessageManager.Instance.MessageReceived -= OnMessageManagerReceived;
            GameCore.Instance.UserStorage.Changed -= OnUserDataUpdated;
        }

        /// <summary>
        /// Background taps do nothing while the tutorial is active; ButtonClose still closes the
        /// popup then.
        /// </summary>
        public void BackgroundClose()
        {
            if (Tutor.Tutor.isTutorActive)
                return;

            Close();
        }

        public void ButtonClose()
        {
            Close();
        }

        /// <summary>
        /// Only CardUpgraded events are handled. With action index 3 the popup redraws using the
        /// user card's level and its own local quantity, which OnButtonUpgradeClick has already
        /// reduced, and raises an Upgrade change. Otherwise SetData(0, 0) rereads both level and
        /// quantity from the user card.
        /// </summary>
        private void OnCardUpgraded(object sender, CardManagerChangedArgs args)
        {
            switch (args.EventType)
            {
                case CardManagerEventTypeEnum.CardUpgraded:
                    if (_actionButtonIndex == 3)
                    {
                        SetData(_userCard.Level, _cardQuantity);
                        OnChanged(new PopupCardsInformationEventArgs(PopupCardsInformationEventTypeEnum.Upgrade, null));
                    }
                    else
                    {
                        SetData(0, 0);
                    }
                    break;
            }
        }

        /// <summary>
        /// A level of 0 means no explicit values were given. In that case level and quantity come
        /// from the user card, or are 1 and 0 when there is none. Any other level uses both
        /// arguments as given. The upgrade state must be set before GetCardInfoData, InitUi and the
        /// column rows, because all three read it.
        /// </summary>
        private void SetData(byte customCardLevel = 0, uint customCardQuantity = 0)
        {
            if (customCardLevel == 0)
            {
                if (_userCard != null)
                {
                    _cardLevel = _userCard.Level;
                    _cardQuantity = (uint)_userCard.Quantity;
                }
                else
                {
                    _cardLevel = 1;
                    _cardQuantity = 0;
                }
            }
            else
            {
                _cardLevel = customCardLevel;
                _cardQuantity = customCardQuantity;
            }

            _cardUpgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(_cardLevel, _cardData.Rarity);

            // Records the copies above the upgrade requirement as Extra when none is recorded yet.
            // For example, quantity 12 with CardsCount 10 and Extra 0 sets Extra to 2.
            if (_cardUpgradingData != null && _cardQuantity > _cardUpgradingData.CardsCount && _userCard.Extra == 0)
                _userCard.Extra = (int)(_cardQuantity - _cardUpgradingData.CardsCount);

            SetUpgradeButtonState();

            _cardInfoData = CardInfoDataStorage.GetCardInfoData(_cardData.Id, _cardLevel, _upgradeState == ButtonUpgradeStateEnum.Enabled, _isProducedByAnotherCard);
            InitUi();
            ParseCardsData();
        }

        /// <summary>
        /// The state is MaxLevel at the card's max level or when there is no upgrading data for
        /// this level and rarity. It is Disabled when there are fewer copies than CardsCount, and
        /// Enabled otherwise. Example: below max with CardsCount 10, quantity 7 gives Disabled and
        /// quantity 10 gives Enabled.
        /// </summary>
        private void SetUpgradeButtonState()
        {
            if (_cardLevel == _cardData.GetMaxLevel() ||
                _cardUpgradingData == null)
                _upgradeState = ButtonUpgradeStateEnum.MaxLevel;
            else if (_cardUpgradingData == null ||
                _cardQuantity < _cardUpgradingData.CardsCount)
                _upgradeState = ButtonUpgradeStateEnum.Disabled;
            else
                _upgradeState = ButtonUpgradeStateEnum.Enabled;
        }

        /// <summary>
        /// Every header text comes from the NumericValue of its parameter. Each of the four listed
        /// rarities gets its own fixed text color; any other rarity leaves the color as it was.
        /// </summary>
        private void ParseCardsData()
        {
            _txtCardName.text = _cardInfoData.NameAndLevel.NumericValue;
            _txtCardRarity.text = _cardInfoData.Rarity.NumericValue;
            _txtCardType.text = _cardInfoData.Type.NumericValue;
            _txtCardInfo.text = _cardInfoData.Description.NumericValue;
            switch (_cardData.Rarity)
            {
                case CardRarityTypeEnum.Common:
                    _txtCardRarity.color = new Color(
                        Shared.Helper.Color255ToColor1(78f),
                        Shared.Helper.Color255ToColor1(196f),
                        Shared.Helper.Color255ToColor1(241f));
                    break;
                case CardRarityTypeEnum.Rare:
                    _txtCardRarity.color = new Color(
                        Shared.Helper.Color255ToColor1(219f),
                        Shared.Helper.Color255ToColor1(166f),
                        Shared.Helper.Color255ToColor1(84f));
                    break;
                case CardRarityTypeEnum.Epic:
                    _txtCardRarity.color = new Color(
                        Shared.Helper.Color255ToColor1(210f),
                        Shared.Helper.Color255ToColor1(125f),
                        Shared.Helper.Color255ToColor1(252f));
                    break;
                case CardRarityTypeEnum.Legendary:
                    _txtCardRarity.color = new Color(
                        Shared.Helper.Color255ToColor1(255f),
                        Shared.Helper.Color255ToColor1(99f),
                        Shared.Helper.Color255ToColor1(159f));
                    break;
            }

            InitColumnsData(_cardInfoData.LeftColumn, ref _leftColumn, _leftFieldsParent);
            InitColumnsData(_cardInfoData.RightColumn, ref _rightColumn, _rightFieldsParent);
        }

        /// <summary>
        /// The array is sized from the first call's parameter count and is never resized, so later
        /// calls fill at most that many rows. Missing rows are instantiated under the column
        /// parent, and the prefab's local scale is copied onto them. Only SummonUnit rows get an
        /// info button. Rows show upgrade values when the state is Enabled and the card is the
        /// user's, or when upgrade is forced, because &amp;&amp; binds before ||.
        /// </summary>
        private void InitColumnsData(List<CardInfoDataStorage.Parameter> parameters, ref Field[] fields, GameObject fieldsParent)
        {
            if (fields == null)
                fields = new Field[parameters.Count];

            for (int i = 0; (i < parameters.Count && i < fields.Length); ++i)
            {
                if (fields[i] == null)
                {
                    var fieldScale = _fieldPrefab.transform.localScale;
                    var field = Instantiate(_fieldPrefab, fieldsParent.transform);
                    field.transform.localScale = fieldScale;
                    fields[i] = field.GetComponent<Field>();
                }

                bool needInfoButton = parameters[i].ID == CardInfoDataStorage.ParameterIDs.SummonUnit;
                fields[i].Init(this, parameters[i], (_upgradeState == ButtonUpgradeStateEnum.Enabled && _isMyCard || _forceUpgrade), needInfoButton);
            }
        }

        /// <summary>
        /// Action buttons are only turned on here, never off, and only when the popup is
        /// interactable. An index outside 0 to 3, such as -1, adds no action button. The upgrade
        /// cost text is written only when upgrading data exists.
        /// </summary>
        private void InitUi()
        {
            _imgCardIcon.sprite = CardGraphicDataStorage.GetCardIconByCardId(_cardData.Id);
            _imgCardBackground.sprite = CardGraphicDataStorage.GetCardBackGroundByRarity(_cardData.Rarity);
            _txtCardCost.text = _cardData.Cost.ToString();

            Utils.SetActiveSafe(_fuelNode, !_isProducedByAnotherCard);

            if (_interactable)
            {
                switch (_actionButtonIndex)
                {
                    case 0:
                        _buttonDrop.SetActive(true);
                        break;
                    case 1:
                        _buttonPick.SetActive(true);
                        break;
                    case 2:
                        _buttonSwap.SetActive(true);
                        break;
                    case 3:
                        SetActiveForExchangeButton();
                        break;
                }

                _buttonUpgrade.SetActive(true);
                if (_cardUpgradingData != null)
                    _txtUpgradeCost.text = _cardUpgradingData.UpgradingCost.ToString();

                SetActiveForButtonUpgrade();
            }

            UpdateProgressBar();
        }

        /// <summary>
        /// While the tutorial is active and card upgrades are not toggled on, the button gets its
        /// disabled look and is then hidden. At MaxLevel the button is hidden and the max level
        /// label is shown instead.
        /// </summary>
        private void SetActiveForButtonUpgrade()
        {
            if (Tutor.Tutor.isTutorActive && !TutorCardUpgradeToggle.isEnabled)
            {
                DisableButtonUpgrade();
                _buttonUpgrade.gameObject.SetActive(false);
                return;
            }

            switch (_upgradeState)
            {
                case ButtonUpgradeStateEnum.Enabled:
                    EnableButtonUpgrade();
                    break;
                case ButtonUpgradeStateEnum.Disabled:
                    DisableButtonUpgrade();
                    break;
                case ButtonUpgradeStateEnum.MaxLevel:
                    _buttonUpgrade.gameObject.SetActive(false);
                    _txtMaxLevel.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// The exchange button appears only when there are more copies than CardsCount and no
        /// exchange decision has been made yet for this card. Its price is the rarity's return cost
        /// times the surplus: cost 5, quantity 12 and CardsCount 10 give 10.
        /// </summary>
        private void SetActiveForExchangeButton()
        {
            if (_cardUpgradingData != null
                && _cardQuantity > _cardUpgradingData.CardsCount
                && !GameCore.Instance.RewardCardsExchangeManager.IsCardExchangeDecisionWasMade(_cardData.Id))
            {
                _buttonExchange.SetActive(true);

                _imgCardExchange.sprite = CardGraphicDataStorage.GetCardExchangeIconByRarity(_cardData.Rarity);
                var exchangeCost = GameCore.Instance.DataStorage.GetCardReturnCostByRarity(_cardData.Rarity);
                _txtExchangeCost.text = (exchangeCost * (_cardQuantity - _cardUpgradingData.CardsCount)).ToString();
            }
            else
            {
                _buttonExchange.SetActive(false);
            }
        }

        /// <summary>
        /// Enable and disable both keep the button visible and hide the max level label; they
        /// differ only in the background sprite.
        /// </summary>
        private void EnableButtonUpgrade()
        {
            _buttonUpgrade.gameObject.SetActive(true);
            _txtMaxLevel.gameObject.SetActive(false);

            _imgUpgradeBackground.sprite = _sprtCanUpgrade;
        }

        private void DisableButtonUpgrade()
        {
            _buttonUpgrade.gameObject.SetActive(true);
            _txtMaxLevel.gameObject.SetActive(false);

            _imgUpgradeBackground.sprite = _sprtCanNotUpgrade;
        }

        /// <summary>
        /// Cards that are not the user's, or that are produced by another card, show a full bar
        /// with no count text. With upgrading data the bar runs from 0 to CardsCount with text such
        /// as 7/10, and it switches to the upgrade sprites once quantity reaches CardsCount.
        /// Without upgrading data the bar is full and shows MAX.
        /// </summary>
        private void UpdateProgressBar()
        {
            _txtCardLevel.text = _cardLevel.ToString();

            if (!_isMyCard || _isProducedByAnotherCard)
            {
                _sliderLeftPart.sprite = _sprtSliderLeftPartDefault;
                _sliderMainPart.sprite = _sprtSliderMainPartDefault;
                _sliderCardProgress.minValue = 0;
                _sliderCardProgress.maxValue = 1;
                _sliderCardProgress.value = 1f;
                _txtCardQuantity.text = string.Empty;
                return;
            }

            if (_cardUpgradingData != null)
            {
                _sliderCardProgress.minValue = 0;
                _sliderCardProgress.maxValue = _cardUpgradingData.CardsCount;

                if (_cardQuantity >= _cardUpgradingData.CardsCount)
                {
                    _sliderLeftPart.sprite = _sprtSliderLeftPartUpgrade;
                    _sliderMainPart.sprite = _sprtSliderMainPartUpgrade;
                }
                else
                {
                    _sliderLeftPart.sprite = _sprtSliderLeftPartDefault;
                    _sliderMainPart.sprite = _sprtSliderMainPartDefault;
                }

                _txtCardQuantity.text = string.Format("{0}/{1}", _cardQuantity, _cardUpgradingData.CardsCount);
                _sliderCardProgress.value = _cardQuantity;
            }
            else
            {
                _sliderCardProgress.minValue = 0;
                _sliderCardProgress.maxValue = 1;
                _sliderLeftPart.sprite = _sprtSliderLeftPartUpgrade;
                _sliderMainPart.sprite = _sprtSliderMainPartUpgrade;
                _txtCardQuantity.text = "MAX";
                _sliderCardProgress.value = 1;
            }
        }

        /// <summary>
        /// Checks run in order: a pending server reply, then enough copies (otherwise a message
        /// popup), then enough coins (otherwise a coin shop popup for the cost). If all pass,
        /// exchange mode subtracts CardsCount from the local quantity and asks the reward exchange
        /// manager to upgrade. Other modes send an UpgradeCard message with the card ID and wait
        /// for the reply.
        /// </summary>
        public void OnButtonUpgradeClick()
        {
            if (_waitingAnswerFromServer)
                return;

            var cardUpgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(_cardLevel, _cardData.Rarity);
            if (_cardQuantity < cardUpgradingData.CardsCount)
            {
                // we do not have a sufficient amount of the card
                GameCore.Instance.PopupManager.CreatePopup<PopupMessage>(new PopupMessageInitArgs(MessageConsts.SheetPopupInfo_HaveNotCards, MessageConsts.Button_Ok, null));
                return;
            }

            if (GameCore.Instance.UserStorage.Coins < cardUpgradingData.UpgradingCost)
            {
                // we do not have a sufficient amount of coins
                GameCore.Instance.Analytics.AddCallPlace("CardInformation");
                GameCore.Instance.PopupManager.CreatePopup<PopupSingleShop>(new PopupSingleShopInitArgs(ProductTypeEnum.Coins, true, cardUpgradingData.UpgradingCost));
                return;
            }

            GameCore.Instance.Analytics.LogUpgradeCard(_cardData, (byte)(_cardLevel + 1));

            if (_actionButtonIndex == 3)
            {
                _cardQuantity -= cardUpgradingData.CardsCount;

                GameCore.Instance.RewardCardsExchangeManager.UpgradeCard(_cardData.Id);

            }
            else
            {
                MessageManager.Instance.SendMessage(MessageTypeEnum.UpgradeCard, new SendingMessageData((ushort)_cardData.Id));
                _waitingAnswerFromServer = true;
            }

            GameCore.Instance.Analytics.LogCardExtendClick(_cardData, Core.Analytics.CardExtendType.Upgrade);
        }

        /// <summary>
        /// Pick, swap, drop and exchange all raise Changed with the card controller passed at init,
        /// then close the popup.
        /// </summary>
        public void OnButtonPickClick()
        {
            OnChanged(new PopupCardsInformationEventArgs(PopupCardsInformationEventTypeEnum.Pick, _MenuCardControllerFlat));
            Close();
        }

        public void OnButtonSwapClick()
        {
            OnChanged(new PopupCardsInformationEventArgs(PopupCardsInformationEventTypeEnum.Swap, _MenuCardControllerFlat));
            Close();
        }

        public void OnButtonDropClick()
        {
            GameCore.Instance.Analytics.LogCardExtendClick(_cardData, Core.Analytics.CardExtendType.Drop);
            OnChanged(new PopupCardsInformationEventArgs(PopupCardsInformationEventTypeEnum.Drop, _MenuCardControllerFlat));
            Close();
        }

        public void OnButtonExchangeCards()
        {
            OnChanged(new PopupCardsInformationEventArgs(PopupCardsInformationEventTypeEnum.Exchange, _MenuCardControllerFlat));
            Close();
        }

        /// <summary>
        /// Any UpgradeCard reply clears the wait flag. Redrawing is handled separately, in
        /// OnCardUpgraded.
        /// </summary>
        private void OnMessageManagerReceived(object sender, MessageReceivedEventArgs e)
        {
            switch (e.MessageType)
            {
                case ReceivedMessageTypeEnum.UpgradeCard:
                    _waitingAnswerFromServer = false;
                    break;
            }
        }

        private void OnChanged(PopupCardsInformationEventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        /// <summary>
        /// For a SummonUnit row with a summoned card, opens a second popup for that card. That
        /// popup is not interactable, uses action index -1, shows the summon level with quantity 0
        /// and is marked as produced by another card. It is forced into upgrade display when this
        /// card has at least CardsCount copies.
        /// </summary>
        public void OnFieldInfoButtonClicked(CardInfoDataStorage.ParameterIDs parameterID)
        {
            if (parameterID == CardInfoDataStorage.ParameterIDs.SummonUnit)
            {
                var summonCardId = _cardInfoData.SummonCardId;
                if (summonCardId != CardIdEnum.NoCard)
                {
                    var summonCardData = GameCore.Instance.CardManager.GetCardDataById(summonCardId);
                    GameCore.Instance.Analytics.SetCallPlace("CardsInformation");
                    GameCore.Instance.PopupManager.CreatePopup<PopupCardsInformation>(new PopupCardInformationInitArgs(summonCardData, false, -1, null,
                        (byte)_cardInfoData.SummonLevel, 0, _isMyCard, true, (_cardUpgradingData != null && _cardQuantity >= _cardUpgradingData.CardsCount)));
                }
            }
        }

        /// <summary>
        /// User data changes refresh only the upgrade state and the upgrade button; the rows and
        /// the progress bar keep what they last showed.
        /// </summary>
        private void OnUserDataUpdated(object sender, UserDataEventArgs e)
        {
            SetUpgradeButtonState();
            if (_interactable)
                SetActiveForButtonUpgrade();
        }
    }

    /// <summary>
    /// With the defaults, level 0 and quantity 0 make SetData read the stored user card, and
    /// IsMyCard is true.
    /// </summary>
    public class PopupCardInformationInitArgs : PopupInitArgs
    {
        public CardData CardData;
        public byte CardLevel;
        public ushort CardQuantity;
        public bool Interactable;
        public bool IsMyCard;
        public bool IsProducedByAnotherCard;
        public bool ForceUpgradeMod;
        public int ActionButtonIndex;
        public MenuCardControllerFlat menuCardControllerShort;

        public PopupCardInformationInitArgs(CardData cardData, bool interactable, int actionButtonIndex,
            MenuCardControllerFlat MenuCardControllerFlat = null, byte cardLevel = 0,
            ushort cardQuantity = 0, bool isMyCard = true, bool isProducedByAnotherCard = false, bool forceUpgradeMod = false)
        {
            CardData = cardData;
            CardLevel = cardLevel;
            CardQuantity = cardQuantity;
            Interactable = interactable;
            ActionButtonIndex = actionButtonIndex;
            menuCardControllerShort = MenuCardControllerFlat;
            IsMyCard = isMyCard;
            IsProducedByAnotherCard = isProducedByAnotherCard;
            ForceUpgradeMod = forceUpgradeMod;
        }
    }

    /// <summary>
    /// Carries the chosen action and the card controller given at init; Upgrade events pass null
    /// for the controller.
    /// </summary>
    public class PopupCardsInformationEventArgs : EventArgs
    {
        public PopupCardsInformationEventArgs(PopupCardsInformationEventTypeEnum eventType, MenuCardControllerFlat MenuCardControllerFlat)
        {
            EventType = eventType;
            menuCardControllerShort = MenuCardControllerFlat;
        }
        public PopupCardsInformationEventTypeEnum EventType { get; private set; }
        public MenuCardControllerFlat menuCardControllerShort { get; private set; }
    }
}
