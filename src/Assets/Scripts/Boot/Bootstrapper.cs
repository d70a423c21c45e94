/*
 * Starts the game. On Awake a coroutine logs changes to the cards-for-upgrade value, queues
 * GameCore.Instance for initialization and calls Init on every queued object. Each object reports
 * back through InitCompleted; when a report arrives with the queue empty, the loading path is
 * chosen. A training battle opens a loading popup whose completion closes it and loads the battle
 * scene; otherwise the menu scene runs one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.System.Cards;
using Assets.Scripts.Tutor.Addons;
using Assets.Scripts.UI_new.Popups.Loading;
using UnityEngine;

namespace Assets.Scripts.Boot
{
    public class Bootstrapper : MonoBehaviour
    {
        #region [Вызовы из кода]

        /// <summary>
        /// Holds objects waiting for Init; Init dequeues before calling, so the queue reflects
        /// objects not yet started rather than ones not yet finished.
        /// </summary>
        private readonly Queue<IInitializable> _objectsForInit = new Queue<IInitializable>();

        #endregion

        #region [UI]

        [SerializeField]
        private CheckTutor _checkTutor;

        private PopupLoading _popupLoading;

        #endregion

        #region Unity API

        private void Awake()
        {
            StartCoroutine(AwakeCoro());
        }

        private IEnumerator AwakeCoro()
        {
            CardManager.cardsForUpgrade.Bind((val) => { Debug.Log("cards for upgrade changed: " + val); });

            Run();
            yield return null;
        }
        #endregion

        private void Run()
        {
            AddObjectToInitList(GameCore.Instance);
            Init();

            // Set only after the queue has been drained.
            Application.targetFrameRate = 60;
        }

        private void AddObjectToInitList(IInitializable objectForInit)
        {
            _objectsForInit.Enqueue(objectForInit);
            objectForInit.InitCompleted += RemoveObjectFromList;
        }

        private void Init()
        {
            while (_objectsForInit.Count > 0)
            {
                _objectsForInit.Dequeue().Init();
            }
        }

        private void RemoveObjectFromList(object sender, global::System.EventArgs args)
        {
            var objectForInit = sender as IInitializable;
            if (objectForInit != null)
            {
                Debug.Log(sender + " is initialized");
                objectForInit.InitCompleted -= RemoveObjectFromList;

                // Because items leave the queue when their Init starts, with the single GameCore
                // entry the first completion report already finds it empty and starts the scene
                // load.
                if (_objectsForInit.Count == 0)
                {
                    Debug.Log("All system components are initialized. Runing menu scene.");
                    OnCoreInitCompleted();
                }
            }
        }

        private void OnCoreInitCompleted()
        {
            if (TutorCombatTrainer.IsThisTrainingBattle)
            {
                _popupLoading = GameCore.Instance.PopupManager.CreatePopup<PopupLoading>(new PopupLoadingInitArgs(OnPopupLoadingCompleted, false), false);
            }
            else
            {
                // Started on GameCore's coroutine host, so the coroutine's lifetime follows
                // GameCore rather than this component.
                GameCore.Instance.StartCoroutine(LoadMenuScene());
            }
        }

        private void OnPopupLoadingCompleted()
        {
            _popupLoading.Close();
            StartCoroutine(LoadBattleScene());
        }

        private IEnumerator LoadMenuScene()
        {
            yield return null;
            GameCore.Instance.RunMenuScene();
            yield return null;
        }

        private IEnumerator LoadBattleScene()
        {
            yield return null;
            // The current deck is discovered before the battle scene loads.
            GameCore.Instance.CardManager.DiscoverCurrentDeck();
            GameCore.Instance.LevelLoader.LoadSceneBattle();
        }
    }
}
