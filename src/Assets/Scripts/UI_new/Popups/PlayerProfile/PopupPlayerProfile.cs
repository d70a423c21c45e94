/*
 * Shows another player's profile, or the local player's own: name, wins, best rank and league,
 * card and island progress, tasks done, an island preview and the battle deck as a grid of cards.
 * OnInit builds a PlayerProfileDataGetter from the init args, subscribes to its Changed event and
 * starts the data request. The UI is filled only when that event reports success, in a fixed
 * order: text fields, island preview, cards, then a resize that depends on how many cards were
 * created. A failed request closes the popup, and open/close are also reported to analytics with
 * the player id.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Islands;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.System.Data;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;
using Assets.Scripts.UI_new.Popups.PlayerProfile.DataGetters;
using Assets.Scripts.UI_new.MenuMain;
using GeneratedModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.Popups.PlayerProfile
{
    public class PopupPlayerProfile : PopupBase
    {
        [Header("Player's data")]
        [SerializeField] private TextMeshProUGUI _playerName;
        [SerializeField] private TextMeshProUGUI _textWins;
        [SerializeField] private TextMeshProUGUI _textMaxRank;
        [SerializeField] private TextMeshProUGUI _textRank;
        [SerializeField] private TextMeshProUGUI _textCardsAvailable;
        [SerializeField] private TextMeshProUGUI _textFavoriteCardName;
        [SerializeField] private TextMeshProUGUI _textFavoriteIslandName;
        [SerializeField] private TextMeshProUGUI _textIslandsAvailable;
        [SerializeField] private TextMeshProUGUI _textCurrentIslandName;
        [SerializeField] private TextMeshProUGUI _textTasksDone;
        [SerializeField] private Image _leagueIcon;
        [SerializeField] private Transform _minilandPivot;

        [Header("UI resizing")]
        [SerializeField] private RectTransform _content;

        [SerializeField] private RectTransform _battleDeck;
        [SerializeField] private RectTransform _battleDeckTitle;
        [SerializeField] private RectTransform _battleDeckBackground;

        [Header("Cards pos")]
        [SerializeField] private Transform _cardsRoot;
        [SerializeField] private GameObject _cardPrefab;
        [SerializeField] private float _cardWidth;
        [SerializeField] private float _cardHeight;
        [SerializeField] private float _firstCardLeftShift;
        [SerializeField] private float _firstCardTopShift;
        [SerializeField] private float _horDistanceBetweenCards;
        [SerializeField] private float _vertDistanceBetweenCards;
        [SerializeField] private int _cardsInARow;

        [Header("Icons")]
        [SerializeField] private LeagueIconStorage _leagueIcons;

        private ulong _playerId;
        private GameObject _miniland;
        private List<InfoCardPlayerProfile> _createdCards;
        private PlayerProfileDataGetter _playerProfileDataGetter;
        private bool _isMyProfile;

        /// <summary>
        /// Does nothing unless the args are PopupPlayerProfileInitArgs. The own-profile case uses
        /// the parameterless getter, and the other case passes the id, name and rank through.
        /// Changed is subscribed before GetPlayerData is called, so a result raised during that
        /// call still reaches the handler.
        /// </summary>
        protected override void OnInit(PopupInitArgs args)
        {
            var playerProfileArgs = args as PopupPlayerProfileInitArgs;
            if (playerProfileArgs != null)
            {
                _isMyProfile = playerProfileArgs.IsPlayer;
                if (_isMyProfile)
                {
                    _playerProfileDataGetter = new PlayerProfileDataGetter();
                }
                else
                {
                    _playerProfileDataGetter = new PlayerProfileDataGetter(playerProfileArgs.UserId, playerProfileArgs.UserName,
                        playerProfileArgs.Rank);
                }
                _playerProfileDataGetter.Changed += OnPlayerProfileDataGetterChanged;
                _playerProfileDataGetter.GetPlayerData();

                // In the own-profile case UserId keeps its default of 0, so analytics gets 0 as
                // the player id.
                _playerId = playerProfileArgs.UserId;

                GameCore.Instance.Analytics.LogRatingsPlayerInfoShow(_playerId);
            }
        }

        /// <summary>
        /// Called by PopupBase.Close before the popup is destroyed or hidden, so the close event is
        /// logged with the same id as the show event.
        /// </summary>
        protected override void SelfClose()
        {
            GameCore.Instance.Analytics.LogRatingsPlayerInfoClose(_playerId);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _playerProfileDataGetter.Changed -= OnPlayerProfileDataGetterChanged;
            _playerProfileDataGetter?.Dispose();
            _playerProfileDataGetter = null;
        }

        /// <summary>
        /// Creates one card per entry, skipping entries without card data, so _createdCards can be
        /// shorter than the input list. Each card's grid slot is the number of cards already
        /// created, which keeps the grid free of gaps left by skipped entries.
        /// </summary>
        private void CreateCards(List<ProfileCardData> profileCardDataSet)
        {
            _createdCards = new List<InfoCardPlayerProfile>();

            foreach (var profileCardData in profileCardDataSet)
            {
                if (profileCardData.CardData == null)
                {
                    Debug.LogError("Player card data not found");
                    continue;
                }

                var card = Instantiate(_cardPrefab, _cardsRoot);
                // Resets the scale after parenting under _cardsRoot, because the prefab may
                // otherwise take on a parent-relative scale.
                card.transform.localScale = Vector3.one;
                var cardComponent = card.GetComponent<InfoCardPlayerProfile>();
                // Level 0 is passed for the player's own cards and the stored level for everyone
                // else's. Entries with Count above 1 get a second card added to their display.
                cardComponent.Init(profileCardData.CardData, GetCardInfoPosition(_createdCards.Count), _isMyProfile,
                    _isMyProfile ? (byte) 0 : profileCardData.Level);
                _createdCards.Add(cardComponent);
                if (profileCardData.Count > 1)
                    cardComponent.AddSecondCard();
            }
        }

        /// <summary>
        /// Maps a zero-based card index to a local position in a grid of _cardsInARow columns. For
        /// example, with 4 per row, index 5 gives row 1 and column 1, so x = _firstCardLeftShift +
        /// (width + horizontal gap) and y = _firstCardTopShift + (-height + vertical distance).
        /// Rows therefore go downward, and a positive _vertDistanceBetweenCards makes rows overlap
        /// instead of spacing them apart.
        /// </summary>
        private Vector2 GetCardInfoPosition(int cardsCount)
        {
            var row = (int) Mathf.Floor(cardsCount / (float) _cardsInARow);
            var column = cardsCount - row * _cardsInARow;
            var x = _firstCardLeftShift + column * (_cardWidth + _horDistanceBetweenCards);
            var y = _firstCardTopShift + row * (-_cardHeight + _vertDistanceBetweenCards);

            return new Vector2(x, y);
        }

        /// <summary>
        /// The favourite card, favourite island and current island names are looked up through
        /// localization keys built from the prefix plus the numeric id. Totals for cards and
        /// islands come from the local managers, not from the profile.
        /// </summary>
        private void FillPlayerDataUi(PlayerProfileData data)
        {
            var lm = GameCore.Instance.LanguageManager;
            // Tasks done is read from the profile's counters, using the manual index cast through
            // byte into CounterType.
            var tasksDone = data.GetCounter((CounterType) (byte) CounterTypeManualIndex.TaskDone);

            _playerName.text = data.Name;
            _textWins.text = data.Wins.ToString();
            _textMaxRank.text = lm.GetTextValue("Popup_PlayerProfile_Text_MaxRank");
            // The league icon and the rank text both come from MaxRank, not from the current rank.
            _leagueIcon.sprite = _leagueIcons.GetLeagueSpriteById(PlayerRankConst.GetLeagueByRank(data.MaxRank));
            _textRank.text = data.MaxRank.ToString();
            _textCardsAvailable.text = (data.CardsAvailable + "/" + GameCore.Instance.CardManager.GetAllProducibleCards().Count);
            _textFavoriteCardName.text = lm.GetTextValue("CardName_" + (int) data.FavoriteCardId);
            _textFavoriteIslandName.text = lm.GetTextValue("IslandName_" + (int) data.FavoriteIslandId);
            _textIslandsAvailable.text = data.IslandsAvailable + "/" + GameCore.Instance.IslandManager.GetIslands().Count;
            _textCurrentIslandName.text = lm.GetTextValue("IslandName_" + (int) data.CurrentIslandId);
            _textTasksDone.text = tasksDone.value.ToString();
        }

        /// <summary>
        ///     Recalculates ui size depending on cards count
        /// </summary>
        private void ResizeUi(int cardsCount)
        {
            // Battle deck
            var rows = (int)Mathf.Ceil((float)cardsCount/_cardsInARow);
            // Rows round up: 5 cards at 4 per row gives Ceil(1.25) = 2 rows. Each row takes height
            // minus the vertical distance, which matches the row step in GetCardInfoPosition.
            var cardsHeight = rows * (_cardHeight - _vertDistanceBetweenCards);
            // The space above the cards is the title height plus the title's vertical offset. The
            // space below doubles the background's bottom offset.
            var topHeight = _battleDeckTitle.sizeDelta.y + Mathf.Abs(_battleDeckTitle.anchoredPosition.y);
            var bottomTopHeight = _battleDeckBackground.offsetMin.y * 2;
            var battleDeckHeight = topHeight + bottomTopHeight + cardsHeight;
            _battleDeck.sizeDelta = new Vector2(_battleDeck.rect.width, battleDeckHeight);

            // Changing size of content
            _content.sizeDelta = new Vector2(_content.sizeDelta.x,
                Mathf.Max(MenuController.CanvasHeight, _battleDeck.sizeDelta.y - _battleDeck.anchoredPosition.y + 10));
        }

        /// <summary>
        /// Replaces the island preview under _minilandPivot. It returns early, leaving any previous
        /// preview in place, when the local CardManager has no current deck or when no graphic data
        /// exists for the island.
        /// </summary>
        private void UpdateMiniland(IslandIdEnum islandId)
        {
            if (GameCore.Instance.CardManager.CurrentDeck == null)
                return;

            var miniland = IslandGraphicDataStorage.GetDataByIslandId(islandId);
            if (miniland == null)
                return;

            // The old preview is destroyed immediately, before the new one is created, so two
            // previews never sit under the pivot at once.
            DestroyImmediate(_miniland);

            var minilandPrefab = miniland.MinilandPrefab;
            if (minilandPrefab != null)
            {
                _miniland = Instantiate(minilandPrefab);
                // The prefab's scale is saved before SetParent and restored after it. SetParent
                // keeps world scale by default and would otherwise change the local scale.
                var localScale = _miniland.transform.localScale;
                _miniland.transform.SetParent(_minilandPivot.transform);
			    _miniland.transform.localPosition = Vector3.zero;
                _miniland.transform.localScale = localScale;

                // The preview is explicitly activated only when it has an AtlasAnimator, after
                // that animator is initialized and started.
                var atlasAnimator = _miniland.GetComponent<LorbeRen.AtlasAnimator>();
                if (atlasAnimator != null)
                {
                    atlasAnimator.Initialize();
                    atlasAnimator.Play("TRACKER");
                    _miniland.SetActive(true);
                }
            }
        }

        #region Event handlers

        private void OnPlayerProfileDataGetterChanged(object sender, ProfileDataGetterEventArgs e)
        {
            switch (e.EventType)
            {
                case ProfileDataGetterEventTypeEnum.SuccessfulDataObtaining:
                    FillPlayerDataUi(e.PlayerProfile);
                    UpdateMiniland((IslandIdEnum)e.PlayerProfile.CurrentIslandId);
                    CreateCards(e.PlayerProfile.ProfileCardDataSet);
                    // ResizeUi must run after CreateCards because it sizes the deck from the cards
                    // actually created.
                    ResizeUi(_createdCards.Count);
                    break;

                case ProfileDataGetterEventTypeEnum.UnsuccessfulDataObtaining:
                    Close();
                    break;
            }
        }

        #endregion
    }

    /// <summary>
    /// Two construction modes: the parameterless constructor marks the popup as the local player's
    /// own profile, and the other carries the viewed player's id, name and rank.
    /// </summary>
    public class PopupPlayerProfileInitArgs : PopupInitArgs
    {
        public ulong UserId { get; private set; }
        public string UserName { get; private set; }
        public ushort Rank { get; private set; }
        public bool IsPlayer { get; private set; }

        public PopupPlayerProfileInitArgs(ulong userId, string userName, ushort rank)
        {
            UserId = userId;
            UserName = userName;
            Rank = rank;
            IsPlayer = false;
        }

        public PopupPlayerProfileInitArgs()
        {
            IsPlayer = true;
        }
    }
}
