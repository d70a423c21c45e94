/*
 * Overlay card that stands over a flat card in the card menu and carries its action buttons.
 * Assigning underlying binds it to a MenuCardControllerFlat, makes that card's image transparent,
 * and Update moves the overlay onto the flat card's position every frame. Init fills icon,
 * background, cost and level progress from CardData and the player's UserCard, Reactivate
 * refreshes them, and a null UserCard switches to grayscale and level-1 progress. Select tunes the
 * buttons, brings the overlay to the front and starts the Activated animation; Deselect clears the
 * animator flag and unbinds 0.4 seconds later unless Select cancels it. Button events are
 * re-raised through CardButtonClicked.
 */
using Assets.Scripts.Tutor;
using Assets.Scripts.UI_new.ChildMenus.Cards.CardButtons;
using System;
using System.Collections;

namespace Assets.Scripts.UI_new.ChildMenus.Cards.Cards
{
    using Assets.Scripts.Cards;
    using DG.Tweening;
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// Класс, отвечающий за контроль ui, инициализацию и запуск кнопок на карточке.
    /// </summary>
    public class MenuCardController : MonoBehaviour
    {
        /// <summary>
        /// Событие нажатия кнопок с карточки
        /// </summary>
        public event EventHandler<MenuCardButtonsEventArgs> CardButtonClicked;

        #region UI Fields
        [Header("UI")]
        [SerializeField]
        private Image _imgIcon;
        [SerializeField]
        private GameObject _goTwoCards;
        [SerializeField]
        private Image _imgBackground;
        [SerializeField]
        private Image _imgProgressLeft;
        [SerializeField]
        private Image _imgProgressSlider;
        [SerializeField]
        private Image _imgProgressRight;
        [SerializeField]
        private TextMeshProUGUI _txtCardCost;
        [SerializeField]
        private TextMeshProUGUI _txtCardLevel;
        [SerializeField]
        private TextMeshProUGUI _txtCardQuantity;
        /// <summary>
        /// Progress fill driven by UpdateCardsProgressUi: 0 for unowned cards, 1 at the last level,
        /// otherwise quantity divided by the cards required.
        /// </summary>
        [SerializeField]
        private MultiSpriteFill _sliderQuantity;
        [SerializeField]
        private RectTransform _quantityRectTransform;
        [SerializeField]
        private RectTransform _backGroundRectTransform;
        [Header("Card buttons")]
        [SerializeField]
        private MenuCardButtons _cardButtons;
        #endregion
        #region Animation Fields
        [Header("Animations")]
        [SerializeField]
        private Animator _animator;
        #endregion
        #region Card disabling
        [Header("Card disabling")]
        [SerializeField]
        private UnityEngine.UI.Image[] _imagesForGrayScale;
        #endregion
        #region Tutorial Fields
        [Header("Tutorial")]
        [SerializeField]
        private TutorMarkedObject _tutorMarkedObject;
        #endregion

        /// <summary>
        /// Parking position, 65535 on both axes, used when the overlay is unbound instead of
        /// deactivating it.
        /// </summary>
        private static readonly Vector2 farAway = new Vector2(ushort.MaxValue, ushort.MaxValue);

        /// <summary>
        /// Assigned only in Init, so RectTransform, AnchoredPosition, SetAnchors and the underlying
        /// setter all need Init to have run first.
        /// </summary>
        [NonSerialized]
        private RectTransform _rectTransform = null;

        /// <summary>
        /// Получает базовый GameObject
        /// </summary>
        public GameObject GameObject
        {
            get { return gameObject; }
        }
        /// <summary>
        /// Получает RectTransform
        /// </summary>
        public RectTransform RectTransform
        {
            get { return _rectTransform; }
        }
        /// <summary>
        /// Получает карточку
        /// </summary>
        public CardData CardData { get; private set; }
        /// <summary>
        /// Получает карточку пользователя
        /// </summary>
        public UserCard UserCard { get; private set; }
        /// <summary>
        /// Получает и задает видимость карточки при переходе в боеую колоду
        /// </summary>
        public bool CardInBattleDeck { get; set; }
        /// <summary>
        /// Получает якорное положение
        /// </summary>
        public Vector2 AnchoredPosition
        {
            get { return _rectTransform.anchoredPosition; }
        }
        /// <summary>
        /// Получает количество карточки
        /// </summary>
        public byte CardsCount { get; private set; }

        private Canvas _canvas;

        /// <summary>
        /// Paired with OnDestroy so the buttons component does not keep a handler pointing at a
        /// destroyed controller.
        /// </summary>
        private void Awake()
        {
            _cardButtons.Clicked += OnCardButtonsClick;
        }

        private void OnDestroy()
        {
            _cardButtons.Clicked -= OnCardButtonsClick;
        }

