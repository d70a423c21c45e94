/*
 * Drives the main menu as one horizontally scrolled strip of MenuChild screens. Awake opens a
 * loading popup whose callback, OnGetUserData, sets up the scroll extensions and the children,
 * then shows at most one of the loyalty, new-league or rate-us popups before closing the loader.
 * Each frame Update writes the normalized scroll position into currentRelativePos. That cell moves
 * the background camera and, once bound after a short delay, switches each child's visibility and
 * raycaster. Children report visibility changes through their Changed event, which sets the active
 * content rect used to fade the resource and navigation-button backdrops.
 */
using System.Collections;
using LorbeRen;
using Assets.Scripts.System.Cards;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI_new.ChildMenus;
using Assets.Scripts.UI_new.ChildMenus.Expeditions;
using Assets.Scripts.UI_new.ChildMenus.Shop;
using Assets.Scripts.UI_new.Extensions.Scroll;
using Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects;
using Assets.Scripts.UI_new.Popups.Loading;
using Assets.Scripts.UI_new.Popups.NewLeague;
using Assets.Scripts.UI_new.Popups.RateUs;
using Assets.Scripts.UI_new.Popups.SelectIsland;
using Assets.Scripts.UI_new.Popups.Loyalty;
using Assets.Scripts.UI_new.Popups.SingleShop;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZergRush;

namespace Assets.Scripts.UI_new.MenuMain
{
    public class MenuController : ConnectableObject, IPointerDownHandler, IPointerClickHandler
    {

        [SerializeField] [Header("Scrolling")] private ScrollToChild _scrollToChild = default;
        /// <summary>
        /// InitMenuChildren opens on index 2, so the array needs at least three entries, and every
        /// entry is subscribed to OnChildrenStateChanged.
        /// </summary>
        [SerializeField] private MenuChild[] _children = default;
        [SerializeField] private ScrollRectExtensions[] _scrollRectExtensions = default;
        [SerializeField] private RectTransform _content = default;
        [SerializeField] private BgCamera bgCam = default;

        [SerializeField] [Header("Sounds")] private GameObject _audioSourceHolder = default;


        [SerializeField] [Header("Resources background hiding")] private CanvasGroup _backgroundResources;


        [SerializeField] [Header("Navigation buttons hiding")] 
        private CanvasGroup _backgroundNavigationButtons;


        [SerializeField] private HorizontalLayoutGroup menuLayout = default;

        public TopPanelController topPanel;
        public MenuExpeditions menuExpeditions;
        public MenuShop menuShop;
        public RectTransform effectCanvas;
        public RectTransform coinDropAnchor;
        
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it is null before the menu wakes and after it
        /// is destroyed.
        /// </summary>
        public static MenuController current;
        
        public bool initialized;

        public static float CanvasHeight = 1920f;
        public static float CanvasWidth = 1080f;

        /// <summary>
        /// Normalized scroll position, written every frame by Update once scrollsInitialized is
        /// true. Start binds it to the background camera shift, and InitScrollVisibilityWithDelay
        /// binds it to child visibility.
        /// </summary>
        private Cell<float> currentRelativePos = new Cell<float>();

        /// <summary>
        /// Content rect of the child that last reported itself active; while it is null, both
        /// backdrop alphas stay at 0.
        /// </summary>
        private RectTransform _activeChildContentRectTransform = default;
        private MenuChild _currentMenuChild = default;
        /// <summary>
        /// Last non-null ScrollableObject that the scroll position mapped to, starting from the one
        /// that was current when the bindings were made.
        /// </summary>
        private ICell<ScrollableObject> currentActiveObject;
        private PopupLoading _popupLoading = default;

        private bool scrollsInitialized;


        private const float _backHeight = 172;

        private void Awake()
        {
            // Init runs before current is assigned, so anything reached synchronously from Init
            // cannot rely on MenuController.current.
            Init();
            current = this;
        }
        
        protected override void OnDestroy() {
            base.OnDestroy();
            current = null;
        }

