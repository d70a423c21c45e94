/*
 * Serves card, rarity and resource sprites and card graphic prefabs through static lookups backed
 * by one prefab instance loaded from Resources. The first getter call goes through CreateInstance,
 * which loads and instantiates the prefab. The copy's Awake registers it as the single instance
 * and copies the four Inspector lists into static dictionaries keyed by card id, rarity and
 * resource type. Later getters reuse that instance and only look values up, logging an error and
 * returning null when a key has no entry. A failed load is remembered, so later calls return false
 * without retrying.
 */
using System.Collections.Generic;
using Assets.Scripts.Shared;
using UnityEngine;

namespace Assets.Scripts.Cards
{
	public class CardGraphicDataStorage : MonoBehaviour
	{
		/// <summary>
		/// Path under a Resources folder, without extension, from which CreateInstance loads the
		/// prefab that carries this component and its Inspector data.
		/// </summary>
		private const string _storagePrefabPath = "Prefabs/CardGraphicDataStorage";
		
		/// <summary>
		/// Inspector lists are the source data; Init copies each into a static dictionary keyed by
		/// the entry's own id, so each id, rarity or resource type may appear at most once per list
		/// or Dictionary.Add throws.
		/// </summary>
		[SerializeField] 
		private List<CardGraphicData> _cards;

		[SerializeField] 
		private List<RarityBackgroundData> _rarityBackgrounds;

		[SerializeField] 
		private List<RarityExchangeIconData> _rarityExchangeIcons;

		[SerializeField] 
		private List<ResourceIconData> _resourceIcons;

		/// <summary>
		/// These two sprites are not keyed by anything; the last two getters read them straight
		/// from _instance.
		/// </summary>
		[SerializeField] 
		private Sprite _expeditionResourceCardBackground;

		[SerializeField] 
		private Sprite _loyaltyCardClosedBackground;

        /// <summary>
        /// Static so the getters work without an instance reference; only Init fills them, and they
        /// stay null until the first instance wakes.
        /// </summary>
        private static Dictionary<CardIdEnum, CardGraphicData> _cardDict;
        private static Dictionary<CardRarityTypeEnum, RarityBackgroundData> _rarityDict;
        private static Dictionary<CardRarityTypeEnum, RarityExchangeIconData> _rarityExchangeDict;
        private static Dictionary<ResourceTypeEnum, ResourceIconData> _resourceIconsDict;
        
        private static CardGraphicDataStorage _instance;
        /// <summary>
        /// Set on a failed prefab load or instantiate and never cleared in this class, so
        /// CreateInstance gives up for the rest of the run.
        /// </summary>
        private static bool _isInitFailed;

        /// <summary>
        /// Inspector entry pairing one card id with its icon and a Resources path to its graphic
        /// prefab.
        /// </summary>
        [global::System.Serializable]
        private class CardGraphicData
        {
            [HideInInspector] 
            public string Name;
            
            [SerializeField, ReadOnly]
            private CardIdEnum _cardID;
            
            [SerializeField]
            private Sprite _icon;
            
            /// <summary>
            /// The path is passed to Resources.Load as is, so it must be relative to a Resources
            /// folder and carry no file extension.
            /// </summary>
            [SerializeField, PathToAsset(typeof(GameObject), Label = "Graphic Prefab")]
            private string _graphicPrefabPath;

            private CardGraphicData() { }

            public CardGraphicData(CardIdEnum cardId)
            {
                _cardID = cardId;
                Name = cardId.ToString();
            }

            public CardIdEnum CardID => _cardID;
			public Sprite Icon => _icon;
			/// <summary>
			/// Loads on every access with no caching here; Resources.Load returns null when no
			/// GameObject is found at the path.
			/// </summary>
			public GameObject GraphicPrefab => Resources.Load<GameObject>(_graphicPrefabPath);
        }
        
        /// <summary>
        /// One entry per rarity with three sprites: the regular card background, the new-card top
        /// back and the expedition background.
        /// </summary>
        [global::System.Serializable]
        private class RarityBackgroundData
        {
            [HideInInspector] 
            public string Name;
            
            [SerializeField, ReadOnly]
            private CardRarityTypeEnum _rarity;
            
