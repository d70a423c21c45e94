/*
 * Hosts the island selection popup as a horizontal row of IslandInfoController pages cloned from a
 * hidden template. OnInit builds the pages, then hands their RectTransforms to the content resizer
 * and the pages themselves to the scroll extensions. Each showing refreshes every page, jumps to
 * the deck's current island and logs analytics. Page events update the title and lock icon when a
 * page activates, and they change the deck's island and close the popup when a page is selected.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Assets.Scripts.UI_new.Extensions.Scroll;
using Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects;
using Assets.Scripts.Islands;
using Assets.Scripts.Logic;
using Assets.Scripts.Logic.Data;
using UnityEngine.UI;
using Assets.Scripts.UI_new.Popups.CardInfo;

namespace Assets.Scripts.UI_new.Popups.SelectIsland
{
  public class PopupSelectIsland : PopupBase
  {
    [Header("Ui")]
    [SerializeField]
    private TextMeshProUGUI _islandName;

    [SerializeField]
    private GameObject _lock;

    [Header("Scrolling")]
    [SerializeField]
    private ScrollRectExtensions _extensions;

    [SerializeField]
    private ScrollToChild _scrollToChild;

    [Header("Island Info")]
    [SerializeField]
    private GameObject _islandInfoParent;

    [SerializeField]
    private ContentResizer _parentContentResizer;

    [SerializeField]
    private IslandInfoController _islandInfoTemplate;

    /// <summary>
    /// Pages in scroll order; this stays null if the Island Info references were not configured.
    /// </summary>
    private List<IslandInfoController> _islandControllers;
    
    private IslandIdEnum[] _islands;

    /// <summary>
    /// Island of the page last reported as Activated; it is used only for scroll analytics.
    /// </summary>
    private IslandIdEnum _currentIslandId;

    protected override void OnInit(PopupInitArgs args)
    {
      // The pages must exist before the resizer and the scroller are initialized, because both
      // receive lists built from them.
      InitIslandControllers();

      var rectTransforms = _islandControllers.ConvertAll(x => 
        x.gameObject.GetComponent<RectTransform>());

      _parentContentResizer.Init(rectTransforms, false, false, true, false);

      var childMenus = _islandControllers.ConvertAll(x => x as ScrollableObject);

      _extensions.Init(jumpToNearestChildOnNextFrame: false, scrollableObjects: childMenus);
    }

    protected override void SelfClose()
    {
      GameCore.Instance.Analytics.LogCloseSelectIslandPopup(GameCore.Instance.IslandManager.CurrentIsland.Id);
    }

    protected override void SelfShow()
    {
      // Sorting is applied before the pages refresh, because each page copies its popup root
      // canvas's sorting order into its sprite renderers.
      ApplySortingOrder();

      foreach (var island in _islandControllers)
        island.UpdateBeforeShow();
      
      JumpToCurrentIsland();
      GameCore.Instance.Analytics.LogShowSelectIslandPopup(GameCore.Instance.IslandManager.CurrentIsland.Id);
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();

      // Detaches the handler from each page subscribed in InitIslandControllers.
      foreach (var cont in _islandControllers)
        cont.Changed -= OnIslandControllerChanged;
    }
    
    private void InitIslandControllers()
    {
      if (_islandInfoParent == null || _islandInfoTemplate == null || _parentContentResizer == null)
      {
        Debug.LogError($"{GetType().Name}: Can't init island controllers. Island Info objects not configured.");
        return;
      }

      _islandControllers = new List<IslandInfoController>(16);

      // The template stays hidden so that only its clones appear as pages.
      _islandInfoTemplate.gameObject.SetActive(false);

      // The tutorial uses a fixed order of four islands; otherwise the order comes from
      // availability in leagues.
      if (Tutor.Tutor.isTutorActive)
      {
        _islands = new IslandIdEnum[] { IslandIdEnum.Paradise_03, IslandIdEnum.Lunapark_02, IslandIdEnum.Arctic_01, IslandIdEnum.Temple_04 };
      } else {
        _islands = GameCore.Instance.IslandManager.GetIslandsOrderedByAvailabilityInLeagues();
      }

      foreach (var id in _islands)
      {
        var islandInfo = IslandGraphicDataStorage.GetDataByIslandId(id);
        // Islands whose main building has no data at level 1 get no page.
        LogicCharacterData mainBuilding = GameCore.Instance.DataStorage.GetGameObjectDataByCardId<LogicCharacterData>(islandInfo.MainBuildingCardId, 1);
        if (mainBuilding == null)
          continue;
        
        var go = _islandInfoParent.InstantiateAsChild(_islandInfoTemplate.gameObject);
        
        if (go == null)
        {
          Debug.LogError($"{GetType().Name}: Failed to instantiate Island Info template for: {id}");
          // A failed clone ends the loop, so the islands after it get no page.
          return;
        }

        // Clones copy the template's inactive state, so each one is switched on.
        go.SetActive(true);

        var cont = go.GetComponent<IslandInfoController>();
        cont.Init(id);
        cont.Changed += OnIslandControllerChanged;

        _islandControllers.Add(cont);
      }
    }

    private void JumpToCurrentIsland()
    {
      // If the current island has no page, nothing is jumped to and the title keeps its previous
      // text.
      var currentIsland = GameCore.Instance.IslandManager.CurrentIsland.Id;
      
      foreach (var island in _islandControllers)
      {
        if (island.IslandId == currentIsland)
        {
          _scrollToChild.JumpToChildMenu(island);
          // Activated is raised by hand with a null sender, so the title, the lock and
          // _currentIslandId match the jumped-to page right away.
          OnIslandControllerChanged(null, new IslandInfoControllerEventArgs(IslandInfoControllerEventTypeEnum.Activated, island));
          break;
        }
      }
    }

    private void OnIslandControllerChanged(object sender, IslandInfoControllerEventArgs e)
    {
      switch (e.EventType)
      {
        case IslandInfoControllerEventTypeEnum.Activated:
          {
            _islandName.text = e.Island.IslandName;
            CheckIslandAvailability(e.Island.IslandId);

            _currentIslandId = e.Island.IslandId;

            break;
          }
        case IslandInfoControllerEventTypeEnum.Selected:
          SelectIsland(e.Island.IslandId);
          break;
      }
    }

    private void SelectIsland(IslandIdEnum islandId)
    {
      // The choice is written to the current deck before the popup closes.
      GameCore.Instance.CardManager.ChangeIslandInCurrentDeck(islandId);
      GameCore.Instance.Analytics.LogSelectIsland(islandId);
      Close();
    }

    private void ChangeIslandName(string islandName)
    {
    }

    private void CheckIslandAvailability(IslandIdEnum islandId)
    {
      // The lock shows for islands the player cannot use yet, matching the gray-out on the page
      // itself.
      _lock.SetActive(!GameCore.Instance.UserStorage.IsIslandAvailable(islandId));
    }

    public void OnLeftArrowClick()
    {
      _scrollToChild.ScrollToPreviousChildMenu();
      // Logs _currentIslandId, as last set by an Activated event, together with the scroll
      // direction.
      GameCore.Instance.Analytics.LogScrollIslandInPopup(_currentIslandId, Core.Analytics.ScrollSide.Left);
    }

    public void OnRightArrowClick()
    {
      _scrollToChild.ScrollToNextChildMenu();
      GameCore.Instance.Analytics.LogScrollIslandInPopup(_currentIslandId, Core.Analytics.ScrollSide.Right);
    }

    public void OpenIslandInfo() {
    }
  }
}
