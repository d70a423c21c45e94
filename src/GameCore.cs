/*
 * A lazily created singleton that builds and holds the game's managers and routes app-wide events
 * between them. Init must be called once after first access. It creates a persistent helper object
 * for coroutines and application events, sets up language and options, can replace the server
 * address from a file, and starts analytics and the tutor. It then creates the managers and starts
 * the objects registered for deferred initialisation, raising InitCompleted when the last of them
 * reports done. At runtime it turns a found combat into a battle scene load, builds a
 * BattleManager whenever the battle scene loads, shows connection popups on status changes, and
 * resets the managers when the game must reload.
 */
using Assets.Scripts.Boot;
using Assets.Scripts.BattleSystem;
using Assets.Scripts.Bundles;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using Assets.Scripts.Shared.EventRaiser;
using Assets.Scripts.System;
using Assets.Scripts.System.Cards;
using Assets.Scripts.System.Data;
using Assets.Scripts.System.Expeditions;
using Assets.Scripts.System.Islands;
using Assets.Scripts.System.LevelLoading;
using Assets.Scripts.System.Loyalty;
using Assets.Scripts.System.PreparedActions;
using Assets.Scripts.System.PushNotifications;
using Assets.Scripts.System.Purchases;
using Assets.Scripts.System.RewardCardsExchange;
using Assets.Scripts.System.UserData;
using Assets.Scripts.Tutor;
using Assets.Scripts.Tutor.Addons;
using Assets.Scripts.UI_new;
using Assets.Scripts.UI_new.MenuMain;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.Loading;
using Assets.Scripts.UI_new.Popups.Message;
using Assets.Scripts.UI_new.Popups.NoConnection;
using Core.Analytics;
using Eppy;
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZergRush;
using Debug = UnityEngine.Debug;

public sealed class GameCore : IInitializable
{
    //Singleton---------------------------------------------------------------
    private static GameCore _instance;                                                                                          //
    private GameCore() { }                                                                                                      //
    /// <summary>
    /// Creates the instance on first read. The constructor sets nothing, so every manager property
    /// stays null until Init runs.
    /// </summary>
    public static GameCore Instance                                                                                             //
    {                                                                                                                           //
        get                                                                                                                     //
        {                                                                                                                       //
            if (_instance == null) _instance = new GameCore();                                                                  //
            return _instance;                                                                                                   //
        }                                                                                                                       //
    }                                                                                                                           //
    //------------------------------------------------------------------------

    // PUBlIC EVENTS-----------------------------------------------------------------------
    public event EventHandler InitCompleted;