        /// <summary>
        /// Flat card this overlay currently stands in for; null means the overlay is parked at
        /// farAway.
        /// </summary>
        private MenuCardControllerFlat _underlying;
        public MenuCardControllerFlat underlying { get { return _underlying; } set {
                // The previous flat card is restored first: its image turns white again, it sets
                // its own tutor name, and its back-reference to this overlay is cleared.
                if (_underlying != null) // unbind existing
                {
                    _underlying._img.color = Color.white;
                    _underlying.SetUniqueTutorName();
                    _underlying.superviser = null;
                }
                // Unbinding only moves the overlay away; the GameObject stays active, so Update
                // and pending coroutines keep running.
                if (value == null) // turning off
                {
                    RectTransform.position = farAway;
                    _underlying = null;
                }
                else // turning on
                {
                    _underlying = value;
                    // Alpha 0 hides the flat card's image behind the overlay. Position snaps at
                    // once so there is no frame at the old spot, and the tutor name is then
                    // rebuilt from this controller's CardData and CardInBattleDeck.
                    _underlying._img.color = new Color(0, 0, 0, 0);
                    _underlying.superviser = this;
                    RectTransform.position = _underlying.RectTransform.position;
                    SetUniqueTutorName();
                }
            } }


        private void Update()
        {
            if (_underlying != null)
            {
                // Whenever the flat card moves, the overlay follows on the next frame.
                RectTransform.position = underlying.RectTransform.position;
            }
        }

        /// <summary>
        /// Инициализация с базовыми значениями
        /// </summary>
        /// <param name="cardData">Визуализируемая карточка</param>
        /// <param name="inBattleDeck">Если карточка в боевой колоде - true, иначе - false</param>
        /// <param name="count">Количество карточек</param>
        public void Init(CardData cardData, bool inBattleDeck, byte count)
        {
            // Cached here and nowhere else; see the field comment.
            _rectTransform = GetComponent<RectTransform>();

            CardData = cardData;
            // May be null; the progress and visibility methods below treat null as the locked
            // look, with grayscale and level 1.
            UserCard = GameCore.Instance.CardManager.GetUserCardDataById(CardData.Id);
            CardInBattleDeck = inBattleDeck;
            _imgIcon.sprite = CardGraphicDataStorage.GetCardIconByCardId(CardData.Id);
            _imgBackground.sprite = CardGraphicDataStorage.GetCardBackGroundByRarity(cardData.Rarity);
            _txtCardCost.text = cardData.Cost.ToString();
            CardsCount = count;

            // Init hides the two-card object whatever count is; only Reactivate and AddCard show
            // it.
            Utils.SetActiveSafe(_goTwoCards, false);
            UpdateCardsProgressUi();
            SetUiVisibilityState();
        }

        /// <summary>
        /// Повторная инициализация с базовыми значениями
        /// </summary>
        /// <param name="inBattleDeck">Если карточка в боевой колоде - true, иначе - false</param>
        /// <param name="count">Количество карточек</param>
        public void Reactivate(bool inBattleDeck, byte count)
        {
            // UserCard is looked up again because the player's collection may have changed; this
            // reads CardData, so Init must have run once before.
            UserCard = GameCore.Instance.CardManager.GetUserCardDataById(CardData.Id);

            if (!this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(true);
            }

            CardInBattleDeck = inBattleDeck;
            CardsCount = count;
            // For example, count 2 shows the two-card object and count 1 hides it.
            _goTwoCards.SetActive(CardsCount > 1);
            UpdateCardsProgressUi();
            SetUiVisibilityState();
        }
        
        /// <summary>
        /// Очистка карточки.
        /// </summary>
        public void Clean()
        {
            if (_deselectingCoroutine != null)
            {
                StopCoroutine(_deselectingCoroutine);
                _deselectingCoroutine = null;
            }

            _goTwoCards.SetActive(false);
        }

