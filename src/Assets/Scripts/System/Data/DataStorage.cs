/*
 * Holds game tables that the backend sends as messages: per-card, per-level object data, card
 * upgrade costs, expedition line rewards and per-rarity deck limits. The constructor subscribes to
 * the message manager, and OnMessageReceived routes each known message type to a Set method. Each
 * Set method clears its store and rebuilds it, so a repeated message replaces the old data rather
 * than merging with it. Until the matching message has arrived, the getters find nothing, log an
 * error and return null or 0. Character parsing asks the card manager for each card's object type
 * to choose between character data and spell data.
 */
using System.Collections.Generic;
using Assets.Scripts.Cards;
using Assets.Scripts.Logic.Data;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using UnityEngine;

namespace Assets.Scripts.System.Data
{
    public class DataStorage
    {
        /// <summary>
        /// Coins per league, read by CoinsByLeague with the league used directly as the index. Only
        /// leagues 0 to 13 are valid, and any other value throws IndexOutOfRangeException.
        /// </summary>
        private static int[] goldByLeague = 
            new int[] { 1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 4 };
        
        /// <summary>
        /// The outer index is the card rarity as an int, and the inner index is the card level
        /// minus 1. SetCardUpgradeData fills it.
        /// </summary>
        private readonly List<List<CardUpgradingData>> _cardUpgradingDataSet;
        private List<ExpeditionLineData> _expeditionRewardDataSet;
        /// <summary>
        /// Distinct line ids from the expedition data, kept in ascending order by
        /// SetFactoryProcessRewardData.
        /// </summary>
        private readonly List<uint> _expeditionLines;
        private readonly Dictionary<CardRarityTypeEnum, CardRarityData> _cardRarityLimitData;
        
        /// <summary>
        /// Maps card id to level (starting at 1) to parsed data. SetCharactersData rebuilds it in
        /// full.
        /// </summary>
        private Dictionary<CardIdEnum, Dictionary<int, LogicGameObjectData>> _logicGameObjectsDataDictionary =
            new Dictionary<CardIdEnum, Dictionary<int, LogicGameObjectData>>(100);
        
        /// <summary>
        /// Indexed by league. GetMainBuildingLevel rejects index 0, so only leagues 1 to 13 are
        /// read from this table.
        /// </summary>
        private readonly byte[] _mainBuildingLevels = { 
            0, // зачем то сделано
            1, 
            1, 
            2,
            2, 
            3, 
            3, 
            4,
            4, 
            5, 
            5, 
            6,
            6, 
            7,
        };

        public DataStorage()
        {
            _cardUpgradingDataSet = new List<List<CardUpgradingData>>(100);
            _expeditionRewardDataSet = new List<ExpeditionLineData>(50);
            _cardRarityLimitData = new Dictionary<CardRarityTypeEnum, CardRarityData>(4);
            _expeditionLines = new List<uint>(8);
            // Every table stays empty until this handler receives the matching message.
            MessageManager.Instance.MessageReceived += OnMessageReceived;
        }

        /// <summary>
        /// Получить данные о логическом объекте игры
        /// </summary>
        /// <param name="cardId"></param>
        /// <param name="cardLevel"></param>
        /// <returns></returns>
        public T GetGameObjectDataByCardId<T> (CardIdEnum cardId, byte cardLevel = 1) where T : LogicGameObjectData
        {
            T result = null;
            // Both the card and the level must be present. The byte level is widened to the int
            // key of the inner dictionary.
            if (_logicGameObjectsDataDictionary.ContainsKey(cardId) && _logicGameObjectsDataDictionary[cardId].ContainsKey(cardLevel))
            {
                LogicGameObjectData gameObjectData = _logicGameObjectsDataDictionary[cardId][cardLevel];
                // The as cast gives null when the stored object is not a T, and the caller then
                // gets null after the error log.
                result = gameObjectData as T;
                if (result == null)
                {
                    Debug.LogError("Incorrcet card data type requested. Card is " + gameObjectData.GetType() + ", cardId: " + cardId + ", cardLevel: " + cardLevel);
                }
            }
            else
            {
                Debug.LogError( "Can't find cardId: " + cardId + ", cardLevel: " + cardLevel);
            }
            return result;
        }

