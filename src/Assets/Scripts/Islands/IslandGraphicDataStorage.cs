/*
 * Keeps per-island graphic settings edited in the Unity inspector and serves them through one
 * lazily created, scene-persistent instance loaded from a Resources prefab. GetDataByIslandId
 * calls CreateInstance, which loads and instantiates the prefab once. The new object's Awake
 * registers it as the static instance and copies the serialized list into a static dictionary
 * keyed by island ID. Each IslandGraphicData mostly stores Resources-relative asset paths and
 * loads a prefab only when its property is read. A load or instantiate failure is remembered, so
 * later lookups return null without retrying.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Islands
{
    public class IslandGraphicDataStorage : MonoBehaviour
    {
		/// <summary>
		/// Resources-relative path of the prefab that CreateInstance loads and instantiates.
		/// </summary>
		private const string _storagePrefabPath = "Prefabs/IslandGraphicDataStorage";

		[SerializeField]
        private List<IslandGraphicData> _islands;

		/// <summary>
		/// Built from _islands in Init and stays null until an instance's Awake has run; it is
		/// static so lookups need no instance reference.
		/// </summary>
		private static Dictionary<IslandIdEnum, IslandGraphicData> _islandDict;
		private static IslandGraphicDataStorage _instance;
		/// <summary>
		/// Set once loading or instantiating the prefab fails and never reset here, so later
		/// CreateInstance calls return false at once.
		/// </summary>
		private static bool _isInitFailed;



		[Serializable]
        public class IslandGraphicData
        {
            [HideInInspector]public string  Name;

            [SerializeField][ReadOnly]
            private IslandIdEnum _islandID;

			[SerializeField]
			private CardIdEnum _mainBuilding;

			[SerializeField]
			private CardIdEnum _creepUnit;


            #region Miniland

            [Header("Miniland")]
            [PathToAsset(typeof(GameObject), Label = "Miniland Prefab")]
            [SerializeField]
            private string _minilandPrefabPath;

            #endregion

            #region Island Info data

            [Header("Island Info data")]

            [PathToAsset(typeof(GameObject), Label = "Island Prefab")]
            [SerializeField]
            private string _islandInfo_IslandPrefabPath;

            [PathToAsset(typeof(GameObject), Label = "Bottom Decor Prefab")]
            [SerializeField]
            private string _islandInfo_BottomDecorPrefabPath;

            [PathToAsset(typeof(GameObject), Label = "Left Unit Prefab")]
            [SerializeField]
            private string _islandInfo_LeftUnitPrefabPath;

            [PathToAsset(typeof(GameObject), Label = "Right Unit Prefab")]
            [SerializeField]
            private string _islandInfo_RightUnitPrefabPath;


            [Label("Left Unit Info Key")]
            [SerializeField]
            private string _islandInfo_LeftUnitInfoKey;

            [Label("Right Unit Info Key")]
            [SerializeField]
            private string _islandInfo_RightUnitInfoKey;

            [Label("Creep Unit icon")]
            [SerializeField]
            private Sprite _islandInfo_CreepUnitIcon;

            #endregion

            #region Battle data

            [Header("Battle data")]

            [Label("Island Prefab Folder", "Имя папки, где хранятся префабы верхнего и нижнего варианта острова. Относительно Resources/Prefabs/Islands/")]
            [SerializeField]
            private string _battle_IslandPrefabFolder;

            [PathToAsset(typeof(GameObject), Label = "Left Bridge Prefab")]
            [SerializeField]
            private string _battle_LeftBridgePrefabPath;

            [PathToAsset(typeof(GameObject), Label = "Right Bridge Prefab")]
            [SerializeField]
            private string _battle_RightBridgePrefabPath;

            #endregion
            


            private IslandGraphicData()
            {

            }

            /// <summary>
            /// Names the entry after the enum value's text, so an ID named X gives Name "X".
            /// </summary>
            public IslandGraphicData(IslandIdEnum islandId)
            {
                this._islandID = islandId;
                this.Name = islandId.ToString();
            }

            public IslandIdEnum IslandID{ get { return _islandID; } }
			public CardIdEnum MainBuildingCardId { get { return _mainBuilding; } }
			public CardIdEnum CreepUnitId { get { return _creepUnit; } }
            //-----------------------------------------
            // Miniland

            public GameObject MinilandPrefab
            {
                // Each read calls Resources.Load with the stored path, and Resources.Load returns
                // null when no GameObject exists there.
                get { return Resources.Load<GameObject>(_minilandPrefabPath); }
            }

            //-----------------------------------------
            // IslandInfo

            public GameObject IslandInfo_IslandPrefab
            {
                get { return Resources.Load<GameObject>(_islandInfo_IslandPrefabPath); }
            }

            public GameObject IslandInfo_BottomDecorPrefab
            {
                get { return Resources.Load<GameObject>(_islandInfo_BottomDecorPrefabPath); }
            }

            public GameObject IslandInfo_LeftUnitPrefab
            {
                get { return Resources.Load<GameObject>(_islandInfo_LeftUnitPrefabPath); }
            }


            public GameObject IslandInfo_RightUnitPrefab
            {
                get { return Resources.Load<GameObject>(_islandInfo_RightUnitPrefabPath); }
            }

            public string IslandInfo_LeftUnitInfoKey
            {
                get { return _islandInfo_LeftUnitInfoKey; }
            }

            public string IslandInfo_RightUnitInfoKey
            {
                get { return _islandInfo_RightUnitInfoKey; }
            }

            public Sprite IslandInfo_CreepUnitIcon
            {
                get { return _islandInfo_CreepUnitIcon; }
            }

			
            

            //-----------------------------------------
            // Battle

            public string Battle_IslandPrefabFolder
            {
                // Unlike the other paths, this one is stored relative to Prefabs/Islands/ and the
                // getter prepends that prefix, so a stored "Foo" yields "Prefabs/Islands/Foo". The
                // folder path is returned, not loaded.
                get { return "Prefabs/Islands/" + _battle_IslandPrefabFolder; }
            }

            public GameObject Battle_LeftBridgePrefab
            {
                get { return Resources.Load<GameObject>(_battle_LeftBridgePrefabPath); }
            }

            public GameObject Battle_RightBridgePrefab
            {
                get { return Resources.Load<GameObject>(_battle_RightBridgePrefabPath); }
            }
        }

		//-----------------------------------------------------

		private void Awake()
		{
			// A second storage object destroys its own component, so the first registered instance
			// and its dictionary stay in use.
			if (_instance != null && _instance != this)
			{
				DestroyImmediate(this);
			}
			else
			{
				_instance = this;

				Init();
			}
		}

		private void Init()
		{
			// Rebuilt from scratch each time; every island ID must appear once in _islands, since
			// Dictionary.Add throws on a duplicate key.
			_islandDict = new Dictionary<IslandIdEnum, IslandGraphicData>();
			foreach( var iData in _islands)
			{
				_islandDict.Add(iData.IslandID, iData);
			}
		}

		public static bool CreateInstance()
		{
			// An existing instance means Awake has already run Init, so _islandDict is built and
			// no load is needed.
			if (_instance != null)
				return true;

			if (_isInitFailed)
				return false;

			var _prefabPath = _storagePrefabPath;
			var prefab = Resources.Load<GameObject>(_prefabPath);
			if (!prefab)
			{
				Debug.LogError("Failed to load: " + _prefabPath);
				_isInitFailed = true;
				return false;
			}
			// Awake on the instantiated storage is what sets _instance and fills _islandDict; this
			// method only reports success.
			var go = Instantiate(prefab);
			if (!go)
			{
				Debug.LogError("Failed to instantiate: " + _prefabPath);
				_isInitFailed = true;
				return false;
			}
			// The object is then deactivated and kept across scene loads, so it acts as a data
			// holder for the whole run.
			go.SetActive(false);

			DontDestroyOnLoad(go);
			return true;
		}

		public static IslandGraphicData GetDataByIslandId(IslandIdEnum islandId)
		{
			// Returns null when the storage prefab cannot be loaded or instantiated.
			if (!CreateInstance())
				return null;

			IslandGraphicData result = null;

			// TryGetValue leaves result null when the ID has no entry, so a missing island also
			// yields null instead of an exception.
			_islandDict.TryGetValue(islandId, out result);

			return result;
		}
	}
}
