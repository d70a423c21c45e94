/*
 * Battle tab of the main menu. It shows a miniland for the current deck's island, and its dot
 * menu, leagues panel and combat search state are driven by bool flags on one animator. SelfInit
 * builds the miniland and subscribes to island changes and backend messages; OnDestroy removes
 * both subscriptions. The battle button either starts a tutor training battle or, when the deck
 * holds 30 card ids, asks the backend to start combat. A CombatSearching message then hides the
 * HUD, locks dragging and shows the waiting time until the stop button cancels the search.
 */
using System.Collections;
using Assets.Scripts.Cards;
using Assets.Scripts.Islands;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Islands;
using Assets.Scripts.Tutor.Addons;
using Assets.Scripts.UI_new.ChildMenus.Battle.LeagueInfo;
using Assets.Scripts.UI_new.Extensions.Scroll;
using Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects;
using Assets.Scripts.UI_new.MenuMain;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.ChangeName;
using Assets.Scripts.UI_new.Popups.LeagueInfo;
using Assets.Scripts.UI_new.Popups.Message;
using UnityEngine;
using LorbeRen;
using Assets.Scripts.Tutor;
using TMPro;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Assets.Scripts.UI_new.Audio.Menu;

namespace Assets.Scripts.UI_new.ChildMenus.Battle {
    public class MenuBattle : MenuChild {
        /// <summary>
        /// Root scroll view of the menus. Its ScrollToChild component is fetched once in SelfInit,
        /// and both are locked and unlocked together by DisableScrolling and EnableScrolling.
        /// </summary>
        [SerializeField] private CancellableScrollRect rootScrollRect;
        private ScrollToChild rootScrollRectScrollToChildComponent;

        [UnityEngine.Header("Inner objects")]
        [SerializeField]
        private GameObject _dropDownMenu;

        /// <summary>
        /// The leagues panel is switched inactive half a second after SelfInit and again half a
        /// second after each close.
        /// </summary>
        [SerializeField]
        private PopupLeagues _leagueInfo;

        [UnityEngine.Header("Miniland")]
        [SerializeField]
        private Transform _minilandAnchor;

        [UnityEngine.Header("Combat searching")]
        [SerializeField]
        private TextMeshProUGUI _waitingTime;

        [UnityEngine.Header("Animations")]
        [SerializeField]
        private Animator _battleAnimator;

        [UnityEngine.Header("Scrolling")]
        [SerializeField]
        private MenuChild _menuCards;

        [UnityEngine.Header("Audio")]
        [SerializeField]
        private AudioClip _audioClipSettingsOpen;

        [SerializeField]
        private AudioClip _audioClipSettingsClose;

        [SerializeField]
        private AudioClip _audioClipSwipeUp;

        [SerializeField]
        private AudioClip _audioClipSwipeDown;

        [UnityEngine.Header("Hud")]
        [SerializeField]
        private Hud _hud;

        [UnityEngine.Header("Audio")]
        [SerializeField] 
        private IslandThemeManager _islandThemeManager;

        [SerializeField] 
        private RectTransform buttonBattle;
        
        [UnityEngine.Header("Haloween")]
        [SerializeField] private ParticleSystem halloweenButtonOverlay;

        /// <summary>
        /// The current miniland instance, destroyed and replaced whenever the deck's island
        /// changes.
        /// </summary>
        private GameObject _miniland;
        
        /// <summary>
        /// Bool parameter names on _battleAnimator; CombatSearching is also passed to Play as a
        /// state name.
        /// </summary>
        private const string AnimatorKeyCombatSearching = "CombatSearching";
        private const string AnimatorKeyLeagueInfo = "LeagueInfoOpened";
        private const string AnimatorKeyMenu = "MenuOpened";
        
        private GameObject newYearOverlay;
        private GameObject halloweenOverlay;
        
        private string newYearOverlayParadisePrefabPath = "Prefabs/NewYear/Menu/Paradise/ParadiseLayer";
        private string newYearOverlayArcticPrefabPath = "Prefabs/NewYear/Menu/Arctic/ArcticLayer";
        private string newYearOverlayDisneyLandPrefabPath = "Prefabs/NewYear/Menu/DisneyLand/DisneyLandLayer";

