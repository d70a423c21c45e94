/*
 * Drives one page of the island selection scroller. Init loads the island's graphic data and the
 * main building stats for the player's league, spawns the island, decor and unit preview prefabs
 * under their pivots, fills the parameter view and wires the creep and spawn info buttons. Before
 * each showing, UpdateBeforeShow refreshes the locked or available look and lifts the spawned
 * sprites to the popup canvas's sorting order. The page reports to its owner through the Changed
 * event: Activated when the scroller activates it, and Selected when its select button is clicked.
 * A language-change subscription keeps the localized name current, and OnDestroy removes it.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Cards;
using Assets.Scripts.Islands;
using Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects;
using Assets.Scripts.UI_new.Localization;
using Assets.Scripts.UI_new.Popups.CardInfo;
using Assets.Scripts.Logic.Data;
using Assets.Scripts.Logic;
using Assets.Scripts.Tutor;
using SmartLocalization;
using Assets.Scripts.UI_new.Popups.SelectIsland.Views;

namespace Assets.Scripts.UI_new.Popups.SelectIsland
{
  public class IslandInfoController : ScrollableObject
  {
    [Header("Base")]
    [SerializeField]
    private GameObject _popupRoot;       // Base root for this info object
    
    [Header("Creep and spawn units")]
    [SerializeField]
    private GameObject _boxCreepInfo;    // Box with creep unit info 
    [SerializeField]
    private Button _buttonCreepInfo;     // Button to show creep unit info
    [SerializeField]
    private Button _buttonSpawnInfo;     // Button to show spawn unit info

    [SerializeField]
    private GameObject _pivotLeftUnitPreview;  // Defines the surface where left unit preview will be spawned
    [SerializeField]
    private GameObject _pivotRightUnitPreview; // Defines the surface where right unit preview will be spawned
    [SerializeField]
    private LocalizationController _leftUnitInfo;  // Defines left unit info key
    [SerializeField]
    private LocalizationController _rightUnitInfo; // Defines right unit info key

    [Header("Island availability")]
    [SerializeField]
    private GameObject _pivotIsland;           // Defines the surface where island prefab preview will be spawned
    [SerializeField]
    private GameObject _pivotBottomDecor;      // Defines the surface where bottom island decor will be spawned
    [SerializeField]
    private GameObject _unitsPreview;          // Preview for creep and spawn units
    [SerializeField]
    private TextMeshProUGUI _textUnavailable;  // Text "Unavailable" on port gate if island is still locked
    [SerializeField]
    private GameObject _buttonSelect;          // Button "Select"

    [Header("Island parameter view controller")]
    [SerializeField]
    private IslandParametersViewController _islandParametersView;

    /// <summary>
    /// Graphic settings for IslandId, loaded in Init; later steps read prefabs, info keys and the
    /// creep unit id from it.
    /// </summary>
    private IslandGraphicDataStorage.IslandGraphicData _islandData;
    private LogicCharacterData _mainBuildingData;
    /// <summary>
    /// Level derived from the player's current league in Init; both info popups open their cards at
    /// this level, not at the card's own level.
    /// </summary>
    private byte _mainBuildingLevel;
    private const float _standardScreenheight = 1920f;
    
    public IslandIdEnum IslandId { get; private set; }

    /// <summary>
    /// Localized name, refreshed on every language change; the owning popup shows it as its title.
    /// </summary>
    public string IslandName { get; private set; }

    public event EventHandler<IslandInfoControllerEventArgs> Changed;

    public void Init(IslandIdEnum islandId)
    {
      // IslandId must be set first because UpdateL12n builds the name key from it, and the object
      // is then named after that name.
      IslandId = islandId;
      UpdateL12n();
      gameObject.name = IslandName;

      _islandData = IslandGraphicDataStorage.GetDataByIslandId(IslandId);
      _mainBuildingLevel = GameCore.Instance.DataStorage.GetMainBuildingLevel(GameCore.Instance.UserStorage.League);
      _mainBuildingData = GameCore.Instance.DataStorage.GetGameObjectDataByCardId<LogicCharacterData>(_islandData.MainBuildingCardId, _mainBuildingLevel);

      // Pivots are optional; a prefab is only spawned where its pivot is assigned.
      if (_pivotIsland)
        _pivotIsland.InstantiateAsChild(_islandData.IslandInfo_IslandPrefab);

      if (_pivotBottomDecor)
        _pivotBottomDecor.InstantiateAsChild(_islandData.IslandInfo_BottomDecorPrefab);

      _islandParametersView.Init(islandId);

      SetCreepAndSpawnUnits();

      // During the tutorial the select button gets a marker name ending in the island's numeric
      // id, so tutorial steps can find the button of a given island.
      if (Tutor.Tutor.isTutorActive)
      {
        var markedObject = _buttonSelect.GetComponent<TutorMarkedObject>();
        if (markedObject != null)
          markedObject.SetName($"popup_selectisland_button_select_{(int)_islandData.IslandID}");
      }

      LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
    }

    private void UpdateL12n() {
      // The key is IslandName_ followed by the enum's integer value, e.g. IslandName_2 for value
      // 2.
      IslandName = GameCore.Instance.LanguageManager.GetTextValue("IslandName_" + (int)IslandId);
    }
    private void OnLanguageChanged(LanguageManager manager) { UpdateL12n(); }
    private void OnDestroy()
    {
      LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;
    }

    /// <summary>
    /// Called by the popup on every opening, so availability follows the player's current progress
    /// rather than the state at Init time.
    /// </summary>
    public void UpdateBeforeShow()
    {
      SetAvailabilityState();

      // Decor renderers take the popup canvas's own sorting order; a missing pivot yields an empty
      // array, so the loop does nothing.
      var spriteRenderers  = _pivotBottomDecor ? _pivotBottomDecor.GetComponentsInChildren<SpriteRenderer>() : new SpriteRenderer[0];

      foreach (var spriteRenderer in spriteRenderers)
        spriteRenderer.sortingOrder = _popupRoot.GetComponent<Canvas>().sortingOrder;

      // Left and right unit previews are gathered into one array so that both get the same raised
      // order.
      spriteRenderers = (_pivotLeftUnitPreview ? _pivotLeftUnitPreview.GetComponentsInChildren<SpriteRenderer>() : new SpriteRenderer[0]).Concat(_pivotRightUnitPreview ? _pivotRightUnitPreview.GetComponentsInChildren<SpriteRenderer>() : new SpriteRenderer[0]).ToArray();
      
      foreach (var spriteRenderer in spriteRenderers)
        spriteRenderer.sortingOrder = _popupRoot.GetComponent<Canvas>().sortingOrder + 1; //На один больше, чтобы юниты были выше префабов
    }
    
    private void ShowPopupForCard(CardIdEnum cardId, byte level)
    {
      // The coroutine runs on this component, so Unity stops the wait if the page object is
      // destroyed.
      StartCoroutine(ShowPopupForCardCoro(cardId, level));
    }

    private global::System.Collections.IEnumerator ShowPopupForCardCoro(CardIdEnum cardId, byte level)
    {
        var popupManager = GameCore.Instance.PopupManager;
        var cardData = GameCore.Instance.CardManager.GetCardDataById(cardId);
        // The card popup opens read-only: not interactable and with no action button (index -1).
        var popup = popupManager.CreatePopup<PopupCardsInformation>(new PopupCardInformationInitArgs(cardData: cardData, interactable: false, actionButtonIndex: -1, cardLevel: level));

        var isClosed = false;
        popup.Closed += (sender, args) => isClosed = true;

        // Yields one frame at a time until the card popup raises Closed; nothing follows the loop,
        // so the coroutine only lives while that popup is open.
        while(!isClosed)
          yield return null;
    }

    protected override void SelfSetActive(bool state)
    {
      // Only activation is reported; deactivation raises nothing.
      if (state) OnChanged(new IslandInfoControllerEventArgs(IslandInfoControllerEventTypeEnum.Activated, this));
    }

    private void OnChanged(IslandInfoControllerEventArgs e)
    {
      Changed?.Invoke(this, e);
    }

    private void SetAvailabilityState()
    {
      var islandData = GameCore.Instance.IslandManager.GetIslandDataById(IslandId);

      // Gray-out is applied in both directions so that a page that became available since the last
      // showing gets its colors back.
      if (!GameCore.Instance.UserStorage.IsIslandAvailable(IslandId))
      {
        PersistentRefs.GrayOutImagesAndSprites(_pivotIsland, true);           // Gray out island prefab
        if (_pivotBottomDecor)
          PersistentRefs.GrayOutImagesAndSprites(_pivotBottomDecor, true);      // Gray out island bottom decor

        _textUnavailable.gameObject.SetActive(true);
        // The localized text is a format string whose {0} receives the island's minimum league.
        _textUnavailable.text =
          string.Format(GameCore.Instance.LanguageManager.GetTextValue("Popup_LandInfo_Text_IslandUnavailable"), islandData.MinimumLeague);

        // Locked islands cannot be picked because their select button is hidden.
        _buttonSelect.SetActive(false);
      }
      else
      {
        PersistentRefs.GrayOutImagesAndSprites(_pivotIsland, false);          // Restore color
        if (_pivotBottomDecor)
          PersistentRefs.GrayOutImagesAndSprites(_pivotBottomDecor, false);     // Restore color

        _textUnavailable.gameObject.SetActive(false);
        _buttonSelect.SetActive(true);
      }
    }

    /// <summary>
    /// Called once from Init, so each button gets a single click listener.
    /// </summary>
    private void SetCreepAndSpawnUnits()
    {
      // An island without a creep unit hides the whole creep info box instead of its button alone.
      if (_islandData.CreepUnitId != CardIdEnum.None)
      {
        _buttonCreepInfo.ClickStream().Listen(() =>
        {
          ShowPopupForCard(_islandData.CreepUnitId, _mainBuildingLevel);
        });
      }
      else           // No creep unit
      {
        Utils.SetActiveSafe(_boxCreepInfo, false);
      }

      // The spawn button is hidden when the main building summons nothing, and always for
      // Lunapark_02 even if it does.
      if (_mainBuildingData.SummonCardId != CardIdEnum.None && IslandId !=IslandIdEnum.Lunapark_02)       // There is a unit inside the main building
      {
        _buttonSpawnInfo.ClickStream().Listen(() =>
        {
          ShowPopupForCard(_mainBuildingData.SummonCardId, _mainBuildingLevel);
        });
      }
      else                     // No spawn unit
      {
        Utils.SetActiveSafe(_buttonSpawnInfo, false);
      }

      if (_pivotLeftUnitPreview)
        _pivotLeftUnitPreview.InstantiateAsChild(_islandData.IslandInfo_LeftUnitPrefab);
      if (_pivotRightUnitPreview)
        _pivotRightUnitPreview.InstantiateAsChild(_islandData.IslandInfo_RightUnitPrefab);

      // The info labels receive localization keys rather than finished text.
      if (_leftUnitInfo)
        _leftUnitInfo.SetKey(_islandData.IslandInfo_LeftUnitInfoKey);
      if (_rightUnitInfo)
        _rightUnitInfo.SetKey(_islandData.IslandInfo_RightUnitInfoKey);
    }

    /// <summary>
    /// Bound from the scene; during the tutorial it notifies the tutor first, then raises Selected
    /// so the popup applies the choice.
    /// </summary>
    public void OnButtonSelectClick()
    {
      if (Tutor.Tutor.isTutorActive)
        Tutor.Tutor.instance.SendTutorCustomMessage("popup_select_island_button_select");
      OnChanged(new IslandInfoControllerEventArgs(IslandInfoControllerEventTypeEnum.Selected, this));
    }
  }
}