        private IEnumerator Start()
        {
            currentRelativePos.Bind(bgCam.SetHorizontalShift);
            yield return new WaitForSeconds(0.9f);
        }

        private void Init()
        {
            SoundManager.Instance.ChangeAudioSourceHolder(_audioSourceHolder);
            // All scroll and child setup happens in OnGetUserData, which is handed to the loading
            // popup as its callback.
            _popupLoading = GameCore.Instance.PopupManager.CreatePopup<PopupLoading>(
                new PopupLoadingInitArgs(OnGetUserData, false), false);
        }

        private void OnGetUserData()
        {
            InitScrolls();
            InitMenuChildren();
            
            GameCore.Instance.PopupManager.CreatePopup<PopupSelectIsland>(null, true);

            // The conditions short-circuit left to right. Nothing further runs during the tutorial
            // or when a prepared action is found. The first of CheckLoyalty, CheckNewLeague and
            // RateUs that opens a popup stops the rest, so at most one of those popups appears,
            // and push registration is checked only when none does.
            if (!Tutor.Tutor.isTutorActive && !GameCore.Instance.PreparedActionsManager.CheckPreparedAction() &&
                !CheckLoyalty() && !CheckNewLeague() && !RateUs()) {
                CheckPushNotificationRegistration();
            }
           

            // The loader closes and the tutor is told the menu is ready only after the popups
            // above have been requested.
            _popupLoading.Close();

            TutorStepActions.SetMenuIsReady(true);

            initialized = true;
        }

        private bool CheckLoyalty() {
            // Opens the loyalty popup only when the list of unavailable rewards is empty, and
            // returns true so that the caller skips the remaining checks.
            if (GameCore.Instance.LoyaltyManager.GetUnavailableLoyaltyRewards().Count == 0) {
                GameCore.Instance.PopupManager.CreatePopup<PopupLoyalty>();
                return true;
            }
            return false;
        }

        public bool CheckNewLeague() {
            var u = GameCore.Instance.UserStorage;
            // The popup is shown only when a league was recorded before the battle, the current
            // league is higher, and the current league is above the last one shown. Example:
            // before 3, now 4 and last shown 3 gives the popup; last shown 4 does not.
            // lastShownLeague is not written here.
            if (u.LeagueBeforeBattle != 0 && u.LeagueBeforeBattle < u.League && u.League > ClientPersistentStorage.data.lastShownLeague) {
                GameCore.Instance.PopupManager.CreatePopup<PopupNewLeague>(new PopupNewLeagueInitArgs(0));
                return true;
            }

            return false;
            
        }

        private bool RateUs() {
            // Triggers once the win counter reaches 5; the counter is not changed here.
            if (GameCore.Instance.UserStorage.BattlesWinBeforeRateUs >= 5) {
                GameCore.Instance.PopupManager.CreatePopup<PopupRateUs>();
                return true;
            }

            return false;
        }

        private void CheckPushNotificationRegistration()
        {
            GameCore.Instance.PushNotificationsManager.CheckRegistration();
        }

        private void InitScrolls()
        {
            for (int i = 0; i < _scrollRectExtensions.Length; i++)
            {
                _scrollRectExtensions[i].Init(true);
            }

            // The visibility bindings are made in a coroutine after the scroll extensions are
            // initialized, not straight away.
            StartCoroutine(InitScrollVisibilityWithDelay());
        }

