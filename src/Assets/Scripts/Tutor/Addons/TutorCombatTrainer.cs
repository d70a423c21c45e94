/*
 * Drives scripted tutorial battles. Per-step settings define the player's allowed cards and drop
 * areas, timed enemy drops, spawn waves, resource start and bonuses, and win popup data. The
 * static accessors look up the settings for Tutor.activeStepNumber, or the next step, on each read
 * and cache the match in _currentCombatSettings, which the instance methods then use.
 * StartTrainingBattle must run before Tick or DropCard do anything. Tick is called per battle
 * update and fires enemy drops, waves and resource changes once for each new battle tick. Player
 * and enemy card drops are injected as locally processed MessageBattleDropCardEvent messages.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.BattleSystem;
using Assets.Scripts.BattleSystem.ObjectStorageFacilities.Storage;
using Assets.Scripts.Cards;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using Mathfp;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Tutor.Addons
{
    /// <summary>
    /// One tutorial battle configuration. It is chosen when the active tutor step falls in the
    /// inclusive range _stepFrom.._stepTo, and its tick-keyed lists are queried on every new battle
    /// tick by TutorCombatTrainer.
    /// </summary>
    [Serializable]
    internal class TrainingCombatSettings
    {
        [UnityEngine.Header("Tutor steps period")]
        [SerializeField] private int _stepFrom;
        [SerializeField] private int _stepTo;

        [UnityEngine.Header("Battle manager data")]
        [SerializeField] private BattleManagerInitData _battleManagerInitData;
        [SerializeField] private BattleManagerPrepareData _battleManagerPrepareData;
        [Space(5)]
        [SerializeField] private ResourcesManagerData _resourcesManagerData;
        [Space(5)]
        [SerializeField] private PopupWinData _popupWinData;

        [UnityEngine.Header("Combat settings")]
        public bool _useCardsFromUserDeck;
        public PlayerCard[] PlayerCards;
        [Space(10)]
        public EnemyDropData[] EnemyDropData;
        [Space(10)]
        [SerializeField] private EnemyCounterAttack _enemyCounterAttack;
        [Space(10)]
        public Wave[] Waves;

        public BattleManagerInitData BattleManagerInitData => _battleManagerInitData;
        public BattleManagerPrepareData BattleManagerWavesPrepareData => _battleManagerPrepareData;
        public ResourcesManagerData ResourcesManagerData => _resourcesManagerData;

        public PopupWinData PopupWinData => _popupWinData;
        public EnemyCounterAttack EnemyCounterAttack => _enemyCounterAttack;

        /// <summary>
        /// Both ends are inclusive: with _stepFrom 3 and _stepTo 5, steps 3, 4 and 5 match. When
        /// ranges overlap across settings, array order decides in GetCurrentTrainingCombatSettings.
        /// </summary>
        public bool IsTrainingCombatActive(int currentStepNumber)
        {
            if (currentStepNumber >= _stepFrom && currentStepNumber <= _stepTo)
                return true;

            return false;
        }
        
        /// <summary>
        /// Returns the entries whose configured tick equals currentTick exactly, so each enemy drop
        /// fires on a single tick. The list is empty when nothing matches.
        /// </summary>
        public List<EnemyDropData> GetCurrentDropDataByTick(ushort currentTick)
        {
            var currentDropData = new List<EnemyDropData>(8);
            for (int i = 0; i < EnemyDropData.Length; i++)
            {
                if(EnemyDropData[i].CanDrop(currentTick))
                    currentDropData.Add(EnemyDropData[i]);
            }
            
            return currentDropData;
        }
        
        /// <summary>
        /// Unlike enemy drops, waves can repeat: each Wave decides through its own CanDrop, so one
        /// wave can be returned on many ticks.
        /// </summary>
        public List<Wave> GetCurrentWavesDataByTick(ushort currentTick)
        {
            var waves = new List<Wave>(8);
            for (int i = 0; i < Waves.Length; i++)
            {
                if(Waves[i].CanDrop(currentTick))
                    waves.Add(Waves[i]);
            }
            
            return waves;
        }

        /// <summary>
        /// Out-of-range indexes, including any past the last card, yield CardIdEnum.Unknown instead
        /// of throwing. GetNextPlayerCardId relies on this once the sequence runs out.
        /// </summary>
        public CardIdEnum GetCardIdByIndex(int index)
        {
            if (index < 0 || index >= PlayerCards.Length)
                return CardIdEnum.Unknown;
            
            return PlayerCards[index].CardId;
        }
    }

    /// <summary>
    /// Fixed result values handed out through TutorCombatTrainer.GetPopupWinData for the win popup
    /// of a training battle.
    /// </summary>
    [Serializable]
    public class PopupWinData
    {
        [SerializeField] private CombatResultTypeEnum _combatResult;
        [SerializeField] private sbyte _rank;
        [SerializeField] private ushort _coinsDelta;
        [SerializeField] private byte _oil;

        public CombatResultTypeEnum CombatResult => _combatResult;
        public sbyte Rank => _rank;
        public ushort CoinsDelta => _coinsDelta;
        public byte Oil => _oil;
    }
    
    /// <summary>
    /// Resource configuration. A ResourcesStartTick of 0 lets income start with the battle through
    /// CanRunResourcesManagerOnStart; any other value makes TutorCombatTrainer enable income on
    /// that tick.
    /// </summary>
    [Serializable]
    public class ResourcesManagerData
    {
        [SerializeField] private ushort _resourcesInitialValue;
        [SerializeField] private ushort _resourcesIncreasePeriod;
        [SerializeField] private ushort _resourcesIncreaseValue;
        [SerializeField] private ushort _resourcesstartTick;
        [SerializeField] private ushort _resourcesMaxValue;
        
        [UnityEngine.Header("Custom addition resources")]
        [SerializeField] CustomAdditionResources[] _additions;

        public ushort ResourcesInitialValue => _resourcesInitialValue;
        public ushort ResourcesIncreasePeriod => _resourcesIncreasePeriod;
        public ushort ResourcesIncreaseValue => _resourcesIncreaseValue;
        public ushort ResourcesStartTick => _resourcesstartTick;
        public ushort ResourcesMaxValue => _resourcesMaxValue;

        /// <summary>
        /// Sums every addition scheduled for exactly this tick. For example, entries (amount 5,
        /// tick 10) and (amount 3, tick 10) give 8 at tick 10 and 0 on every other tick. The ushort
        /// sum wraps if it passes 65535.
        /// </summary>
        public ushort ResourcesNeedToAddAtThisTick(ushort tick)
        {
            ushort needToAdd = 0;
            for (int i = 0; i < _additions.Length; i++)
            {
                if (_additions[i].Tick == tick)
                    needToAdd += _additions[i].Amount;
            }

            return needToAdd;
        }
    }
    
    [Serializable]
    internal class CustomAdditionResources
    {
        [SerializeField] private ushort _amount;
        [SerializeField] private ushort _tick;

        public ushort Amount => _amount;
        public ushort Tick => _tick;
    }

    /// <summary>
    /// One card the player may drop once per battle. TutorCombatTrainer tracks each entry as a
    /// dictionary key, so two entries sharing a CardId are separate uses.
    /// </summary>
    [Serializable]
    internal class PlayerCard
    {
        [UnityEngine.Header("Drop parameters")]
        [SerializeField] private CardIdEnum _cardId;
        [SerializeField] private bool _checkDropPosition;
        [SerializeField] private Vector2 _leftBottomDropPoint;
        [SerializeField] private Vector2 _rightTopDropPoint;
        [SerializeField] private Vector2 _targetDropPoint;

        public CardIdEnum CardId => _cardId;
        public Vector2 TargetDropPoint => _targetDropPoint;
        public bool CheckDropPosition => _checkDropPosition;

        /// <summary>
        /// Any position is accepted when the check is off. Otherwise the point must lie inside the
        /// inclusive rectangle: corners (2,3) and (6,8) accept (6,3) but not (7,3). Only a checked
        /// and accepted drop sends TutorCombatTrainer_CardDropped to the tutor.
        /// </summary>
        public bool CanDropCardAtThisPosition(Vector2 dropPos)
        {
            if (!_checkDropPosition)
                return true;
            
            if (dropPos.x >= _leftBottomDropPoint.x && dropPos.x <= _rightTopDropPoint.x &&
                dropPos.y >= _leftBottomDropPoint.y && dropPos.y <= _rightTopDropPoint.y)
            {
                Tutor.instance.SendTutorCustomMessage("TutorCombatTrainer_CardDropped");
                return true;
            }
            return false;
        }
    }
    
    
    /// <summary>
    /// A single scripted enemy card drop at a fixed tick, optionally followed by a custom tutor
    /// message.
    /// </summary>
    [Serializable]
    internal class EnemyDropData
    {
        [UnityEngine.Header("Drop parameters")]
        [SerializeField] private CardIdEnum _cardId;
        [SerializeField] private Vector2 _dropPosition;
        [SerializeField] private ushort _tick;
        [SerializeField] private string _customMessage;

        public CardIdEnum CardId => _cardId;
        public Vector2 DropPosition => _dropPosition;
        public string CustomMessage => _customMessage;

        public bool CanDrop(ushort currentTick)
        {
            return _tick == currentTick;
        }
    }
    
    
    /// <summary>
    /// Random enemy reply that DropCard sends after a player drop that was not rejected by
    /// position.
    /// </summary>
    [Serializable]
    internal class EnemyCounterAttack
    {
        [SerializeField] [Range(000f, 100f)] private float _probability;
        [SerializeField] private CardIdEnum[] _cards;
        [SerializeField] private Vector2 _leftBottomDropPoint;
        [SerializeField] private Vector2 _rightTopDropPoint;

        /// <summary>
        /// The integer Random.Range overload returns 0..99, so a _probability of 30 passes on 31 of
        /// the 100 values. A second roll picks the card from equal bands: with 4 cards the band is
        /// 25, a roll of 60 gives Ceil(2.4) = 3 and a roll of 0 gives 0. Clamp keeps the index
        /// inside the array. An empty _cards or a failed first roll returns Unknown.
        /// </summary>
        public CardIdEnum GetCardId()
        {
            float rndValue = UnityEngine.Random.Range(0, 100);
            if (_cards.Length > 0 && _probability >= rndValue)
            {
                float dropRndValue = 100 / _cards.Length;
                rndValue = UnityEngine.Random.Range(0, 100);
                int index = Mathf.Clamp((int)Mathf.Ceil(rndValue / dropRndValue), 0, _cards.Length - 1);
                return _cards[index];
            }
            
            return CardIdEnum.Unknown;
        }
        
        /// <summary>
        /// The float Random.Range overload can return either corner. The byte casts drop the
        /// fraction, so the result lies on whole units.
        /// </summary>
        public Vector2 GetDropPosition()
        {
            byte x = (byte)UnityEngine.Random.Range(_leftBottomDropPoint.x, _rightTopDropPoint.x);
            byte y = (byte)UnityEngine.Random.Range(_leftBottomDropPoint.y, _rightTopDropPoint.y);

            return new Vector2(x, y);
        }
    }
    
    
    /// <summary>
    /// A batch spawn placed straight into ObjectStorage for either side, without going through drop
    /// messages.
    /// </summary>
    [Serializable]
    internal class Wave
    {
        [UnityEngine.Header("Wave parameters")]
        [SerializeField] private LogicPlayerType _player;
        [SerializeField] private CardIdEnum _cardId;
        [SerializeField] private int _count;
        [SerializeField] private Vector2 _dropPosition;
        [SerializeField] private ushort _firstDropTick;
        [SerializeField] private int _repeatInterval;

        public LogicPlayerType PlayerType => _player;
        public CardIdEnum CardId => _cardId;
        public int Count => _count;
        public Vector2 DropPosition => _dropPosition;
        public ushort FirstDropTick => _firstDropTick;
        public int RepeatInterval => _repeatInterval;

        /// <summary>
        /// Due on _firstDropTick and every _repeatInterval ticks after. With first tick 10 and
        /// interval 5, it is due at 10, 15, 20. An interval of 0 makes it due on the first tick only.
        /// </summary>
        public bool CanDrop(ushort currentTick)
        {
            // The ushort operands are promoted to int, so a tick before _firstDropTick gives a
            // negative value and is rejected instead of wrapping.
            int intTick = currentTick - _firstDropTick;

            return intTick >= 0 && (_repeatInterval == 0 ? intTick == 0 : intTick % _repeatInterval == 0);
        }
    }
    
    /// <summary>
    /// Component on the Tutor object. The static members all work through the single cached
    /// instance.
    /// </summary>
    public class TutorCombatTrainer : MonoBehaviour
    {
        [SerializeField] private TrainingCombatSettings[] _trainingCombatSettings;

        private BattleManager _battleManager;
        /// <summary>
        /// Overwritten by every GetCurrentTrainingCombatSettings call, including those made by
        /// static property reads. It may become null or point at the next step's settings.
        /// </summary>
        private TrainingCombatSettings _currentCombatSettings;
        /// <summary>
        /// _currentTick is the battle tick read by the latest Tick. _lastTick is stored at the end
        /// of each Tick, so the Check methods act only once per new tick.
        /// </summary>
        private ushort _currentTick;
        private ushort _lastTick;
        private ObjectStorage _objectStorage;
        /// <summary>
        /// Maps each allowed player card to whether it has already been dropped in this battle.
        /// SetPlayerCards rebuilds it on every StartBattle.
        /// </summary>
        private Dictionary<PlayerCard, bool> _playerCards;

        private const string BattleSceneName = "Battle";

        /// <summary>
        /// Position in PlayerCards returned by GetNextPlayerCardId. It is reset to 0 when a battle
        /// starts.
        /// </summary>
        private int _nextCardIndex;
        
        private static TutorCombatTrainer _instance;

        /// <summary>
        /// Found lazily on the Tutor object, and only while the tutor is active. Once found, it
        /// stays cached.
        /// </summary>
        public static TutorCombatTrainer Instance
        {
            get
            {
                if (_instance == null && Tutor.isTutorActive)
                    _instance = Tutor.instance.GetComponent<TutorCombatTrainer>();

                return _instance;
            }
        }

        /// <summary>
        /// Reads the cache without the lazy lookup, so it stays false until Instance has found the
        /// component at least once.
        /// </summary>
        public static bool IsActive => _instance != null;
        public static bool IsTrainingBattleRunning { get; private set; }

        /// <summary>
        /// True - get card data from usser's deck
        /// False - get card data from settings
        /// </summary>
        public static bool UseCardsFromUserDeck
        {
            // If the current step has settings, their flag decides. Otherwise the next step's
            // settings decide, and the result is true when neither step has settings. Each read
            // also re-resolves _currentCombatSettings.
            get
            {
                if (Instance == null)
                    return false;

                if (Instance.GetCurrentTrainingCombatSettings(Tutor.activeStepNumber))
                    return Instance._currentCombatSettings._useCardsFromUserDeck;

                return !Instance.GetCurrentTrainingCombatSettings(Tutor.activeStepNumber + 1) || Instance._currentCombatSettings._useCardsFromUserDeck;
            }
        }

        public static bool CanStartTrainingBattle
        {
            // True when the current step or the next one has training settings. This lets a battle
            // start one step before its range begins.
            get
            {
                if (Instance == null || !Tutor.isTutorActive)
                    return false;
                
                return Instance.GetCurrentTrainingCombatSettings(Tutor.activeStepNumber) || 
                       Instance.GetCurrentTrainingCombatSettings(Tutor.activeStepNumber + 1);
            }
        }
        
        /// <summary>
        /// Only the current step counts here, unlike CanStartTrainingBattle.
        /// </summary>
        public static bool IsThisTrainingBattle
        {
            get
            {
                if (Instance == null || !Tutor.isTutorActive)
                    return false;

                return Instance.GetCurrentTrainingCombatSettings(Tutor.activeStepNumber);
            }
        }
        
        
        public static bool CanRunResourcesManagerOnStart
        {
            // True only when the current step has settings with a resource start tick of 0. For
            // any other start tick, CheckResourcesManagerStart turns income on at that tick.
            get
            {
                if (Instance == null || !Tutor.isTutorActive)
                    return false;

                if (!Instance.GetCurrentTrainingCombatSettings(Tutor.activeStepNumber))
                    return false;
                return _instance._currentCombatSettings.ResourcesManagerData.ResourcesStartTick == 0;
            }
        }
        
        /// <summary>
        /// Expects _instance to be cached already. It marks the battle running, then StartBattle
        /// resolves the settings and resets per-battle state.
        /// </summary>
        public static void StartTrainingBattle(BattleManager battleManager)
        {
            IsTrainingBattleRunning = true;
            _instance.StartBattle(battleManager);
        }
        
        /// <summary>
        /// Each of these getters first re-resolves the settings for the current step. It returns
        /// null if the component is not cached or no settings match. This one also fills
        /// ActiveCards on the returned data.
        /// </summary>
        public static BattleManagerInitData GetBattleManagerInitData()
        {
            if (Instance != null)
                Instance.GetCurrentTrainingCombatSettings(Tutor.activeStepNumber);
            
            if (!IsActive || _instance._currentCombatSettings == null)
                return null;

            Instance.SetActiveCards(_instance._currentCombatSettings);

            return _instance._currentCombatSettings.BattleManagerInitData;
        }

        public static BattleManagerPrepareData GetBattleManagerWavesPrepareData()
        {
            if (Instance != null)
                Instance.GetCurrentTrainingCombatSettings(Tutor.activeStepNumber);
            
            if (!IsActive || _instance._currentCombatSettings == null)
                return null;

            return _instance._currentCombatSettings.BattleManagerWavesPrepareData;
        }

        public static ResourcesManagerData GetResourcesManagerData()
        {
            if (Instance != null)
                Instance.GetCurrentTrainingCombatSettings(Tutor.activeStepNumber);
            
            if (!IsActive || _instance._currentCombatSettings == null)
                return null;

            return _instance._currentCombatSettings.ResourcesManagerData;
        }
        
        public static PopupWinData GetPopupWinData()
        {
            if (Instance != null)
                Instance.GetCurrentTrainingCombatSettings(Tutor.activeStepNumber);
            
            if (!IsActive || _instance._currentCombatSettings == null)
                return null;

            return _instance._currentCombatSettings.PopupWinData;
        }

        /// <summary>
        /// Turns a player drop request into a drop message. With deck cards the request passes
        /// through unchanged. Otherwise the first unused PlayerCard with that id is looked up. A
        /// missing card only logs an error. An accepted card is marked used and moved to its target
        /// point when its position is checked. A rejected card is sent with CardIdEnum.Unknown in
        /// its place, and the method returns before any counterattack.
        /// </summary>
        public static void DropCard(CardIdEnum cardId, byte posX, byte posY, byte dropId)
        {
            if(!IsActive || !IsTrainingBattleRunning)
                return;
            
            var cardData = GameCore.Instance.CardManager.GetCardDataById(cardId);

            // Reading this property re-resolves _currentCombatSettings for the current or next
            // step, and the counterattack below uses the result.
            if (UseCardsFromUserDeck)
            {
                SendMessageDrop(cardData.Id, cardData.Cost, _instance._battleManager.PlayerType, posX, posY, dropId);
            }
            else
            {
                var playerCard = GetCardForDrop(cardId);
                if (playerCard == null)
                {
                    Debug.LogError("TutorCombatTrainer: GetCardForDrop failed. Card drop skipped. CardId: " + cardId);
                }
                else if (playerCard.CanDropCardAtThisPosition(new Vector2(posX, posY)))
                {
                    _instance._playerCards[playerCard] = true;
                    SendMessageDrop(cardData.Id, cardData.Cost, _instance._battleManager.PlayerType, 
                        (byte)(playerCard.CheckDropPosition ? playerCard.TargetDropPoint.x : posX),
                        (byte)(playerCard.CheckDropPosition ? playerCard.TargetDropPoint.y : posY), 
                        dropId);
                }
                else
                {
                    SendMessageDrop(CardIdEnum.Unknown, cardData.Cost, _instance._battleManager.PlayerType, posX, posY, dropId);
                    return; // Не нужно проверять EnemyCounterattack, если игрок неправильно выставил карту
                }
            }

            // Enemy counterattack
            var attackCard = _instance._currentCombatSettings.EnemyCounterAttack.GetCardId();
            // The counterattack card goes to the enemy side with cost 1 and drop id 254. It also
            // follows drops for which no PlayerCard was found.
            if (attackCard != CardIdEnum.Unknown)
            {
                var dropPos = _instance._currentCombatSettings.EnemyCounterAttack.GetDropPosition();

                SendMessageDrop(attackCard, 1, _instance._battleManager.EnemyType, (byte)dropPos.x, (byte)dropPos.y, 254);
            }
        }
        
        /// <summary>
        /// Returns the card at the current index and advances only when increment is true, so a
        /// peek and a later take see the same card. Past the end it yields Unknown.
        /// </summary>
        public static CardIdEnum GetNextPlayerCardId(bool increment = false)
        {
            if (!IsActive || !IsTrainingBattleRunning)
                return CardIdEnum.Unknown;

            CardIdEnum currrCardId = _instance._currentCombatSettings.GetCardIdByIndex(_instance._nextCardIndex);

            if (increment)
                _instance._nextCardIndex++;

            return  currrCardId;
        }

        /// <summary>
        /// Counts the PlayerCards not yet dropped in the current battle.
        /// </summary>
        public static int CardsLeft()
        {
            if (!IsActive && !IsThisTrainingBattle)
                return 0;

            int cardsLeft = 0;
            foreach (var playerCard in _instance._playerCards)
            {
                if (!playerCard.Value)
                    cardsLeft++;
            }
            
            return cardsLeft;
        }

        /// <summary>
        /// Number of scripted enemy drops configured for the current step; waves and counterattacks
        /// are not counted.
        /// </summary>
        public static int EmenyCardsCountTotal()
        {
            if (!IsActive || !IsThisTrainingBattle)
                return 0;

            return Instance._currentCombatSettings.EnemyDropData.Length;
        }

        /// <summary>
        /// Picks the first unused entry with the requested id, so duplicate cards are used up one
        /// at a time. Returns null when all are used or the id is not allowed.
        /// </summary>
        private static PlayerCard GetCardForDrop(CardIdEnum cardId)
        {
            foreach (var playerCard in _instance._playerCards)
            {
                if (!playerCard.Value && playerCard.Key.CardId == cardId)
                {
                    return playerCard.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the drop event and feeds it to MessageManager locally, scheduled ten ticks after
        /// _currentTick: tick 120 gives 130. The ushort cast wraps past 65535.
        /// </summary>
        private static void SendMessageDrop(CardIdEnum cardId, ushort cardCost, LogicPlayerType playerType, byte posX, byte posY, byte dropId)
        {
            MessageManager.Instance.ProcessMessage(new MessageBattleDropCardEvent(new Header(0, OpcodeTypeEnum.BattleDropCard, 0), playerType,
                cardId, 1, (ushort)(_instance._currentTick + 10), posX, posY, dropId, cardCost));
        }
        
        /// <summary>
        /// The static running flag is reset because it outlives component instances. The
        /// sceneLoaded subscription ends a battle when the game leaves the battle scene.
        /// </summary>
        private void Start()
        {
            IsTrainingBattleRunning = false;
            _currentCombatSettings = null;
            _playerCards = new Dictionary<PlayerCard, bool>(30);
            SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;
        }

        /// <summary>
        /// Ends any running battle and unsubscribes, so the static sceneLoaded event keeps no
        /// reference to a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            StopBattle();
            SceneManager.sceneLoaded -= SceneManagerOnSceneLoaded;
        }

        /// <summary>
        /// Per-update entry point. It reads the battle tick and sends battle_tick_&lt;tick&gt; to
        /// the tutor on every call, then runs the four checks. Each check acts only when the tick
        /// has changed since the previous call. Drops and waves run before resource changes.
        /// </summary>
        public void Tick()
        {
            if(!IsTrainingBattleRunning)
                return;

            _currentTick = _battleManager.CurrentTick;
            
            Tutor.instance.SendTutorCustomMessage("battle_tick_" + _currentTick);
            CheckDropData();
            CheckWaves();
            CheckResourcesForAdd();
            CheckResourcesManagerStart();

            _lastTick = _battleManager.CurrentTick;
        }

        /// <summary>
        /// Builds the set of card ids the battle can use: every enemy drop and wave card, plus
        /// either the user's active deck or PlayerCards. The HashSet removes duplicates, and the
        /// result replaces the ActiveCards array in the settings' BattleManagerInitData.
        /// </summary>
        private void SetActiveCards(TrainingCombatSettings settings)
        {
            HashSet<CardIdEnum> activeCards = new HashSet<CardIdEnum>();

            for (int i = 0; i < settings.EnemyDropData.Length; i++)
                activeCards.Add(settings.EnemyDropData[i].CardId);
            
            for (int i = 0; i < settings.Waves.Length; i++)
                activeCards.Add(settings.Waves[i].CardId);
            
            if (settings._useCardsFromUserDeck)
            {
                Deck deck = GameCore.Instance.CardManager.CurrentDeck;
                for (int i = 0; i < deck.ActiveCards.Count; i++)
                {
                    activeCards.Add(deck.ActiveCards[i].Id);
                }
            }
            else
            {
                for (int i = 0; i < settings.PlayerCards.Length; i++)
                {
                    activeCards.Add(settings.PlayerCards[i].CardId);
                }
            }

            settings.BattleManagerInitData.ActiveCards = new CardIdEnum[activeCards.Count];
            activeCards.CopyTo(settings.BattleManagerInitData.ActiveCards);
        }
        
        /// <summary>
        /// Loading any scene other than Battle, or any load while the tutor is inactive, ends the
        /// training battle.
        /// </summary>
        private void SceneManagerOnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            if (scene.name != BattleSceneName || !Tutor.isTutorActive)
                StopBattle();
        }

        /// <summary>
        /// Resolves settings for the current step, binds the battle manager and its storage, and
        /// resets per-battle counters. SetPlayerCards must come after the lookup because it reads
        /// _currentCombatSettings.
        /// </summary>
        private void StartBattle(BattleManager battleManager)
        {
            GetCurrentTrainingCombatSettings(Tutor.activeStepNumber);

            _battleManager = battleManager;
            _objectStorage = _battleManager.ObjectStorage;
            _instance._lastTick = 0;
            _nextCardIndex = 0;

            SetPlayerCards();
        }

        /// <summary>
        /// Only the running flag and the battle references are cleared; _currentCombatSettings and
        /// _playerCards stay as they are.
        /// </summary>
        private void StopBattle()
        {
            IsTrainingBattleRunning = false;
            _battleManager = null;
            _objectStorage = null;
        }

        private void SetPlayerCards()
        {
            _playerCards.Clear();

            for (int i = 0; i < _currentCombatSettings.PlayerCards.Length; i++)
            {
                _playerCards.Add(_currentCombatSettings.PlayerCards[i], false);
            }
        }

        /// <summary>
        /// Takes the first settings whose step range contains the number, so earlier array entries
        /// win when ranges overlap. Sets _currentCombatSettings to null and returns false when
        /// nothing matches.
        /// </summary>
        private bool GetCurrentTrainingCombatSettings(int currentStepNumber)
        {
            _currentCombatSettings = null;
            for (int i = 0; i < _trainingCombatSettings.Length; i++)
            {
                if (_trainingCombatSettings[i].IsTrainingCombatActive(currentStepNumber))
                {
                    _currentCombatSettings = _trainingCombatSettings[i];
                    break;
                }
            }

            return  _currentCombatSettings != null;
        }

        /// <summary>
        /// Sends every enemy drop due at this tick for the enemy side with drop id 254. Each drop
        /// is followed by its custom tutor message when one is set.
        /// </summary>
        private void CheckDropData()
        {
            if(_lastTick == _currentTick)
                return;
            
            var dropData = _currentCombatSettings.GetCurrentDropDataByTick(_currentTick);
            CardData cardData = null;
            for (int i = 0; i < dropData.Count; i++)
            {
                cardData = GameCore.Instance.CardManager.GetCardDataById(dropData[i].CardId);

                SendMessageDrop(cardData.Id, cardData.Cost, GameCore.Instance.BattleManager.EnemyType,
                    (byte)dropData[i].DropPosition.x, (byte)dropData[i].DropPosition.y, 254);
                
                if(!string.IsNullOrEmpty(dropData[i].CustomMessage))
                    Tutor.instance.SendTutorCustomMessage(dropData[i].CustomMessage);
            }
        }
        
        /// <summary>
        /// Creates each due wave through ObjectStorage with its card, position, side and Count. If
        /// any wave spawned, it then sends battle_wave_dropped_tick_&lt;tick&gt; to the tutor once.
        /// </summary>
        private void CheckWaves()
        {
            if(_lastTick == _currentTick)
                return;
            
            var waves = _currentCombatSettings.GetCurrentWavesDataByTick(_currentTick);
            for (int i = 0; i < waves.Count; i++)
            {
                _objectStorage.CreateObjectsOnScene(waves[i].CardId, 1, new FixedPointVector2((FixedPoint)waves[i].DropPosition.x, (FixedPoint)waves[i].DropPosition.y), 
                    waves[i].PlayerType, waves[i].Count, false, false);
            }

            if (waves.Count > 0)
            {
                Tutor.instance.SendTutorCustomMessage("battle_wave_dropped_tick_" + _currentTick);
            }
        }
        
        /// <summary>
        /// A start tick of 0 is handled at battle start, and ticks after the start tick are
        /// ignored. Only the exact start tick turns BattleOiler income on, so a start tick of 30
        /// enables it at tick 30.
        /// </summary>
        private void CheckResourcesManagerStart()
        {
            if(_lastTick == _currentTick)
                return;

            if (_currentCombatSettings.ResourcesManagerData.ResourcesStartTick == 0 ||
                _currentTick > _currentCombatSettings.ResourcesManagerData.ResourcesStartTick)
                return;

            if (_currentCombatSettings.ResourcesManagerData.ResourcesStartTick == _currentTick)
            {
                BattleOiler.IncrementEnabled = true;
            }
        }

        /// <summary>
        /// Adds through BattleOiler any custom resource amounts scheduled for this tick.
        /// </summary>
        private void CheckResourcesForAdd()
        {
            if(_lastTick == _currentTick)
                return;

            var needToAdd = _currentCombatSettings.ResourcesManagerData.ResourcesNeedToAddAtThisTick(_currentTick);

            if (needToAdd > 0)
            {
                BattleOiler.AddOil(needToAdd);
            }
        }
    }
}