            [SerializeField]
            private Sprite _background;

            [SerializeField]
            private Sprite _newTopBack;

			[SerializeField]
			private Sprite _expeditionBackground;

            private RarityBackgroundData() { }

            public RarityBackgroundData(CardRarityTypeEnum rarity)
            {
                _rarity = rarity;
                Name = rarity.ToString();
            }

            public CardRarityTypeEnum Rarity => _rarity;
			
			public Sprite Background => _background;

			public Sprite ExpeditionBackground => _expeditionBackground;

			public Sprite NewTopBack => _newTopBack;
        }
        
        [global::System.Serializable]
        private class RarityExchangeIconData
        {
            [HideInInspector] 
            public string Name;
            
            [SerializeField, ReadOnly]
            private CardRarityTypeEnum _rarity;
            
            [SerializeField]
            private Sprite _icon;

            private RarityExchangeIconData() { }

            public RarityExchangeIconData(CardRarityTypeEnum rarity)
            {
                _rarity = rarity;
                Name = rarity.ToString();
            }

            public CardRarityTypeEnum Rarity => _rarity;
			public Sprite Icon => _icon;
        }

        [global::System.Serializable]
        private class ResourceIconData
        {
            [HideInInspector] 
            public string Name;

            [SerializeField, ReadOnly]
            private ResourceTypeEnum _resourceType;

            [SerializeField]
            private Sprite _rewardIcon;

            private ResourceIconData() { }

            public ResourceIconData(ResourceTypeEnum resourceType)
            {
                _resourceType = resourceType;
                Name = resourceType.ToString();
            }

            public ResourceTypeEnum Type => _resourceType;
            public Sprite Icon => _rewardIcon;
        }
        
#region MONOBEVAIOUR

        private void Awake()
        {
            // A second instance removes only its own component with DestroyImmediate; its
            // GameObject and the dictionaries built by the first instance stay as they are.
            if (_instance != null && _instance != this)
            {
                DestroyImmediate(this);
            }
            else
            {
                _instance = this;
                // On an active prefab this runs during Instantiate in CreateInstance, so the
                // dictionaries are ready by the time CreateInstance returns.
                Init();
            }
        }
		
		private void Init()
		{
			// Each dictionary is rebuilt from scratch, replacing any earlier one; Add throws on a
			// duplicate key, which stops the remaining lists from being copied.
			_cardDict = new Dictionary<CardIdEnum, CardGraphicData>();
			foreach (CardGraphicData data in _cards)
			{
				_cardDict.Add(data.CardID, data);
			}

			_rarityDict = new Dictionary<CardRarityTypeEnum, RarityBackgroundData>();
			foreach (RarityBackgroundData data in _rarityBackgrounds)
			{
				_rarityDict.Add(data.Rarity, data);
			}

			_rarityExchangeDict = new Dictionary<CardRarityTypeEnum, RarityExchangeIconData>();
			foreach (RarityExchangeIconData data in _rarityExchangeIcons)
			{
				_rarityExchangeDict.Add(data.Rarity, data);
			}

			_resourceIconsDict = new Dictionary<ResourceTypeEnum, ResourceIconData>();
			foreach (ResourceIconData data in _resourceIcons)
			{
				_resourceIconsDict.Add(data.Type, data);   
			}
		}

        #endregion

        /// <summary>
        /// Lazily creates the single instance and reports whether lookups can go ahead; every
        /// static getter calls it first and returns null on false.
        /// </summary>
        public static bool CreateInstance()
        {
	        // don't try to create if it's failed and avoid tons of same logs
	        if (_instance != null)
		        return true;
	        
            if (_isInitFailed)
                return false;

            string prefabPath = _storagePrefabPath;
            GameObject prefab = Resources.Load<GameObject>(prefabPath);
            if (!prefab)
            {
                Debug.LogError($"Failed to load: {prefabPath}");
                _isInitFailed = true;
                return false;
            }

            // Instantiate runs Awake on the copy, which sets _instance and fills the dictionaries
            // before the next line runs.
            GameObject go = Instantiate(prefab);
            if (!go)
            {
                Debug.LogError($"Failed to instantiate: {prefabPath}");
                _isInitFailed = true;
                return false;
            }
            
            // The copy is deactivated and kept across scene loads, so the instance and its sprites
            // last for the whole session.
            go.SetActive(false);
            DontDestroyOnLoad(go);
            
            return true;
        }