        protected override void SelfInit()
        {
            // Must run before any call to EnableScrolling or DisableScrolling, because both use
            // this component.
            rootScrollRectScrollToChildComponent = rootScrollRect.GetComponent<ScrollToChild>();
            
            _islandThemeManager.Init();
            
            // The miniland is built right away rather than on the first island change event.
            UpdateMiniland();

            GameCore.Instance.IslandManager.Changed += OnIslandChanged;
            MessageManager.Instance.MessageReceived += OnMessageReceived;
            
            // Whatever the panel's active state is in the scene, it ends up inactive after half a
            // second.
            StartCoroutine(DisableLeague());
        }

        private IEnumerator DisableLeague()
        {
            yield return new WaitForSeconds(0.5f);
            _leagueInfo.gameObject.SetActive(false);
        }

        /// <summary>
        /// A press anywhere outside the dropdown closes an open dot menu; presses on the dropdown
        /// itself are left to its buttons.
        /// </summary>
        protected override void OnPointerDownActions(PointerEventData e)
        {
            if (!e.hovered.Contains(_dropDownMenu) && _battleAnimator.GetBool(AnimatorKeyMenu))
            {
                SoundManager.PlaySound(SoundTypes.UI,_audioClipSettingsClose);
                _battleAnimator.SetBool(AnimatorKeyMenu, false);
                GameCore.Instance.Analytics.LogCloseDotMenu();
            }
        }

        /// <summary>
        /// On leaving the tab, an open dot menu is closed with its sound and the leagues flag is
        /// cleared. Unlike OnPointerDownActions, no analytics event is logged here.
        /// </summary>
        protected override void Deactivate()
        {
            base.Deactivate();

            if (_battleAnimator.GetBool(AnimatorKeyMenu))
            {
                SoundManager.PlaySound(SoundTypes.UI,_audioClipSettingsClose);
                _battleAnimator.SetBool(AnimatorKeyMenu, false);
            }

            if (_battleAnimator.GetBool(AnimatorKeyLeagueInfo))
            {
                _battleAnimator.SetBool(AnimatorKeyLeagueInfo, false);
            }
        }

        public override void SetVisibility(bool visibility)
        {
            base.SetVisibility(visibility);
            
            // The miniland sits under its own anchor, so it has to be toggled along with the base
            // visibility.
            Utils.SetActiveSafe(_minilandAnchor.gameObject, visibility);
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            var messageType = e.MessageType;

            switch (messageType)
            {
                // CombatSearching is the only message type handled; every other type is ignored.
                case ReceivedMessageTypeEnum.CombatSearching:
                    _hud.HideHud();
                    ParentScrollToChild.DisableDrag();

                    GameCore.Instance.IsCombatSearching = true;

                    var characteristics = e.Message as MessageBackendCombatSearching;

                    // The search flag is set and the menu and leagues flags are cleared. Play then
                    // jumps straight to the CombatSearching state instead of waiting for a
                    // transition.
                    _battleAnimator.SetBool(AnimatorKeyCombatSearching, true);
                    _battleAnimator.SetBool(AnimatorKeyMenu, false);
                    _battleAnimator.SetBool(AnimatorKeyLeagueInfo, false);
                    
                    _battleAnimator.Play(AnimatorKeyCombatSearching);

                    _waitingTime.text = characteristics.Time.ToString();
                    break;
            }
        }
        
        private void OnIslandChanged(object sender, global::System.EventArgs args)
        {
            // Only events carrying IslandmanagerEventArgs rebuild the miniland; plain EventArgs
            // are ignored.
            if (args as IslandmanagerEventArgs != null)
            {
                UpdateMiniland();
            }
        }

        private void UpdateMiniland()
        {
            // With no current deck there is no island to look up, so the existing miniland stays
            // as it is.
            if (GameCore.Instance.CardManager.CurrentDeck == null)
            {
                return;
            }

            var islandId = GameCore.Instance.CardManager.CurrentDeck.Islandid;
           
            var data = IslandGraphicDataStorage.GetDataByIslandId(islandId);

            if (data == null)
                return;

            // The old instance is destroyed immediately rather than at the end of the frame, so
            // the old and new minilands never share the anchor. If the island has no prefab, the
            // anchor stays empty.
            DestroyImmediate(_miniland);
            var prefab = data.MinilandPrefab;
            if (prefab != null)
            {
                _miniland = Instantiate(prefab);
                // The prefab's scale is captured before reparenting because SetParent keeps the
                // world transform and would change localScale; the scale is restored afterwards.
                Vector3 localScale = _miniland.transform.localScale;
                
                _miniland.transform.SetParent(_minilandAnchor.transform);
                _miniland.transform.localPosition = Vector3.zero;
                _miniland.transform.localScale = localScale;

                var animator = _miniland.GetComponent<AtlasAnimator>();
                // Only a miniland that has an AtlasAnimator is initialised, played on TRACKER and
                // explicitly activated; any other keeps the prefab's active state.
                if (animator != null)
                {
                    animator.Initialize();
                    animator.Play("TRACKER");
                    _miniland.SetActive(true);
                }
            }
        }
        
