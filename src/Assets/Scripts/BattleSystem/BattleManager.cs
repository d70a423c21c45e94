/*
 * Runs a fixed-step battle simulation on a Unity object. Awake builds the UI, islands, map,
 * storage and card subsystems, and Init loads prefabs and islands. CombatPrepare, called from a
 * network message or a training setup, then fixes sides, leagues, map, main buildings and wave
 * spawn points before CombatStart turns ticking on. Each Update runs as many 100 ms ticks as
 * wall-clock time allows; each tick advances drops, waves, spells, characters, damage, collisions,
 * map, cards and oil in a set order, then checks for a destroyed main building, the end of main
 * time and the spawn-line counts. A requested recalculation resets the battle to tick zero and
 * replays it to a target tick in a coroutine, blocking normal ticking until it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.BattleSystem.Emotions;
using Assets.Scripts.BattleSystem.Map;
using Assets.Scripts.BattleSystem.ObjectStorageFacilities.Groups;
using Assets.Scripts.BattleSystem.ObjectStorageFacilities.Islands;
using Assets.Scripts.BattleSystem.ObjectStorageFacilities.Storage;
using Assets.Scripts.Cards;
using Assets.Scripts.Islands;
using Assets.Scripts.Log;
using Assets.Scripts.Logic;
using Assets.Scripts.Logic.Data;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using Assets.Scripts.Tutor;
using Assets.Scripts.Tutor.Addons;
using Assets.Scripts.UI.Screens.Battle;
using Assets.Scripts.UI_new.ChildMenus.Cards.Miniland;
using Assets.Scripts.UI_new.InBattle;
using Assets.Scripts.UI_new.Labels;
using Assets.Scripts.UI_new.Popups.Message;
using Assets.Scripts.UI_new.RewardingSystem;
using Assets.Scripts.Zone;
using LorbeRen;
using Core.Analytics;
using JetBrains.Annotations;
using Mathfp;
using UnityEngine;

namespace Assets.Scripts.BattleSystem
{
    public class BattleManager : MonoBehaviour
    {
        /// <summary>
        /// Created from a prefab in Awake; the emotion and card managers are built from it, so it
        /// must exist before them.
        /// </summary>
        public BattleUi UiRoot;
        private IslandsController IslandsController;
        /// <summary>
        /// Pivots taken from the islands prefab; CreateIslands builds the enemy island on the upper
        /// one and the player's on the lower one.
        /// </summary>
        private GameObject _upperIslandPivot;
        private GameObject _lowerIslandPivot;
        public BattleMapHandler BattleMapHandler;
        public ObjectStorage ObjectStorage;
        private IIslandConstructor IslandConstructor;
        public BattleCardManager PlayerCardManager;
        public LogicSummoner LogicSummoner;
        private EmotionManager EmotionManager;

        /// <summary>
        /// True until the UI reports that main time is over; CheckBattleTime flips it once, and
        /// RecalculateBattle sets it back to true before replaying.
        /// </summary>
        public bool MainTime = true;

        /// <summary>
        /// Main building spot for the non-inverted side; CreateMainBuildings puts the other side at
        /// BottomBuildingPos, so the two buildings sit at (9,3) and (9,29) on the 18 by 32 map.
        /// </summary>
        private static readonly FixedPointVector2 TopBuildingPos = new FixedPointVector2((FixedPoint) 9, (FixedPoint) 3);

        private static readonly FixedPointVector2 BottomBuildingPos =
            new FixedPointVector2((FixedPoint) 9, (FixedPoint) 29);

        /// <summary>
        /// Wall-clock time in milliseconds that the simulation has caught up to; each tick adds
        /// TickPeriod, and CanDoTick compares it with real time to decide how many ticks a frame
        /// owes.
        /// </summary>
        private long CombatCurrentTime;

        /// <summary>
        /// Length of one tick in milliseconds; also the numerator in
        /// CalculateAdditionalSpawningLines.
        /// </summary>
        private const int TickPeriod = 100;

        /// <summary>
        /// Set when main time ends and cleared by CreateMainBuildings, so a reset for recalculation
        /// starts it at false again.
        /// </summary>
        public bool MainBuildingsMustBurn { get; private set; }

        /// <summary>
        /// True when the local player is Black; it is copied to AASettings.invertXY and
        /// BattleMapHandler, picks which end each main building gets, and sets the list order in
        /// InitWavesSpawnData.
        /// </summary>
        public bool InvertedLogicCoordinates { get; private set; }

        /// <summary>
        /// Extra lines for the local player, derived from the health the enemy main building has
        /// lost; it lowers the visible line count of EnemyRestrictedZone.
        /// </summary>
        public int AdditionalSpawningLines { get; private set; }

        /// <summary>
        /// Mirror of AdditionalSpawningLines for the opponent, derived from the player main
        /// building's lost health and applied to PlayerRestrictedZone.
        /// </summary>
        public int EnemyAdditionalSpawningLines { get; private set; }

        public LogicDamageManager DamageManager = new LogicDamageManager();

        /// <summary>
        /// Once set by HaltCombatOrRecalculation, CanDoTick refuses ticks and a running
        /// recalculation loop breaks out.
        /// </summary>
        private bool EmergencyHalt;

        private const string UiRootPath = "Prefabs/UI_new/BattleScene/UiRootWaves";

        public LogicPlayerType PlayerType { get; private set; }

        public LogicPlayerType EnemyType { get; private set; }

        /// <summary>
        /// Unknown after CombatPrepare; CheckEndOfGame sets it to a side, or to Nobody for a draw.
        /// </summary>
        public LogicPlayerType WinnerType { get; private set; }

        public LogicPlayerType LoserType { get; private set; }

        /// <summary>
        /// Assigned in InitBattleOiler only outside training battles; CreateWaves does nothing
        /// while PlayerScenarioData is null.
        /// </summary>
        public WavesScenarioData PlayerScenarioData;

        public WavesScenarioData EnemyScenarioData;


        public GameObjectBase PlayerMainBuilding { get; private set; }

        public GameObjectBase EnemyMainBuilding { get; private set; }

        /// <summary>
        /// Map size in cells used by BattleMapInit; the fixed wall and water cells there assume
        /// exactly 18 by 32.
        /// </summary>
        private static readonly short MapWidth = 18;

        private static readonly short MapHeight = 32;

        /// <summary>
        /// Four entries built by InitWavesSpawnData, two per main building, read by CreateWaves on
        /// every wave tick.
        /// </summary>
        private List<WaveSpawnData> _wavesSpawnData;

        /// <summary>
        /// Main building health percentages captured at battle end for the end menu; FinishCombat
        /// forces the loser's value to 0.
        /// </summary>
        private byte _playerFinalHp = 0;

        private byte _enemyFinalHp = 0;

        /// <summary>
        /// Handle of the running RecalculateBattle coroutine, kept so RestartRecalculation can stop
        /// it.
        /// </summary>
        private Coroutine _recalculationCoroutine;

        public GameObjectBase GetOpponentMainBuilding(LogicPlayerType type)
        {
            // Any type other than the local player's, including Nobody or Unknown, yields the
            // player's building; only PlayerType yields the enemy's.
            return type != PlayerType ? PlayerMainBuilding : EnemyMainBuilding;
        }

        public uint Seed { get; private set; }

        public ushort CurrentTick { get; private set; }

        public ushort UnitNumber => ObjectStorage.UnitNumber;

        public ZoneMap EnemyRestrictedZone { get; private set; }

        public ZoneMap PlayerRestrictedZone { get; private set; }

        public CollisionHandler CollisionHandler { get; private set; }

        public void ShowPlayerEmotion(byte id)
        {
            EmotionManager.ShowPlayerEmotion(id);
            // Besides the on-screen display, the id is registered with BattleDropManager under the
            // local player's type; ShowEnemyEmotion does the same under EnemyType.
            BattleDropManager.RegisterEmotion(id, PlayerType);
        }

        public void ShowEnemyEmotion(byte id)
        {
            EmotionManager.ShowEnemyEmotion(id);
            BattleDropManager.RegisterEmotion(id, EnemyType);
        }

        /// <summary>
        /// -1 means no recalculation is pending; any other value is the tick a replay must reach.
        /// While it is not -1, CanDoTick returns false, so normal ticking waits even before the
        /// coroutine starts.
        /// </summary>
        private int _finalRecalculationTick = -1;

        /// <summary>
        /// Set by CombatStart, CombatRestore and StopRecalculation; cleared when a recalculation
        /// begins and when the battle ends.
        /// </summary>
        public bool CombatActive { get; private set; }

        /// <summary>
        /// Once true, CanDoTick stops ticking and FinishCombat ignores further calls, so only the
        /// first result, local or from the server, is applied.
        /// </summary>
        public bool CombatFinishedAndResultsShown { get; private set; }


        /// <summary>
        /// stop battle sim while user is doing something
        /// for example: looking at smiley mess
        /// </summary>
        public void HaltCombatOrRecalculation()
        {
            EmergencyHalt = true;
            AASettings.globalPause = true;
        }

        /// <summary>
        /// True from the start of RecalculateBattle until StopRecalculation; it blocks CanDoTick
        /// and makes SetNeedRecalculation a no-op.
        /// </summary>
        public bool RecalculationInProgress { get; private set; }

        public Guid CombatId { get; private set; }

        public string EnemyName { get; private set; }

        public IslandIdEnum PlayerIslandId { get; private set; }

        public IslandIdEnum EnemyIslandId { get; private set; }

        public byte PlayerLeague { get; private set; }

        public byte EnemyLeague { get; private set; }

        /// <summary>
        /// Only read in this class: when true, CombatPrepare does not start the battle, CombatStart
        /// starts cards without transpositions, SetNeedRecalculation is refused after tick 0, and
        /// wins do not update the rate counter.
        /// </summary>
        public bool IsReplayingBattle { get; private set; }

        /// <summary>
        /// False until Init has loaded prefabs and built islands.
        /// </summary>
        public bool IsInitialized { get; private set; }

        private LabelController _labelController;

        private void Awake()
        {
            // Order matters below: UiRoot must exist before the emotion and card managers that
            // take it, and ObjectStorage before the death handler is attached and LogicSummoner
            // wraps it.
            IsInitialized = false;
            CombatActive = false;
            CombatFinishedAndResultsShown = false;
            CreateUiRoot();
            CreateIslandsController();
            BattleMapHandler = new BattleMapHandler();
            CollisionHandler = new CollisionHandler(this);
            ObjectStorage = new ObjectStorage();
            IslandConstructor = new IslandConstructor();
            // Removed again in OnDestroy; grants oil when an enemy character dies.
            ObjectStorage.OnGameObjectDied += AddOilRewardForDeadCharacter;
            LogicSummoner = new LogicSummoner(ObjectStorage);
            EmotionManager = new EmotionManager(UiRoot.GetEmotionsController());
            PlayerCardManager = new BattleCardManager(UiRoot);
        }

        private void OnDestroy()
        {
            // Undoes the subscriptions made in Init and Awake and clears the static drop manager,
            // so the next battle starts empty.
            MessageManager.Instance.MessageReceived -= OnMessageReceived;
            ObjectStorage.OnGameObjectDied -= AddOilRewardForDeadCharacter;
            BattleDropManager.Clear();
            EmotionManager.Dispose();
            EmotionManager = null;
            GameCore.Instance.Analytics.LogCloseInBattle(CombatId);
        }

        private void Update()
        {
            Benchmark.BattleManagerUpdate.Begin();

            // Catch-up loop: a late frame runs several ticks back to back. With CombatCurrentTime
            // at 1000 and the clock at 1350, ticks run while the gap is at least 100 (350, 250,
            // 150), leaving 50, so three ticks.
            while(CanDoTick())
            {
                Tick();
                // The result is ignored here; every ending path goes through RunWinActions, which
                // clears CombatActive, so the next CanDoTick ends the loop.
                CheckEndOfGame();
                CheckBattleTime();
                CheckSpawningLines();

                CombatCurrentTime += TickPeriod;
            }

            Benchmark.BattleManagerUpdate.End();

            // Runs after the loop, so a recalculation requested during this frame's ticks starts
            // at the end of the frame.
            BeginRecalculationIfNeeded();
        }

        public void Init(BattleManagerInitData data)
        {
            Benchmark.BattleSceneLoading.End();
            Benchmark.BattleManagerInit.Begin();

            // From here on, server messages reach OnMessageReceived; the matching unsubscribe is
            // in OnDestroy.
            MessageManager.Instance.MessageReceived += OnMessageReceived;

            CombatId = data.CombatId;

            EnemyName = data.EnemyName;
            UiRoot.SetEnemyName(EnemyName);

            EnemyIslandId = data.EnemyIslandId;
            // The player's island comes from the current deck, not from the init data; both ids
            // must be set before PreloadPrefabs, which looks up their main buildings and creeps.
            PlayerIslandId = GameCore.Instance.CardManager.CurrentDeck.Islandid;

            PreloadPrefabs(data.ActiveCards);
            CreateIslands(PlayerIslandId, EnemyIslandId);

            // Marks the scene ready for the tutor; the battle itself still waits for CombatPrepare
            // and CombatStart.
            IsInitialized = true;
            TutorStepActions.SetBattleIsReady(true);

            Benchmark.BattleManagerInit.End();
        }

        public void InitTrainingBattle(BattleManagerInitData data, BattleManagerPrepareData prepareData,
            bool resourcesManagerState)
        {
            // Training skips the network: Init and CombatPrepare run back to back, and
            // CombatPrepare starts the battle at once when a training battle is running.
            Init(data);
            CombatPrepare(prepareData);

            if(!resourcesManagerState)
            {
                // Set after CombatPrepare, which initialises the oiler, so automatic oil increase
                // stays off for this battle.
                BattleOiler.IncrementEnabled = false;
            }
        }

        public void Reset()
        {
            // Used by RecalculateBattle: damage, collisions and stored objects are cleared, and
            // the main buildings are recreated from the current leagues and island ids.
            DamageManager.Reset();
            CollisionHandler.Reset();
            ObjectStorage.Reset();
            CreateMainBuildings();
        }

        private void CreateUiRoot()
        {
            GameObject uiRoot =
                Instantiate(Resources.Load(UiRootPath)) as GameObject;
            UiRoot = uiRoot.GetComponent<BattleUi>();

            // Used to show the opponent disconnect and reconnect texts.
            _labelController = new LabelController(uiRoot);
        }

        private void CreateIslandsController()
        {
            GameObject islandsObject = Instantiate(Resources.Load("Prefabs/Islands/ISLANDS")) as GameObject;
            IslandsController = islandsObject.GetComponent<IslandsController>();
            _upperIslandPivot = IslandsController.UpperIslandPivot;
            _lowerIslandPivot = IslandsController.LowerIslandPivot;

            // Both zones come from the islands prefab; CheckSpawningLines sets their visible line
            // counts and CombatStart flashes them.
            EnemyRestrictedZone = IslandsController.EnemyRestrictedZone;
            PlayerRestrictedZone = IslandsController.PlayerRestrictedZone;

            AASettings.instance.UpperIslandPivot = _upperIslandPivot.transform;
            AASettings.instance.LowerIslandPivot = _lowerIslandPivot.transform;
            AASettings.instance.BothIslandsPivot = islandsObject.transform;
        }

        private void InitBattleOiler(BattleManagerPrepareData prepareData)
        {
            BattleOiler.OilerInitData data;
            // A training battle takes its oil parameters from the trainer and leaves the scenario
            // data fields unassigned here, so waves stay off while they are null.
            if(TutorCombatTrainer.IsTrainingBattleRunning)
            {
                ResourcesManagerData resourcesManagerData = TutorCombatTrainer.GetResourcesManagerData();
                data = new BattleOiler.OilerInitData(resourcesManagerData.ResourcesInitialValue,
                    resourcesManagerData.ResourcesIncreasePeriod, resourcesManagerData.ResourcesIncreaseValue,
                    resourcesManagerData.ResourcesMaxValue);
            }
            else
            {
                PlayerScenarioData = prepareData.PlayerScenarioData;
                EnemyScenarioData = prepareData.EnemyScenarioData;

                // Oil settings always come from the player's scenario, not the enemy's.
                data = new BattleOiler.OilerInitData(PlayerScenarioData.ResourcesInitialValue,
                    PlayerScenarioData.ResourcesIncreasePeriod, PlayerScenarioData.ResourcesIncreaseValue,
                    PlayerScenarioData.ResourcesMaxValue);
            }

            BattleOiler.Init(data);
        }

        private void CombatPrepare(BattleManagerPrepareData prepareData)
        {
            Benchmark.BattleManagerPrepare.Begin();

            // The combat log starts before the null check, so it also runs when preparing fails.
            CombatLog.Start();

            // With no data, nothing is set up and no ready message is sent.
            if(prepareData == null)
            {
                Debug.LogError("Combat preparing error. Preparing data is missing.");
                return;
            }

            UiRoot.Prepare();

            InitBattleOiler(prepareData);

            BattleDropManager.Init();

            // White uses logic coordinates as they are and Black inverts them.
            PlayerType = prepareData.Player;

            if(PlayerType == LogicPlayerType.White)
            {
                InvertedLogicCoordinates = false;
                EnemyType = LogicPlayerType.Black;
            }
            else
            {
                InvertedLogicCoordinates = true;
                EnemyType = LogicPlayerType.White;
            }

            WinnerType = LogicPlayerType.Unknown;
            LoserType = LogicPlayerType.Unknown;

            PlayerLeague = GameCore.Instance.UserStorage.League;

            EnemyLeague = prepareData.EnemyLeague;

            // In training both sides use the higher of the two leagues; player 3 and enemy 5 both
            // become 5, which sets both main building levels and wave unit levels.
            if(TutorCombatTrainer.IsTrainingBattleRunning || IslandController.wasTrainingBattleSelected)
            {
                byte leagueValue = (byte) Mathf.Max(PlayerLeague, EnemyLeague);
                EnemyLeague = leagueValue;
                PlayerLeague = leagueValue;
            }



            Debug.Log("Player type: " + PlayerType + "\nPlayer league: " + PlayerLeague + "\nEnemy league: " +
                      EnemyLeague);
            // The UI shows the league from the message, before any training adjustment.
            UiRoot.SetEnemyLeague(prepareData.EnemyLeague);

            AASettings.invertXY = InvertedLogicCoordinates;

            // Order matters: the map needs InvertedLogicCoordinates, the main buildings need sides
            // and leagues, and wave spawn data needs the building positions and the scenario data
            // set by InitBattleOiler.
            BattleMapInit();
            AASettings.recalculationMode = false;

            Seed = prepareData.DeckShuffleSeed;
            CreateMainBuildings();
            InitWavesSpawnData();
            PlayerCardManager.InitDeck();

            //run battle
            if(!IsReplayingBattle)
            {
                //skip waiting for network
                if(TutorCombatTrainer.IsTrainingBattleRunning)
                {
                    // Training starts ticking at once; online play sends CombatReady and waits for
                    // a CombatStart message.
                    CombatStart();
                }
                else
                {
                    MessageManager.Instance.SendMessage(MessageTypeEnum.CombatReady);
                }
            }

            Benchmark.BattleManagerPrepare.End();
        }

        private void CreateIslands(IslandIdEnum playerIslandId, IslandIdEnum enemyIslandId)
        {
            // The enemy island always goes on the upper pivot and the player's on the lower one,
            // whatever the colour; only logic coordinates are inverted.
            IslandConstructor.CreateIsland(enemyIslandId, _upperIslandPivot, false);
            IslandConstructor.CreateIsland(playerIslandId, _lowerIslandPivot, true);
        }

        private bool CanDoTick()
        {
            if(!CombatActive)
            {
                return false;
            }

            if(CombatFinishedAndResultsShown)
            {
                return false;
            }

            if(EmergencyHalt)
            {
                return false;
            }

            long currentTime = GetCurrentTimeInMilliseconds();
            long delta = currentTime - CombatCurrentTime;
            int timeToNextTick = TickPeriod;

            // While the tutor pauses, the baseline follows real time, so paused time is never
            // caught up afterwards.
            if(Tutor.Tutor.isGamePaused)
            {
                CombatCurrentTime = currentTime;
                delta = 0;
            }

            // A pending or running recalculation blocks normal ticks; the recalculation coroutine
            // calls Tick itself.
            if(delta >= timeToNextTick && !RecalculationInProgress && _finalRecalculationTick == -1)
            {
                return true;
            }

            return false;
        }

        private void Tick()
        {
            // Messages are polled at the start of each tick, including ticks replayed during
            // recalculation.
            MessageManager.Instance.Listen();

            if(TutorCombatTrainer.IsTrainingBattleRunning)
            {
                TutorCombatTrainer.Instance.Tick();
            }

            // Card drops are handled before waves and logic for the tick.
            BattleDropManager.DropCardsOnScene();

            CreateWaves();

            Benchmark.GameLogic.Begin();
            // Fixed order: spells run first and have their dead removed, then characters, burning
            // and damage, then dead characters are removed before pushing and collisions. Changing
            // it changes simulation results.
            ObjectStorage.Tick(LogicTaskType.ProcessSpells);
            ObjectStorage.MoveDeadObjectsToPool(LogicTaskType.ProcessSpells);

            ObjectStorage.Tick(LogicTaskType.ProcessCharacters);
            ObjectStorage.Tick(LogicTaskType.BurnCharacters);
            DamageManager.Tick();

            ObjectStorage.MoveDeadObjectsToPool(LogicTaskType.ProcessCharacters);
            ObjectStorage.Tick(LogicTaskType.PushCharacters);

            CollisionHandler.Tick();

            BattleMapHandler.Tick();
            Benchmark.GameLogic.End();

            PlayerCardManager.Tick();

            BattleOiler.Tick();

            // The counter is advanced last, so waves and drops in this tick saw the old value;
            // after the first tick it reads 1.
            CurrentTick++;
            UiRoot.SetCurrentTick(CurrentTick);
        }

        private bool CheckEndOfGame()
        {
            // During a replay past an already shown result, the loop is told to stop without
            // running win actions again.
            if(RecalculationInProgress && CombatFinishedAndResultsShown)
            {
                return true;
            }

            bool isEnd = false;

            // Both buildings down is a draw; it is checked first so it is not reported as a single
            // loss.
            if(!EnemyMainBuilding.GetLogicCharacter().IsAlive() && !PlayerMainBuilding.GetLogicCharacter().IsAlive())
            {
                WinnerType = LogicPlayerType.Nobody;
                LoserType = LogicPlayerType.Nobody;
                RunWinActions(PlayerType);
                isEnd = true;
            }
            else if(!EnemyMainBuilding.GetLogicCharacter().IsAlive())
            {
                WinnerType = PlayerType;
                LoserType = EnemyType;
                RunWinActions(EnemyType);
                isEnd = true;
            }
            else if(!PlayerMainBuilding.GetLogicCharacter().IsAlive())
            {
                WinnerType = EnemyType;
                LoserType = PlayerType;
                RunWinActions(PlayerType);
                isEnd = true;
            }

            return isEnd;
        }

        public void RunWinActions(LogicPlayerType defeatedPlayer)
        {
            //for valid state when mini battles using
            Tick();

            // Clearing CombatActive ends the Update loop; in a replay the loop stops on
            // CheckEndOfGame's true result.
            CombatActive = false;
            PlayerCardManager.DisableCardControllers();

            // Percentages are truncated to bytes; in the online path FinishCombat overwrites them
            // and sets the loser's to 0.
            _playerFinalHp = (byte) PlayerMainBuilding.GetLogicCharacter().GetHealthPercent();
            _enemyFinalHp = (byte) EnemyMainBuilding.GetLogicCharacter().GetHealthPercent();
            if(TutorCombatTrainer.IsTrainingBattleRunning)
            {
                // Training results come from the trainer rather than RewardHelper, and no end
                // message is sent.
                PopupWinData data = TutorCombatTrainer.GetPopupWinData();

                GameCore.Instance.UserStorage.UpdateRank(data.Rank);
                GameCore.Instance.UserStorage.UpdateCoins(data.CoinsDelta);
                GameCore.Instance.UserStorage.AddOil(data.Oil);

                CombatFinishedAndResultsShown = true;
                UiRoot.ShowBattleEndMenu(data.CombatResult, data.Rank, data.CoinsDelta, data.Oil, _playerFinalHp,
                    _enemyFinalHp);
            }
            else
            {
                byte winningPlayerFinalHp = 0;
                if(WinnerType == PlayerType)
                {
                    winningPlayerFinalHp = _playerFinalHp;
                    GameCore.Instance.Analytics.LogCombatEnded(CombatId, Winner.Player, winningPlayerFinalHp);
                }
                else if(WinnerType == EnemyType)
                {
                    winningPlayerFinalHp = _enemyFinalHp;
                    GameCore.Instance.Analytics.LogCombatEnded(CombatId, Winner.Enemy, winningPlayerFinalHp);
                }
                else
                {
                    GameCore.Instance.Analytics.LogCombatEnded(CombatId, Winner.Nobody);
                }

                // The flag is true only when the defeated side is not the local player: enemy
                // building down gives true, while player down or a draw gives false. The HP is the
                // winner's percentage, or 0 for a draw.
                MessageManager.Instance.SendMessage(MessageTypeEnum.EndCombat,
                    new SendingMessageData(defeatedPlayer != PlayerType, winningPlayerFinalHp));


                // The reward is computed locally from both final HP values and leagues, then
                // FinishCombat shows and stores it; a later CombatFinished from the server is
                // ignored because results are already shown.
                Eppy.Tuple<byte, ushort, sbyte> reward = RewardHelper.GetBattleReward_oil_coins_rank(PlayerType, WinnerType,
                    _playerFinalHp, _enemyFinalHp, PlayerLeague, EnemyLeague,
                    IslandController.wasTrainingBattleSelected);

                FinishCombat(new MessageBattleCombatEnded(null, WinnerType, reward.Item2, reward.Item1, reward.Item3));
            }

            CombatLog.Stop();
        }

        private void CheckBattleTime()
        {
            // One-shot: once main time has ended, later ticks skip the check until a recalculation
            // resets MainTime.
            if(MainTime)
            {
                if(!UiRoot.IsMainTime())
                {
                    MainTime = false;
                    PlayerCardManager.RunAdditionalTimeActions();
                    MainBuildingsMustBurn = true;
                }
            }
        }

        private void CheckSpawningLines()
        {
            // Each side's extra lines depend on the other side's main building, so damage to the
            // enemy building gives the player more lines.
            AdditionalSpawningLines =
                CalculateAdditionalSpawningLines(EnemyMainBuilding.GetLogicCharacter().GetMaxHealth(),
                    EnemyMainBuilding.GetLogicCharacter().GetHealth());
            EnemyAdditionalSpawningLines =
                CalculateAdditionalSpawningLines(PlayerMainBuilding.GetLogicCharacter().GetMaxHealth(),
                    PlayerMainBuilding.GetLogicCharacter().GetHealth());

            // The visible count is 7 minus the extra lines: 0 extra lines show 7, and 6 extra show
            // 1.
            PlayerRestrictedZone.SetVisibleLineCount(8 -
                                                     EnemyAdditionalSpawningLines - 1);
            EnemyRestrictedZone.SetVisibleLineCount(8 - AdditionalSpawningLines -
                                                    1);
        }

        private void RefreshVisualDissolveValue()
        {
            // Same work as CheckSpawningLines; StopRecalculation calls both in a row.
            CheckSpawningLines();
        }

        private int CalculateAdditionalSpawningLines(FixedPoint MaxHp, FixedPoint CurrentHp)
        {
            int additionLinesCount = 0;

            // Full health gives a difference of 0 and skips the division, so there are no extra
            // lines.
            FixedPoint difference = MaxHp - CurrentHp;
            if(difference != 0)
            {
                // The two divisions reduce to TickPeriod * lost / max, the lost share in percent.
                // For max 1000 and current 600: difference 400, repeatCount 2.5, averageTick 40,
                // which passes > 37 and gives 5 lines.
                FixedPoint repeatCount = MaxHp / difference;
                FixedPoint averageTick = (FixedPoint) TickPeriod / repeatCount;

                // Thresholds are strict: exactly 50 percent lost gives 5, not 6, and 12 percent or
                // less gives 0.
                if(averageTick > 50)
                {
                    additionLinesCount = 6;
                }
                else if(averageTick > 37)
                {
                    additionLinesCount = 5;
                }
                else if(averageTick > 25)
                {
                    additionLinesCount = 4;
                }
                else if(averageTick > 12)
                {
                    additionLinesCount = 3;
                }
            }

            return additionLinesCount;
        }

        public void SpawnGameObjectsOnScene(MessageBattleDropCardEvent spawningData, List<GameObjectBase> objects)
        {
            // Cell coordinates from the drop message become the logic position directly.
            FixedPointVector2 spawningPosition =
                new FixedPointVector2((FixedPoint) spawningData.CellX, (FixedPoint) spawningData.CellY);

            // Local drops may arrive with objects already created; enemy drops are always created
            // here.
            if(spawningData.PlayerType == PlayerType)
            {
                if(objects != null && objects.Count > 0)
                {
                    // Pre-built objects are first spread over free positions around the drop cell,
                    // then placed at the card's level.
                    GroupsCreator.SetAvailablePositions(spawningPosition, spawningData.PlayerType, objects, false);

                    for(int i = 0; i < objects.Count; i++)
                    {
                        ObjectStorage.PlaceObjectOnScene(objects[i], spawningData.PlayerType, spawningData.CardLevel);
                    }
                }
                else
                {
                    objects = ObjectStorage.CreateObjectsOnScene(spawningData.CardId, spawningData.CardLevel,
                        spawningPosition, spawningData.PlayerType, 0);
                }

                // A deploy timer is shown only for local non-spell units with a positive deploy
                // interval, at the group's average logic position. Two units at (4,20) and (6,20)
                // show it at (5,20), and an interval of 15 shows 1.5.
                if(objects.Count > 0 && objects[0].LogicalObject.GetDeployInterval() > 0 &&
                   !objects[0].LogicalObject.IsSpell())
                {
                    Vector2 position = Vector2.zero;
                    for(int i = 0; i < objects.Count; i++)
                    {
                        position += (Vector2) objects[i].LogicalObject.GetPosition();
                    }

                    position /= objects.Count;
                    AATools.ShowDeploymentTimer(objects[0].Animator, position,
                        objects[0].LogicalObject.GetDeployInterval() / 10.0f);
                }
            }
            else
            {
                objects = ObjectStorage.CreateObjectsOnScene(spawningData.CardId, spawningData.CardLevel,
                    spawningPosition, spawningData.PlayerType, 0);
                // The card manager counts enemy drops; RecalculateBattle resets that counter
                // before a replay.
                PlayerCardManager.EnemyCardIsDropped();
            }
        }

        private static long GetCurrentTimeInMilliseconds()
        {
            // Real time since startup, so the tick clock ignores Time.timeScale.
            return (long) (Time.realtimeSinceStartup * 1000.0f);
        }

        private void AddOilRewardForDeadCharacter([NotNull] GameObjectBase obj)
        {
            // обработка убийства только вражеских сущностей
            if(obj.LogicalObject.IsCharacter() && obj.LogicalObject.GetPlayerType() == EnemyType)
            {
                // A zero or negative reward adds nothing.
                if(obj.GetLogicCharacter().GetReward() > 0)
                {
                    BattleOiler.AddOil(obj.GetLogicCharacter().GetReward());
                }
            }
        }

        private void PreloadPrefabs(CardIdEnum[] cards)
        {
            CardData carData;
            LogicGameObjectData goData;
            // A set, so a card reached through several decks, summons or islands is preloaded
            // once.
            HashSet<CardIdEnum> cardIds = new HashSet<CardIdEnum>(cards);

            foreach(CardIdEnum cardId in cards)
            {
                carData = GameCore.Instance.CardManager.GetCardDataById(cardId);
                // An unknown deck card is logged and skipped, and the rest of the list still
                // loads.
                if(carData == null)
                {
                    Debug.LogError("PreloadPrefabs: card data not found for CardId=" + cardId);
                    continue;
                }

                goData = GameCore.Instance.DataStorage.GetGameObjectDataByCardId<LogicGameObjectData>(carData.Id);

                // spawn during lifetime (optional)
                if(goData.SummonCardId != 0)
                {
                    // A nonzero SummonCardId names a card the object spawns later, so its prefab
                    // is loaded too; summons are followed one level deep only.
                    cardIds.Add(goData.SummonCardId);
                }
            }

            IslandGraphicDataStorage.IslandGraphicData playerIslandData =
                IslandGraphicDataStorage.GetDataByIslandId(PlayerIslandId);
            IslandGraphicDataStorage.IslandGraphicData enemyIslandData =
                IslandGraphicDataStorage.GetDataByIslandId(EnemyIslandId);

            // Main buildings and creep units come from island data rather than from the deck.
            cardIds.Add(playerIslandData.MainBuildingCardId);
            cardIds.Add(enemyIslandData.MainBuildingCardId);

            cardIds.Add(playerIslandData.CreepUnitId);
            cardIds.Add(enemyIslandData.CreepUnitId);

            carData = GameCore.Instance.CardManager.GetCardDataById(playerIslandData.MainBuildingCardId);
            goData = GameCore.Instance.DataStorage.GetGameObjectDataByCardId<LogicGameObjectData>(carData.Id);
            if(goData.SummonCardId != 0)
            {
                cardIds.Add(goData.SummonCardId);
            }

            carData = GameCore.Instance.CardManager.GetCardDataById(enemyIslandData.MainBuildingCardId);
            goData = GameCore.Instance.DataStorage.GetGameObjectDataByCardId<LogicGameObjectData>(carData.Id);
            if(goData.SummonCardId != 0)
            {
                cardIds.Add(goData.SummonCardId);
            }

            ObjectStorage.PreloadPrefabs(cardIds);
        }

        private void CreateMainBuildings()
        {
            MainBuildingsMustBurn = false;

            // League is mapped to a building level; the same mapping sets wave unit levels in
            // CreateWaves.
            byte myLeague = GameCore.Instance.DataStorage.GetMainBuildingLevel(PlayerLeague);
            byte enemyLeague = GameCore.Instance.DataStorage.GetMainBuildingLevel(EnemyLeague);

            IslandGraphicDataStorage.IslandGraphicData playerIsland =
                IslandGraphicDataStorage.GetDataByIslandId(PlayerIslandId);
            IslandGraphicDataStorage.IslandGraphicData enemyIsland =
                IslandGraphicDataStorage.GetDataByIslandId(EnemyIslandId);

            // Inverted (Black) puts the enemy on TopBuildingPos and the player on
            // BottomBuildingPos; White is the reverse. The first entry of the created list is
            // taken as the building.
            if(InvertedLogicCoordinates)
            {
                EnemyMainBuilding = ObjectStorage.CreateObjectsOnScene(enemyIsland.MainBuildingCardId, enemyLeague,
                    TopBuildingPos, EnemyType, 0)[0];
                PlayerMainBuilding = ObjectStorage.CreateObjectsOnScene(playerIsland.MainBuildingCardId, myLeague,
                    BottomBuildingPos, PlayerType, 0)[0];
            }
            else
            {
                PlayerMainBuilding = ObjectStorage.CreateObjectsOnScene(playerIsland.MainBuildingCardId, myLeague,
                    TopBuildingPos, PlayerType, 0)[0];
                EnemyMainBuilding = ObjectStorage.CreateObjectsOnScene(enemyIsland.MainBuildingCardId, enemyLeague,
                    BottomBuildingPos, EnemyType, 0)[0];
            }

            PlayerMainBuilding.GetLogicCharacter().SetMainBuilding();
            EnemyMainBuilding.GetLogicCharacter().SetMainBuilding();
        }

        private void InitWavesSpawnData()
        {
            LogicCharacter playerBuilding;
            LogicCharacter enemyBuilding;
            WavesScenarioData playerData;
            WavesScenarioData enemyData;

            // Both branches pair each building with its own side's scenario data; only which
            // side's pair is added to the list first differs.
            if(InvertedLogicCoordinates)
            {
                playerBuilding = PlayerMainBuilding.GetLogicCharacter();
                enemyBuilding = EnemyMainBuilding.GetLogicCharacter();
                playerData = PlayerScenarioData;
                enemyData = EnemyScenarioData;
            }
            else
            {
                playerBuilding = EnemyMainBuilding.GetLogicCharacter();
                enemyBuilding = PlayerMainBuilding.GetLogicCharacter();
                playerData = EnemyScenarioData;
                enemyData = PlayerScenarioData;
            }

            _wavesSpawnData = new List<WaveSpawnData>();

            FixedPointVector2 spawnPosition;

            // Two spawn points per building, 5 cells to each side: a building at (9,29) yields
            // (4,29) and (14,29).
            spawnPosition = new FixedPointVector2(playerBuilding.GetPosition().X - 5, playerBuilding.GetPosition().Y);
            _wavesSpawnData.Add(new WaveSpawnData(spawnPosition, playerBuilding.GetPlayerType(), playerData));

            spawnPosition = new FixedPointVector2(playerBuilding.GetPosition().X + 5, playerBuilding.GetPosition().Y);
            _wavesSpawnData.Add(new WaveSpawnData(spawnPosition, playerBuilding.GetPlayerType(), playerData));

            spawnPosition = new FixedPointVector2(enemyBuilding.GetPosition().X - 5, enemyBuilding.GetPosition().Y);
            _wavesSpawnData.Add(new WaveSpawnData(spawnPosition, enemyBuilding.GetPlayerType(), enemyData));

            spawnPosition = new FixedPointVector2(enemyBuilding.GetPosition().X + 5, enemyBuilding.GetPosition().Y);
            _wavesSpawnData.Add(new WaveSpawnData(spawnPosition, enemyBuilding.GetPlayerType(), enemyData));
        }

        private void CreateWaves()
        {
            if(PlayerScenarioData == null)
            {
                return;
            }

            // All four entries follow the player scenario's start and period. With TickStart 50
            // and TickPeriod 100, waves spawn at ticks 50, 150 and 250; earlier ticks give a
            // negative delta and are skipped.
            int delta = CurrentTick - PlayerScenarioData.TickStart;

            if(delta < 0 || delta % PlayerScenarioData.TickPeriod != 0)
            {
                return;
            }

            for(int i = 0; i < _wavesSpawnData.Count; i++)
            {
                for(int j = 0; j < _wavesSpawnData[i].ScenarioData.WaveUnitsData.Count; j++)
                {
                    // Count is the number of units for that card entry. The first goes half a cell
                    // right of the spawn point and every later one half a cell left, so from the
                    // second on they share one position.
                    for(int k = 0; k < _wavesSpawnData[i].ScenarioData.WaveUnitsData[j].Count; k++)
                    {
                        FixedPointVector2 spawnCoordinates = _wavesSpawnData[i].SpawnCoordinates;

                        spawnCoordinates.X += k != 0 ? -FixedPoint.Float05 : FixedPoint.Float05;

                        // Unit level follows the owning side's league through
                        // GetMainBuildingLevel.
                        byte enemyLeague = _wavesSpawnData[i].PlayerType != PlayerType ? EnemyLeague : PlayerLeague;

                        ObjectStorage.CreateObjectsOnScene(_wavesSpawnData[i].ScenarioData.WaveUnitsData[j].CardId,
                            GameCore.Instance.DataStorage.GetMainBuildingLevel(enemyLeague),
                            spawnCoordinates,
                            _wavesSpawnData[i].PlayerType,
                            1,
                            false,
                            true);
                    }
                }
            }
        }

        private void BattleMapInit()
        {
            // Indexed [x, y]: 18 columns by 32 rows, all ground before walls and water are set.
            MapCellType[,] mapCells = new MapCellType[MapWidth, MapHeight];

            // Ground
            for(short x = 0; x < MapWidth; x++)
            {
                for(short y = 0; y < MapHeight; y++)
                {
                    mapCells[x, y] = MapCellType.Ground;
                }
            }

            // Walls
            mapCells[0, 0] = MapCellType.Wall;
            // Rows 0 and 31 are walled at x 0 to 5 and 12 to 17, leaving x 6 to 11 open at each
            // end.
            mapCells[1, 0] = MapCellType.Wall;
            mapCells[2, 0] = MapCellType.Wall;
            mapCells[3, 0] = MapCellType.Wall;
            mapCells[4, 0] = MapCellType.Wall;
            mapCells[5, 0] = MapCellType.Wall;

            mapCells[12, 0] = MapCellType.Wall;
            mapCells[13, 0] = MapCellType.Wall;
            mapCells[14, 0] = MapCellType.Wall;
            mapCells[15, 0] = MapCellType.Wall;
            mapCells[16, 0] = MapCellType.Wall;
            mapCells[17, 0] = MapCellType.Wall;

            mapCells[0, 31] = MapCellType.Wall;
            mapCells[1, 31] = MapCellType.Wall;
            mapCells[2, 31] = MapCellType.Wall;
            mapCells[3, 31] = MapCellType.Wall;
            mapCells[4, 31] = MapCellType.Wall;
            mapCells[5, 31] = MapCellType.Wall;

            mapCells[12, 31] = MapCellType.Wall;
            mapCells[13, 31] = MapCellType.Wall;
            mapCells[14, 31] = MapCellType.Wall;
            mapCells[15, 31] = MapCellType.Wall;
            mapCells[16, 31] = MapCellType.Wall;
            mapCells[17, 31] = MapCellType.Wall;

            //Water
            mapCells[0, 15] = MapCellType.Water;
            // Rows 15 and 16 are water except at x 3 to 4 and 13 to 14, which leaves two
            // crossings, each two cells wide, across the middle of the map.
            mapCells[0, 16] = MapCellType.Water;

            mapCells[1, 15] = MapCellType.Water;
            mapCells[1, 16] = MapCellType.Water;

            mapCells[2, 15] = MapCellType.Water;
            mapCells[2, 16] = MapCellType.Water;

            mapCells[5, 15] = MapCellType.Water;
            mapCells[5, 16] = MapCellType.Water;

            mapCells[6, 15] = MapCellType.Water;
            mapCells[6, 16] = MapCellType.Water;

            mapCells[7, 15] = MapCellType.Water;
            mapCells[7, 16] = MapCellType.Water;

            mapCells[8, 15] = MapCellType.Water;
            mapCells[8, 16] = MapCellType.Water;

            mapCells[9, 15] = MapCellType.Water;
            mapCells[9, 16] = MapCellType.Water;

            mapCells[10, 15] = MapCellType.Water;
            mapCells[10, 16] = MapCellType.Water;

            mapCells[11, 15] = MapCellType.Water;
            mapCells[11, 16] = MapCellType.Water;

            mapCells[12, 15] = MapCellType.Water;
            mapCells[12, 16] = MapCellType.Water;

            mapCells[15, 15] = MapCellType.Water;
            mapCells[15, 16] = MapCellType.Water;

            mapCells[16, 15] = MapCellType.Water;
            mapCells[16, 16] = MapCellType.Water;

            mapCells[17, 15] = MapCellType.Water;
            mapCells[17, 16] = MapCellType.Water;

            // The inversion flag goes to the map handler too, so it must be set before this call.
            BattleMapHandler.Init(MapWidth, MapHeight, mapCells, InvertedLogicCoordinates);
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            switch(e.MessageType)
            {
                // Analytics logs the show even when the message has the wrong type and preparing
                // is skipped.
                case ReceivedMessageTypeEnum.CombatPrepare:
                    {
                        MessageBattleCombatPrepare message = e.Message as MessageBattleCombatPrepare;
                        if(message != null)
                        {
                            CombatPrepare(message);
                        }

                        GameCore.Instance.Analytics.LogShowInBattle(CombatId);
                        break;
                    }
                case ReceivedMessageTypeEnum.CombatStart:
                    {
                        MessageBattleCombatStart message = e.Message as MessageBattleCombatStart;
                        UiRoot.BattleStart();
                        // If the cast fails, the message is null and CombatStart starts the cards
                        // only in replay mode.
                        CombatStart(message);

                        GameCore.Instance.Analytics.LogStartCombat(CombatId,
                            GameCore.Instance.CardManager.CurrentDeck.Islandid,
                            GameCore.Instance.CardManager.CurrentDeck.GetCardsId());
                        break;
                    }
                case ReceivedMessageTypeEnum.CombatFinished:
                    {
                        MessageBattleCombatEnded message = e.Message as MessageBattleCombatEnded;
                        if(message != null)
                        {
                            FinishCombat(message);
                        }

                        break;
                    }
                case ReceivedMessageTypeEnum.CombatNotFound:
                    {
                        // The popup's button returns to the menu scene and logs the close.
                        GameCore.Instance.PopupManager.CreatePopup<PopupMessage>(new PopupMessageInitArgs(
                            MessageConsts.BattleNotFound,
                            MessageConsts.Button_Cancel,
                            () =>
                            {
                                GameCore.Instance.RunMenuScene();
                                GameCore.Instance.Analytics.LogCloseCombatResult(CombatId);
                            },
                            true,
                            true,
                            true),
                            false);
                        break;
                    }
                case ReceivedMessageTypeEnum.ShowEnemyEmotion:
                    {
                        MessageBattleShowSmile message = e.Message as MessageBattleShowSmile;
                        if(message != null)
                        {
                            ShowEnemyEmotion(message.SmileId);
                        }

                        break;
                    }
                case ReceivedMessageTypeEnum.BothPlayersReadyForFight:
                    {
                        UiRoot.StartSwapCards();
                        break;
                    }
                case ReceivedMessageTypeEnum.OpponentDisconnected:
                    {
                        _labelController.Show(MessageConsts.OpponentDisconnected);
                        break;
                    }
                case ReceivedMessageTypeEnum.OpponentReconnected:
                    {
                        _labelController.Show(MessageConsts.OpponentReconnected);
                        break;
                    }
                case ReceivedMessageTypeEnum.CombatRestore:
                    {
                        MessageBattleCombatRestore message = (MessageBattleCombatRestore) e.Message;
                        if(message != null)
                        {
                            CombatRestore(message);
                        }

                        break;
                    }
            }
        }

        private void CombatPrepare(MessageBattleCombatPrepare message)
        {
            // After preparing, pinging is turned on at the message manager.
            CombatPrepare(message.PrepareData);
            MessageManager.Instance.SetCanPing(true);
        }

        private void CombatStart(MessageBattleCombatStart message = null)
        {
            if(message != null)
            {
                // An online start passes the server's transpositions to the card manager; a
                // training start with no message and no replay leaves the cards as InitDeck set
                // them.
                PlayerCardManager.CombatStart(message.Transpositions);
            }
            else if(IsReplayingBattle)
            {
                PlayerCardManager.CombatStart();
            }

            // Setting the baseline one period in the past makes the first Update tick at once.
            CombatCurrentTime = GetCurrentTimeInMilliseconds() - TickPeriod;
            CombatActive = true;

            EnemyRestrictedZone.Flash();
            PlayerRestrictedZone.Flash();
        }

		private void CombatRestore([NotNull] MessageBattleCombatRestore message)
		{
            Debug.LogFormat("Restoring combat (tick: {0})", message.RestoreData.Tick);

            // disable window of 'server not answering'
            UiRoot.CloseWaitPopup();


            // init cards
            PlayerCardManager.CombatStart(message.RestoreData.Transpositions, true);

            // 'reduction' in GetCurrentTimeInMilliseconds stop battle for some time
            CombatCurrentTime = GetCurrentTimeInMilliseconds() + TickPeriod;

            // start battle
            CombatActive = true;

            // The restored tick is set before the drops are registered and before
            // SetNeedRecalculation, which takes it as the replay target.
            CurrentTick = message.RestoreData.Tick;
            foreach(var drop in message.RestoreData.Drops)
            {
                // Each restored drop is rebuilt as a drop event, with its cost read from local
                // card data, and handed to BattleDropManager before the replay starts.
                var m = new MessageBattleDropCardEvent(null, drop.PlayerType, drop.CardId, (byte) drop.CardLevel,
                    drop.Tick, drop.X, drop.Y,
                    0, GameCore.Instance.CardManager.GetCardDataById(drop.CardId).Cost);

                BattleDropManager.RegisterDropCardEvent(m, true);
            }

            // recalc battle before restore tick
            SetNeedRecalculation();
		}

        private void FinishCombat(MessageBattleCombatEnded message)
        {
            // Results are applied once; e.g. after RunWinActions has called this, the server's
            // CombatFinished is ignored.
            if(CombatFinishedAndResultsShown)
            {
                return;
            }

            CombatActive = false;
            CombatFinishedAndResultsShown = true;

            sbyte rank = message.Rank;
            ushort coins = message.Coins;
            byte oil = message.Oil;
            CombatResultTypeEnum combatResult = CombatResultTypeEnum.Draw;

            // Nobody means a draw: the result stays Draw and both HP values are 0.
            if(message.WinnerAccessory != LogicPlayerType.Nobody)
            {
                if(message.WinnerAccessory == PlayerType)
                {
                    combatResult = CombatResultTypeEnum.Win;
                    _playerFinalHp =
                        (byte) PlayerMainBuilding.GetLogicCharacter().GetHealthPercent();
                    _enemyFinalHp = 0;
                    if(!IsReplayingBattle && !Tutor.Tutor.isTutorActive)
                        GameCore.Instance.UserStorage.UpdateBattlesWinBeforeRateUs();
                }
                else
                {
                    combatResult = CombatResultTypeEnum.Lose;
                    _playerFinalHp = 0;
                    _enemyFinalHp =
                        (byte) EnemyMainBuilding.GetLogicCharacter().GetHealthPercent();
                }
            }
            else
            {
                _playerFinalHp = 0;
                _enemyFinalHp = 0;
            }

            // A rank change of -1 becomes 0 when the stored rank is 1.
            if(GameCore.Instance.UserStorage.Rank == 1 && rank == -1)
            {
                rank = 0;
            }

            GameCore.Instance.UserStorage.UpdateRank(rank);
            GameCore.Instance.UserStorage.UpdateCoins(coins);
            GameCore.Instance.UserStorage.AddOil(oil);

            UiRoot.ShowBattleEndMenu(combatResult, rank, coins, oil, _playerFinalHp, _enemyFinalHp);
        }

        /// <summary>
        /// Calculate battle to the nearest tick
        /// </summary>
        public void SetNeedRecalculation(int finalTick = 0)
        {
            // Requests are ignored while a replay runs; RestartRecalculation handles restarts.
            if(RecalculationInProgress)
            {
                return;
            }

            // In replay mode only a request at tick 0 is accepted.
            if(IsReplayingBattle && CurrentTick > 0)
                return;

            // A finalTick of 0 or less means the current tick: at tick 240, a call with no
            // argument replays to 240.
            _finalRecalculationTick = finalTick <= 0 ? CurrentTick : finalTick;
        }

        private void BeginRecalculationIfNeeded()
        {
            if(_finalRecalculationTick != -1 && !RecalculationInProgress)
            {
                // Started from Update; normal ticks have been blocked since the target was set.
                _recalculationCoroutine = StartCoroutine(RecalculateBattle());
            }
        }

        public void RecalculateIfTickExpired(ushort tick)
        {
            // A tick still in the future needs nothing. With CurrentTick 45, an event for tick 40
            // triggers a replay to 45, or a restart if one is running.
            if(CurrentTick >= tick)
            {
                if(RecalculationInProgress)
                {
                    RestartRecalculation();
                }
                else
                {
                    SetNeedRecalculation();
                }
            }
        }

        public void RestartRecalculation()
        {
            if(RecalculationInProgress)
            {
                Debug.LogWarning("Recalculation restart requested.");

                // Saved because StopRecalculation resets the target to -1.
                ushort finalTick = (ushort) _finalRecalculationTick;

                if(_recalculationCoroutine != null)
                {
                    StopCoroutine(_recalculationCoroutine);
                }

                // StopRecalculation restores CombatActive and card controls and logs an abort
                // before the replay starts again from tick 0.
                StopRecalculation();
                _finalRecalculationTick = finalTick;
                _recalculationCoroutine = StartCoroutine(RecalculateBattle());
            }
        }

        private IEnumerator RecalculateBattle()
        {
            Debug.LogWarning("Recalculation started. Final tick: " + _finalRecalculationTick);

            Benchmark.Recalculation.Begin();

            CombatLog.Stop();
            RecalculationInProgress = true;
            // Clearing CombatActive with RecalculationInProgress set keeps Update from ticking
            // while the coroutine drives Tick.
            CombatActive = false;
            CurrentTick = 0;
            CombatLog.Start();

            AASettings.recalculationMode = true;
            PlayerCardManager.DisableCardControllers();
            // Back to true so CheckBattleTime can end main time again at the matching replayed
            // tick.
            MainTime = true;

            // Reset recreates the main buildings, which also clears MainBuildingsMustBurn.
            Reset();

            PlayerCardManager.ResetEnemyCardCounter();
            BattleOiler.PrepareForRecalculation();
            BattleDropManager.PrepareForRecalculation();

            int ticksBeforeWait = 0;

            // Tick raises CurrentTick by one per pass, so a full run ends with CurrentTick equal
            // to the target.
            for(int i = 0; i < _finalRecalculationTick; i++)
            {
                // Only the last ticks advance AATime: with a target of 100, passes 71 to 99 (29
                // ticks) add 0.1 each.
                if(i > _finalRecalculationTick - 30)
                {
                    AATime.IncreaseTime(0.1f);
                }

                Tick();

                // Stops early at game end or on an emergency halt; StopRecalculation then logs the
                // run as aborted.
                if(CheckEndOfGame() || EmergencyHalt)
                {
                    break;
                }

                // Spawning lines are not updated per replayed tick; StopRecalculation refreshes
                // them once at the end.
                CheckBattleTime();

                // Sometimes process needs more that one frame to calculate all ticks.
                if(ticksBeforeWait == 9)
                {
                    // Yields once per 10 ticks: ticksBeforeWait counts 0 to 9, so ticks 0 to 9 run
                    // in the first frame and 10 to 19 in the next.
                    yield return null;
                    ticksBeforeWait = 0;
                }
                else
                {
                    ticksBeforeWait++;
                }
            }

            StopRecalculation();
        }

        private void StopRecalculation()
        {
            // A second call does nothing.
            if(!RecalculationInProgress)
            {
                return;
            }

            if(_finalRecalculationTick != CurrentTick)
            {
                Debug.LogWarningFormat("Recalculation aborted on tick {0}/{1}", CurrentTick, _finalRecalculationTick);
            }
            else
            {
                Debug.LogWarning("Recalculation finished on tick " + _finalRecalculationTick);
            }

            RecalculationInProgress = false;
            _finalRecalculationTick = -1;
            // CombatCurrentTime was not advanced during the replay, so the next Updates run
            // catch-up ticks for the real time spent.
            CombatActive = true;

            AASettings.recalculationMode = false;
            FX_VHS_Rewind.Hide();

            PlayerCardManager.EnableCardControllers();
            CheckSpawningLines();
            RefreshVisualDissolveValue();

            // The drop and oil managers leave recalculation mode only after the local state is
            // restored.
            BattleDropManager.FinishRecalculation();

            BattleOiler.FinishRecalculation();

            Benchmark.Recalculation.End();
        }
    }
}
