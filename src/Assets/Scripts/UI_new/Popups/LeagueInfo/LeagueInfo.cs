/*
 * Fills a reusable league detail panel with one league's group name, icon, minimum rank, island
 * preview, main building stats, expedition rewards and card list. Activate parents the panel under
 * a LeaguePivot, takes a pool of card views and the pivot's minilands, and runs the update methods
 * for the pivot's league. Deactivate detaches the panel, destroys its MultyScrollRectController,
 * clears the card data and layout, and resets the scroll content. Every frame, the content height
 * is refitted to the top panel plus the card panel.
 */
using System.Collections.Generic;
using Assets.Scripts.Cards;
using Assets.Scripts.Islands;
using Assets.Scripts.Logic.Data;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;
using Assets.Scripts.UI_new.Extensions.Scroll;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
 
namespace Assets.Scripts.UI_new.Popups.LeagueInfo
{
    [RequireComponent(typeof(RectTransform))]
    public class LeagueInfo : MonoBehaviour
    {
        public bool IsActive { get; private set; }

        [Header("General")]
        [SerializeField] private ScrollRectExtensions _scrollRectExtensions;
        [SerializeField] private Animator _animator;
 
        [Header("League info")]
        [SerializeField] private TextMeshProUGUI _textleagueGroupName;
        [SerializeField] private TextMeshProUGUI _textRank;
        [SerializeField] private Image _imageLeagueIcon;
 
        [Header("Island")]
        [SerializeField] private GameObject _textIslandTitle;
        [SerializeField] private TextMeshProUGUI _textIslandName;
        [SerializeField] private Transform _islandAnchor;
        [SerializeField] private GameObject _lockedIsland;
 
        [Header("Main building bonuses")]
        [SerializeField] private TextMeshProUGUI _textDamage;
        [SerializeField] private TextMeshProUGUI _textHp;
        [SerializeField] private TextMeshProUGUI _textShield;
        [SerializeField] private TextMeshProUGUI _textWaveLevel;
 
        [Header("Expedition bonuses")]
        [SerializeField] private TextMeshProUGUI _textCoins;
        [SerializeField] private TextMeshProUGUI _textCards;
 
        [Header("UI resizing")]
        [SerializeField] private RectTransform _content;
        [SerializeField] private RectTransform _topPanel;
        [SerializeField] private RectTransform _cardsPanel;
 
        [Header("Cards pos")]
        [SerializeField] private GameObject _goTitleCards;
        [SerializeField] private VertHorLayoutGroup _cardsRoot;
 
        private RectTransform _rectTransform;
 
        private List<LeagueInfoCard> _cards;
        private List<CardData> _cardsData;
 
        private byte _leagueId;
 
        /// <summary>
        /// Sentinel passed to UpdateIsland when the pivot has no miniland; it selects the
        /// locked-island view.
        /// </summary>
        private const IslandIdEnum EmptyIslandId = (IslandIdEnum)999999999;
 
        /// <summary>
        /// Last card panel height seen by UpdateContentSize; because it starts at 0, the first
        /// non-zero height triggers a resize.
        /// </summary>
        private float _oldCardsPanelHeight;

        private const string AnimatorKeyShow = "Show";

        /// <summary>
        /// Becomes true on the first Activate; the first activation leaves the panel at zero scale,
        /// and later ones put it straight at full scale.
        /// </summary>
        private bool _showed;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            // The panel starts hidden at zero scale and centred until Activate places it.
            _rectTransform.localScale = Vector3.zero;
            _rectTransform.anchoredPosition = new Vector2(0f, 0f);
        }
 
        private void Update()
        {
            UpdateContentSize();
        }
 
        public void Activate(LeaguePivot pivot, List<LeagueInfoCard> cards, LeagueIconStorage leagueIconStorage)
        {
            _leagueId = pivot.LeagueId;
 
            _rectTransform.SetParent(pivot.RectTransform);

            if (_showed)
            {
                _rectTransform.localScale = Vector3.one;    
            }
            else
            {
                _rectTransform.localScale = Vector3.zero;
                _showed = true;
            }
            
            _rectTransform.anchoredPosition = Vector2.zero;

            _scrollRectExtensions.Init(false, null);
 
            _cards = cards;
            // CreateLeagueInfoCards pairs each entry here with the card view at the same index, so
            // cards must hold at least as many views as this list has entries.
            _cardsData = GameCore.Instance.CardManager.GetCardsDataByLeague(_leagueId);
            CreateLeagueInfoCards();
            UpdateLeagueInfo(_leagueId, leagueIconStorage.GetLeagueSpriteById(_leagueId));
            // Only the pivot's first miniland is shown, because the loop breaks after one entry.
            if (pivot.Minilands.Count > 0)
            {
                foreach (KeyValuePair<IIslandData, GameObject> pair in pivot.Minilands)
                {
                    UpdateIsland(pair.Key.Id, pair.Value);
                    break;
                }
            }
            else
            {
                UpdateIsland(EmptyIslandId, null);
            }
            
            UpdateMainBuildingBonuses(_leagueId);
            UpdateExpeditionBonuses(_leagueId);

            IsActive = true;
        }
 
        public void Deactivate(RectTransform parent)
        {
            Destroy(GetComponent<MultyScrollRectController>());
 
            _rectTransform.SetParent(parent);
 
            // Clearing the data, cleaning the layout root and zeroing the content offset leave the
            // panel empty and at its start position for the next Activate.
            _cardsData.Clear();

            _cardsRoot.Clean();
 
            _content.anchoredPosition = Vector2.zero;

            IsActive = false;
        }

