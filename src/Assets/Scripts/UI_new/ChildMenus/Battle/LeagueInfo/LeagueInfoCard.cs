/*
 * One card tile in the league info screen. Init places it under an optional parent at an anchored
 * position, shows the card's icon and tints its background by rarity. OpenCardInfo then opens the
 * card information popup for the stored card. Clean drops the card and the icon so the tile can be
 * reused. ShowIcons and HideIcons fire the open and close triggers on a separate icons animator.
 * RectTransform is cached in Awake, so Init must not run before Awake.
 */
using Assets.Scripts.Cards;
using Assets.Scripts.Shared;
using Assets.Scripts.UI_new.Extensions.Buttons;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.CardInfo;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo
{
    [RequireComponent(typeof(RectTransform))]
    public class LeagueInfoCard : MonoBehaviour {
        [Header("UI")]
        [SerializeField]
        private Image _icon;

        [SerializeField]
        private Image _background;

        [SerializeField]
        private RectTransform _icons;

        [Header("Animations")]
        [SerializeField]
        private Animator _IconsAnimator;

        private CardData _cardData;

        public RectTransform RectTransform { get; private set; }

        private const string AnimatorTriggerOpenKey = "Open";
        private const string AnimatorTriggerCloseKey = "Close";

        private void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
        }
        /// <summary>
        /// This overload places the tile at the parent's anchor origin.
        /// </summary>
        public void Init(CardData cardData, RectTransform parent = null)
        {
            Init(cardData, Vector2.zero, parent);
        }

        public void Init(CardData cardData, Vector2 pos, RectTransform parent = null)
        {
            // Every Init turns the tile's Button and ButtonExtensions back on, so a tile whose
            // click handling was switched off becomes clickable again.
            var button = GetComponent<Button>();
            button.enabled = true;
            var buttonExtension = GetComponent<ButtonExtensions>();
            buttonExtension.enabled = true;
            
            // A null card logs an error and leaves the position, icon and colour as they were.
            if (cardData == null)
            {
                Debug.LogError("LeagueInfoCard. CardData is null.");
                return;
            }

            if (parent != null)
            {
                RectTransform.SetParent(parent);
                // SetParent keeps the world transform by default, which changes localScale under a
                // parent with a different scale. Resetting it to one makes the tile take the
                // parent's scale.
                RectTransform.localScale = Vector3.one;
            }

            RectTransform.anchoredPosition = pos;

            _cardData = cardData;
            _icon.sprite = CardGraphicDataStorage.GetCardIconByCardId(_cardData.Id);

            SetBackColor();
        }

        public void Clean()
        {
            _icon.sprite = null;
            _cardData = null;
        }

        public void SetParent(RectTransform parent,Vector2 pos)
        {
            if (parent != null)
            {
                RectTransform.SetParent(parent);
                RectTransform.localScale = Vector3.zero;
            }
        }

        public void SetParent(RectTransform parent)
        {
            SetParent(parent,Vector2.zero);
        }

        public void HideIcons()
        {
            _IconsAnimator.SetTrigger(AnimatorTriggerCloseKey);
        }

        public void ShowIcons()
        {
            _IconsAnimator.SetTrigger(AnimatorTriggerOpenKey);
        }

        /// <summary>
        /// Each of the four rarities gets a fixed background colour. Any other rarity value keeps
        /// the colour left by the previous card.
        /// </summary>
        private void SetBackColor()
        {
            var rarity = _cardData.Rarity;
            switch (rarity) {
                case CardRarityTypeEnum.Common:
                    _background.color = new Color(Helper.Color255ToColor1(105), Helper.Color255ToColor1(217), Helper.Color255ToColor1(243));
                    break;
                case CardRarityTypeEnum.Rare:
                    _background.color = new Color(Helper.Color255ToColor1(213), Helper.Color255ToColor1(159), Helper.Color255ToColor1(61));
                    break;
                case CardRarityTypeEnum.Epic:
                    _background.color = new Color(Helper.Color255ToColor1(205), Helper.Color255ToColor1(116), Helper.Color255ToColor1(234));
                    break;
                case CardRarityTypeEnum.Legendary:
                    _background.color = new Color(Helper.Color255ToColor1(255), Helper.Color255ToColor1(65), Helper.Color255ToColor1(123));
                    break;
            }
        }

        public void OpenCardInfo()
        {
            // Does nothing on a tile that was never initialised or has since been cleaned.
            if (_cardData == null)
            {
                return;
            }

            GameCore.Instance.Analytics.SetCallPlace("LeagueInfo");

            var args = new PopupCardInformationInitArgs(_cardData, false, -1);
            GameCore.Instance.PopupManager.CreatePopup<PopupCardsInformation>(args);
        }
    }
}
