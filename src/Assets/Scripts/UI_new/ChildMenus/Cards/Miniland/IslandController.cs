/*
 * Shows the prefab for the current deck's island under a pivot object, and starts training
 * battles. Init subscribes to IslandManager.Changed and builds the first view; only
 * IslandmanagerEventArgs events rebuild it after that. OnDestroy removes the subscription. A
 * static flag records whether a training battle was started, and Awake resets it.
 */
using Assets.Scripts.Islands;
using Assets.Scripts.Network;
using Assets.Scripts.Shared;
using Assets.Scripts.System.Islands;
using Assets.Scripts.UI_new.Popups.Message;
using UnityEngine;
using System;

namespace Assets.Scripts.UI_new.ChildMenus.Cards.Miniland
{
    public class IslandController : MonoBehaviour
    {
        [SerializeField] private GameObject _pivotMiniland;
        /// <summary>
        /// Static, so other code can read it without a reference; it is cleared whenever any
        /// instance awakes.
        /// </summary>
        public static bool wasTrainingBattleSelected;

        private void Awake()
        {
            wasTrainingBattleSelected = false;
        }

        private void OnDestroy()
        {
            GameCore.Instance.IslandManager.Changed -= OnIslandChanged;
        }

        #region Init

        public void Init()
        {
            GameCore.Instance.IslandManager.Changed += OnIslandChanged;

            UpdateMiniland();
        }

        #endregion

        #region Events handlers

        private void OnIslandChanged(object sender, EventArgs args)
        {
            if (args is IslandmanagerEventArgs)
            {
                UpdateMiniland();
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Existing children are destroyed before the new prefab is added, so only one island
        /// shows. If the prefab is null, the error is logged and the pivot is left empty.
        /// </summary>
        private void UpdateMiniland()
        {
            IslandGraphicDataStorage.IslandGraphicData data = IslandGraphicDataStorage.GetDataByIslandId(GameCore.Instance.CardManager.CurrentDeck.Islandid);

            foreach (Transform child in _pivotMiniland.transform)
                UnityEngine.Object.Destroy(child.gameObject);

            GameObject prefabReference = data.IslandInfo_IslandPrefab;

            if (prefabReference == null)
            {
                Debug.LogError("MenuCards: Can not set miniland! Prefab is null.");
                return;
            }

            Utils.InstantiateAsChild(_pivotMiniland, prefabReference);
        }

        #endregion

        #region Clicks

        public void OnButtonBattleClick()
        {
            // A training battle starts only when the current deck holds exactly 30 card ids. Any
            // other count shows the deck-not-filled message.
            if (GameCore.Instance.CardManager.CurrentDeck.GetCardsId().Count == 30)
            {
                GameCore.Instance.PopupManager.CreatePopup<PopupLoadingFake>();
                GameCore.Instance.IsCombatSearching = true;

                wasTrainingBattleSelected = true;

                MessageManager.Instance.SendMessage(MessageTypeEnum.TestCombatStart);
                GameCore.Instance.Analytics.LogTrainingCombat();
            }
            else
                GameCore.Instance.PopupManager.CreatePopup<PopupMessage>(
                    new PopupMessageInitArgs(MessageConsts.SheetCards_DeckIsNotFilled,
                        MessageConsts.Button_Ok, null));
        }

        #endregion
    }
}
