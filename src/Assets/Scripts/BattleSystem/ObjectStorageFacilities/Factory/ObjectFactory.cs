/*
 * Builds battle objects from card ids by pairing a logic object with an instantiated graphic
 * prefab. PreloadPrefabs must run first for every card that will be created, because
 * CreateGameObjectBase only instantiates prefabs already stored in _prefabs.
 * ReactivateGameObjectBase reuses an existing object and gives it data for a new level.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using Assets.Scripts.Cards;
using Assets.Scripts.Logic;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using UnityEngine;
using Object = System.Object;

namespace Assets.Scripts.BattleSystem.ObjectStorageFacilities.Factory
{
    /// <summary>
    /// this class not support object pool - because it use in preload only
    /// </summary>
    public class ObjectFactory
    {
        public ObjectFactory()
        {
        }

        public void PreloadPrefabs(HashSet<CardIdEnum> cards)
        {
            CardData cd = null;

            // A card without data is logged and skipped, and a null prefab is not stored; in
            // either case CreateGameObjectBase later returns null for that card.
            foreach (var cardId in cards)
            {
                cd = GameCore.Instance.CardManager.GetCardDataById(cardId);
                if (cd == null)
                {
                    Debug.LogError("[ObjectFactory] Can't find card data with id: " + cardId);
                    continue;
                }

                var prefab = CardGraphicDataStorage.GetGraphicPrefabByCardId(cd.Id);
                if (prefab != null)
                    _prefabs[cardId] = prefab;
            }
        }

        public GameObjectBase CreateGameObjectBase(CardIdEnum id, byte level)
        {
            var cardData = GameCore.Instance.CardManager.GetCardDataById(id);
            LogicGameObject lgo = null;
            // Buildings and troops become LogicCharacter and spells come from LogicSpell.Create;
            // any other type leaves lgo null.
            switch (cardData.GameObjectType)
            {
                case GameObjectTypeEnum.Building:
                case GameObjectTypeEnum.Troop:
                    lgo = new LogicCharacter(GameCore.Instance.DataStorage.GetGameObjectDataByCardId<Logic.Data.LogicCharacterData>(id, level));
                    lgo.Level = level;
                    break;
                case GameObjectTypeEnum.Spell:
                    lgo = LogicSpell.Create(GameCore.Instance.DataStorage.GetGameObjectDataByCardId<Logic.Data.LogicSpellData>(id, level));
                    lgo.Level = level;
                    break;
            }
            GameObject go = null;

            if (_prefabs.TryGetValue(id, out go))
            {
                go = GameObject.Instantiate(go);
            }
            else
            {
                Debug.LogError("[ObjectFactory] Graphic prefab not prealoaded for card id: " + id);
            }


            GameObjectBase gb = null;

            // Returns null unless both the logic object and the graphic instance exist.
            if (go != null && lgo != null)
            {
                gb = new GameObjectBase(go, lgo);
                gb.Setup();
            }

            return gb;
        }

        public void ReactivateGameObjectBase(GameObjectBase obj, byte cardLevel)
        {
            var data = GameCore.Instance.DataStorage.GetGameObjectDataByCardId<Logic.Data.LogicGameObjectData>(obj.LogicalObject.GetCardId(), cardLevel);
            obj.LogicalObject.Level = cardLevel;
            obj.LogicalObject.SetData(data);
        }

        /// <summary>
        /// Keyed by card id; preloading the same card again overwrites its entry.
        /// </summary>
        private Dictionary<CardIdEnum, GameObject> _prefabs = new Dictionary<CardIdEnum, GameObject>(64);
    }
}
