/*
 * Queues the local player's emotions and shows at most one per application update, passing each to
 * the emotions controller and, outside the tutorial, sending it to the opponent with the current
 * battle tick; enemy emotions are shown at once. The constructor subscribes to the update event,
 * and Dispose removes that subscription.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Shared;
using Assets.Scripts.Shared.EventRaiser;
using Assets.Scripts.Tutor;
using Assets.Scripts.UI.Screens.Battle.Emotions;

namespace Assets.Scripts.BattleSystem.Emotions
{
    /// <summary>
    /// Very simple emotion manager
    /// </summary>
    public class EmotionManager : IDisposable
    {
        /// <summary>
        /// Lifetime cap: _sendedEmotions is never decreased in this class, so after ten requests
        /// any further player emotions are dropped without notice.
        /// </summary>
        private const byte MaxPlayerEmotions = 10;

        private EmotionsController _emotionsController;
        private float _ticksFromLastEmotion;

        private byte _sendedEmotions;
        private Queue<byte> _emotionsQueue;
        private IDisposable updateConnection;

        public EmotionManager(EmotionsController controller)
        {
            _emotionsController = controller;
            _emotionsQueue = new Queue<byte>();
            updateConnection = ApplicationEvents.update.Listen(ShowPlayerEmotion);
        }

        public void ShowPlayerEmotion(byte emotionId)
        {
            if (_sendedEmotions < MaxPlayerEmotions)
            {
                _emotionsQueue.Enqueue(emotionId);
                _sendedEmotions++;
            }
        }

        public void ShowEnemyEmotion(byte emotionId)
        {
            _emotionsController.ShowEnemyEmotion(emotionId);
        }

        /// <summary>
        /// Subscribed to ApplicationEvents.update in the constructor; dequeuing only one id per
        /// update spaces out emotions that were requested in a burst.
        /// </summary>
        private void ShowPlayerEmotion()
        {
            if (_emotionsQueue.Count > 0)
            {
                _ticksFromLastEmotion = 0;
                var id = _emotionsQueue.Dequeue();
                _emotionsController.ShowPlayerEmotion(id);

                if (!Tutor.Tutor.isTutorActive)
                {
                    MessageManager.Instance.SendMessage(MessageTypeEnum.ShowSmile, new SendingMessageData(id, GameCore.Instance.BattleManager.CurrentTick));
                }
            }
        }

        public void Dispose()
        {
            ConnectionCollection.DisconnectSafe(updateConnection);
            updateConnection = null;
        }
    }
}
