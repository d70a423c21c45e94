/*
 * Front for the in-battle HUD: it holds scene references to enemy labels, timer, resources, card
 * controllers, emotions, swap menu and end-of-battle menu, and exposes them or small operations on
 * them. It also manages the waiting-for-opponent popup. Prepare opens it unless a tutorial or
 * battle replay is running or CloseWaitPopup already came first, and starting the card swap or
 * showing the end menu closes it. The end menu reuses the enemy name, clan and league sprite
 * already shown, so those setters need to run earlier.
 */
using Assets.Scripts.Shared;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI.Screens.Battle.Emotions;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;
using Assets.Scripts.UI_new.InBattle.BattleEnd;
using Assets.Scripts.UI_new.InBattle.Cards;
using Assets.Scripts.UI_new.InBattle.CardsLeft;
using Assets.Scripts.UI_new.InBattle.SwapMenu;
using Assets.Scripts.UI_new.InBattle.Timer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI_new.InBattle
{
    public class BattleUi : MonoBehaviour
    {
        [Header("Enemy")]
        [SerializeField] protected TextMeshProUGUI _labelEnemyName;
        [SerializeField] protected TextMeshProUGUI _labelEnemyClan;
        [SerializeField] protected Image _imgEnemyLeague;

        [Header("Timer")]
        [SerializeField] protected BattleTimerController _timer;

        [Header("Resources")]
        [SerializeField] private ResourcesController _resourcesController;

        [Header("Cards")]
        [SerializeField] protected EnemyCards _enemyCardsController;
        [SerializeField] protected Text _labelPlayerCardsCount;
        [SerializeField] protected Text _labelEnemyCardsCount;
        [SerializeField] private CardController[] _playerCards;
        [SerializeField] private CardController[] _enemyCards;
        [SerializeField] private CardLeftController[] _cardLeftControllers;
        
        [Header("Emotions")]
        [SerializeField] protected EmotionsController _emotionsController;
        [SerializeField] private GameObject _emotionsButton;

        [Header("Icons")]
        [SerializeField] private LeagueIconStorage _leagueIconStorage;

        [Header("Swapping")]
        [SerializeField] private SwapMenu.SwapMenu _swapMenu;
        
        [Header("Battle end")]
        [SerializeField] private BattleEndMenu _battleEndMenu;
        
        [Header("Battle replay")]
        [Tooltip("Prefab of tutorial finger. It will beused to mark cards that are about to be dropped during battle replay.")]
        public GameObject FingerPrefab;
        
        private PopupWaitingForOpponent waitPopup;
        /// <summary>
        /// Cleared when CloseWaitPopup runs before any popup exists, so a later Prepare does not
        /// open one.
        /// </summary>
        private bool _waitPopupNeeded = true;
        
        public Text PlayerCardsCount => _labelPlayerCardsCount;
        public Text EnemyCardsCount => _labelEnemyCardsCount;
        public EnemyCards EnemyCards => _enemyCardsController;

        private void Awake()
        {
            // The button stays hidden when game options disable emotions, though
            // ShowEmotionsButton can still turn it on.
            if (GameCore.Instance.GameOptions.EmotionsAvailable == false)
            {
                _emotionsButton.SetActive(false);
            }
        }

        public void Prepare()
        {
            _resourcesController.Init();
            
            if (_waitPopupNeeded && !Tutor.Tutor.isTutorActive && !GameCore.Instance.BattleManager.IsReplayingBattle)
            {
                waitPopup = GameCore.Instance.PopupManager.CreatePopup<PopupWaitingForOpponent>(null, false);
            }
        }

        public void CloseWaitPopup()
        {
            // Either closes the open popup and forgets it, or, if none is open yet, records that
            // none should be opened.
            if (waitPopup != null)
            {
                waitPopup.CloseWithDelay();
                waitPopup = null;
            }
            else
            {
                _waitPopupNeeded = false;
            }
        }
        
        /// <summary>
        /// Relies on array covariance: the CardLeftController array itself is returned, so storing
        /// a different ICardLeftController type in it would throw ArrayTypeMismatchException.
        /// </summary>
        public ICardLeftController[] GetCardLeftControllers() => _cardLeftControllers;
        public CardController[] GetPlayerCardControllers() => _playerCards;
        public CardController[] GetEnemyCardControllers() => _enemyCards;

        public EmotionsController GetEmotionsController() => _emotionsController;

        public void ShowEmotionsButton(bool show)
        {
            _emotionsButton.SetActive(show);
        }

        public void SetEnemyName(string enemyName)
        {
            _labelEnemyName.text = enemyName;
        }

        public void SetEnemyLeague(byte league)
        {
            _imgEnemyLeague.sprite = _leagueIconStorage.GetLeagueSpriteById(league);
        }

        public bool IsMainTime() => _timer.IsMainTime;
        
        public void SetCurrentTick(ushort tick)
        {
            // Ticks are dropped while the tutorial pauses the game, so the timer does not advance
            // during that pause.
            if (Tutor.Tutor.isGamePaused)
                return;

            _timer.SetCurrentTick(tick);
        }

        public void StartSwapCards()
        {
            // Closing here covers the swap phase arriving while the popup is still open.
            CloseWaitPopup();
            _swapMenu.Open();
        }

        public void BattleStart()
        {
            _swapMenu.CloseWithDelay();
        }
        
        public void ShowBattleEndMenu(CombatResultTypeEnum result, sbyte rankDelta, ushort coinsDelta, byte fuelDelta,
            byte playerHp, byte enemyHp)
        {
            CloseWaitPopup();
            // Sprite and texts are read back from the labels, so they show whatever SetEnemyName
            // and SetEnemyLeague set last; the second argument is always null.
            _battleEndMenu.Open(_imgEnemyLeague.sprite, null, 
                _labelEnemyName.text, _labelEnemyClan.text, result, rankDelta, coinsDelta, fuelDelta, playerHp, enemyHp);
        }
    }
}
