/*
 * Builds the expedition radar page by creating one widget for each expedition line that has both
 * line data for the player's league and UI data from the expedition manager. Lines missing either
 * are skipped. Each created controller is stored, its clicks are re-raised as ExpeditionClicked
 * with this root as sender, and visibility changes are forwarded to all of them. Each call to
 * CreateExpeditions adds new widgets to any already created.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.System.Data;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.Expedition;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.UiData;
using UnityEngine;


namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.Root
{
    /// <summary>
    /// Класс для страницы радара экспедиций. Здесь располагаются все виджеты экспедиций
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ExpeditionsRoot : MonoBehaviour
    {
        #region Section: public delegates
        
        public event EventHandler<ExpeditionControllerEventArgs> ExpeditionClicked;
        
        #endregion
        
        #region Section: constants

        /// <summary>
        /// The Resources path of the widget prefab; it is loaded once per created widget.
        /// </summary>
        private const string ExpeditionPrefabPath = "Prefabs/UI_new/MenuExpeditions/Expedition";

        #endregion


        #region Section: private fields

        /// <summary>
        /// Every controller created so far; VisibilityChanged walks this list.
        /// </summary>
        private readonly List<ExpeditionController> expeditions = new List<ExpeditionController>();

        #endregion


        #region Section: unity callbacks
        
        private void Awake()
        {
        }

        #endregion


        #region Section: public methods

        public void CreateExpeditions()
        {
            uint[] lineIds = GameCore.Instance.DataStorage.GetExpeditionLines();
            // The league is read once, so every widget gets the line data for the player's current
            // league.
            byte league = GameCore.Instance.UserStorage.League;
            int leftCount = 0;

            for (int i = 0; i < lineIds.Length; i++)
            {
                ExpeditionLineData expeditionLineData = GameCore.Instance.DataStorage.GetExpeditionLineDataByLeagueAndLine(league, lineIds[i]);

                // A line with no data for this league gets no widget.
                if (expeditionLineData == null)
                {
                    continue;
                }

                IExpeditionUiData expeditionUiData = GameCore.Instance.ExpeditionManager.GetExpeditionUiData(expeditionLineData.LineId);

                if (expeditionUiData == null)
                {
                    continue;
                }

                // The prefab is placed under this transform with worldPositionStays false, so it
                // keeps its local layout.
                GameObject go = Instantiate(Resources.Load<GameObject>(ExpeditionPrefabPath), transform, false);

                var expeditionController = go.GetComponent<ExpeditionController>();
                expeditionController.Init(expeditionLineData, expeditionUiData);
                expeditionController.Clicked += OnExpeditionClicked;

                expeditions.Add(expeditionController);
                leftCount++;
            }
        }

        
        /// <summary>
        ///     Метод вызывается при изменении видимости страницы экспедиий, для уменьшения
        ///     нагрузки на процессор
        /// </summary>
        public void VisibilityChanged(bool visible)
        {
            // Each widget is told about the new visibility so it can adjust its own work.
            for (var i = 0; i < expeditions.Count; i++)
            {
                expeditions[i].VisibilityChanged(visible);
            }
        }

        #endregion


        #region Section: callbacks
        
        /// <summary>
        /// Re-raises the click with this root as sender and passes the controller's event args
        /// unchanged.
        /// </summary>
        private void OnExpeditionClicked(object sender, ExpeditionControllerEventArgs e)
        {
            var handler = ExpeditionClicked;
            if (handler != null) handler(this, e);
        }

        #endregion
    }
}