        /// <summary>
        /// Получить количество доступных уровней ("карточек") для карты.
        /// </summary>
        /// <param name="cardId"></param>
        /// <returns></returns>
        public int GetCharacterDataCount(CardIdEnum cardId)
        {
            if (_logicGameObjectsDataDictionary.ContainsKey(cardId))
            {
                // This is the number of entries in the card's data list from the last characters
                // message, because SetCharactersData stores one level per entry.
                return _logicGameObjectsDataDictionary[cardId].Count;
            }
            Debug.LogError("Can not find character data. cardId: " + cardId);
            return 0;
        }

        public CardUpgradingData GetCardUpgradingData(byte cardLevel, CardRarityTypeEnum cardRarity)
        {
            CardUpgradingData cardUpgradingData = null;
            
            if (_cardUpgradingDataSet.Count > (int)cardRarity)
            {
                // Level 1 reads entry 0. A level past the end leaves the result null without a
                // log, unlike an unknown rarity. cardLevel must be at least 1, because 0 gives
                // index -1, which passes this check and makes the list indexer throw.
                if (_cardUpgradingDataSet[(int)cardRarity].Count > cardLevel - 1)
                {
                    cardUpgradingData = _cardUpgradingDataSet[(int)cardRarity][cardLevel - 1];
                }
            }
            else
            {
                Debug.LogError("Unknown card rarity level! " + cardRarity);
            }

            return cardUpgradingData;
        }

        public byte GetCardLimitInDeckByRarity(CardRarityTypeEnum cardRarity)
        {
            CardRarityData cardRarityData;
            // TryGetValue leaves the out value null when the rarity is missing, and the null check
            // below catches that case.
            _cardRarityLimitData.TryGetValue(cardRarity, out cardRarityData);

            if (cardRarityData == null)
            {
                Debug.LogError("DataStorage. Can not find card limit by rarity: " + cardRarity);
                return 0;
            }
            return cardRarityData.Limit;
        }

        public uint GetCardReturnCostByRarity(CardRarityTypeEnum cardRarity)
        {
            CardRarityData cardRarityData;
            _cardRarityLimitData.TryGetValue(cardRarity, out cardRarityData);

            if (cardRarityData == null)
            {
                Debug.LogError("DataStorage. Can not find return cost by rarity: " + cardRarity);
                return 0;
            }
            return cardRarityData.ReturnCost;
        }

        public ExpeditionLineData GetExpeditionLineDataByLeagueAndLine(ushort league, uint lineId)
        {
            // A linear scan that returns the first entry matching both league and line id. If
            // nothing matches, it logs and returns null.
            for (int i = 0; i < _expeditionRewardDataSet.Count; i++)
            {
                if (_expeditionRewardDataSet[i].League == league && _expeditionRewardDataSet[i].LineId == lineId)
                {
                    return _expeditionRewardDataSet[i];
                }
            }
            Debug.LogError("Can not find factoryProcessRewardsData.Unknown combination of league and lineId. League: " + league + "; lineId: " + lineId);
            return null;
        }

        public uint[] GetExpeditionLines()
        {
            // ToArray returns a new array, so callers cannot change the stored list through it.
            return _expeditionLines.ToArray();
        }

        public byte GetMainBuildingLevel(uint league)
        {
            // League 0 and any league from 14 up log an error and return 0. For example, league 5
            // returns 3.
            if (league > 0 && league < _mainBuildingLevels.Length)
            {
                return _mainBuildingLevels[league];
            }
            Debug.LogError("[DataStorage] There is no data about main building on league: " + league);
            return 0;
        }

        public int CoinsByLeague(int league)
        {
            return goldByLeague[league];
        }

        #region Private methods

