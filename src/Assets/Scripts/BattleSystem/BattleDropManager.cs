/*
 * Tracks the card drops of both players and the battle's emotions in static lists, with drops
 * keyed by a small DropId. The local player's drop is recorded first by SendCardDropToServer with
 * LockedOil set to its cost. The server's reply arrives through MessageManager, where a card id of
 * 0 means denial and any other id means approval carrying the spawn tick. Each tick
 * DropCardsOnScene spawns the approved records due then and spends their oil, and a recalculation
 * is bracketed by PrepareForRecalculation and FinishRecalculation. Init must run before anything
 * reads _battleManager, and drops and emotions can be saved and loaded for restore and replay.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Cards;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using Assets.Scripts.Tutor.Addons;
using UnityEngine;
using ReceivedMessageTypeEnum = Assets.Scripts.Network.ReceivedMessageTypeEnum;

namespace Assets.Scripts.BattleSystem
{
    public static class BattleDropManager
    {
        /// <summary>
        /// One drop by either player. DropCardEvent stays null while the local player's drop waits
        /// for the server, which keeps it out of spawning and saving.
        /// </summary>
        public class DropRecord
        {
            public MessageBattleDropCardEvent DropCardEvent;
            public CardIdEnum CardId;
            public LogicPlayerType PlayerType;
            /// <summary>
            /// Oil held back for this drop and not yet spent; unlocked on denial or handed to
            /// SpendOil when the drop is spawned.
            /// </summary>
            public ushort LockedOil;
            public ushort Cost;
            public byte DropId;
            public bool isUsed { get; private set; }

            private List<GameObjectBase> _previewObjects = new List<GameObjectBase>(8);

            private DropRecord()
            {
                
            }

            /// <summary>
            /// Built from a server event, for enemy drops, restores and unmatched approvals; such a
            /// record has no preview objects and no locked oil.
            /// </summary>
            public DropRecord(MessageBattleDropCardEvent dropCardEvent)
            {
                DropId = dropCardEvent.DropId;
                DropCardEvent = dropCardEvent;
                CardId = dropCardEvent.CardId;
                PlayerType = dropCardEvent.PlayerType;
                Cost = dropCardEvent.Cost;
            }

            public DropRecord(byte dropId, CardIdEnum cardId, LogicPlayerType playerType, ushort cost, List<GameObjectBase> previewObjects)
            {
                DropId = dropId;
                CardId = cardId;
                PlayerType = playerType;
                Cost = cost;
                
                _previewObjects.Clear();
                _previewObjects.AddRange(previewObjects);
            }

            /// <summary>
            /// Only the local player's records pay oil: the cost is spent together with the locked
            /// amount, which is then zeroed.
            /// </summary>
            public void MarkAsUsedAndSpendOil()
            {
                isUsed = true;
                if (PlayerType == GameCore.Instance.BattleManager.PlayerType)
                {
                    BattleOiler.SpendOil(Cost, LockedOil);
                    LockedOil = 0;
                }
                _previewObjects.Clear();
            }

            /// <summary>
            /// Resets the record so the next recalculation can spawn it again; LockedOil is zeroed
            /// here and set again in FinishRecalculation.
            /// </summary>
            public void MarkAsUnused()
            {
                isUsed = false;
                LockedOil = 0;
                _previewObjects.Clear();
            }

            public List<GameObjectBase> GetPreviewObjects()
            {
                return _previewObjects;
            }
        }

        public class EmotionRecord
        {
            public byte Id;
            public LogicPlayerType PlayerType;
            public ushort SpawnTick;
        }
        
        private static BattleManager _battleManager;
        /// <summary>
        /// Byte counter that is 1 after Init; each send takes the current value, and the increment
        /// wraps from 255 to 0.
        /// </summary>
        private static byte _nextDropId;

        private static List<DropRecord> _dropRecords = new List<DropRecord>(64);

        private static List<EmotionRecord> _emotionRecords = new List<EmotionRecord>(32);

        /// <summary>
        /// Reused buffer returned by GetDropRecordsForTick; its contents are replaced on every
        /// call.
        /// </summary>
        private static List<DropRecord> _tempDropRecords = new List<DropRecord>(8);

        public static void Init()
        {
            // Clear also unsubscribes the handler, so repeated Init calls do not add a second
            // subscription.
            Clear();
            _nextDropId = 1;
            _battleManager = GameCore.Instance.BattleManager;
            MessageManager.Instance.MessageReceived += MessageManagerChanged;
        }

        public static void Clear()
        {
            // After this, methods that read _battleManager need Init to run again.
            _battleManager = null;
            MessageManager.Instance.MessageReceived -= MessageManagerChanged;
            _dropRecords.Clear();
            _tempDropRecords.Clear();
            _emotionRecords.Clear();
        }

        public static void PrepareForRecalculation()
        {
            foreach (var dropRecord in _dropRecords)
            {
                dropRecord.MarkAsUnused();
            }
        }

        /// <summary>
        /// Re-locks the cost of each of the local player's drops that the recalculation did not
        /// spawn, so pending drops keep their oil reserved. Skipped in replays.
        /// </summary>
        public static void FinishRecalculation()
        {
            if (!_battleManager.IsReplayingBattle)
            {
                foreach (var dropRecord in _dropRecords)
                {
                    if (!dropRecord.isUsed && dropRecord.PlayerType == _battleManager.PlayerType)
                    {
                        dropRecord.LockedOil = dropRecord.Cost;
                        BattleOiler.LockOil(dropRecord.LockedOil);
                    }
                }
            }
        }

        /// <summary>
        /// Spawns each due record with its preview objects, then marks it used so later calls for
        /// the same tick skip it.
        /// </summary>
        public static void DropCardsOnScene()
        {
            var dropRecordsForTick = GetDropRecordsForTick(_battleManager.CurrentTick);
            foreach (var dropRecord in dropRecordsForTick)
            {
                var objects = dropRecord.GetPreviewObjects();
                _battleManager.SpawnGameObjectsOnScene(dropRecord.DropCardEvent, objects);
                dropRecord.MarkAsUsedAndSpendOil();
            }
        }

        /// <summary>
        /// Returns unused, server-confirmed records whose SpawnTick equals tick. The list is
        /// shared, so a caller must finish with it before the next call.
        /// </summary>
        public static List<DropRecord> GetDropRecordsForTick(int tick)
        {
            _tempDropRecords.Clear();
            foreach (var dropRecord in _dropRecords)
            {
                if (!dropRecord.isUsed && dropRecord.DropCardEvent != null && dropRecord.DropCardEvent.SpawnTick == tick)
                {
                    _tempDropRecords.Add(dropRecord);
                }
            }
            return _tempDropRecords;
        }

        /// <summary>
        /// Restore passes true so the hand marks the matching card as dropped; enemy drops are only
        /// recorded.
        /// </summary>
        public static void RegisterDropCardEvent(MessageBattleDropCardEvent dropCardEvent, bool restore = false)
        {
            var result = new DropRecord(dropCardEvent);
            _dropRecords.Add(result);
            if (restore && dropCardEvent.PlayerType == _battleManager.PlayerType)
            {
                _battleManager.PlayerCardManager.RestoreDrop(dropCardEvent.CardId, result.DropId);
            }
        }

        private static int FindDropRecordIndex(byte dropId, LogicPlayerType playerType)
        {
            for (var i = 0; i < _dropRecords.Count; i++)
            {
                var dropRecord = _dropRecords[i];
                if (dropRecord.DropId == dropId && dropRecord.PlayerType == playerType)
                {
                    return i;
                }
            }
            // A missing enemy record returns -1 silently; only a missing local record is logged.
            if (playerType == _battleManager.PlayerType)
            {
                Debug.LogError("BattleDropManager: Can't find card drop with id=" + dropId);
            }
            return -1;
        }

        /// <summary>
        /// Returns the drop id to store on the card controller. In replays only the counter moves
        /// and nothing is recorded or sent. Otherwise a record is kept with LockedOil equal to the
        /// card's cost, and the drop goes to the server, or in training to the tutorial trainer
        /// after 0.1 seconds.
        /// </summary>
        public static byte SendCardDropToServer(CardData cardData, byte posX, byte posY,
            List<GameObjectBase> previewObjects)
        {
            if (GameCore.Instance.BattleManager.IsReplayingBattle)
            {
                return _nextDropId++;
            }
            
            var result = new DropRecord(
                _nextDropId++,
                cardData.Id,
                _battleManager.PlayerType,
                cardData.Cost,
                previewObjects);
            result.LockedOil = result.Cost;
            _dropRecords.Add(result);
            
            if (TutorCombatTrainer.IsTrainingBattleRunning)
            {
                GameCore.Instance.StartCoroutine(DropCardWithDelay(cardData.Id, posX, posY, result.DropId));
            }
            else
            {
                MessageManager.Instance.SendMessage(MessageTypeEnum.DropCard,
                    new SendingMessageData((ushort)cardData.Id, (ushort)_battleManager.CurrentTick, posX, posY,
                        result.DropId));
            }
            return result.DropId;
        }
        
        private static IEnumerator DropCardWithDelay(CardIdEnum cadId, byte posX, byte posY, byte dropid)
        {
            yield return new WaitForSeconds(0.1f);
            TutorCombatTrainer.DropCard(cadId, posX, posY, dropid);
        }

        /// <summary>
        /// For the local player's drop the locked oil is unlocked and the card is handed back to
        /// the hand; the record is removed for either player.
        /// </summary>
        private static void OnServerDeniedCardDrop(MessageBattleDropCardEvent dropCardEvent)
        {
            var index = FindDropRecordIndex(dropCardEvent.DropId, dropCardEvent.PlayerType);
            if (index >= 0)
            {
                if (dropCardEvent.PlayerType == _battleManager.PlayerType)
                {
                    var dropRecord = _dropRecords[index];
                    BattleOiler.UnlockOil(dropRecord.LockedOil);
                    GameCore.Instance.BattleManager.PlayerCardManager.RevokeDrop(dropRecord.DropId);
                }
                _dropRecords.RemoveAt(index);
            }
        }

        /// <summary>
        /// Local drops get the server event attached, which makes them eligible for spawning, and
        /// the hand refills through ApplyDrop. For both players the spawn tick is then passed to
        /// RecalculateIfTickExpired.
        /// </summary>
        private static void OnServerApprovedCardDrop(MessageBattleDropCardEvent dropCardEvent)
        {
            if (dropCardEvent.PlayerType == _battleManager.PlayerType)
            {
                var index = FindDropRecordIndex(dropCardEvent.DropId, dropCardEvent.PlayerType);
                if (index >= 0)
                {
                    var dropRecord = _dropRecords[index];
                    dropRecord.DropCardEvent = dropCardEvent;
                    _battleManager.PlayerCardManager.ApplyDrop(dropRecord.DropId);
                    if (TutorCombatTrainer.IsTrainingBattleRunning)
                    {
                        Tutor.Tutor.instance.SendTutorCustomMessage("battle_card_dropped");
                    }
                }
                else
                {
                    // A missing local record is logged and replaced by one built from the event,
                    // without applying the drop to the hand.
                    Debug.LogError("Player card drop not found for update. DropId=" + dropCardEvent.DropId + " Created new.");
                    RegisterDropCardEvent(dropCardEvent);
                }
            }
            else
            {
                RegisterDropCardEvent(dropCardEvent);
            }

            _battleManager.RecalculateIfTickExpired(dropCardEvent.SpawnTick);
        }

        private static void MessageManagerChanged(object sender, MessageReceivedEventArgs e)
        {
            switch (e.MessageType)
            {
                case ReceivedMessageTypeEnum.DropCardData:
                    MessageBattleDropCardEvent data = e.Message as MessageBattleDropCardEvent;
                    if (data != null)
                    {
                        // A card id of 0 marks the server's denial; any other id is an approval.
                        if (data.CardId == 0)
                        {
                            OnServerDeniedCardDrop(data);
                        }
                        else
                        {
                            OnServerApprovedCardDrop(data);
                        }
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Only records with a server event are saved, so pending local drops are left out.
        /// </summary>
        public static List<MessageBattleDropCardEvent> GetDropCardEventsForSaving()
        {
            var result = new List<MessageBattleDropCardEvent>(64);
            foreach (var dropRecord in _dropRecords)
            {
                if (dropRecord.DropCardEvent != null)
                {
                    result.Add(dropRecord.DropCardEvent);
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces all records without restore, so the hand is not updated.
        /// </summary>
        public static void LoadDropCardEvents(List<MessageBattleDropCardEvent> list)
        {
            _dropRecords.Clear();
            foreach (var dropCardEvent in list)
            {
                RegisterDropCardEvent(dropCardEvent);
            }
        }

        /// <summary>
        /// Replay only: shows every emotion recorded at the current tick on the side that sent it.
        /// </summary>
        public static void ShowEmotionsOnReplay()
        {
            if (_battleManager.IsReplayingBattle)
            {
                foreach (var emotionRecord in _emotionRecords)
                {
                    if (emotionRecord.SpawnTick == _battleManager.CurrentTick)
                    {
                        if (emotionRecord.PlayerType == _battleManager.PlayerType)
                        {
                            _battleManager.ShowPlayerEmotion(emotionRecord.Id);
                        }
                        else
                        {
                            _battleManager.ShowEnemyEmotion(emotionRecord.Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is recorded during replays or after the results are shown; the current tick
        /// becomes the spawn tick that ShowEmotionsOnReplay matches.
        /// </summary>
        public static void RegisterEmotion(byte id, LogicPlayerType playerType)
        {
            if (!_battleManager.IsReplayingBattle && !_battleManager.CombatFinishedAndResultsShown)
            {
                var record = new EmotionRecord
                {
                    Id = id,
                    PlayerType = playerType,
                    SpawnTick = _battleManager.CurrentTick
                };
                _emotionRecords.Add(record);
            }
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public static List<EmotionRecord> GetEmotionRecordsForSaving()
        {
            return _emotionRecords;
        }

        /// <summary>
        /// Keeps the passed list itself, so later changes by either side are shared.
        /// </summary>
        public static void LoadEmotionRecords(List<EmotionRecord> list)
        {
            _emotionRecords = list;
        }
    }
}
