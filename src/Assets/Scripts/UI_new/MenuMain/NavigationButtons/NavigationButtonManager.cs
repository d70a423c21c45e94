/*
 * Keeps the navigation buttons in step with the scrolled menus. Each NavigationButtonData pairs a
 * MenuChild with its button, and Awake subscribes to the Changed event of every paired menu and
 * highlights the default button. A click highlights its button at once and scrolls the
 * MenuController to the paired menu. The clicked entry is stored in _target, so visibility events
 * from menus passed during the scroll leave the buttons alone. Reactive bindings also scale the
 * expedition and deck badges in or out.
 */
using System;
using Assets.Scripts.System.Cards;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI_new.ChildMenus;
using Assets.Scripts.UI_new.ChildMenus.Expeditions;
using Assets.Scripts.UI_new.Extensions.Scroll.ScrollableObjects;
using Assets.Scripts.UI_new.MenuMain;
using DG.Tweening;
using ZergRush;

namespace Assets.Scripts.UI_new.MenuMain.NavigationButtons
{
    using UnityEngine;

    public class NavigationButtonManager : MonoBehaviour
    {
        [SerializeField] private NavigationButtonData[] _navigationButtonDataSet;
        [SerializeField] private MenuController _menuController = default;
        [SerializeField] private NavigationButton _defaultButton = default;
        [SerializeField] private NavigationButton _expeditionButton = default;
        [SerializeField] private NavigationButton _deckButton = default;

        /// <summary>
        /// Set by a click. While it is non-null, visibility events change no button, and the first
        /// VisibilityChanged from the target's own menu clears it.
        /// </summary>
        private NavigationButtonData _target;
        /// <summary>
        /// The highlighted entry, kept so that the next click can deactivate it.
        /// </summary>
        private NavigationButtonData _currentButton;

        Connections connections = new Connections();
        
        private void Awake()
        {
            foreach (var navigationButtonData in _navigationButtonDataSet)
            {
                // Entries without a menu get neither Init nor a subscription, but they can still
                // be the default button.
                if (navigationButtonData.Menu != null)
                {
                    navigationButtonData.NavigationButton.Init();
                    navigationButtonData.Menu.Changed += OnMenuChanged;
                }

                if (navigationButtonData.NavigationButton == _defaultButton)
                {
                    navigationButtonData.NavigationButton.SetActive(true);
                    _currentButton = navigationButtonData;
                }
            }

            // Badges scale to 1 or 0 over 0.5 s. The tutorial flag is read only at the moment the
            // bound value fires.
            connections.collect = GameCore.Instance.ExpeditionManager.hasFinishedExpedition.Bind(showBadge => {
                if (_expeditionButton != null && _expeditionButton.badge != null) {
                    DOTween.Kill(_expeditionButton.badge);
                    var show = showBadge && !Tutor.Tutor.isTutorActive;
                    _expeditionButton.badge.transform.DOScale(show ? 1 : 0, 0.5f).SetEase(Ease.InOutCubic);
                }
            });
            // The deck badge shows while the count of upgradeable cards is above zero.
            connections.collect = CardManager.cardsForUpgrade.Select(val => val > 0).Bind(hasUpgrades => {
                if (_deckButton != null && _deckButton.badge != null) {
                    DOTween.Kill(_deckButton.badge);
                    var show = hasUpgrades && !Tutor.Tutor.isTutorActive;
                    _deckButton.badge.transform.DOScale(show ? 1 : 0, 0.5f).SetEase(Ease.InOutCubic);
                }
            });
        }

        private void OnDestroy()
        {
            foreach (var navigationButtonData in _navigationButtonDataSet)
            {
                if (navigationButtonData.Menu != null)
                {
                    navigationButtonData.Menu.Changed -= OnMenuChanged;
                }
            }
            
            // Releases the badge bindings collected in Awake, after the menu subscriptions are
            // removed.
            connections.DisconnectAll();
        }

        private void OnMenuChanged(object sender, ScrollableObjectEventArgs e)
        {
            switch (e.EventType)
            {
                case ScrollableObjectEventTypeEnum.VisibilityChanged:
                    OnMenuActivityStateChanged((MenuChild)sender, e.IsActive);
                    break;
            }
        }

        private void OnMenuActivityStateChanged(MenuChild menu, bool state)
        {
            foreach (var navigationButtonData in _navigationButtonDataSet)
            {
                // During a scroll started by a click, the loop only watches for the target's menu
                // and makes no SetActive calls.
                if (_target != null)
                {
                    if (navigationButtonData == _target && navigationButtonData.Menu == menu)
                    {
                        _target = null;
                    }
                }
                else
                {
                    // Otherwise the button for the reporting menu follows its state, and becoming
                    // active also makes it the current button.
                    if (navigationButtonData.Menu == menu)
                    {
                        navigationButtonData.NavigationButton.SetActive(state);
                        if (state)
                        {
                            _currentButton = navigationButtonData;
                        }
                    }
                }
            }
        }

        public void OnNavigationButtonClick(NavigationButton navigationButton)
        {
            foreach (var navigationButtonData in _navigationButtonDataSet)
            {
                if (navigationButtonData.NavigationButton == navigationButton)
                {
                    // Marking the target before scrolling stops the menus that the scroll passes
                    // through from changing the highlight.
                    _target = navigationButtonData;

                    if (_currentButton != null)
                    {
                        _currentButton.NavigationButton.SetActive(false);
                    }

                    _currentButton = navigationButtonData;
                    _currentButton.NavigationButton.SetActive(true);

                    if (_menuController != null)
                    {
                        _menuController.ScrollToChildMenu(navigationButtonData.Menu.gameObject);
                    }
                }
            }
        }
    }

    [Serializable]
    internal class NavigationButtonData
    {
        /// <summary>
        /// Serializable so that the pairs can be set in the inspector.
        /// </summary>
        [SerializeField] private MenuChild _menu = default;
        [SerializeField] private NavigationButton _navigationButton = default;

        public MenuChild Menu => _menu;

        public NavigationButton NavigationButton => _navigationButton;
    }
}
