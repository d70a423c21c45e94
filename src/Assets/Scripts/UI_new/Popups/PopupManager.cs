/*
 * Keeps a stack of UI popups. Each popup is loaded by its type from a Resources prefab, placed
 * under a tagged popups root, and tracked in creation order. CreatePopup initializes a popup and
 * subscribes to its Opened, Closed and prepareForClose signals, then either opens it or keeps it
 * as a preloaded singleton. The open and close handlers hide or reshow lower popups and recompute
 * topPopup. They also move the tagged menu root off screen while any active popup asks for that.
 * Sorting orders come from GetSortingOrder in steps of 100 above the popups root canvas, and the
 * file also holds the auth-resolution, waiting and rate-us popups.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.Message;
using ZergRush;
using Eppy;
using Assets.Scripts.UI_new.Popups.ExpeditionIsLaunched;
using Assets.Scripts.UI_new.Popups.NewLeague;
using Assets.Scripts.UI_new.Popups.Loading;
using Assets.Scripts.UI_new.Popups.SingleShop;
using Assets.Scripts.UI_new.Popups.Loyalty;
using Assets.Scripts.UI_new.Popups.TakeResourcesFromShop;
using Assets.Scripts.Tutor;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Shared;
using DG.Tweening;
using TMPro;

namespace Assets.Scripts.UI_new.Popups
{
    /// <summary>
    /// Constructing the manager publishes it through the static instance property, so a later
    /// construction replaces the previous one.
    /// </summary>
    public class PopupManager
    {
        private const string kPopupsPath = "Prefabs/UI_new/Popups/";
        private const string kPopupsRootTag = "PopupsRoot";
        private const string kMenuRootTag = "MenuRoot";

        /// <summary>
        /// Kept in creation order; later entries count as higher in the stack for UpdateTopPopup,
        /// CloseAllPopupsOnTop and ShowPopups. Closed singleton popups stay in the list.
        /// </summary>
        private List<PopupBase> _popups;

        /// <summary>
        /// Maps an exact popup component type to its prefab path under kPopupsPath. CreatePopup
        /// throws for any type that is not listed here.
        /// </summary>
        private Dictionary<global::System.Type, string> _popupPrefabPaths;

        private RectTransform _menuRoot;
        private CanvasGroup _menuRootCanvasGroup;

        private Vector2 _menuDefaultPos; //позиция главного экрана, пока показуется попап
        /// <summary>
        /// Makes HideMenuRoot record the position only once. A second hide would otherwise store
        /// the off-screen position, and ShowMenuRoot could not restore the real one.
        /// </summary>
        private bool _menuRootIsHidden;

        /// <summary>
        /// Observable holder of the last popup in _popups that is neither closed nor
        /// IgnoredInPopupStack; null when there is none.
        /// </summary>
        public Cell<PopupBase> topPopup = new Cell<PopupBase>();

        /// <summary>
        /// Preloaded popups keyed by exact type. Entries whose Unity object was destroyed are
        /// dropped lazily by GetSingletonPopup.
        /// </summary>
        private Dictionary<global::System.Type, PopupBase> _singletonPopups;

        private LayerMask _popupsRootBlockingMask;
        private int _popupsRootSortingLayerID;
        private int _popupsRootSortingOrder; //от этого значения начинаются отсчет
        private int _lastSortingOrder; //это значение каждый попап должен инкрементить на предыдущий и брать у PopupManager
        private const int _sortingOrderStep = 100; //каждый попап инкрементит на это значение
        /// <summary>
        /// Cleared by Clear, so the next Get_layerID_blockingMask reads the root canvas again.
        /// </summary>
        private bool _isSortingOrderInitialized;

        public static PopupManager instance {
            get;
            private set;
        }
        public PopupManager ()
        {
            instance = this;
        	_popups = new List<PopupBase>(8);
        	_singletonPopups = new Dictionary<global::System.Type, PopupBase>();
            InitPopupsDictionary();
        }

        /// <summary>
        /// Shows a message with an OK button. Like CreatePopup, this returns null for blocked
        /// messages while the tutorial is active.
        /// </summary>
        public PopupMessage ShowMessage ( MessageConsts message ) {
            return CreatePopup<PopupMessage>( new PopupMessageInitArgs( message, MessageConsts.Button_Ok ) );
        }
        
        /// <summary>
        /// A live preloaded singleton of type T is returned as is, and args are ignored. Otherwise
        /// the prefab is loaded, instantiated and initialized, then registered and subscribed.
        /// Finally it is either opened or stored as T's singleton without opening.
        /// </summary>
        public T CreatePopup<T> (PopupInitArgs args = null, bool preloadAsSingleton = false) where T : PopupBase {
            T popup = null;

            PopupBase singletonPopup = GetSingletonPopup(typeof(T));
            if (singletonPopup) {
                return (T) singletonPopup;
            }

            // While the tutorial is active, only the MinimalNameLength message may be shown. Any
            // other message, or null args, is logged and yields null, so callers must handle null.
            if ( typeof( PopupMessage ) == typeof( T ) && Tutor.Tutor.isTutorActive ) {
                MessageConsts[] allowedMessages = { MessageConsts.MinimalNameLength };
                
                
                if (args == null || Array.IndexOf( allowedMessages, ((PopupMessageInitArgs)args).MessageText ) == -1 ) {
                    var argsAsString = "null";

                    if ( args != null ) {
                        var message = ((PopupMessageInitArgs)args).MessageText;
                        argsAsString = message.ToString();
                    }

                    Debug.LogError( "Message popups are not allowed during tutorial: " + argsAsString );
                    return null;
                }
            }
                
            // Any failure during load or Init is logged with its stack trace and rethrown, so the
            // popup is never added to _popups.
            try {
                if (!_popupPrefabPaths.ContainsKey(typeof (T))) {
                    throw new UnityException("Unknown popup type: " + typeof (T));
                }

                GameObject go = null;

                string path = kPopupsPath + _popupPrefabPaths[typeof (T)];
                GameObject prefab = Resources.Load(path, typeof (GameObject)) as GameObject;
                if (prefab == null) {
                    throw new Exception("Can't load prefab: " + path);
                }
                T prefabPopup = prefab.GetComponent<T>();
                if (prefabPopup == null) {
                    throw new Exception("Can't load prefab: " + path + ": PopupBase component missed");
                }
                var prefabRT = prefab.GetComponent<RectTransform>();
                Vector2 anchoredPosition = prefabRT.anchoredPosition; //сохраняем позицию префаба
                Vector3 scale = prefabRT.localScale; //сохраняем scale префаба
                Vector2 offsetMin = prefabRT.offsetMin; //сохраняем offsetMin префаба
                Vector2 offsetMax = prefabRT.offsetMax; //сохраняем offsetMax префаба

                GameObject popupsRootGO = GameObject.FindGameObjectWithTag(kPopupsRootTag);
                Transform popupsRoot = popupsRootGO != null ? popupsRootGO.transform : null;
                // A popup goes to the scene root when no object carries the PopupsRoot tag or the
                // prefab sets CreateAsRootObject. Passing false keeps the prefab's local layout
                // relative to the new parent.
                if (popupsRoot != null && !prefabPopup.CreateAsRootObject)
                {
                    go = GameObject.Instantiate(prefab, popupsRoot, false);
                }
                else
                {
                    go = GameObject.Instantiate(prefab);
                }
                prefabRT.anchoredPosition = anchoredPosition; //возвращаем позицию обратно
                prefabRT.localScale = scale; //возвращаем scale обратно
                prefabRT.offsetMin = offsetMin; //возвращаем offsetMin обратно
                prefabRT.offsetMax = offsetMax; //возвращаем offsetMax обратно

                popup = go.GetComponent<T>();
                // Init runs before the popup is added to _popups and before Open.
                popup.Init(args, preloadAsSingleton);
            } catch (Exception e) {
                Debug.LogError( "CreatePopup() exception: " + e.Message + "\n" + e.StackTrace );
                throw;
            }

            _popups.Add(popup);

            popup.Opened += OnPopupOpened;
            popup.Closed += OnPopupClosed;
            // When this popup prepares to close, the popups above it are closed if it sets
            // HideEverithingOnTopOnClose.
            popup.prepareForClose.Listen( () => CloseAllPopupsOnTop( popup ) );

            if (preloadAsSingleton)
            {
            	// The early return above ensures no live entry exists for T, and dead entries were
            	// removed, so Add cannot hit a duplicate key.
            	_singletonPopups.Add(typeof(T), popup);
            }
            else
            {
            	popup.Open();
            }

            return popup;
        }

		/// <summary>
		/// Uses Unity's object truth test, so a destroyed popup counts as missing: its entry is
		/// removed. The destroyed reference is still returned, but it tests false.
		/// </summary>
		public PopupBase GetSingletonPopup(global::System.Type T)
		{
			PopupBase result = null;
			if (_singletonPopups != null &&
				_singletonPopups.TryGetValue(T, out result) &&
                !result)
			{
				_singletonPopups.Remove(T);
			}

			return result;
		}

		/// <summary>
		/// Works only for popups preloaded with preloadAsSingleton; other types only log an error.
		/// </summary>
		public void OpenSingletonPopup<T>() where T : PopupBase
		{
			PopupBase popup = GetSingletonPopup(typeof(T));
			if (!popup)
			{
				Debug.LogError("Can't open non-singleton popup: " + typeof(T).Name);
				return;
			}

			popup.Open();
		}

		/// <summary>
		/// Same rule as OpenSingletonPopup. The popup stays registered, so it can be opened again.
		/// </summary>
		public void CloseSingletonPopup<T>() where T : PopupBase
		{
			PopupBase popup = GetSingletonPopup(typeof(T));
			if (!popup)
			{
				Debug.LogError("Can't close non-singleton popup: " + typeof(T).Name);
				return;
			}
			
			popup.Close();
		}
        void ResetSortingOrder()
        {
            _isSortingOrderInitialized = false;
        }
        /// <summary>
        /// Reads the sorting layer and order of the Canvas above PopupsRoot once. If the root or
        /// its canvas is missing, it logs and leaves the flag false, so the next call retries.
        /// </summary>
        void InitSortingOrder()
        {
            if (_isSortingOrderInitialized)
                return;

            GameObject popupsRoot = GameObject.FindGameObjectWithTag(kPopupsRootTag);
            if (!popupsRoot)
            {
                Debug.LogError(this.GetType()
                    .Name + ": Can't find PopupsRoot");
                return;
            }
            var popupRootCanvas = popupsRoot.GetComponentInParent<Canvas>();
            if (!popupRootCanvas)
            {
                Debug.LogError(this.GetType().Name + ": PopupsRoot canvas not found.");
                return;
            }
            // The flag is never set here, so this lookup runs again on every call.
            _popupsRootSortingLayerID = popupRootCanvas.sortingLayerID;
            _popupsRootSortingOrder = popupRootCanvas.sortingOrder;

            // Seeds the counter from popups that are already visible, so new orders start above
            // them.
            FindGreatestSortingOrder();
           
            // Prefers the raycaster's blocking mask. Otherwise it uses the physics layer named
            // like the sorting layer: a layer at index 8 gives mask 256, and no such layer gives
            // 0.
            var raycaster = popupsRoot.GetComponentInParent<GraphicRaycasterExtended>();
            if (raycaster == null)
            {
                Debug.LogWarning("GraphicRaycasterExtended not found on PopupsRoot");
                var layerName = SortingLayer.IDToName(_popupsRootSortingLayerID);
                var layer = LayerMask.NameToLayer(layerName);
                _popupsRootBlockingMask = layer != -1 ? 1 << layer : 0;
            }
            else
            {
                _popupsRootBlockingMask = raycaster.blockingMask;
            }
        }

        /// <summary>
        /// Starts one step below the root order, so with nothing visible the next GetSortingOrder
        /// returns exactly the root order. Example: root order 10 gives −90, then 10, then 110.
        /// Hidden popups are skipped, so their orders can be handed out again.
        /// </summary>
        void FindGreatestSortingOrder()
        {
            _lastSortingOrder = _popupsRootSortingOrder - _sortingOrderStep;
            foreach (var popup in _popups)
            {
                if (popup.IsHidden)
                {
                    continue;
                }
                _lastSortingOrder = Mathf.Max(_lastSortingOrder, popup.sortingOrder);
            }
        }

        /// <summary>
        /// This is the only call that triggers InitSortingOrder.
        /// </summary>
        public Eppy.Tuple<int, LayerMask> Get_layerID_blockingMask ()
        {
            InitSortingOrder();
            return new Eppy.Tuple<int, LayerMask>(_popupsRootSortingLayerID, _popupsRootBlockingMask);
        }
        /// <summary>
        /// GetSortingOrder does not initialize itself. Before any initialization it counts up from
        /// the field default of 0, giving 100 first.
        /// </summary>
        public int GetSortingOrder ()
        {
            _lastSortingOrder += _sortingOrderStep;
            return _lastSortingOrder;
        }

        /// <summary>
        /// Forgets all popups and cached roots without closing or destroying them, and without
        /// removing the event subscriptions made on them. The menu root is found by tag again on
        /// next use.
        /// </summary>
        public void Clear()
        {
            _popups.Clear();
            _singletonPopups.Clear();
            topPopup.value = null;
            _menuRoot = null;
            _menuRootCanvasGroup = null;
            _menuRootIsHidden = false;
            ResetSortingOrder();
        }

		private void InitPopupsDictionary()
		{
			_popupPrefabPaths = new Dictionary<global::System.Type, string>()
            {
                {typeof(WinLose.PopupWinLose), "PopupWinLose"},
                {typeof(PopupRatings), "Ratings/PopupRatings"},
                { typeof( PlayerProfile.PopupPlayerProfile ), "PlayerProfile/PopupPlayerProfile" },
                {typeof(UpgradeCard.PopupUpgradeCard), "UpgradeCard/PopupUpgradeCard"},
                {typeof(ChangeName.PopupChangeName), "PopupChangeName"},
                {typeof(CardInfo.PopupCardsInformation), "CardInfo/PopupCardInfo" },
                {typeof(PopupMessage), "PopupMessage"},
                {typeof(SelectIsland.PopupSelectIsland), "SelectIsland/PopupSelectIsland"},
                {typeof(SearchCombat.PopupSearchCombat), "PopupSearchCombat"},
                {typeof(PopupExpeditionIsLaunched), "PopupExpeditionIsLaunched"},
                {typeof(BuyResources.PopupBuyResources), "PopupBuyResources"},
                {typeof(BuyBooster.PopupBuyBooster), "BuyBooster/PopupBuyBooster"},
                {typeof(TakeCardsFromShop.PopupTakeCardsFromShop), "TakeCardsFromShop/PopupTakeCardsFromShop"},
                {typeof(TakeResourcesFromShop.PopupTakeResourcesFromShop), "TakeResourcesFromShop/PopupTakeResourcesFromShop"},
                {typeof(PopupNewLeague), "NewLeague/PopupNewLeague"},
                { typeof( LeagueInfo.PopupLeagueInfo ), "LeagueInfo/PopupLeagueInfo"},
                {typeof(PopupSingleShop), "PopupSingleShop"},
                {typeof(PopupLoyalty), "Loyalty/PopupLoyalty"},
                {typeof(PopupLoading), "PopupLoading"},
                {typeof(PopupLoadingFake), "PopupLoadingFake"},
                {typeof(NoConnection.PopupNoConnection), "NoConnection/PopupNoConnection"},
                {typeof(Options.PopupOptions), "Options/PopupOptions"},
                {typeof(RateUs.PopupRateUs), "PopupRateUs"},
                {typeof(NegativeReview.PopupNegativeReview), "PopupNegativeReview"},
                {typeof(ResourceHint.PopupResourceHint), "PopupResourceHint"},
                {typeof(PopupExpeditionIsNotReady), "PopupExpeditionIsNotReady"},
                {typeof(PopupResolveAuth), "PopupResolveAuth"},
                {typeof(PopupWaitingForOpponent), "PopupWaitingForOpponent"},
                {typeof(PopupDailyTasks), "PopupDailyTasks"},
                {typeof(PopupDailyTaskCardReward), "PopupDailyTaskCardReward"}
            };
		}

        /// <summary>
        /// Lower popups are hidden before topPopup is recomputed, and the menu root is hidden only
        /// if some active popup requires it.
        /// </summary>
        private void OnPopupOpened(object sender, EventArgs e)
        {
            PopupBase popup = sender as PopupBase;
            if (popup == null)
            {
                return;
            }

            if (popup.NeedToHideOtherPopups)
            {
                HidePopupsExceptThis(popup);
            }
            UpdateTopPopup();

            if (NeedToHideMenuRoot())
            {
                HideMenuRoot();
            }

        }

        private void OnPopupClosed(object sender, EventArgs e)
        {
            PopupBase popup = sender as PopupBase;
            if (popup == null)
            {
                return;
            }

            // Singletons stay in the list, so they keep their stack position when reopened; other
            // popups are removed.
            if (!GetSingletonPopup(popup.GetType()))
            {
                _popups.Remove(popup);   
            }
            
            UpdateTopPopup();

            // Recomputed so the next popup gets an order just above the popups still visible.
            FindGreatestSortingOrder();

            if (!NeedToHideMenuRoot())
            {
                ShowMenuRoot();
            }

            if (popup.NeedToHideOtherPopups)
            {
                // Lower popups come back only if the closed popup was the one that hid them.
                ShowPopups();
            }
        }

        private void UpdateTopPopup()
        {
            // Searches from the end, since later entries sit higher in the stack.
            var index = _popups.FindLastIndex(p => !p.IgnoredInPopupStack && !p.IsClosed);
            topPopup.value = index != -1 ? _popups[index] : null;
        }

        /// <summary>
        /// True as soon as any open popup that is not IgnoredInPopupStack sets NeedToHideMenuRoot.
        /// </summary>
        private bool NeedToHideMenuRoot()
        {
            bool forceHideMenu = false;
            foreach (PopupBase popup in _popups)
            {
                if (popup.IgnoredInPopupStack)
                { 
                    continue;
                }

                if (popup.IsClosed)
                {
                    continue;
                }
                
                if (popup.NeedToHideMenuRoot)
                {
                    forceHideMenu = true;
                    break;
                }
            }

            return forceHideMenu;
        }

        /// <summary>
        /// Closes every popup created after this one, from the top down, and stops at the popup
        /// itself. Popups that are IgnoredInPopupStack are left open. Walking backward keeps the
        /// lower indices stable if closing removes entries from the tail.
        /// </summary>
        void CloseAllPopupsOnTop ( PopupBase popup)
        {
            if (!popup.HideEverithingOnTopOnClose)
            {
                return;
            }
            // Stops a popup that is no longer tracked, for example after Clear, from closing the
            // whole stack.
            if (!_popups.Contains(popup))
            {
                return;
            }
            
            for (int i = _popups.Count - 1; i >= 0; i--)
            {
                if (_popups[i] == popup)
                {
                    break;
                }
                if(_popups[i].IgnoredInPopupStack)
                    continue;
                _popups[i].Close();
            }
        }

        /// <summary>
        /// Matches the exact runtime type only, so subclasses are not found. Closed singletons can
        /// still be returned.
        /// </summary>
        public T GetFirstPopupOfType<T>() where T : PopupBase 
        {
            var index = _popups.FindIndex( p => p.GetType() == typeof( T ) );
            return index != -1 ? (T) _popups[index] : null;
        }

        /// <summary>
        /// Restores the position saved by HideMenuRoot. If no menu root can be found, the hidden
        /// flag stays set.
        /// </summary>
        public void ShowMenuRoot()
        {
            if (!_menuRootIsHidden)
            {
                return;
            }

            var menuRoot = GetMenuRoot();
            if (menuRoot != null)
            {
                menuRoot.anchoredPosition = _menuDefaultPos;
                _menuRootIsHidden = false;
            }
        }

        /// <summary>
        /// Hides the menu root by moving it far off screen rather than deactivating it, after
        /// saving its position for ShowMenuRoot.
        /// </summary>
        public void HideMenuRoot()
        {
            if (_menuRootIsHidden)
            {
                return;
            }
            var menuRoot = GetMenuRoot();
            if (menuRoot != null)
            {
                _menuDefaultPos = menuRoot.anchoredPosition;
                menuRoot.anchoredPosition = new Vector2( -5000, -5000);
                _menuRootIsHidden = true;
            }
        }

        private void SetMainRootTransparency(bool transparent)
        {
            var canvasGroup = GetMenuRootCanvasGroup();
            if (transparent)
            {
                canvasGroup.alpha = 0.25f;
            }
            else
            {
                canvasGroup.alpha = 1f;
            }
        }

        /// <summary>
        /// Cached after the first tag lookup. The Unity truth test makes a destroyed cached root
        /// trigger a fresh lookup.
        /// </summary>
        RectTransform GetMenuRoot()
        {
            if (_menuRoot)
            {
                return _menuRoot;
            }
            GameObject menuRootGO = GameObject.FindGameObjectWithTag(kMenuRootTag);
            if ( menuRootGO != null)
            {
                _menuRoot = menuRootGO.GetComponent<RectTransform>();
            }
            
            return _menuRoot;
        }

        CanvasGroup GetMenuRootCanvasGroup()
        {
            if (_menuRootCanvasGroup)
            {
                return _menuRootCanvasGroup;
            }
            var menuRoot = GetMenuRoot();
            if (menuRoot != null)
            {
                _menuRootCanvasGroup = menuRoot.GetComponent<CanvasGroup>();
            }
            return _menuRootCanvasGroup;
        }

	    /// <summary>
	    /// Hides every other popup that is open and not already hidden, whether it lies below or
	    /// above the given popup.
	    /// </summary>
	    private void HidePopupsExceptThis(PopupBase popup)
	    {
            for (int i = 0; i < _popups.Count; i++)
            {
                PopupBase popupToHide = _popups[i];

                if (popupToHide == popup)
                {
                    continue;
                }

                if (popupToHide.IsClosed)
                {
                    continue;
                }

                if (popupToHide.IsHidden)
                {
                    continue;
                }

                popupToHide.Hide();
            }
	    }

	    /// <summary>
	    /// Walks from the top down, reshowing hidden open popups, and stops after an open popup
	    /// that hides others. Example: with A, B and C where B and C hide others, closing C reshows
	    /// B and stops, so A stays hidden.
	    /// </summary>
	    private void ShowPopups()
	    {
	        for (int i = _popups.Count - 1; i > -1; i--)
	        {
	            PopupBase popupToShow = _popups[i];

	            if (popupToShow.IsClosed)
	            {
	                continue;
	            }

	            if (popupToShow.IsHidden)
	            {
	                popupToShow.Show();
	            }

	            if (popupToShow.NeedToHideOtherPopups)
	            {
	                break;
	            }
	        }
        }
    }
}

/// <summary>
/// Carries the conflicting account data that PopupResolveAuth shows.
/// </summary>
public class PopupResolveAuthArgs : PopupInitArgs
{
    public MessageAuthDiscrepancy message;

    public PopupResolveAuthArgs()
    {
    }
}

/// <summary>
/// The decision cell starts as Unknown and is set by one of the two buttons before Close. A close
/// without a button press turns Unknown into Cancel.
/// </summary>
public class PopupResolveAuth : PopupBase
{
    public TextMeshProUGUI bodyText;
    public TextMeshProUGUI buttonCurrentText;
    public TextMeshProUGUI buttonOldText;

    public Cell<AuthResolveDecisionType> decision = new Cell<AuthResolveDecisionType>(AuthResolveDecisionType.Unknown);
    
    protected override void SelfClose()
    {
        if ( decision.value == AuthResolveDecisionType.Unknown )
            decision.value = AuthResolveDecisionType.Cancel;
    }

    protected override void OnInit( PopupInitArgs args )
    {
        var rArgs = args as PopupResolveAuthArgs;
        // Each text comes from a localized template filled with a name and rank: the body and the
        // old-account button use the message's account, and the current-account button uses
        // UserStorage.
        bodyText.text = FillNameAndRank("Popup_Resolve_Auth_Body", rArgs.message.name,
            rArgs.message.rank);
        buttonCurrentText.text = FillNameAndRank("Popup_Resolve_Auth_Use_Curr_Template",
            GameCore.Instance.UserStorage.UserName, GameCore.Instance.UserStorage.Rank);
        buttonOldText.text = FillNameAndRank("Popup_Resolve_Auth_Use_Old_Template", rArgs.message.name,
            rArgs.message.rank);

    }

    /// <summary>
    /// Replaces the %name and %rank placeholders in the localized text. Example: "%name (%rank)"
    /// with "X" and 5 becomes "X (5)".
    /// </summary>
    string FillNameAndRank(string key, string name, int rank)
    {
        string bodyText = SmartLocalization.LanguageManager.Instance.GetTextValue(key);
        bodyText = bodyText.Replace("%name", name);
        bodyText = bodyText.Replace("%rank", rank.ToString());
        return bodyText;
    }


    /// <summary>
    /// The decision is set before Close, so it is already final when closing runs.
    /// </summary>
    public void OnUseGcUser() {
        decision.value = AuthResolveDecisionType.TakeUserFromGcAuth;
        Close();
    }

    public void OnUseLocalUser()
    {
        decision.value = AuthResolveDecisionType.TakeLocalUserAndIgnoreGc;
        Close();
    }
}

/// <summary>
/// Shown while waiting for an opponent. It starts transparent and fades in only after 0.8 s, so a
/// short wait never shows it.
/// </summary>
public class PopupWaitingForOpponent : PopupBase
{
    protected override void SelfClose()
    {
        
    }

    protected override void OnInit(PopupInitArgs args)
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        // Fully transparent at first; the sequence fades it to opaque over 0.4 s after a 0.8 s
        // pause.
        canvasGroup.alpha = 0;
        DOTween.Sequence().AppendInterval(0.8f).Append(canvasGroup.DOFade(1f, 0.4f));
    }

    /// <summary>
    /// Fades out over 0.2 s and calls Close 0.3 s later, so the fade ends before the popup closes.
    /// </summary>
    public void CloseWithDelay()
    {
        StartCoroutine(CloseCoro());
    }

    IEnumerator CloseCoro()
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.DOFade(0f, 0.2f);
        yield return new WaitForSeconds(0.3f);
        Close();
    }
}

namespace Assets.Scripts.UI_new.Popups.RateUs
{
    /// <summary>
    /// _activeStarIndex is zero-based, and −1 means no star is selected.
    /// </summary>
    public class PopupRateUs : PopupBase
    {
        [SerializeField]
        private List<Star> _stars;
        private int _activeStarIndex;
        private const float AnimationDelayStep = 0.05f;

        private static bool RequestNativeRateUsWindow()
        {
            return false;
        }

        /// <summary>
        /// Creates the in-game rating popup when RequestNativeRateUsWindow returns false.
        /// </summary>
        public static void ShowRateUs()
        {
            if (!RequestNativeRateUsWindow())
            {
                GameCore.Instance.PopupManager.CreatePopup<PopupRateUs>();
            }
        }

        protected override void OnInit(PopupInitArgs args)
        {
            _activeStarIndex = -1;
        }

        protected override void SelfClose() { }

        /// <summary>
        /// With no star selected, a message is shown and the popup stays open. Indices 0 to 2,
        /// meaning 1 to 3 stars, open the negative-review popup with the star count. Higher ratings
        /// send a NegativeReview message with empty text and the star count, then open the rating
        /// URL.
        /// </summary>
        public void OnButtonRateClick()
        {
            if (_activeStarIndex == -1)
            {
                GameCore.Instance.PopupManager.CreatePopup<Message.PopupMessage>(
                    new PopupMessageInitArgs(MessageConsts.DidNotSelectRating)
                    );
                return;
            }

            if (_activeStarIndex < 3)
            {
                GameCore.Instance.PopupManager.CreatePopup<NegativeReview.PopupNegativeReview>(
                    new NegativeReview.PopupNegativeRevieweInitArgs(_activeStarIndex + 1)
                );
            }
            else
            {
                MessageManager.Instance.SendMessage(MessageTypeEnum.NegativeReview,
                    SendingMessageData.CreateNegativeReviewData(string.Empty, (byte) (_activeStarIndex + 1)));
                Application.OpenURL(SharedConst.RATEUS_URL);
            }
            
            // Rating writes −1 through SetBattlesWinBeforeRateUs, while OnButtonLaterClick writes
            // 0.
            GameCore.Instance.UserStorage.SetBattlesWinBeforeRateUs(-1);
            Close();
        }

        public void OnButtonLaterClick()
        {
            GameCore.Instance.UserStorage.SetBattlesWinBeforeRateUs(0);
            Close();
        }

        /// <summary>
        /// Animates only the stars between the old and new selection, each one 0.05 s after the
        /// previous. Example: going from 1 to 4 shows stars 2, 3 and 4 at 0, 0.05 and 0.1 s. Going
        /// from 4 to 0 hides stars 4 to 1. Clicking the selected star does nothing.
        /// </summary>
        public void OnStarClicked(int starIndex)
        {
            float delay = 0f;
            if (_activeStarIndex != starIndex)
            {
                if (starIndex > _activeStarIndex)
                {
                    for (int i = _activeStarIndex + 1; i < starIndex + 1; i++)
                    {
                        _stars[i].Show(delay);
                        delay += AnimationDelayStep;
                    }
                }
                else
                {
                    for (int i = _activeStarIndex; i > starIndex; i--)
                    {
                        _stars[i].Hide(delay);
                        delay += AnimationDelayStep;
                    }
                }

                _activeStarIndex = starIndex;
            }
        }
    }

    /// <summary>
    /// Star image starts at scale zero. Show and Hide first kill the tweens tagged with this
    /// gameObject, so fast re-clicks do not leave competing tweens.
    /// </summary>
    [global::System.Serializable]
    public class Star : MonoBehaviour
    {
        private static readonly float afterScaleDelay = 0.1f;
        private static readonly float scale = 0.9f;

        private static readonly Vector3 punchScale = Vector3.one * 0.1f;

        [SerializeField]
        private int _index;
        [SerializeField]
        private Image _star;

        [SerializeField]
        private StarEvent _onClick;

        private void Awake()
        {
            _star.rectTransform.localScale = Vector3.zero;
        }

        public void OnClick()
        {
            // Passes this star's serialized index to the listeners set on _onClick.
            _onClick?.Invoke(_index);
        }

        public void Show(float delay)
        {
            DOTween.Kill(gameObject);
            _star.rectTransform.DOScale(1f, afterScaleDelay).SetDelay(delay).SetId(gameObject);
            // The punch begins once the 0.1 s scale-up has finished, counting from the same delay.
            _star.rectTransform.DOPunchScale(punchScale, 0.34f, 6, 0.1f).SetDelay(afterScaleDelay + delay).SetId(gameObject);
        }

        public void Hide(float delay)
        {
            DOTween.Kill(gameObject);
            _star.rectTransform.DOScale(0, afterScaleDelay).SetDelay(delay).SetId(gameObject);
        }
    }

    /// <summary>
    /// A concrete UnityEvent&lt;int&gt; subclass, so the click event with its int argument can be
    /// serialized and wired in the inspector.
    /// </summary>
    [global::System.Serializable]
    internal class StarEvent : UnityEngine.Events.UnityEvent<int> { }
}
