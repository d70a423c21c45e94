/*
 * Shows one card tile in the player profile. Init positions the tile by anchored position, stores
 * the card, whether it is the player's own card and its level, then sets the icon and a background
 * color for the rarity. AddSecondCard shows the second-copy marker. OpenCardInfo opens the card
 * information popup with the stored values. Awake caches the RectTransform, which RequireComponent
 * guarantees, so Init must come after Awake.
 */
using Assets.Scripts.Cards;
using Assets.Scripts.Shared;
using Assets.Scripts.UI_new.Popups.CardInfo;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups.PlayerProfile
{
    [RequireComponent(typeof(RectTransform))]
    public class InfoCardPlayerProfile : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Image _background;
        [SerializeField]
        private Image _iconTwoCards;

        private RectTransform _rectTransform;

        private CardData _cardData = null;
        private bool _isMyCard;
        private byte _level;
            
        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        public void Init(CardData cardData, Vector2 pos, bool isMyCard, byte level = 0)
        {
            // With a null card the tile keeps its previous data; if it was never set, OpenCardInfo
            // does nothing.
            if (cardData == null)
            {
                Debug.LogError("LeagueInfoCard. CardData is null.");
                return;
            }

            _rectTransform.anchoredPosition = pos;

            _cardData = cardData;
            _isMyCard = isMyCard;
            _level = level;
    
            _icon.sprite = CardGraphicDataStorage.GetCardIconByCardId(_cardData.Id);

            // Colors are given as 0–255 channel values passed through Color255ToColor1; an
            // unlisted rarity leaves the background unchanged.
            SetBackColor();
        }

        /// <summary>
        /// Hides the GameObject and removes only this component; the GameObject itself is not
        /// destroyed.
        /// </summary>
        public void Destroy()
        {
            gameObject.SetActive(false);
            Destroy(this);
        }

        private void SetBackColor()
        {
            switch (_cardData.Rarity)
            {
                case CardRarityTypeEnum.Common:
                    this._background.color = new Color(105f.Color255ToColor1(), 217f.Color255ToColor1(), 243f.Color255ToColor1());
                    break;
                case CardRarityTypeEnum.Rare:
                    this._background.color = new Color(213f.Color255ToColor1(), 159f.Color255ToColor1(), 61f.Color255ToColor1());
                    break;
                case CardRarityTypeEnum.Epic:
                    this._background.color = new Color(205f.Color255ToColor1(), 116f.Color255ToColor1(), 234f.Color255ToColor1());
                    break;
                case CardRarityTypeEnum.Legendary:
                    this._background.color = new Color(255f.Color255ToColor1(), 65f.Color255ToColor1(), 123f.Color255ToColor1());
                    break;
                default:
                    break;
            }
        }

        public void AddSecondCard()
        {
            _iconTwoCards.enabled = true;
        }

        public void OpenCardInfo()
        {
            if(_cardData == null)
                return;
            
            // The call place is set before the popup is created, so analytics tags the card view
            // as coming from the player profile.
            GameCore.Instance.Analytics.SetCallPlace("PlayerProfile");
            GameCore.Instance.PopupManager.CreatePopup<PopupCardsInformation>(new PopupCardInformationInitArgs(_cardData, false, -1, null, _level, 0, _isMyCard));
        }
    }
}
