/*
 * Fills the new-league popup with the league name, icon, rank, newly reachable islands and league
 * cards. Its sections then open as a chain driven by their Opened events: League, then Islands if
 * any were created, then Cards if any, then ButtonClose. Each step waits for the previous section
 * to finish its animation and scroll. A tap while the popup is opening speeds every section up
 * once. A tap after the close button has appeared closes the popup. _state moves from Opening to
 * FastOpening or Opened.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Cards;
using Assets.Scripts.Islands;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;
using Assets.Scripts.UI_new.Popups.NewLeague.AnimatedParts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.Scripts.UI_new.Popups.NewLeague
{
    public class PopupNewLeague : PopupBase
    {
        #region Inspector Vars

        [Header("Scrolling")]
        [SerializeField] private GameObject _topButton;
        
        [Header("UI league")]
        [SerializeField] private Image _iconNewLueague;
        [SerializeField] private TextMeshProUGUI _textNewLeague;
        [SerializeField] private TextMeshProUGUI _textRank;
        
        [Header("UI islands")]
        [SerializeField] private RectTransform _islandsRoot;
        
        [Header("UI Cards")]
        [SerializeField] private GameObject _cardsGo;
        [SerializeField] private VertHorLayoutGroup _cardsLayoutGroup;

        [Header("Animated parts")]
        [SerializeField] private AnimatedPart[] _animatedParts;

        [Header("Data")]
        [SerializeField] private GameObject _prefabCard;
        [SerializeField] private GameObject _prefabIsland;
        [SerializeField] private LeagueIconStorage _leagueIconStorage;

        #endregion


        #region Vars

        /// <summary>
        /// League shown by the popup, taken from the init args or from the user's current league.
        /// </summary>
        private byte _league;
        
        private const string LeagueTextKey = "Menu_Battle_LeagueInfo_CurrentLeague_Text_League";
        private const string LeagueNameKey = "LeagueGroupName_";
        private const string RankTextKey = "Menu_Battle_LeagueInfo_Text_Rank";

        /// <summary>
        /// Set only when islands were created, so that the chain can skip the Islands section.
        /// </summary>
        private bool _animateIslands;
        /// <summary>
        /// Set only when cards were created, so that the chain can skip the Cards section.
        /// </summary>
        private bool _animateCards;

        private List<NewIsland> _newIslands;
        private List<LeagueInfoCard> _cards; 

        private StateTypeEnum _state;

        #endregion


        #region Public Methods

        public void OnClick()
        {
            // A state with no case here, such as the default before OnInit, makes the tap do
            // nothing.
            switch (_state)
            {
                case StateTypeEnum.Opening:
                    // The speed-up is sent only once, because the next tap hits FastOpening and
                    // returns.
                    IncreaseSpeed();
                    _state = StateTypeEnum.FastOpening;
                    break;
                case StateTypeEnum.FastOpening:
                    return;
                case StateTypeEnum.Opened:
                    Close();
                    break;
            }
        }

        #endregion
        
        #region Setup Methods

        protected override void OnInit(PopupInitArgs args)
        {
            PopupNewLeagueInitArgs popupNewLeagueArgs = args as PopupNewLeagueInitArgs;
            // With args of any other type nothing is set up, and the popup stays in its default
            // state.
            if (popupNewLeagueArgs != null)
            {
                // A league of 0 in the args means the user's current league is used instead.
                _league = popupNewLeagueArgs.League > 0 ? popupNewLeagueArgs.League : GameCore.Instance.UserStorage.League;
                _newIslands = new List<NewIsland>(3);
                _cards = new List<LeagueInfoCard>(30);
                
                SetLeagueData();
                // Islands must exist before InitAnimatedParts, because the islands section
                // subscribes to each island while it is being initialised.
                CreateIslands();
                CreateCards();
                InitAnimatedParts();
                
                // Opening the League section starts the chain, and OnAnimatedPartOpened continues
                // it.
                OpenAnimatedPart(AnimatedPartTypeEnum.League);

                _state = StateTypeEnum.Opening;
                // Records the league as last shown as soon as the popup is set up, before any
                // animation has played.
                ClientPersistentStorage.data.lastShownLeague = _league;
            }
        }

        protected override void SelfClose()
        {
            for (int i = 0; i < _animatedParts.Length; i++)
            {
                // Unsubscribing keeps a reused popup from handling section events twice when it is
                // initialised again.
                _animatedParts[i].Opened -= OnAnimatedPartOpened;
            }
            
            _newIslands.Clear();
            _cards.Clear();
            _cardsLayoutGroup.Clean(true);
        }
        
        #endregion


        #region Animated parts

        private void IncreaseSpeed()
        {
            for (int i = 0; i < _animatedParts.Length; i++)
            {
                // Each section applies the speed-up to its own current phase, such as a card
                // reveal or an island scroll.
                _animatedParts[i].IncreaseSpeed();
            }
        }

        private void InitAnimatedParts()
        {
            for (int i = 0; i < _animatedParts.Length; i++)
            {
                _animatedParts[i].Opened += OnAnimatedPartOpened;
            }

            (GetAnimatedPart(AnimatedPartTypeEnum.Islands) as AnimatedPartIslands).Init(_newIslands);
            (GetAnimatedPart(AnimatedPartTypeEnum.Cards) as AnimatedPartCards).Init(_cards);
        }
        
        /// <summary>
        /// Picks the next section from the one that just opened, skipping Islands and Cards when
        /// their flags are false. For example, a league with cards but no islands goes League, then
        /// Cards, then ButtonClose.
        /// </summary>
        private void OnAnimatedPartOpened(object sender, AnimatedPartEventArgs e)
        {
            switch (e.AnimatedPartType)
            {
                case AnimatedPartTypeEnum.League:
                    if (_animateIslands)
                    {
                        OpenAnimatedPart(AnimatedPartTypeEnum.Islands);
                        return;
                    }

                    if (_animateCards)
                    {
                        OpenAnimatedPart(AnimatedPartTypeEnum.Cards);
                        return;
                    }

                    OpenAnimatedPart(AnimatedPartTypeEnum.ButtonClose);
                    break;
                case AnimatedPartTypeEnum.Islands:
                    if (_animateCards)
                    {
                        OpenAnimatedPart(AnimatedPartTypeEnum.Cards);
                        return;
                    }

                    OpenAnimatedPart(AnimatedPartTypeEnum.ButtonClose);
                    break;
                case AnimatedPartTypeEnum.Cards:
                    OpenAnimatedPart(AnimatedPartTypeEnum.ButtonClose);
                    break;
                case AnimatedPartTypeEnum.ButtonClose:
                    // After this point, taps close the popup.
                    _state = StateTypeEnum.Opened;
                    _topButton.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Returns the first section of the given type, or logs an error and returns null.
        /// </summary>
        private AnimatedPart GetAnimatedPart(AnimatedPartTypeEnum animatedPartType)
        {
            for (int i = 0; i < _animatedParts.Length; i++)
            {
                if (_animatedParts[i].AnimatedPartType == animatedPartType)
                {
                    return _animatedParts[i];
                }
            }
            
            Debug.LogError("PopupNewLeague. Can not find animated part by type: " + animatedPartType);
            return null;
        }
        
        private void OpenAnimatedPart(AnimatedPartTypeEnum animatedPartType)
        {
            AnimatedPart animatedPart = GetAnimatedPart(animatedPartType);
            // A missing section is skipped, so the chain stops at that point.
            if (animatedPart != null)
            {	
                animatedPart.Open();
            }
        }
        
        #endregion


        #region League

        private void SetLeagueData()
        {
            // Leagues are grouped in threes: leagues 1 to 3 form group 1 and leagues 4 to 6 form
            // group 2. League 7 gives ceil(7 / 3) = ceil(2.33) = 3.
            byte leagueGroup = (byte)Mathf.Ceil(_league / 3f);
            _textNewLeague.text = GameCore.Instance.LanguageManager.GetTextValue(LeagueTextKey) + " " + GameCore.Instance.LanguageManager.GetTextValue(LeagueNameKey + leagueGroup);

            _iconNewLueague.sprite = _leagueIconStorage.GetLeagueSpriteById(_league);
            _textRank.text = GameCore.Instance.UserStorage.Rank + " " + GameCore.Instance.LanguageManager.GetTextValue(RankTextKey);
        }
        
        #endregion
        
        
        #region Islands

        private void CreateIslands()
        {
            // Gets the islands whose minimum league is this league.
            List<IIslandData> islands = GameCore.Instance.IslandManager.GetIslandsByMinimumLeague(_league);
            if (islands.Count == 0)
            {
                // With no islands the root is hidden and _animateIslands stays false, so the chain
                // skips the Islands section.
                _islandsRoot.gameObject.SetActive(false);
                return;
            }

            _islandsRoot.gameObject.SetActive(true);
            _animateIslands = true;
            
            for (int i = 0; i < islands.Count; i++)
            {
                // Only islands after the first get the top spacer.
                CreateIsland(islands[i].Id, i != 0);
            }
        }
        
        private void CreateIsland(IslandIdEnum islandId, bool enableTopEmptyBox)
        {
            GameObject instance = Instantiate(_prefabIsland);
            RectTransform rectTransform = instance.GetComponent<RectTransform>();

            // The prefab's scale is saved and put back because SetParent can change the local
            // scale.
            Vector3 cachedScale = rectTransform.localScale;
            rectTransform.SetParent(_islandsRoot);
            rectTransform.localScale = cachedScale;

            NewIsland island = instance.GetComponent<NewIsland>();
            island.Init(islandId, enableTopEmptyBox);
            
            _newIslands.Add(island);
        }
        
        #endregion

        
        #region Cards

        private void CreateCards()
        {
            // Gets the card data for the league; an empty result hides the cards block and leaves
            // _animateCards false.
            List<CardData> cardsData = GameCore.Instance.CardManager.GetCardsDataByLeague(_league);
            if (cardsData.Count == 0)
            {
                _cardsGo.SetActive(false);
                return;
            }
        
            _cardsGo.SetActive(true);
            _animateCards = true;
            
            foreach (CardData cardData in cardsData)
            {
                GameObject instance = Instantiate(_prefabCard);
                instance.transform.localScale = Vector3.one;

                LeagueInfoCard leagueInfoCard = instance.GetComponent<LeagueInfoCard>();
                leagueInfoCard.Init(cardData, null);
                // Icons start hidden so that AnimatedPartCards can reveal them one by one later.
                leagueInfoCard.HideIcons();

                _cardsLayoutGroup.AddChild(instance.GetComponent<RectTransform>());
                // The popup and the Cards section share the same list instance, so cards added
                // here become the ones that section reveals.
                _cards.Add(leagueInfoCard);
            }
        }
        
        #endregion
    }
}
