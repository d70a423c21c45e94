/*
 * Step-side helpers for the tutorial. Static predicates read the game's expedition and card state.
 * Instance methods act on the running tutor when a predicate holds: they save and stop the active
 * step, queue a step skip or dispatch a tutor custom message. Two static methods toggle named
 * orphan markers in MarkerRegistry as readiness flags.
 */
using Assets.Scripts.System.Expeditions;
using Assets.Scripts.Cards;
using Assets.Scripts.TweenWrap;
using UnityEngine;

namespace Assets.Scripts.Tutor
{
    public class TutorStepActions : MonoBehaviour
    {
        /// <summary>
        /// Readiness is shown by the presence of the MenuIsReady marker: registered when true,
        /// forgotten when false.
        /// </summary>
        public static void SetMenuIsReady(bool ready)
        {
            const string key = "MenuIsReady";
            if (ready)
            {
                MarkerRegistry.RegisterOrphanMarker(key);
            }
            else
            {
                MarkerRegistry.ForgetMarker(key);
            }
        }

        public static void SetBattleIsReady(bool ready)
        {
            const string key = "BattleIsReady";
            if (ready)
            {
                MarkerRegistry.RegisterOrphanMarker(key);
            }
            else
            {
                MarkerRegistry.ForgetMarker(key);
            }
        }
        
        /// <summary>
        /// Running means no finished expeditions and at least one active one; a null set counts as
        /// empty.
        /// </summary>
        public static bool IsExpeditionRunning()
        {
            var finishedExpeditionDataSet = GameCore.Instance.ExpeditionManager.GetFinishedExpeditionDataSet();
            var activeExpeditionDataSet = GameCore.Instance.ExpeditionManager.GetActiveExpeditionDataSet();
            if ((finishedExpeditionDataSet == null || finishedExpeditionDataSet.Count == 0) &&
                (activeExpeditionDataSet != null && activeExpeditionDataSet.Count > 0))
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// True when at least one expedition is ready for pickup; a null set counts as none.
        /// </summary>
        public static bool IsExpeditionReadyForPickup()
        {
            var readyForPickUpExpeditionDataSet = GameCore.Instance.ExpeditionManager.GetReadyForPickupExpeditionDataSet();
            if (readyForPickUpExpeditionDataSet != null && readyForPickUpExpeditionDataSet.Count > 0)
            {
                return true;
            }

            return false;
        }
        
        public static bool IsExpeditionFinished()
        {
            var finishedExpeditionDataSet = GameCore.Instance.ExpeditionManager.GetFinishedExpeditionDataSet();
            if (finishedExpeditionDataSet != null && finishedExpeditionDataSet.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when there are neither finished nor active expeditions; null sets count as
        /// empty.
        /// </summary>
        public static bool IsCardsCollected()
        {
            var finishedExpeditionDataSet = GameCore.Instance.ExpeditionManager.GetFinishedExpeditionDataSet();
            var activeExpeditionDataSet = GameCore.Instance.ExpeditionManager.GetActiveExpeditionDataSet();
            if (finishedExpeditionDataSet == null || finishedExpeditionDataSet.Count == 0)
            {
                if (activeExpeditionDataSet == null || activeExpeditionDataSet.Count == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Persists the active step's number as completed before stopping it; both calls do nothing
        /// when no step is active.
        /// </summary>
        public static void MarkActiveStepAsCompletedAndStopIt()
        {
            Tutor.MarkActiveStepAsCompleted();
            Tutor.StopActiveStep();
        }

        /// <summary>
        /// loadedStepsCounter is 1 only while the first step activated in this session is running,
        /// for example right after resuming at a checkpoint.
        /// </summary>
        public void UnloadStep_IfFirstLoaded()
        {
            if (Tutor.loadedStepsCounter != 1) return;
            MarkActiveStepAsCompletedAndStopIt();
        }

        public void UnloadStep_IfSecondLoaded()
        {
            if (Tutor.loadedStepsCounter != 2) return;
            MarkActiveStepAsCompletedAndStopIt();
        }

        public void UnloadStep_IfExpeditionRunning()
        {
            if (IsExpeditionRunning())
            {
                MarkActiveStepAsCompletedAndStopIt();
            }
        }
        
        public void UnloadStep_IfExpeditionReadyForPickup()
        {
            if (IsExpeditionReadyForPickup())
            {
                MarkActiveStepAsCompletedAndStopIt();
            }
        }
        
        public void UnloadStep_IfExpeditionFinished()
        {
            if (IsExpeditionFinished())
            {
                MarkActiveStepAsCompletedAndStopIt();
            }
        }

        /// <summary>
        /// The skip count goes straight to Tutor.SkipNumberOfSteps, which acts only while a step is
        /// active.
        /// </summary>
        public void SkipSteps_IfExpeditionRunning(int skipCount)
        {
            if (IsExpeditionRunning())
            {
               Tutor.SkipNumberOfSteps(skipCount);
            }
        }
        
        public void SkipSteps_IfExpeditionReadyForPickup(int skipCount)
        {
            if (IsExpeditionReadyForPickup())
            {
                Tutor.SkipNumberOfSteps(skipCount);
            }
        }
        
        public void SkipSteps_IfExpeditionFinished(int skipCount)
        {
            if (IsExpeditionFinished())
            {
                Tutor.SkipNumberOfSteps(skipCount);
            }
        }
        
        public void SkipSteps_IfCardsCollected(int skipCount)
        {
            if (IsCardsCollected())
            {
                Tutor.SkipNumberOfSteps(skipCount);
            }
        }
        
        /// <summary>
        /// Skips when HaveEnoughCardsForUpgrade returns false; with no card data it logs a warning
        /// and skips nothing.
        /// </summary>
        public void SkipSteps_IfRocketGirlUpgraded(int skipCount)
        {
            var rocketGirlCard = GameCore.Instance.CardManager.GetUserCardDataById(CardIdEnum.Troop_07_RocketGirl);
            if (rocketGirlCard == null)
            {
                Debug.LogWarning(GetType().Name + ": Failed to get user card data");
                return;
            }
            
            if (!rocketGirlCard.HaveEnoughCardsForUpgrade())
            {
                Tutor.SkipNumberOfSteps(skipCount);
            }
        }
        
        public void SendTutorMessage_IfCardsCollected(string eventName)
        {
            if (IsCardsCollected())
            {
                Tutor.instance.SendTutorCustomMessage(eventName);
            }
        }
        
        /// <summary>
        /// Acts only during the first step activation of the session, like
        /// UnloadStep_IfFirstLoaded.
        /// </summary>
        public void SendTutorMessage_IfFirstLoaded(string eventName)
        {
            if (Tutor.loadedStepsCounter != 1) return;
            Tutor.instance.SendTutorCustomMessage(eventName);
        }

        /// <summary>
        /// Skips by the difference between the deck's active card count and the expected count.
        /// Example: expecting 8 with 10 present skips 2 steps forward; 7 present gives -1, which
        /// TickTutorStep turns into moving back one step, from step 5 to 4. Equal counts do
        /// nothing.
        /// </summary>
        public void CheckCardsCountInDeck(int cardCount)
        {
            int currentCardCount = GameCore.Instance.CardManager.CurrentDeck.ActiveCards.Count;
            
            int diff = currentCardCount - cardCount;
            
            if (diff != 0)
            {
                Tutor.SkipNumberOfSteps(diff);
            }
            
        }
    }
}