        private void UpdateNewYear(IslandIdEnum currentDeckIslandID)
        {
            string path = null;
            switch (currentDeckIslandID)
            {
                case IslandIdEnum.Arctic_01:
                    path = newYearOverlayArcticPrefabPath;
                    break;

                case IslandIdEnum.Lunapark_02:
                    path = newYearOverlayDisneyLandPrefabPath;
                    break;

                case IslandIdEnum.Paradise_03:
                    path = newYearOverlayParadisePrefabPath;
                    break;

                case IslandIdEnum.Temple_04:
                    break;
            }

            if (newYearOverlay != null)
            {
                Destroy(newYearOverlay);
            }

            if (path != null)
            {
                var prefab = Resources.Load<GameObject>(path);
                newYearOverlay = Instantiate(prefab, _minilandAnchor, false);
            }
        }

        private void UpdateHaloween(IslandIdEnum currentDeckIslandID)
        { 
            string path = "Prefabs/UI_new/UI_FX/Ui_FX_Halloween_BATTLE_MENU/";

            switch (currentDeckIslandID)
            {
                case IslandIdEnum.Arctic_01:
                    path += "arctic_minilandHalloween/arctic_miniland_mask_Halloween";
                    break;

                case IslandIdEnum.Lunapark_02:
                    path += "disney_minilandHalloween/disney_miniland_mask_Halloween";
                    break;

                case IslandIdEnum.Paradise_03:
                    path += "paradise_minilandHalloween/Paradise_miniland_mask_Halloween";
                    break;
            }

            if (halloweenOverlay != null)
            {
                Destroy(halloweenOverlay);
            }

            var loadGO = Resources.Load<GameObject>(path);
            halloweenOverlay = Instantiate(loadGO, _minilandAnchor, false);
            halloweenOverlay.transform.localPosition -= new Vector3(0, 2, 0);
        }

        private void OnDestroy()
        {
            // Removes the handlers added in SelfInit so that the island manager and message
            // manager no longer call into a destroyed menu.
            GameCore.Instance.IslandManager.Changed -= OnIslandChanged;
            MessageManager.Instance.MessageReceived -= OnMessageReceived;
        }

        /// <summary>
        /// Toggles the dot menu; each branch plays its own sound and logs an open or a close.
        /// </summary>
        public void OnButtonMenuClick() {
            if (_battleAnimator.GetBool(AnimatorKeyMenu))
            {
                SoundManager.PlaySound(SoundTypes.UI,_audioClipSettingsClose);
                _battleAnimator.SetBool(AnimatorKeyMenu, false);

                GameCore.Instance.Analytics.LogCloseDotMenu();
            }
            else
            {
                SoundManager.PlaySound(SoundTypes.UI,_audioClipSettingsOpen);
                _battleAnimator.SetBool(AnimatorKeyMenu, true);

                GameCore.Instance.Analytics.LogOpenDotMenu();
            }
        }
        public void OnButtonBattleClick()
        {
           // Scrolling is locked after a training start or a combat start request. Both not-filled
           // cases leave it alone; the training one returns before reaching the lock.
           bool shouldDisableScrolling = true;
            if (TutorCombatTrainer.CanStartTrainingBattle)
            {
                // Example: in a training that uses the user's deck, 29 cards shows the not-filled
                // popup and returns before scrolling is locked.
                if (TutorCombatTrainer.UseCardsFromUserDeck && GameCore.Instance.CardManager.CurrentDeck.GetCardsId(false).Count < 30)
                {
                    ShowMessageDeckIsNotFilled();
                    return;
                }
                Tutor.Tutor.instance.SendTutorCustomMessage("menu_battle_buttonBattle_clicked");
                // The tutor is told about the click before the delayed scene load begins.
                StartCoroutine(StartTrainingBattleWithDelay());
            }
            else if (GameCore.Instance.CardManager.CurrentDeck.GetCardsId(false).Count == 30)
            {
                GameCore.Instance.Analytics.LogStartSearchCombat();
                MessageManager.Instance.SendMessage(MessageTypeEnum.CombatStart, null);
            }
            else
            {
                ShowMessageDeckIsNotFilled();
                shouldDisableScrolling = false;
            }

            if (shouldDisableScrolling)
            {
                DisableScrolling();
            }
        }