        public void Show()
        {
            _animator.SetTrigger(AnimatorKeyShow);
        }
        private void UpdateLeagueInfo(byte league, Sprite sprite)
        {
            // Leagues form groups of three: leagues 1-3 give group 1, leagues 4-6 give group 2 and
            // league 7 gives group 3, and the group number picks the localized name key.
            byte leagueGroup = (byte)Mathf.Ceil(league / 3f);
            _textleagueGroupName.text = GameCore.Instance.LanguageManager.GetTextValue("LeagueGroupName_" + leagueGroup);
 
            _imageLeagueIcon.sprite = sprite;
            // Shows the league's minimum rank followed by a plus sign; for example, a minimum of
            // 1200 shows as 1200+.
            _textRank.text = PlayerRankConst.GetMinimumRankOfLeague(league) + "+";
        }
 
        private void UpdateIsland(IslandIdEnum islandId, GameObject miniland)
        {
            if (islandId == EmptyIslandId)
            {
                _textIslandTitle.SetActive(false);
                _textIslandName.text = GameCore.Instance.LanguageManager.GetTextValue("Menu_Battle_LeagueInfo_CurrentLeague_Text_UnavailableIsland");
                _islandAnchor.gameObject.SetActive(false);
                _lockedIsland.SetActive(true);
            }
            else
            {
                _textIslandTitle.SetActive(true);
                _textIslandName.text = GameCore.Instance.LanguageManager.GetTextValue("IslandName_" + (int)islandId);
                _islandAnchor.gameObject.SetActive(true);
                _lockedIsland.SetActive(false);
                // SetParent keeps the world transform by rewriting the local scale, so the
                // miniland's own local scale is saved and restored after re-parenting; its local
                // position is zeroed so it sits on the anchor.
                var scale = miniland.transform.localScale;
                miniland.transform.SetParent(_islandAnchor.transform);
                miniland.transform.localPosition = Vector3.zero;
                miniland.transform.localScale = scale;
                miniland.SetActive(true);
            }
        }
 
        private void UpdateMainBuildingBonuses(byte league)
        {
            // Stats come from the main building card of the current island, and its level-1 data
            // is the baseline that every league is compared with.
            IslandGraphicDataStorage.IslandGraphicData graphicData = IslandGraphicDataStorage.GetDataByIslandId(GameCore.Instance.IslandManager.CurrentIsland.Id);
 
            LogicCharacterData prevData = GameCore.Instance.DataStorage.GetGameObjectDataByCardId<LogicCharacterData>(graphicData.MainBuildingCardId, 1);
            int prevDamage = prevData.AttackDamage.ToInt();
            int prevHealth = prevData.Health.ToInt();
            int prevShield = prevData.Shield.ToInt();
            // League 1 shows the level-1 stats alone.
            if (league == 1)
            {
                _textDamage.text = prevDamage.ToString();
                _textHp.text = prevHealth.ToString();
                _textShield.text = prevShield.ToString();
            }
            else
            {
                // Other leagues look up their main building level and show base plus gain: a base
                // damage of 10 and a level damage of 14 show as 10 + 4, while a gain of zero or
                // less shows only the base.
                byte level = GameCore.Instance.DataStorage.GetMainBuildingLevel(league);
                LogicCharacterData data = GameCore.Instance.DataStorage.GetGameObjectDataByCardId<LogicCharacterData>(graphicData.MainBuildingCardId, level);
                int damage = data.AttackDamage.ToInt();
                int health = data.Health.ToInt();
                int shield = data.Shield.ToInt();

                int deltaDamage = damage - prevDamage;
                _textDamage.text = deltaDamage <= 0 ? prevDamage.ToString() : prevDamage + " + " + deltaDamage;

                int deltaHealth = health - prevHealth;
                _textHp.text = deltaHealth <= 0 ? prevHealth.ToString() : prevHealth + " + " + deltaHealth;

                // Shield works differently: a zero shield at the league's level shows the base,
                // and any other value shows the difference even when it is zero or negative; for
                // example, base 5 and shield 5 give 5 + 0.
                if (shield == 0)
                {
                    _textShield.text = prevShield.ToString();
                }
                else
                {
                    _textShield.text = prevShield + " + " + (shield - prevShield);
                }
            }
            
            // The wave level label shows the league's main building level, for league 1 as well.
            _textWaveLevel.text = GameCore.Instance.DataStorage.GetMainBuildingLevel(league).ToString();
        }
 
        private void UpdateExpeditionBonuses(byte league)
        {
            _textCoins.text = GameCore.Instance.DataStorage.CoinsByLeague(league).ToString();
            _textCards.text = GameCore.Instance.CardManager.GetAvailableCardsCountByLeague(league).ToString();
        }
 
        private void CreateLeagueInfoCards()
        {
            // When this league has no cards, the card title is hidden and no views are added.
            if (_cardsData.Count == 0)
            {
                _goTitleCards.SetActive(false);
                return;
            }
 
            _goTitleCards.SetActive(true);
 
            for (int i = 0; i < _cardsData.Count; i++)
            {
                _cards[i].Init(_cardsData[i]);
                _cardsRoot.AddChild(_cards[i].RectTransform);
            }
        }
 
        private void UpdateContentSize()
        {
            if (_oldCardsPanelHeight != _cardsPanel.sizeDelta.y)
            {
                // Adds 20 units of height on top of both panels: a 400 top panel and a 300 card
                // panel give a content height of 720.
                _content.sizeDelta =  new Vector2(_content.sizeDelta.x, _topPanel.sizeDelta.y + _cardsPanel.sizeDelta.y + 20);
                _oldCardsPanelHeight = _cardsPanel.sizeDelta.y;
            }
        }
    }
}