        /// <summary>
        /// Скрыть карточку
        /// </summary>
        public void Deactivate()
        {
            // Returns early when the object is already inactive, so repeated calls are harmless.
            if (!this.gameObject.activeSelf)
            {
                return;
            }

            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Устанавливает уникальное имя для каждой карточки в коллекции и в боевой колоде
        /// </summary>
        public void SetUniqueTutorName()
        {
            // The prefix depends on CardInBattleDeck, so the same card id gets one name in the
            // battle deck and another in the collection. Nothing is renamed outside the tutorial.
            if (Tutor.Tutor.isTutorActive)
            {
                CardIdEnum cardID = CardData.Id;
                string uniqueName = CardInBattleDeck ? "menu_battledeck_card_" : "menu_collection_card_";
                uniqueName += cardID.ToString();

                _tutorMarkedObject.SetName(uniqueName);
            }
        }

        /// <summary>
        /// Установка якорей трансформ
        /// </summary>
        /// <param name="min">Минимальное значение якоря</param>
        /// <param name="max">Максимальное значение якоря</param>
        public void SetAnchors(Vector2 min, Vector2 max)
        {
            // The world position is saved and restored because changing anchors would otherwise
            // shift the card on screen.
            Vector3 position = _rectTransform.position;
            _rectTransform.anchorMin = min;
            _rectTransform.anchorMax = max;
            _rectTransform.position = position;
        }

        /// <summary>
        /// Добавляет карточку к уже имеющимся
        /// </summary>
        public void AddCard()
        {
            // The count is set to 2, not incremented, so two AddCard calls still leave 2;
            // RemoveCard likewise sets it to 1.
            CardsCount = 2;
            _goTwoCards.SetActive(true);
        }

        /// <summary>
        /// Убирает карточку из имеющихся
        /// </summary>
        public void RemoveCard()
        {
            CardsCount = 1;
            _goTwoCards.SetActive(false);
        }

        /// <summary>
        /// Выбирает карточку, открывается панель с кнопками.
        /// </summary>
        public void Select()
        {
            // The buttons recompute their flags first, so the labels already match the card's
            // state when the animation reveals them.
            _cardButtons.Init();

            if (_deselectingCoroutine != null)
            {
                StopCoroutine(_deselectingCoroutine);
                _deselectingCoroutine = null;
            }

            // Drawing as the last sibling puts the selected card above its siblings under the same
            // parent; the move is skipped when it is already last.
            if (RectTransform.GetSiblingIndex() < transform.parent.childCount - 1)
            {
                RectTransform.SetAsLastSibling();
            }

            // Play jumps straight to the state named Activated, and the same bool is the one
            // Deselect clears.
            _animator.SetBool(_animatorKeyActivated, true);
            _animator.Play(_animatorKeyActivated);
            CardIdEnum cardID = CardData.Id;
            // Builds the same name SetUniqueTutorName uses; the button panel appends its suffixes
            // to it.
            string uniqueName = CardInBattleDeck ? "menu_battledeck_card_" : "menu_collection_card_";
            uniqueName += cardID.ToString();
            _cardButtons.SetUniqueTutorName(uniqueName);

            // Cancels an unbind started by a Deselect less than 0.4 s earlier, so a quick reselect
            // keeps the overlay bound to its flat card.
            if (hideCoro != null)
            {
                StopCoroutine(hideCoro);
                hideCoro = null;
            }
        }

        /// <summary>
        /// Handle of the pending delayed unbind; null when none is pending.
        /// </summary>
        Coroutine hideCoro;

        IEnumerator HideCoro()
        {
            // After 0.4 s the setter unbinds, which parks the overlay at farAway and makes the
            // flat card's image opaque white again.
            yield return new WaitForSeconds(0.4f);
            underlying = null;
            hideCoro = null;
        }

        /// <summary>
        /// Снимает выделение с карточки, дезактивирует анимацию появения кнопок.
        /// </summary>
        public void Deselect()
        {
            _animator.SetBool(_animatorKeyActivated, false);
            hideCoro = StartCoroutine(HideCoro());
        }

        /// <summary>
        /// Обработчик нажатия на карточку вне панели кнопок быстрых действий
        /// </summary>
        public void OnCardClicked()
        {
            // While the tutorial runs, clicks are ignored with a logged error until the last
            // completed step number reaches 20; step 19 blocks and step 20 passes.
            if (Tutor.Tutor.isTutorActive && Tutor.Tutor.GetLastCompletedStepNumber() < 20)
            {
                Debug.LogError("Hazardous click detected! Beware!");
                return;
            }

           if (underlying != null)
           {
                // Repeat-click check against the flat card's lastCardClickTime: a click at 10.0 s
                // followed by one at 10.3 s gives 0.3, which is within 0.4, so the top button
                // action runs. Otherwise the click goes to the flat card.
                if (Time.time - underlying.lastCardClickTime <= 0.4f)
                {
                    _cardButtons.TopButtonClick();
                }
                else
                {
                    underlying.OnCardClicked();
                }
            }
        }

        /// <summary>
        /// Pointer-down is forwarded only while a flat card is bound; a parked overlay ignores it.
        /// </summary>
        public void OnPointerDown( BaseEventData e)
        {
            if (underlying != null)
            {
                underlying.OnPointerDown(e);
            }
        }


        /// <summary>
        /// Used both as the animator bool parameter name and as the state name passed to Play.
        /// </summary>
        private const string _animatorKeyActivated = "Activated";
        private const float _animationDeselectTime = 0.5f;
        private IEnumerator _deselectingCoroutine;
        private bool _selected = false;
        private bool _isMoving = false;
        private long _lastClickTime;
        private const float _doubleClickTime = 0.5f;

        private void SetUiVisibilityState()
        {
            // A missing UserCard applies the grayscale material to every listed image and the
            // disabled level colour. Otherwise the material is set to null, which makes Unity UI
            // use its default material.
            if (UserCard == null)
            {
                foreach (Image image in _imagesForGrayScale)
                {
                    image.material = PersistentRefs.instance.grayScaleMat;
                }
                _txtCardLevel.color = UIConstants.instance._cardLevelTextColorDisabled;
            }
            else
            {
                foreach (Image image in _imagesForGrayScale)
                {
                    image.material = null;
                }
                _txtCardLevel.color = UIConstants.instance._cardLevelTextColorDefault;
            }
        }

        private void UpdateCardsProgressUi()
        {
            if (UserCard == null)
            {
                // Unowned cards show level 1 and the level-1 requirement for their rarity; if that
                // requires 10 cards the text reads 0 / 10 and the slider is empty.
                Assets.Scripts.System.Data.CardUpgradingData cardUpgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(1, CardData.Rarity);
                _imgProgressLeft.sprite = UIConstants.instance._sprtProgressLeft;
                _imgProgressSlider.sprite = UIConstants.instance._sprtProgressSlider;
                _imgProgressRight.sprite = UIConstants.instance._sprtProgressLeft;
                _txtCardLevel.text = "1";
                _txtCardQuantity.text = string.Format("0 / {0}", cardUpgradingData.CardsCount);
                _sliderQuantity.fill = 0f;
            }
            else
            {
                // Requirement for the card's current level; null means no further level exists,
                // handled below as MAX.
                Assets.Scripts.System.Data.CardUpgradingData upgradingData = GameCore.Instance.DataStorage.GetCardUpgradingData(UserCard.Level, CardData.Rarity);
                if (upgradingData != null)
                {
                    // Reaching the requirement switches to the filled sprites: 10 of 10 is filled,
                    // 9 of 10 is not.
                    if (UserCard.Quantity >= upgradingData.CardsCount)
                    {
                        _imgProgressLeft.sprite = UIConstants.instance._sprtProgressFilledLeft;
                        _imgProgressSlider.sprite = UIConstants.instance._sprtProgressFilledSlider;
                        _imgProgressRight.sprite = UIConstants.instance._sprtProgressFilledLeft;
                    }
                    else
                    {
                        _imgProgressLeft.sprite = UIConstants.instance._sprtProgressLeft;
                        _imgProgressSlider.sprite = UIConstants.instance._sprtProgressSlider;
                        _imgProgressRight.sprite = UIConstants.instance._sprtProgressLeft;
                    }
                    _txtCardLevel.text = UserCard.Level.ToString();
                    _txtCardQuantity.text = string.Format("{0} / {1}", UserCard.Quantity, upgradingData.CardsCount);
                    // The float cast avoids integer division, so 5 of 10 gives 0.5 instead of 0.
                    _sliderQuantity.fill = UserCard.Quantity / (float)upgradingData.CardsCount;
                }
                else
                {
                    // With no upgrade data the card is shown as maxed: filled sprites, a full
                    // slider and the text MAX.
                    _txtCardLevel.text = UserCard.Level.ToString();
                    _imgProgressLeft.sprite = UIConstants.instance._sprtProgressFilledLeft;
                    _imgProgressSlider.sprite = UIConstants.instance._sprtProgressFilledSlider;
                    _imgProgressRight.sprite = UIConstants.instance._sprtProgressFilledLeft;
                    _txtCardQuantity.text = "MAX";
                    _sliderQuantity.fill = 1.0f;
                }
            }
        }

        private IEnumerator GoToDeckTransform()
        {
            yield return new WaitForSeconds(_animationDeselectTime);
            _cardButtons.Reset();
        }

        /// <summary>
        /// The original sender, the MenuCardButtons component, is passed on, so subscribers see
        /// that component rather than this controller as the sender.
        /// </summary>
        private void OnCardButtonsClick(object sender, MenuCardButtonsEventArgs e)
        {
            var handler = CardButtonClicked;
            if (handler != null) handler(sender, e);
        }

        


    }

    /// <summary>
    /// Класс с аргументами события MenuCardControllerEventType
    /// </summary>
    public class MenuCardControllerFlatEventArgs : EventArgs
    {
        /// <summary>
        /// Тип совершенного действия (Одинарный щелчок, множественный щелчок, начало перетаскивания, конец перетаскивания, перетаскивание, снятие выделения)
        /// </summary>
        public MenuCardControllerEventType EventType { get; private set; }

        /// <summary>
        /// Конструктор, ссылается на инициализацию
        /// </summary>
        /// <param name="eventType">Тип вызыванного события</param>
        public MenuCardControllerFlatEventArgs(MenuCardControllerEventType eventType)
        {
            EventType = eventType;
        }
    }
}