        private IEnumerator StartTrainingBattleWithDelay()
        {
            // Waits two frames before discovering the deck and loading the battle scene.
            yield return null;
            yield return null;
            GameCore.Instance.CardManager.DiscoverCurrentDeck();
            GameCore.Instance.LevelLoader.LoadSceneBattle();
        }

        public void OnButtonStopSearchCombatClick()
        {
            // Reverses the CombatSearching handling: the HUD returns, the flag is cleared, drag
            // and root scrolling are re-enabled, and the backend is told to cancel.
            _hud.ShowHud();

            _battleAnimator.SetBool(AnimatorKeyCombatSearching, false);
            ParentScrollToChild.EnableDrag();

            MessageManager.Instance.SendMessage(MessageTypeEnum.CombatCancel, null);
            GameCore.Instance.IsCombatSearching = false;
            GameCore.Instance.Analytics.LogCancelSearchCombat();
            EnableScrolling();
        }

        public void OnButtonLeagueClick()
        {
            _hud.HideHud();
            _leagueInfo.gameObject.SetActive(true);
            ParentScrollToChild.DisableDrag();

            // Opening the leagues panel also closes an open dot menu with its close sound, but
            // logs no close event.
            if (_battleAnimator.GetBool(AnimatorKeyMenu))
            {
                SoundManager.PlaySound(SoundTypes.UI,_audioClipSettingsClose);
                _battleAnimator.SetBool(AnimatorKeyMenu, false);
            }
            _battleAnimator.SetBool(AnimatorKeyLeagueInfo, true);
            SoundManager.PlaySound(SoundTypes.UI,_audioClipSwipeDown);
            GameCore.Instance.Analytics.LogShowLeaguesMenu();
        }

        public void OnButtonLeagueCloseClick() {
            if (_battleAnimator.GetBool(AnimatorKeyLeagueInfo))
            {
                _battleAnimator.SetBool(AnimatorKeyLeagueInfo, false);
                SoundManager.PlaySound(SoundTypes.UI, _audioClipSwipeUp);
                GameCore.Instance.Analytics.LogCloseLeaguesMenu();
            }

            // Deactivation is scheduled even when the flag was already cleared, for example by
            // Deactivate.
            StartCoroutine(DeactivateLeague());
        }

        private IEnumerator DeactivateLeague()
        {
            // The tutor is notified at once; the panel is deactivated half a second later.
            if (Tutor.Tutor.isTutorActive)
            {
                Tutor.Tutor.instance.SendTutorCustomMessage("menu_leagues_deactivate");
            }
            
            yield return new WaitForSeconds(0.5f);
            _leagueInfo.gameObject.SetActive(false);
        }

        private void ShowMessageDeckIsNotFilled()
        {
            GameCore.Instance.PopupManager.CreatePopup<PopupMessage>(
                new PopupMessageInitArgs(MessageConsts.SheetCards_DeckIsNotFilled,
                    MessageConsts.Button_Add, () => {
                        // The popup's Add button scrolls the parent view to the cards menu.
                        ParentScrollToChild.ScrollToChildMenu(_menuCards);
                    }));
        }

        /// <summary>
        /// Initialises the leagues panel so the player's league badge is highlighted.
        /// </summary>
        private void OnLeagueInfoOpened() {
            _leagueInfo.Init();
        }

        /// <summary>
        /// Resets the leagues panel, then restores the HUD and drag, undoing OnButtonLeagueClick.
        /// </summary>
        public void OnLeagueInfoClosed()
        {
            _leagueInfo.Reset();

            _hud.ShowHud();
            ParentScrollToChild.EnableDrag();
        }

        public void OnButtonChangeNameClick()
        {
            GameCore.Instance.PopupManager.CreatePopup<PopupChangeName>();
        }

        /// <summary>
        /// isScrollingEnable and the ScrollToChild component are always switched together.
        /// </summary>
        private void EnableScrolling()
        {
            rootScrollRect.isScrollingEnable = true;
            rootScrollRectScrollToChildComponent.enabled = true;
        }

        private void DisableScrolling()
        {
            rootScrollRect.isScrollingEnable = false;
            rootScrollRectScrollToChildComponent.enabled = false;
        }
    }

}