        private IEnumerator InitScrollVisibilityWithDelay()
        {
            // After 0.1 s Update starts feeding currentRelativePos. The bindings below attach 0.2
            // s after that, so they start from a position that has already been updated.
            yield return new WaitForSeconds(0.1f);
            scrollsInitialized = true;
            yield return new WaitForSeconds(0.2f);
            var currentObj = _scrollToChild.CurrentScrollableObject;
            // Maps each position update to the child under it, drops nulls, and holds the last
            // result. Hold returns the held cell and its connection, and the connection is kept
            // through collect.
            var holdedTuple = 
            currentRelativePos.updates.Map(_scrollToChild.ObjectFromPosition).Filter(v => v != null).Hold(currentObj);
            currentActiveObject = holdedTuple.Item1;
            collect = holdedTuple.Item2;
            for (int i = 0; i < _children.Length; i++) {
                // Declared inside the loop so that each lambda captures its own child.
                MenuChild scrollable = _children[i];
                // Each child shows itself only while IsVisibleOnScreen is true for the current
                // position.
                collect = currentRelativePos.Map(p =>_scrollToChild.IsVisibleOnScreen(scrollable, p)).Bind(scrollable.SetVisibility);
                // Only the active child keeps its raycaster enabled, so input reaches that screen
                // alone.
                collect = currentActiveObject.Bind(val => { scrollable.raycaster.enabled = scrollable == val;});
            }
        }

        
        
        

        private void InitMenuChildren()
        {
            for (int i = 0; i < _children.Length; i++)
            {
                _children[i].Init();
                _children[i].Changed += OnChildrenStateChanged;
            }

            // The menu opens on the child at index 2, which becomes the current child before any
            // visibility event arrives. _activeChildContentRectTransform stays null until a child
            // reports itself active, so the backdrops stay hidden until then.
            _children[2].SetActive(true);
            _currentMenuChild = _children[2];
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Pointer events on the menu surface go to the child that ScrollToChild currently
            // holds. They are dropped when that object is missing or is not a MenuChild.
            var menuChild = GetCurrentMenuChild();
            if (menuChild != null) menuChild.OnPointerDown(eventData);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            var menuChild = GetCurrentMenuChild();
            if (menuChild != null) menuChild.OnPointerClick(eventData);
        }

        private MenuChild GetCurrentMenuChild()
        {
            if (_scrollToChild.CurrentScrollableObject == null) return null;
            var menuChild = _scrollToChild.CurrentScrollableObject as MenuChild;
            if (menuChild == null) return null;
            return menuChild;
        }
        

        private void Update()
        {
            UpdateBackgroundResourcesAlpha();

            //меняем значение фона навигационных кнопок если необходимо скрыть их 
            UpdateNavigationButtonsAlpha();

            // Skipped until InitScrollVisibilityWithDelay sets scrollsInitialized, so neither the
            // background shift nor the visibility bindings see position changes before then.
            if (scrollsInitialized) currentRelativePos.value = _scrollToChild.GetNormalizedPosition();
        }

        public void ScrollToChildMenu(GameObject go)
        {
            _scrollToChild.ScrollToChildMenu(go);
        }

        public void ScrollToExpeditions() { ScrollToChildMenu(menuExpeditions.gameObject);}
        public void ScrollToShop() { ScrollToChildMenu(menuShop.gameObject);}

        private void OnPointerDownActions(BaseEventData e)
        {
        }

        private void OnChildrenStateChanged(object sender, ScrollableObjectEventArgs e)
        {
            switch (e.EventType)
            {
                case ScrollableObjectEventTypeEnum.VisibilityChanged:
                    // Only a VisibilityChanged event that makes a child active changes the current
                    // child and the content rect read by the alpha updates.
                    if (e.IsActive)
                    {
                        _currentMenuChild = sender as MenuChild;
                        _activeChildContentRectTransform = _currentMenuChild.ContentRectTransform;
                        GameCore.Instance.Analytics.LogChangeMenu(((ScrollableObject)sender).gameObject.name);
                    }
                    break;
            }
            // Screen analytics are keyed on the GameObject name, so renaming a child in the scene
            // drops its show and close events. This switch runs for every event type, not only
            // VisibilityChanged.
            switch (((ScrollableObject) sender).gameObject.name)
            {
                case "MenuShop":
                    if (e.IsActive)
                    {
                        GameCore.Instance.Analytics.AddCallPlace("MenuShop");
                        GameCore.Instance.Analytics.LogShowScreenShop();
                    }
                    else
                    {
                        GameCore.Instance.Analytics.LogCloseScreenShop();
                    }
                    break;
                case "MenuCards":
                    if(e.IsActive)
                    {
                        GameCore.Instance.Analytics.LogShowScreenCards();
                    }
                    else
                    {
                        GameCore.Instance.Analytics.LogCloseScreenCards();
                    }
                    break;
                case "MenuBattle":
                    if(e.IsActive)
                    {
                        GameCore.Instance.Analytics.LogShowScreenBattle();
                    }
                    else
                    {
                        GameCore.Instance.Analytics.LogCloseScreenBattle();
                    }
                    break;
                case "MenuExpeditions":
                    if(e.IsActive)
                    {
                        GameCore.Instance.Analytics.LogShowScreenExpeditions();
                    }
                    else
                    {
                        GameCore.Instance.Analytics.LogCloseScreenExpeditions();
                    }
                    break;
            }
        }
        