        /// <summary>
        /// Builds the data for one level. With no defaultData it parses the JSON in full; otherwise
        /// it copies defaultData through the type's copy constructor and calls Update with this
        /// level's JSON. Troop and Building cards give LogicCharacterData, and Spell cards give
        /// LogicSpellData. Any other type, or a defaultData of the wrong class, logs an error and
        /// returns null.
        /// </summary>
        private LogicGameObjectData ParseGameObjectData(CardIdEnum cardId, byte cardLevel, JSONObject json, LogicGameObjectData defaultData = null)
        {
            CardData cardData = GameCore.Instance.CardManager.GetCardDataById(cardId);
            LogicGameObjectData gameObjectData = null;
            string errorMessage = null;
            switch (cardData.GameObjectType)
            {
                case GameObjectTypeEnum.Troop:
                case GameObjectTypeEnum.Building:
                    if (defaultData == null)
                    {
                        gameObjectData = new LogicCharacterData(cardData, json);
                    }
                    else
                    {
                        if (defaultData as LogicCharacterData != null)
                        {
                            gameObjectData = new LogicCharacterData(defaultData as LogicCharacterData);
                            gameObjectData.Update(json);
                        }
                        else
                        {
                            errorMessage = "Default data is not LogicCharacterData.";
                        }
                    }

                    break;
                case GameObjectTypeEnum.Spell:
                    if (defaultData == null)
                    {
                        gameObjectData = new LogicSpellData(cardData, json);
                    }
                    else
                    {
                        if (defaultData as LogicSpellData != null)
                        {
                            gameObjectData = new LogicSpellData(defaultData as LogicSpellData);
                            gameObjectData.Update(json);
                        }
                        else
                        {
                            errorMessage = "Default data is not LogicSpellData.";
                        }
                    }
                    break;
                default:
                    errorMessage = "Unknown object type.";
                    break;
            }
            if (errorMessage != null)
            {
                Debug.LogError("Can't ParseGameObjectData: " + errorMessage + " CardId: " + cardId + "; cardLevel: " + cardLevel);
            }

            return gameObjectData;
        }
        
        /// <summary>
        /// Fields missing from the JSON stay 0. The count value passes through ushort, so only its
        /// low 16 bits are kept; for example, 70000 becomes 4464.
        /// </summary>
        private CardUpgradingData ParseCardUpgradingData(JSONObject json)
        {
            int tempIntValue = 0;
            CardUpgradingData cardUpgradingData = new CardUpgradingData();
            if (json.HasField("coins"))
            {
                json.GetField(ref tempIntValue, "coins");
                cardUpgradingData.UpgradingCost = (uint)tempIntValue;
            }

            if (json.HasField("count"))
            {
                json.GetField(ref tempIntValue, "count");
                cardUpgradingData.CardsCount = (ushort)tempIntValue;
            }
            return cardUpgradingData;
        }
        
        /// <summary>
        /// Messages are routed by MessageType and acted on only when the payload has the expected
        /// class. Any other message type is ignored.
        /// </summary>
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            switch (e.MessageType)
            {
                case ReceivedMessageTypeEnum.CharactersData:
                    if (e.Message is MessageBackendCharacterData characterDataRootMessge) SetCharactersData(characterDataRootMessge);
                    break;
                case ReceivedMessageTypeEnum.CardUpgradeData:
                    if (e.Message is MessageBackendCardUpgradeData cardUpgradeMessage) SetCardUpgradeData(cardUpgradeMessage);
                    break;
                case ReceivedMessageTypeEnum.ExpeditionLineData:
                    if (e.Message is MessageBackendExpeditionsLineData expeditionsLineDataMessage)
                    {
                        SetFactoryProcessRewardData(expeditionsLineDataMessage);
                    }
                    break;
                case ReceivedMessageTypeEnum.CardRarityLimitData:
                    if (e.Message is MessageBackendCardRarityInDeckLimit cardRarityInDeckLimitMessage)
                    {
                        SetCardRarityLimitData(cardRarityInDeckLimitMessage);
                    }
                    break;
            }
        }
        