        /// <summary>
        /// Two failures share one error message: the id has no entry, or its stored path fails to
        /// load; both return null.
        /// </summary>
        public static GameObject GetGraphicPrefabByCardId(CardIdEnum cardId)
        {
            if (!CreateInstance())
                return null;

            CardGraphicData data = null;
            GameObject prefab = null;
			if (_cardDict.TryGetValue(cardId, out data))
            {
                prefab = data.GraphicPrefab;
            }

            if (prefab == null)
            {
                Debug.LogError("Can't GetGraphicPrefabByCardId: " + cardId);
            }

            return prefab;
        }

        /// <summary>
        /// Returns the entry's Icon even when that sprite is unassigned, so a null result here does
        /// not always come with a logged error.
        /// </summary>
        public static Sprite GetCardIconByCardId(CardIdEnum cardId)
        {
            if (!CreateInstance())
                return null;

            CardGraphicData data = null;
            if (_cardDict.TryGetValue(cardId, out data))
            {
                return data.Icon;
            }

            Debug.LogError("Can't GetCardIconByCardId: " + cardId);
            return null;
        }
        
        public static Sprite GetCardBackGroundByRarity(CardRarityTypeEnum rarity)
        {
            if (!CreateInstance())
                return null;

            RarityBackgroundData data = null;
            if (_rarityDict.TryGetValue(rarity, out data))
            {
                return data.Background;
            }

            Debug.LogError("Can't GetCardBackGroundByRarity: " + rarity);
            return null;
        }

        /// <summary>
        /// Same rarity entry as GetCardBackGroundByRarity, returning its NewTopBack sprite instead.
        /// </summary>
        public static Sprite GetCardNewTopBackByRarity(CardRarityTypeEnum rarity)
        {
            if (!CreateInstance())
                return null;

            RarityBackgroundData data = null;
            if (_rarityDict.TryGetValue(rarity, out data))
            {
                return data.NewTopBack;
            }

            Debug.LogError("Can't GetCardBackGroundByRarity: " + rarity);
            return null;
        }

        public static Sprite GetCardExpeditionBackGroundByRarity(CardRarityTypeEnum rarity)
        {
			if (!CreateInstance())
				return null;

			RarityBackgroundData data = null;
			if (_rarityDict.TryGetValue(rarity, out data))
			{
				return data.ExpeditionBackground;
			}

			Debug.LogError("Can't GetCardExpeditionBackGroundByRarity: " + rarity);
			return null;
		}

        /// <summary>
        /// Looks in the separate exchange-icon dictionary, not the background one.
        /// </summary>
        public static Sprite GetCardExchangeIconByRarity(CardRarityTypeEnum rarity)
        {
            if (!CreateInstance())
                return null;

            RarityExchangeIconData data = null;
            if (_rarityExchangeDict.TryGetValue(rarity, out data))
            {
                return data.Icon;
            }

            Debug.LogError("Can't GetCardExchangeIconByRarity: " + rarity);
            return null;
        }
		
		public static Sprite GetResourceRewardIcon(ResourceTypeEnum resourceType)
        {
	        if (!CreateInstance())
		        return null;

	        ResourceIconData data = null;
	        if (_resourceIconsDict.TryGetValue(resourceType, out data))
	        {
		        return data.Icon;
	        }

	        Debug.LogError("Can't GetResourceRewardIcon: " + resourceType);
	        return null;
        }

        /// <summary>
        /// Reads the serialized field on the instance directly, so no key lookup or missing-entry
        /// log applies; an unassigned sprite comes back as null.
        /// </summary>
        public static Sprite GetExpeditionResourceCardBackground()
        {
			if (!CreateInstance())
				return null;
			
			return _instance._expeditionResourceCardBackground;
        }

        public static Sprite GetLoyaltyCardClosedBackground()
        {
            if (!CreateInstance())
                return null;
			
            return _instance._loyaltyCardClosedBackground;
        }
    }
}
