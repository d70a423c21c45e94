/*
 * Shows and handles the two action buttons on a selected card. Init reads a flag set from the
 * bound flat card and the current deck, stores it, and passes it to ButtonsController, which sets
 * each button's sprite and localized label. The click handlers read the same stored flags, so the
 * action a button performs matches its label only while Init has run since the card or deck last
 * changed. Every click raises Clicked with an action type and the flat card, plays a clip and logs
 * analytics. The static helpers compute the same state and top-button index without an instance.
 */
using Assets.Scripts.Cards;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI_new.ChildMenus.Cards.Cards;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LorbeRen;
using Core.Analytics;

namespace Assets.Scripts.UI_new.ChildMenus.Cards.CardButtons
{
    /// <summary>
    /// Логика работы кнопокк карточки
    /// </summary>
    public class MenuCardButtons : MonoBehaviour
    {
        /// <summary>
        /// Raised through OnClicked once per button press; MenuCardController subscribes in Awake
        /// and re-raises it as CardButtonClicked.
        /// </summary>
        public event EventHandler<MenuCardButtonsEventArgs> Clicked;

        /// <summary>
        /// ButtonsController is a plain serializable class, so its image, text and sprite
        /// references are assigned in the inspector as part of this component.
        /// </summary>
        [Header("Buttons data")]
        [SerializeField]
        private ButtonsController _buttonsDataSet;
        [SerializeField]
        private MenuCardController _menuCard;

        [Header("Audio")]
        [SerializeField] private AudioClip _audioClipButtonSwap;
        [SerializeField] private AudioClip _audioClipButtonDrop;
        [SerializeField] private AudioClip _audioClipButtonPick;
        [SerializeField] private AudioClip _audioClipButtonUpgrade;
        [SerializeField] private AudioClip _audioClipButtonInfo;

        [Header("Tutorial")]
        [SerializeField] private TutorMarkedObject _tutorMarkedObjectTopButton;
        [SerializeField] private TutorMarkedObject _tutorMarkedObjectBottomButton;

        private Transform _defaultTransform;

        /// <summary>
        /// Flag set captured by Init through SetAttributes; after Reset it is Empty, so clicks
        /// before the next Init fall through to Pick on the top button and Info on the bottom one.
        /// </summary>
        private MenuCardButtonsStateAttributes _attributes;

        public MenuCardController AttachedMenuCard { get { return _menuCard; } }


        /// <summary>
        /// Сброс состояния
        /// </summary>
        public void Reset()
        {
            _attributes = MenuCardButtonsStateAttributes.Empty;
        }

        /// <summary>
        /// Инициализирует все кнопки
        /// </summary>
        public void Init()
        {
            // Order matters: the flags must be recomputed before tuning, or the buttons would show
            // the previous selection's state while the click handlers act on the new one.
            SetAttributes();
            _buttonsDataSet.TuneButtons(_attributes);
        }

        /// <summary>
        /// Обработчик нажатия кнопок на карточке
        /// </summary>
        /// <param name="isTopButton"></param>
        public void OnButtonClick(bool isTopButton)
        {
            if (isTopButton)
            {
                TopButtonClick();
            }
            else
            {
                BottomButtonClick();
            }
        }


        /// <summary>
        /// Устанавливает уникальное имя для каждой кнопки
        /// </summary>
        /// <param name="cardUniqueName">Уникальное имя карточки</param>
        public void SetUniqueTutorName(string cardUniqueName)
        {
            // Names are assigned only while the tutorial is active; a card name such as
            // menu_collection_card_ followed by the id becomes that name plus _top_button or
            // _bottom_button.
            if (Tutor.Tutor.isTutorActive)
            {
                _tutorMarkedObjectTopButton.SetName(cardUniqueName + "_top_button");
                _tutorMarkedObjectBottomButton.SetName(cardUniqueName + "_bottom_button");
            }
        }