        private void UpdateBackgroundResourcesAlpha()
        {
            float targetAlpha = 0;

            if (_activeChildContentRectTransform != null)
            {
                //проверяем нет ли необходимости менять состояние затемнения блока ресурсов
                if (_currentMenuChild.NeedToBlackOutResources)
                {
                    // Darkening grows with vertical scroll at 0.01 per unit of anchored y, clamped
                    // to 1. Example: y = 50 gives 0.5, and y of 100 or more gives 1.
                    if (_activeChildContentRectTransform.anchoredPosition.y > 0)
                    {
                        targetAlpha = Mathf.Clamp(_activeChildContentRectTransform.anchoredPosition.y * 0.01f, 0f, 1f);
                    }
                    
                    // Horizontal distance between the strip and this child; while the strip sits
                    // between screens, the darkening is reduced.
                    float dif = Mathf.Abs(_content.localPosition.x - _currentMenuChild.GetLocalPosition().x);

                    if (targetAlpha != 0 && dif > 1)
                    {
                        if (dif > 500)
                        { 
                            targetAlpha = 0; 
                        }
                        else
                        {
                            // The reduction is 0.2 percent per unit of offset and reaches zero at
                            // 500, so it meets the cut-off above. Example: alpha 1 with dif 250
                            // gives deviation 50 and alpha 0.5.
                            float deviation = dif * 0.2f;
                            targetAlpha = targetAlpha / 100 * (100 - deviation);
                        }
                    }
                }
            }
            
            _backgroundResources.alpha = targetAlpha;
        }

        private void UpdateNavigationButtonsAlpha()
        {
            float targetAlpha = 0;

            if (_activeChildContentRectTransform != null)
            {
                // Reference screen height. dif is how far the content's bottom edge sits above
                // this line, clamped at 0.
                float backPosY = 1920;

                float dif = backPosY - (_activeChildContentRectTransform.rect.size.y - _activeChildContentRectTransform.anchoredPosition.y);

                if (dif < 0)
                {
                    dif = 0;
                }

                // Alpha falls linearly from 1 to 0 as dif goes from 0 to _backHeight. Example:
                // content of height 3000 scrolled to y 1166 leaves 1834, so dif is 86 and alpha is
                // 0.5. Unscrolled, dif is negative, is clamped to 0, and alpha is 1.
                if (dif < _backHeight)
                {
                    targetAlpha = Mathf.Clamp((_backHeight - dif) / _backHeight, 0, 1);
                }

                // Same horizontal fade as UpdateBackgroundResourcesAlpha: zero beyond 500 units,
                // otherwise reduced by 0.2 percent per unit.
                float xDif = Mathf.Abs(_content.localPosition.x - _currentMenuChild.GetLocalPosition().x);

                if (targetAlpha != 0 && xDif > 1)
                {
                    if (xDif > 500)
                    { 
                        targetAlpha = 0; 
                    }
                    else
                    {
                        float deviation = xDif * 0.2f;
                        targetAlpha = targetAlpha / 100 * (100 - deviation);
                    }
                }
            }
            
            _backgroundNavigationButtons.alpha = targetAlpha;
        }
    }
}