    // PUBLIC METHODS---------------------------------------------------------------------
    public void Init()
    {
        // The list must exist before AddObjectToInitList adds to it and InitChildObjects walks it.
        _objectsForInit = new List<IInitializable>();
        
        // Create GameCore helper gameObject. Should be created here, do not change it to InitChildObjects()
        _gameCoreHelper = new GameObject("GameCore helper");
        // Keeps the helper and its components alive across scene loads, so coroutines started
        // through StartCoroutine and the application event listeners survive switches between menu
        // and battle.
        UnityEngine.Object.DontDestroyOnLoad(_gameCoreHelper);
        _coroutineHelper = _gameCoreHelper.AddComponent<CoroutineHelper>();
        ApplicationEvents = _gameCoreHelper.AddComponent<ApplicationEvents>();

        LanguageManager = LanguageManager.Instance;
        LanguageManager.SetDontDestroyOnLoad();

        // Created after LanguageManager is assigned, because the GameOptions constructor reads
        // GameCore.Instance.LanguageManager.
        GameOptions = new GameOptions();




        UserStorage.InitUserId();

        // Optional server override from a text file with a fixed name in the persistent data
        // folder. A missing or unreadable file lands in the catch below, and the default server
        // list stays in use.
        var ip = Application.persistentDataPath + "/" + "33387a65-af52-4a56-8fe5-3d91c4706fe8.txt";
        Debug.LogFormat("Try to load {0}", ip);
        Analytics = new AnalyticsDebug();

        try
        {
            using (var sr = new System.IO.StreamReader(ip, System.Text.Encoding.Default))
            {
                // Only the first line is read. It is used only when splitting on ':' gives exactly
                // two parts, host and port, and the result replaces the whole socket list with
                // that single entry.
                var x = sr.ReadLine();
                if (x != null)
                {
                    var spl = x.Split(':');
                    if (spl.Length == 2)
                    {
                        // Convert.ToInt32 throws on a non-numeric port before the list is cleared,
                        // so the catch block leaves the default server list in place.
                        var port = Convert.ToInt32(spl[1]);
                        Core.Options.Server.Sockets.Clear();
                        Core.Options.Server.Sockets.Add(new Eppy.Tuple<string, int>(spl[0], port));
                        Debug.LogFormat("{0} is loaded!", ip);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarningFormat("Failed loading: {0}", e);
        }

        // Placed after UserStorage.InitUserId so that analytics receives the id and new-user flag
        // set up by that call.
        Analytics.Initialize(UserStorage.userId);
        Analytics.UpdateUser(UserStorage.userId, UserStorage.isNewUser);

        if (CheckTutor.IsTutorActive)
        {
            Tutor.Initialize();
        }
        
        LevelLoader = new LevelLoader();
        UserStorage = new UserStorage();
        DataStorage = new DataStorage();
        CardManager = new CardManager();
        AssetBundlesManager = new AssetBundlesManager();
        // In this method AssetBundlesManager is the only object put on the deferred-init list, so
        // InitCompleted follows its completion.
        AddObjectToInitList(AssetBundlesManager);
        ExpeditionManager = new ExpeditionManager();
        IslandManager = new IslandManager();
        PopupManager = new PopupManager();
        PurchasesManager = new PurchasesManager();
        RewardCardsExchangeManager = new RewardCardsExchangeManager();
        PushNotificationsManager = new PushNotificationsManager();
        PreparedActionsManager = new PreparedActionsManager();
        LoyaltyManager = new LoyaltyManager();

        playerController = new PlayerController();
        // The player controller receives this GameCore after all the managers above already exist.
        playerController.Init(this);

        ClanName = "My clan name";

        LevelLoader.LevelChanged += OnLevelChanged;

        // Default init data, which InitBattleManager uses for a non-training battle until
        // LoadBattle replaces it.
        _battleManagerInitData = new BattleManagerInitData();

        MessageManager.Instance.MessageReceived += OnMessageReceived;

        // Runs after every manager is created, since it loads persistent storage into CardManager
        // and then starts the registered objects.
        InitChildObjects();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Connection changes drive the no-connection and reboot popups in HandleConnectionStatus.
        ApplicationEvents.connectionStatusChanged.Listen( HandleConnectionStatus );

        //listen for button
        ApplicationEvents.fixedUpdate.Listen(ListenBackButton);
    }
    // ----------------------------------------------------------------------

    // PROPERTIES---------------------------------------------------------------------
    public LevelLoader LevelLoader { get; private set; }
    public UserStorage UserStorage { get; private set; }
    public DataStorage DataStorage { get; private set; }
    public CardManager CardManager { get; private set; }
    public IslandManager IslandManager { get; private set; }
    public PopupManager PopupManager { get; private set; }
    public ApplicationEvents ApplicationEvents { get; private set; }
    public BattleManager BattleManager { get; private set; }
    public ExpeditionManager ExpeditionManager { get; private set; }
    public LanguageManager LanguageManager { get; set; }
    public AssetBundlesManager AssetBundlesManager { get; private set; }
    public PurchasesManager PurchasesManager { get; private set; }
    public RewardCardsExchangeManager RewardCardsExchangeManager { get; private set; }
    public PreparedActionsManager PreparedActionsManager { get; private set; }
    public PushNotificationsManager PushNotificationsManager { get; private set; }
    public LoyaltyManager LoyaltyManager { get; private set; }
    public GameOptions GameOptions { get; private set; }

    /// <summary>
    /// Goes through the cell so that listeners subscribed to IsCombatSearchingCell see each change.
    /// </summary>
    public bool IsCombatSearching
    {
        get { return IsCombatSearchingCell.value; }
        set { IsCombatSearchingCell.value = value; }
    }

    /// <summary>
    /// True only when the loader exists, the tutor is inactive, the menu scene is current, and the
    /// menu controller exists and has finished initialising; any failing check makes it false.
    /// </summary>
    public static bool IsAppInitializedAndInMenu()
    {
        var notInitializedYet =
            Instance == null ||
            Instance.LevelLoader == null ||
            Tutor.isTutorActive ||
            !Instance.LevelLoader.IsMenuSceneCurrent() ||
            MenuController.current == null ||
            !MenuController.current.initialized;
        return !notInitializedYet;
    }

    // --------------------------------------------------

    public string ClanName { get; set; }
    public string ClanIcon { get; set; }
    public string ServerIpAddress { get; set; }
    public ushort VersionMajor { get { return Core.Options.Version.Major; } }
    public ushort VersionMinor { get { return Core.Options.Version.Minor; } }
    public byte PlatformIndex { get { return 1; } }

    // --------------------------------------------------

    // --------------------------------------------------

    // PUBLIC METHODS---------------------------------------------------------------------
    public void InstallCustomMessageProcessor(OpcodeTypeEnum opcode, Action<Header, byte[]> processor)
    {
        if ( customMessageProcessors.ContainsKey( opcode ) ) {
            Debug.LogError( "custom message processor for opcode: " + opcode + " is already installed" );
            return;
        }
        customMessageProcessors[ opcode ] = processor;
    }
    /// <summary>
    /// Returns true when a processor for the header's opcode exists and has run, and false
    /// otherwise so that the caller can handle the message itself.
    /// </summary>
    public bool CustomMessageProcessing( Header header, byte [] data ) {
        Action<Header,byte[]> processor;
        if (customMessageProcessors.TryGetValue(header.Opcode, out processor)) {
            Debug.Log( "Processing message received: " + header.Opcode);
            processor( header, data );
            return true;
        }
        return false;
    }

    /// <summary>
    /// GameCore is not a MonoBehaviour, so coroutines run on the helper component created in Init
    /// and last as long as that persistent object.
    /// </summary>
    public Coroutine StartCoroutine(IEnumerator coroutine)
    {
        return _coroutineHelper.StartCoroutine(coroutine);
    }

    public void StopCoroutine(IEnumerator coroutine)
    {
        _coroutineHelper.StopCoroutine(coroutine);
    }

    public void StopCoroutine(Coroutine coroutine)
    {
        _coroutineHelper.StopCoroutine(coroutine);
    }

    public void RunMenuScene()
    {
        PopupManager.Clear();
        LevelLoader.LoadSceneMenu();
    }

    /// <summary>
    /// Halts the tutor and any running battle, shows the message and resets the network. It then
    /// waits for that popup to close before reloading the game as the same user.
    /// </summary>
    public void OnDisconnect(MessageConsts message)
    {
        Tutor.Stop();
        if(BattleManager != null)
            BattleManager.HaltCombatOrRecalculation();

        var popup = PopupManager.ShowMessage(message);
        MessageManager.Instance.ResetNetworkManager();
        SomethingBadHappendWithErrorPopup( popup );
    }

    /// <summary>
    /// Unlike OnDisconnect, no reload is scheduled; the popup's button opens
    /// SharedConst.MARKET_URL.
    /// </summary>
    public void OnVersionUpgradeRequired()
    {
        Tutor.Stop();
        MessageManager.Instance.ResetNetworkManager();
        PopupManager.CreatePopup<PopupMessage>(new PopupMessageInitArgs(
            MessageConsts.WrongVersion,
            MessageConsts.Button_Update,
            () => Application.OpenURL( SharedConst.MARKET_URL ),  true, true, false ), false);
    }

    public void SomethingBadHappened()
    {
        ReloadGame(false);
    }

    public void SomethingBadHappendWithErrorPopup( PopupBase popup )
    {
        StartCoroutine(ReloadAfterPopupClosed(popup));
    }

    /// <summary>
    /// Checks the flag once per frame. The reload starts on the frame after Closed fires, and never
    /// happens if the popup is never closed.
    /// </summary>
    private IEnumerator ReloadAfterPopupClosed(PopupBase popup)
    {
        bool closed = false;
        popup.Closed += (sender, args) => closed = true;
        while( !closed )
            yield return null;
        SomethingBadHappened();
    }

    public void ReloadUserWithUID(Guid newUID, bool isNewUser)
    {
        Debug.Log("reload request with userId: " + newUID);
        // Stored before ReloadGame, which passes UserStorage.UserId to
        // ClientPersistentStorage.Reset.
        UserStorage.SetNewUserId(newUID, isNewUser);
        ReloadGame(true);
    }

    /// <summary>
    /// Clears tutor readiness, popups and per-session manager state, resets the player controller
    /// with the newUser flag, resets the network, then reloads persistent client data for the
    /// current user id. A training battle is reopened through a loading popup that loads the battle
    /// scene; otherwise the menu scene is loaded.
    /// </summary>
    private void ReloadGame( bool newUser )
    {
        Debug.Log("reload game called");

        TutorStepActions.SetMenuIsReady(false);
        TutorStepActions.SetBattleIsReady(false);
        Tutor.Restart();

        PopupManager.Clear();
        LoyaltyManager.Reset();
        PurchasesManager.Reset();
        CardManager.ResetState();
        SocialLogin.instance.Restart();
        ExpeditionManager.Reset();
        RewardCardsExchangeManager.Reset();

        playerController.Reset( newUser );

        MessageManager.Instance.ResetNetworkManager();
        ClientPersistentStorage.Reset(UserStorage.UserId);

        if (TutorCombatTrainer.IsThisTrainingBattle)
        {
            PopupManager.CreatePopup<PopupLoading>(new PopupLoadingInitArgs(() => LevelLoader.LoadSceneBattle(), true), false);
        }
        else
        {
            RunMenuScene();
        }
    }

    // ----------------------------------------------------------------------

    // PRIVATE METHODS---------------------------------------------------------------------
    private void AddObjectToInitList(IInitializable objectForInit)
    {
        // Subscribing here lets RemoveObjectFromList drop the object once it raises InitCompleted.
        _objectsForInit.Add(objectForInit);
        objectForInit.InitCompleted += RemoveObjectFromList;
    }

    private void InitChildObjects()
    {
        // When stored client data loads for this user, the whole card collection is marked
        // discovered. Saving is hooked to pause and quit so that the data is written when the app
        // may be suspended or closed.
        if(ClientPersistentStorage.Load(UserStorage.UserId)) CardManager.DiscoverWholeCollection();

        ApplicationEvents.applicationPaused.Listen( ClientPersistentStorage.Save );
        ApplicationEvents.applicationQuit.Listen( ClientPersistentStorage.Save );

        for (int i = 0; i < _objectsForInit.Count; i++)
        {
            _objectsForInit[i].Init();
        }
    }

    /// <summary>
    /// Called as each registered object finishes; senders that are not IInitializable are ignored.
    /// When the list becomes empty, GameCore reports its own completion.
    /// </summary>
    private void RemoveObjectFromList(object sender, EventArgs args)
    {
        var objectForInit = sender as IInitializable;
        if (objectForInit == null) return;

        if (_objectsForInit.Contains(objectForInit))
        {
            objectForInit.InitCompleted -= RemoveObjectFromList;
            _objectsForInit.Remove(objectForInit);
        }

        if (_objectsForInit.Count == 0)
        {
            OnInitCompleted();
        }
    }

    /// <summary>
    /// Sets _initialized and raises InitCompleted with null event args.
    /// </summary>
    private void OnInitCompleted()
    {
        _initialized = true;
        if (InitCompleted != null)
            InitCompleted(this, null);
    }

    /// <summary>
    /// Only the "Menu" and "Battle" scene names are handled; any other scene change does nothing
    /// here.
    /// </summary>
    private void OnLevelChanged(object sender, LevelLoadedEventArgs args)
    {
        var levelName = args.SceneName;
        switch (levelName)
        {
            case "Menu":
                if (MenuController.current != null)
                    MenuController.current.CheckNewLeague();
                break;
            case "Battle":
                {
                    InitBattleManager();
                    UserStorage.LeagueBeforeBattle = UserStorage.League;
                    break;
                }
        }

    }

    /// <summary>
    /// A new BattleManager object is created each time the battle scene loads. A tutor training
    /// battle takes its data, waves and start flag from TutorCombatTrainer. Any other battle uses
    /// the data last stored by LoadBattle, or the default set in Init.
    /// </summary>
    private void InitBattleManager()
    {
        var battleManagerGameObject = new GameObject("Battle manager");

        if (TutorCombatTrainer.IsThisTrainingBattle)
        {
            BattleManager = battleManagerGameObject.AddComponent<BattleManager>();
            TutorCombatTrainer.StartTrainingBattle(BattleManager);
            BattleManager.InitTrainingBattle(TutorCombatTrainer.GetBattleManagerInitData(), TutorCombatTrainer.GetBattleManagerWavesPrepareData(), TutorCombatTrainer.CanRunResourcesManagerOnStart);
        }
        else
        {
            BattleManager = battleManagerGameObject.AddComponent<BattleManager>();
            BattleManager.Init(_battleManagerInitData);
        }
    }

    /// <summary>
    /// Only CombatFound messages are acted on, and searching is switched off before the battle
    /// starts loading.
    /// </summary>
    private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        switch (e.MessageType)
        {
            case ReceivedMessageTypeEnum.CombatFound:
                {
                    var macs = e.Message as MessageBackendCombatFound;
                    IsCombatSearching = false;
                    RunBattle(BattleModeTypeEnum.Waves, macs);
                    break;
                }
        }
    }

    /// <summary>
    /// Shows the fake loading popup, copies the combat id, enemy and cards from the server message
    /// into fresh init data, and hands that data to LoadBattle.
    /// </summary>
    private void RunBattle(BattleModeTypeEnum battleModeType, MessageBackendCombatFound message)
    {
        PopupManager.CreatePopup<PopupLoadingFake>(null, false);
        var data = new BattleManagerInitData();
        data.BattleModeType   = battleModeType;
        data.CombatId         = message.CombatId;
        data.EnemyName        = message.EnemyName;
        data.EnemyIslandId    = message.EnemyIslandId;
        data.ActiveCards      = message.ActiveCards;
        LoadBattle( data );
    }

    private void ResumeBattle( BattleModeTypeEnum battleModeType, MessageBackendActiveCombat message )
    {
        var data = new BattleManagerInitData();
        data.BattleModeType  = battleModeType;
        data.CombatId        = message.CombatId;
        data.EnemyName       = message.EnemyName;
        data.EnemyIslandId   = message.EnemyIslandId;
        data.ActiveCards     = message.ActiveCards;
        LoadBattle( data );
    }

    /// <summary>
    /// Restarts benchmarking and times the battle scene load, clears popups, and starts loading the
    /// battle scene. It stores the data that InitBattleManager passes to the new BattleManager when
    /// the battle scene reports loaded.
    /// </summary>
    public void LoadBattle( BattleManagerInitData data )
    {
        Benchmark.Reset();
        Benchmark.BattleSceneLoading.Begin();
        PopupManager.Clear();
        LevelLoader.LoadSceneBattle( );
        _battleManagerInitData = data;
        CardManager.DiscoverCurrentDeck();
    }

    /// <summary>
    /// Connected closes the no-connection popup with a delay and logs the restored network. Lost,
    /// unless it concerns the gateway, logs an interrupted combat when in battle, stops the tutor
    /// and battle, and replaces all popups with a reboot message whose button reloads the game. Any
    /// other status opens the no-connection popup, which is kept in _popup so that repeats do not
    /// stack.
    /// </summary>
    private void HandleConnectionStatus(ServerStatus status) {
        switch (status.Status) {
            case ConnectionStatusEnum.Connected:
                if (_popup) {
                    Analytics.LogRestoreNetwork();
                    _popup.CloseWithDelay();
                }
                break;
            case ConnectionStatusEnum.Lost:
                if (status.Accessory != ConnectionAccessoryEnum.Gateway) {
                    if (LevelLoader.GetCurrentSceneName() == "Battle") {
                        Analytics.LogCombatInterrupted(BattleManager.CombatId, CombatInterruptReason.NoConnection);
                    }

                    if(_popup)
                        _popup.Close();
                    
                    Tutor.Stop();
                    if (BattleManager != null)
                        BattleManager.HaltCombatOrRecalculation();

                    PopupManager.Clear();
                    PopupManager.CreatePopup<PopupMessage>(new PopupMessageInitArgs(
                        MessageConsts.BadInternetConnection,
                        MessageConsts.Button_Reboot,
                        SomethingBadHappened, true, false, true), false);
                }
                break;
            default:
                if (!_popup) {
                    _popup = PopupManager.CreatePopup<PopupNoConnection>(new PopupNoConnectionInitArgs(), false);
                }
                break;
        }
    }

    private void ListenBackButton()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
        }
    }
    // ----------------------------------------------------------------------

    // FIELDS---------------------------------------------------------------------
    private GameObject _gameCoreHelper;
    private CoroutineHelper _coroutineHelper;
    private List<IInitializable> _objectsForInit;
    private bool _initialized;
    public PlayerController playerController;
    public Cell<bool> IsCombatSearchingCell = new Cell<bool>();

    private BattleManagerInitData _battleManagerInitData;
    /// <summary>
    /// Holds one processor per opcode, filled by InstallCustomMessageProcessor and consulted by
    /// CustomMessageProcessing.
    /// </summary>
    private Dictionary<OpcodeTypeEnum,Action<Header,byte[]>> customMessageProcessors = new Dictionary<OpcodeTypeEnum,Action<Header,byte[]>>();
    // ----------------------------------------------------------------------

    // [ANALYTICS]
    public IAnalytics Analytics;

    /// <summary>
    /// The no-connection popup created by HandleConnectionStatus, which is reused rather than
    /// recreated while it is set.
    /// </summary>
    private PopupNoConnection _popup;

}