        public void TopButtonClick()
        {
            // Same branch order as TuneTopButton: being in the battle deck wins over a filled
            // deck, so a deck card gets Drop even when DeckIsFilled is also set. Keep both methods
            // in step when changing the order.
            if (_attributes.HasAttribute(MenuCardButtonsStateAttributes.CardInBattleDeck))
            {
                // The event carries the underlying flat card rather than this controller, while
                // analytics is logged with the controller's CardData.
                OnClicked(new MenuCardButtonsEventArgs(MenuCardButtonsEventTypeEnum.Drop, _menuCard.underlying));
                SoundManager.PlaySound(SoundTypes.UI, _audioClipButtonDrop);
                GameCore.Instance.Analytics.LogCardManageClick(_menuCard.CardData, CardManageType.Drop);
            }
            else if (_attributes.HasAttribute(MenuCardButtonsStateAttributes.DeckIsFilled))
            {
                OnClicked(new MenuCardButtonsEventArgs(MenuCardButtonsEventTypeEnum.Swap, _menuCard.underlying));
                SoundManager.PlaySound(SoundTypes.UI, _audioClipButtonSwap);
                GameCore.Instance.Analytics.LogCardManageClick(_menuCard.CardData, CardManageType.Swap);
            }
            else
            {
                OnClicked(new MenuCardButtonsEventArgs(MenuCardButtonsEventTypeEnum.Pick, _menuCard.underlying));
                SoundManager.PlaySound(SoundTypes.UI, _audioClipButtonPick);
                GameCore.Instance.Analytics.LogCardManageClick(_menuCard.CardData, CardManageType.Pick);
            }
        }

        public void BottomButtonClick()
        {
            // Only the upgrade flag decides the bottom button; without it the press always means
            // Info. This mirrors TuneBottomButton.
            if (_attributes.HasAttribute(MenuCardButtonsStateAttributes.CanUpgade))
            {
                OnClicked(new MenuCardButtonsEventArgs(MenuCardButtonsEventTypeEnum.Upgrade, _menuCard.underlying));
                SoundManager.PlaySound(SoundTypes.UI, _audioClipButtonUpgrade);
                GameCore.Instance.Analytics.LogCardManageClick(_menuCard.CardData, CardManageType.Upgrade);
            }
            else
            {
                OnClicked(new MenuCardButtonsEventArgs(MenuCardButtonsEventTypeEnum.Info, _menuCard.underlying));
                SoundManager.PlaySound(SoundTypes.UI, _audioClipButtonInfo);
                GameCore.Instance.Analytics.LogCardManageClick(_menuCard.CardData, CardManageType.Information);
            }
        }

        /// <summary>
        /// Расчитывает состояние выбранной кнопки
        /// </summary>
        /// <param name="menuCard">Ui-Карточка</param>
        /// <returns>Состояние кнопки</returns>
        public static MenuCardButtonsStateAttributes ExtractAttributes(MenuCardControllerFlat menuCard)
        {
            // Each flag is OR-ed in independently, so any combination of the three can be present
            // at once.
            var attributes = MenuCardButtonsStateAttributes.Empty;

            if (menuCard.UserCard.HaveEnoughCardsForUpgrade())
            {
                attributes |= MenuCardButtonsStateAttributes.CanUpgade;
            }

            if (menuCard.CardInBattleDeck)
            {
                attributes |= MenuCardButtonsStateAttributes.CardInBattleDeck;
            }

            // Exact equality: an active card count of 29 or 31 leaves DeckIsFilled clear, and only
            // 30 sets it.
            if (GameCore.Instance.CardManager.CurrentDeck.ActiveCards.Count == 30)
            {
                attributes |= MenuCardButtonsStateAttributes.DeckIsFilled;
            }

            return attributes;
        }

        /// <summary>
        /// Определяет индекс кнопки <paramref name="attributes"/>
        /// </summary>
        /// <param name="attributes"></param>
        /// <returns></returns>
        public static int GetActionButtonIndex(MenuCardButtonsStateAttributes attributes)
        {
            // Follows the TopButtonClick priority: flags that make the top button Drop give 0,
            // Swap gives 2, Pick gives 1. For example, CardInBattleDeck combined with DeckIsFilled
            // gives 0, and CanUpgade alone gives 1.
            if (attributes.HasAttribute(MenuCardButtonsStateAttributes.CardInBattleDeck))
            {
                return 0;
            }

            if (attributes.HasAttribute(MenuCardButtonsStateAttributes.DeckIsFilled))
            {
                return 2;
            }

            return 1;
        }

        private void SetAttributes()
        {
            // The state comes from the flat card currently bound as underlying, not from this
            // controller's own CardInBattleDeck, so the flat card must be bound before Init.
            _attributes = ExtractAttributes(_menuCard.underlying);
        }

        private void OnClicked(MenuCardButtonsEventArgs e)
        {
            // The delegate is copied to a local first so a handler removed between the null check
            // and the call cannot leave a null delegate to invoke.
            var handler = Clicked;
            if (handler != null) handler(this, e);
        }
    }

