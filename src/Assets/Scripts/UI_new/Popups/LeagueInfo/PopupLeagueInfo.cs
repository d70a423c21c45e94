/*
 * Shows a horizontally scrolled row of league pivots and fills only the pivots near the viewport
 * with pooled info panels, card views and island minilands. On init it creates 30 cards, 4 info
 * panels and one miniland clone per island, all parked under _defaultPivot. It then gives each
 * pivot its league id and minilands and subscribes to its scroll activity. A short coroutine jumps
 * to the start league and sets _inited, after which LateUpdate re-checks pivot visibility whenever
 * the content moves. The public Release methods put pieces back under _defaultPivot, and
 * ReleaseCards also returns cards to the pool.
 */
using Assets.Scripts.Islands;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;
using Assets.Scripts.UI_new.Extensions.Scroll;
using Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.LeagueInfo
{
    public class PopupLeagueInfo : PopupBase
    {
        #region Fields

        [Header("General")]

        [SerializeField]
        private RectTransform _defaultPivot;

        [SerializeField]
        private RectTransform _content;

        [SerializeField]
        private CanvasGroup _contentCanvasGroup;

        /// <summary>
        /// Half of this rect's width is the distance around the content position within which a
        /// pivot counts as visible.
        /// </summary>
        [SerializeField]
        private RectTransform _scrollView;

        /// <summary>
        /// One pivot per league in order: element i gets league id i + 1, so a start league of 3
        /// maps to _pivots[2].
        /// </summary>
        [SerializeField]
        private LeaguePivot[] _pivots;

        [Header("Data")]

        [SerializeField]
        private GameObject _prefabCard;

        [SerializeField]
        private GameObject _prefabLeagueInfo;

        [SerializeField]
        private LeagueIconStorage _leagueIconStorage;

        [Header("Scrolling")]

        [SerializeField]
        private ScrollToChild _scrollToChild;

        [SerializeField]
        private LeagueButtonsController _buttonsController;

        /// <summary>
        /// Free card views; GetDisabledCard takes from the front and ReleaseCards appends to the
        /// end.
        /// </summary>
        private List<LeagueInfoCard> _cardsPool;
        /// <summary>
        /// Every info panel created; a panel is handed out only while its IsActive is false.
        /// </summary>
        private List<LeagueInfo> _leagueInfos;
        /// <summary>
        /// One inactive miniland clone per island, keyed by island data; GetMinilands gives each
        /// pivot the subset for its league.
        /// </summary>
        private Dictionary<IIslandData, GameObject> _minilands;

        private int _activeCards;

        /// <summary>
        /// Islands carrying this id are skipped in CreateMiniland and get no clone.
        /// </summary>
        private const IslandIdEnum EmptyIslandId = (IslandIdEnum)999999999;

        /// <summary>
        /// Last seen content position; comparing against it means visibility is recomputed only
        /// after the content actually moves.
        /// </summary>
        private Vector3 _oldContentPos;

        /// <summary>
        /// Stays false until OpenStartLeague has jumped to the start league, which keeps LateUpdate
        /// from activating pivots during setup.
        /// </summary>
        private bool _inited;

        #endregion


        #region Properties

        /// <summary>
        /// League of the pivot that last became active; set in OnScrollablePivotChanged and used
        /// for both the show and the close analytics.
        /// </summary>
        public byte LeagueId { get; private set; }

        #endregion


        #region MonoBehaviour

        /// <summary>
        /// Runs after Update each frame, so scroll movement made earlier in the frame is already
        /// applied to _content.
        /// </summary>
        private void LateUpdate()
        {
            if (_inited && _oldContentPos != _content.localPosition)
            {
                _oldContentPos = _content.localPosition;

                UpdateLeagueInfos();
            }
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Each card is cleaned and reparented to _defaultPivot before it is appended to the pool.
        /// The caller's list is then emptied, so it keeps no references to pooled cards.
        /// </summary>
        public void ReleaseCards(List<LeagueInfoCard> cards)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                cards[i].Clean();
                cards[i].SetParent(_defaultPivot);

                _cardsPool.Add(cards[i]);
            }

            cards.Clear();
        }

        public void ReleaseLeagueInfo(LeagueInfo leagueInfo)
        {
            leagueInfo.Deactivate(_defaultPivot);
        }

        /// <summary>
        /// SetParent keeps world scale by default, which would change localScale under a
        /// differently scaled parent, so the old local scale is written back after the move.
        /// </summary>
        public void ReleaseMiniLand(GameObject miniland)
        {
            Vector3 scale = miniland.transform.localScale;
            miniland.transform.SetParent(_defaultPivot);
            miniland.transform.localScale = scale;
        }

        /// <summary>
        /// Scrolls to the given pivot object, unlike OpenStartLeague, which jumps there.
        /// </summary>
        public void SelectLeague(GameObject leaguePivot)
        {
            _scrollToChild.ScrollToChildMenu(leaguePivot);
        }

        #endregion


        /// <summary>
        /// Builds pools and pivots only when the args are PopupLeagueInfoInitArgs; with any other
        /// args nothing is created and _inited never turns true, so LateUpdate stays idle.
        /// </summary>
        protected override void OnInit(PopupInitArgs args)
        {
            PopupLeagueInfoInitArgs castArgs = args as PopupLeagueInfoInitArgs;

            if (castArgs != null)
            {
                // Order matters: the minilands must exist before InitPivots, because GetMinilands
                // reads them per league. The pools must also exist before the coroutine sets
                // _inited and LateUpdate starts drawing from them.
                CreateCards(30);
                CreateLeagueInfos(4);
                CreateMiniLands();

                InitPivots();

                StartCoroutine(OpenStartLeague(castArgs.StartLeague));
            }
        }

        /// <summary>
        /// Cleans every pivot and then empties the pools and the miniland map; the pooled objects
        /// themselves are not destroyed here.
        /// </summary>
        protected override void SelfClose()
        {
            for (int i = 0; i < _pivots.Length; i++)
            {
                _pivots[i].Clean();
            }

            _cardsPool.Clear();
            _leagueInfos.Clear();
            _minilands.Clear();
        }

        private void InitPivots()
        {
            for (int i = 0; i < _pivots.Length; i++)
            {
                // League ids start at 1: pivot 0 is league 1 and pivot 3 is league 4.
                byte id = (byte)(i + 1);

                _pivots[i].Init(this, id, GetMinilands(id));

                // Each pivot must carry a ScrollableObject; its Changed event drives button
                // highlighting and analytics.
                _pivots[i].gameObject.GetComponent<ScrollableObject>().Changed += OnScrollablePivotChanged;
            }
        }

        /// <summary>
        /// Only ActivityChanged is handled. The buttons controller gets the pivot's league on both
        /// activation and deactivation. LeagueId changes only on activation, so a close log reports
        /// whichever league was last activated.
        /// </summary>
        private void OnScrollablePivotChanged(object sender, ScrollableObjectEventArgs e)
        {
            switch (e.EventType)
            {
                case ScrollableObjectEventTypeEnum.ActivityChanged:
                    {
                        ScrollableObject scrollableObject = sender as ScrollableObject;
                        LeaguePivot leaguePivot = scrollableObject.RectTransform.gameObject.GetComponent<LeaguePivot>();

                        _buttonsController.LeagueButtonClick(leaguePivot.LeagueId);

                        if (e.IsActive)
                        {
                            LeagueId = leaguePivot.LeagueId;
                            GameCore.Instance.Analytics.LogShowLeagueInfo(LeagueId);
                        }
                        else
                        {
                            GameCore.Instance.Analytics.LogCloseLeagueInfo(LeagueId);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Collects the miniland clones of the islands that GetIslandsByMinimumLeague returns for
        /// this league id; the dictionary starts with room for 3 and grows if more match.
        /// </summary>
        private Dictionary<IIslandData, GameObject> GetMinilands(byte leagueId)
        {
            Dictionary<IIslandData, GameObject> minilands = new Dictionary<IIslandData, GameObject>(3);

            List<IIslandData> islands = GameCore.Instance.IslandManager.GetIslandsByMinimumLeague(leagueId);

            foreach (IIslandData island in islands)
            {
                minilands.Add(island, _minilands[island]);
            }

            return minilands;
        }

        private float GetPivotPosX(int index)
        {
            float pos = 1080 * index;
            pos += 540;
            return pos;
        }

        /// <summary>
        /// Loops to Capacity, which equals count for a fresh list, and CreateLeagueInfo adds each
        /// panel itself, so exactly count panels end up in _leagueInfos.
        /// </summary>
        private void CreateLeagueInfos(int count)
        {
            _leagueInfos = new List<LeagueInfo>(count);

            for (int i = 0; i < _leagueInfos.Capacity; i++)
            {
                CreateLeagueInfo();
            }
        }

        private LeagueInfo CreateLeagueInfo()
        {
            GameObject leagueInfoObj = Object.Instantiate(_prefabLeagueInfo, _defaultPivot);
            leagueInfoObj.GetComponent<RectTransform>().localScale = Vector3.one;

            LeagueInfo leagueInfo = leagueInfoObj.GetComponent<LeagueInfo>();

            _leagueInfos.Add(leagueInfo);

            return leagueInfo;
        }

        /// <summary>
        /// As with the panels, the new list's Capacity equals count, so OnInit ends up with 30
        /// pooled cards.
        /// </summary>
        private void CreateCards(int count)
        {
            _cardsPool = new List<LeagueInfoCard>(count);

            for (int i = 0; i < _cardsPool.Capacity; i++)
            {
                _cardsPool.Add(CreateCard());
            }
        }

        /// <summary>
        /// Makes a card under _defaultPivot with its scale reset to one; unlike CreateLeagueInfo,
        /// it adds the card nowhere, so the caller decides where it goes.
        /// </summary>
        private LeagueInfoCard CreateCard()
        {
            GameObject carsObj = Object.Instantiate(_prefabCard, _defaultPivot);
            carsObj.GetComponent<RectTransform>().localScale = Vector3.one;

            LeagueInfoCard cardBlank = carsObj.GetComponent<LeagueInfoCard>();

            return cardBlank;
        }

        /// <summary>
        /// Attempts one clone per island from IslandManager; islands with no graphic data or no
        /// prefab get no entry.
        /// </summary>
        private void CreateMiniLands()
        {
            _minilands = new Dictionary<IIslandData, GameObject>(10);

            List<IIslandData> islands = GameCore.Instance.IslandManager.GetIslands();

            for (int i = 0; i < islands.Count; i++)
            {
                CreateMiniland(islands[i]);
            }
        }

        /// <summary>
        /// Gets minilandPrefab by islandId and
        /// adds clone to list with mapping to islandData.
        /// </summary>
        /// <param name="islandData"></param>
        private void CreateMiniland(IIslandData islandData)
        {
            if (islandData == null || islandData.Id == EmptyIslandId)
            {
                return;
            }

            IslandGraphicDataStorage.IslandGraphicData islandMinilandData = IslandGraphicDataStorage.GetDataByIslandId(islandData.Id);

            if (islandMinilandData == null)
            {
                return;
            }

            GameObject miniland = islandMinilandData.MinilandPrefab;

            if (miniland != null)
            {
                GameObject minilandClone = Object.Instantiate(miniland);

                // As in ReleaseMiniLand, scale is read before SetParent and restored after, so the
                // clone keeps its prefab scale under _defaultPivot.
                Vector3 scale = minilandClone.transform.localScale;
                minilandClone.transform.SetParent(_defaultPivot);
                minilandClone.transform.localScale = scale;
                minilandClone.transform.localPosition = Vector3.zero;

                minilandClone.SetActive(false);

                _minilands.Add(islandData, minilandClone);
            }
        }

        #region UI Logic

        /// <summary>
        /// Waits 0.1 s, highlights the start league's button and jumps to its pivot; league must be
        /// 1 to _pivots.Length because the index is league - 1. _oldContentPos starts at zero, so
        /// if the jump leaves the content away from zero, the next LateUpdate fills the visible
        /// pivots at once.
        /// </summary>
        private IEnumerator OpenStartLeague(byte league)
        {
            yield return new WaitForSeconds(0.1f);

            _buttonsController.LeagueButtonClick(league);

            ScrollableObject scrollableObject = _pivots[league - 1].gameObject.GetComponent<ScrollableObject>();
            _scrollToChild.JumpToChildMenu(scrollableObject);

            for (int i = 0; i < _leagueInfos.Count; i++)
            {
                _leagueInfos[i].Show();
            }

            _inited = true;
        }

        /// <summary>
        /// The range is half the scroll view width; a 1080-wide view gives 540. A newly visible
        /// inactive pivot is locked and then activated with a free panel and one card per league
        /// card. A pivot leaving the range is deactivated. Only state changes cause work.
        /// </summary>
        private void UpdateLeagueInfos()
        {
            float displayRange = _scrollView.rect.width / 2;

            for (int i = 0; i < _pivots.Length; i++)
            {
                if (_pivots[i].IsPivotVisible(_content.localPosition.x, displayRange))
                {
                    if (!_pivots[i].IsActive)
                    {
                        _pivots[i].Lock();
                        _pivots[i].Activate(GetDisabledLeagueInfo(), GetDisabledCards(_pivots[i].LeagueId), _leagueIconStorage);
                    }
                }
                else
                {
                    if (_pivots[i].IsActive)
                    {
                        _pivots[i].Deactivate();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first panel whose IsActive is false, or null when every panel is in use.
        /// </summary>
        private LeagueInfo GetDisabledLeagueInfo()
        {
            for (int i = 0; i < _leagueInfos.Count; i++)
            {
                if (!_leagueInfos[i].IsActive)
                {
                    return _leagueInfos[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Takes one card view per card the league has in CardManager; with 12 league cards and 30
        /// pooled, 12 come from the pool and 18 remain.
        /// </summary>
        private List<LeagueInfoCard> GetDisabledCards(byte league)
        {
            int cardsCount = GameCore.Instance.CardManager.GetCardsDataByLeague(league).Count;

            List<LeagueInfoCard> cards = new List<LeagueInfoCard>(cardsCount);

            for (int i = 0; i < cardsCount; i++)
            {
                cards.Add(GetDisabledCard());
            }

            return cards;
        }

        /// <summary>
        /// When the pool is empty a new card is created instead, so the number of card views can
        /// grow past 30; extra ones join the pool once released.
        /// </summary>
        private LeagueInfoCard GetDisabledCard()
        {
            LeagueInfoCard cardBlank = null;

            if (_cardsPool.Count > 0)
            {
                cardBlank = _cardsPool[0];
                _cardsPool.RemoveAt(0);
            }
            else
            {
                cardBlank = CreateCard();
            }

            return cardBlank;
        }

        #endregion
    }
}