        private void SetCharactersData(MessageBackendCharacterData message)
        {
            // All previous card data is dropped first, so cards absent from the new message
            // disappear.
            _logicGameObjectsDataDictionary.Clear();
            foreach (KeyValuePair<CardIdEnum, JSONObject> kvp in message.CharactersData)
            {
                Dictionary<int, LogicGameObjectData> levelDictionary = new Dictionary<int, LogicGameObjectData>();
                _logicGameObjectsDataDictionary.Add(kvp.Key, levelDictionary);
                List<JSONObject> dataListJson = kvp.Value["data"].list;
                LogicGameObjectData defaultGameObjectData = null;
                for (int i = 0; i < dataListJson.Count; i++)
                {
                    // Levels are keyed from 1, which matches the default level in
                    // GetGameObjectDataByCardId.
                    int cardLevel = i + 1;
                    LogicGameObjectData gameObjectData = ParseGameObjectData(kvp.Key, (byte)cardLevel, dataListJson[i], defaultGameObjectData);
                    levelDictionary[cardLevel] = gameObjectData;
                    // Level 1 is parsed in full and becomes the base that later levels copy and
                    // update. If level 1 parses to null, the later levels are parsed in full as
                    // well.
                    if (i == 0)
                    {
                        defaultGameObjectData = gameObjectData;
                    }
                }
            }
        }
        
        private void SetCardUpgradeData(MessageBackendCardUpgradeData message)
        {
            _cardUpgradingDataSet.Clear();
            // The data field is a list of rarity lists, each holding per-level upgrade entries.
            // List positions become the lookup indices in GetCardUpgradingData.
            List<JSONObject> cardRarityListJson = message.Json["data"].list;
            List<JSONObject> cardUpgradeDataListJson = null;
            List<CardUpgradingData> cardUpgradeDataList = null;
            for (int i = 0; i < cardRarityListJson.Count; i++)
            {
                cardUpgradeDataListJson = cardRarityListJson[i].list;
                cardUpgradeDataList = new List<CardUpgradingData>();
                for (int j = 0; j < cardUpgradeDataListJson.Count; j++)
                {
                    cardUpgradeDataList.Add(ParseCardUpgradingData(cardUpgradeDataListJson[j]));
                }
            
                _cardUpgradingDataSet.Add(cardUpgradeDataList);
            }
        }
        
        private void SetFactoryProcessRewardData(MessageBackendExpeditionsLineData messasge)
        {
            // Stores the message's list itself rather than a copy.
            _expeditionRewardDataSet = messasge.ExpeditionLineDataSet;
            _expeditionLines.Clear();
            // The list is seeded with the first line id, so an empty data set throws here. The
            // loop visits that first entry again and finds it equal, so no duplicate is added.
            _expeditionLines.Add(_expeditionRewardDataSet[0].LineId);
            for (int i = 0; i < _expeditionRewardDataSet.Count; i++)
            {
                int j = _expeditionLines.Count;
                // Walks the sorted list from the end. An equal id stops without inserting, and the
                // first smaller id gets the new id inserted right after it. For example, with [1,
                // 3], id 2 skips 3, meets 1, and is inserted at index 1, giving [1, 2, 3].
                for (; j > 0; j--)
                {
                    if (_expeditionRewardDataSet[i].LineId == _expeditionLines[j - 1])
                    {
                        break;
                    }
                    
                    if (_expeditionRewardDataSet[i].LineId >= _expeditionLines[j -1])
                    {
                        _expeditionLines.Insert(j, _expeditionRewardDataSet[i].LineId);
                        break;
                    }
                }
                // Reaching 0 means the id is smaller than every stored id, so it goes first; for
                // example, id 1 with [3] gives [1, 3].
                if (j == 0)
                {
                    _expeditionLines.Insert(0, _expeditionRewardDataSet[i].LineId);
                }
            }
        }
        
        private void SetCardRarityLimitData(MessageBackendCardRarityInDeckLimit message)
        {
            // The store is cleared before refilling, and each byte key is cast to the rarity enum.
            _cardRarityLimitData.Clear();
            foreach (KeyValuePair<byte, CardRarityData> kvp in message.CardRarityInDeckLimit)
            {
                _cardRarityLimitData.Add((CardRarityTypeEnum)kvp.Key, kvp.Value);
            }
        }
        #endregion
    }
}