    /// <summary>
    /// Класс с аргументами события MenuCardButtonsEventType
    /// </summary>
    public class MenuCardButtonsEventArgs : EventArgs
    {
        /// <summary>
        /// Тип совершенного действия ( Дроп, Подбор, Информация, Своп и Улучшение )
        /// </summary>
        public MenuCardButtonsEventTypeEnum EventType { get; private set; }
        /// <summary>
        /// The flat card the pressed buttons belonged to, as passed by TopButtonClick or
        /// BottomButtonClick.
        /// </summary>
        public MenuCardControllerFlat menuCardControllerFlat { get; private set; }

        /// <summary>
        /// Конструктор, ссылается на инициализацию
        /// </summary>
        /// <param name="eventType">Тип вызваного события</param>
        /// <param name="MenuCardControllerFlat">Ссылка на карточку с которой событие было вызвано</param>
        public MenuCardButtonsEventArgs(MenuCardButtonsEventTypeEnum eventType, MenuCardControllerFlat MenuCardControllerFlat)
        {
            EventType = eventType;
            menuCardControllerFlat = MenuCardControllerFlat;
        }
    }

    internal static class MenuCardButtonsStateAttributesExtensions
    {
        public static bool HasAttribute(
            this MenuCardButtonsStateAttributes attributes,
            MenuCardButtonsStateAttributes checkingAttribute)
        {
            // Every bit of checkingAttribute must be set. With CanUpgade and CardInBattleDeck set,
            // checking CardInBattleDeck returns true, but checking CardInBattleDeck combined with
            // DeckIsFilled returns false.
            return (attributes & checkingAttribute) == checkingAttribute;
        }
    }

    /// <summary>
    /// Serializable so Unity shows its references nested inside the MenuCardButtons inspector.
    /// </summary>
    [Serializable]
    internal class ButtonsController
    {
        [Header("Button images")]
        [SerializeField]
        private Image _topButtonImage;
        [SerializeField]
        private Image _bottomButtonImage;

        [Header("Button text")]
        [SerializeField]
        private TextMeshProUGUI _topButtonText;
        [SerializeField]
        private TextMeshProUGUI _bottomButtonText;

        [Header("Sprites")]
        [SerializeField]
        private Sprite _spriteButtonDrop;
        [SerializeField]
        private Sprite _spriteButtonPick;
        [SerializeField]
        private Sprite _spriteButtonSwap;
        [SerializeField]
        private Sprite _spriteButtonInfo;
        [SerializeField]
        private Sprite _spriteButtonUpgrade;

        /// <summary>
        /// Обновляет визуальное состояние панели кнопок 
        /// </summary>
        /// <param name="attributes"></param>
        public void TuneButtons(MenuCardButtonsStateAttributes attributes)
        {
            // Both buttons are rewritten on every call, so each sprite and label reflects only the
            // last flags passed.
            TuneTopButton(attributes);
            TuneBottomButton(attributes);
        }

        private void TuneTopButton(MenuCardButtonsStateAttributes attributes)
        {
            // Branch order matches TopButtonClick; labels are fetched from LanguageManager by key
            // each time the button is tuned.
            if (attributes.HasAttribute(MenuCardButtonsStateAttributes.CardInBattleDeck))
            {
                _topButtonImage.sprite = _spriteButtonDrop;
                _topButtonText.text = GameCore.Instance.LanguageManager.GetTextValue("Menu_Cards_CardButton_Drop");
            }
            else if (attributes.HasAttribute(MenuCardButtonsStateAttributes.DeckIsFilled))
            {
                _topButtonImage.sprite = _spriteButtonSwap;
                _topButtonText.text = GameCore.Instance.LanguageManager.GetTextValue("Menu_Cards_CardButton_Swap");
            }
            else
            {
                _topButtonImage.sprite = _spriteButtonPick;
                _topButtonText.text = GameCore.Instance.LanguageManager.GetTextValue("Menu_Cards_CardButton_Pick");
            }
        }

        private void TuneBottomButton(MenuCardButtonsStateAttributes attributes)
        {
            // Matches BottomButtonClick: the upgrade sprite and label appear only when CanUpgade
            // is set, otherwise Info.
            if (attributes.HasAttribute(MenuCardButtonsStateAttributes.CanUpgade))
            {
                _bottomButtonImage.sprite = _spriteButtonUpgrade;
                _bottomButtonText.text = GameCore.Instance.LanguageManager.GetTextValue("Menu_Cards_CardButton_Upgrade");
            }
            else
            {
                _bottomButtonImage.sprite = _spriteButtonInfo;
                _bottomButtonText.text = GameCore.Instance.LanguageManager.GetTextValue("Menu_Cards_CardButton_Info");
            }
        }
    }
}
