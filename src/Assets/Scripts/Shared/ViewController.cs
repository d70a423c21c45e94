using Assets.Scripts.System.Cards;
using UnityEngine;

namespace Assets.Scripts.Shared
{
	/// <summary>
	/// Hit and shield points kept as fixed-point values, not float.
	/// </summary>
	public struct HpStruct
	{
		public Mathfp.FixedPoint HitPoints;
		public Mathfp.FixedPoint ShieldPoints;

		public HpStruct(Mathfp.FixedPoint hitPoints, Mathfp.FixedPoint shieldPoints)
		{
			HitPoints = hitPoints;
			ShieldPoints = shieldPoints;
		}
	}

	/// <summary>
	/// Data passed when spawning a game object; prefab paths are kept separately for the graphic
	/// and the logic prefab.
	/// </summary>
	public struct BaseGameObjectDataStruct
	{
		public CharacterDataOld CharacterData;
		public GameObjectTypeEnum ObjectType;
		public GameObject ParentGameObject;

		public LorbeRen.AtlasAnimator AtlasAnimator;

		/// <summary>
		/// MessageID
		/// </summary>
		public uint Id;

		/// <summary>
		/// AP cost
		/// </summary>
		public ushort Cost;

		/// <summary>
		/// Путь до префаба, для скриптов 
		/// </summary>
		public string PrefabGraphicName;

		/// <summary>
		/// Путь до префаба, для Visual Scripting
		/// </summary>
		public string PrefabLogicName;

		/// <summary>
		/// ConstructorMain
		/// </summary>
		/// <param name="id">MessageID</param>
		/// <param name="cost">AP cost</param>
		/// <param name="prefabGraphicName">Путь до префаба, для отображения</param>
		public BaseGameObjectDataStruct(CharacterDataOld characterData, GameObject parentGameObject,
			LorbeRen.AtlasAnimator atlasAnimator, uint id, ushort cost, string prefabGraphicName, string prefabLogicName,	GameObjectTypeEnum objectType)
		{
			// Every field is assigned, as a struct constructor requires.
			CharacterData = characterData;
			ParentGameObject = parentGameObject;
			AtlasAnimator = atlasAnimator;
			Id = id;
			Cost = cost;
			PrefabGraphicName = prefabGraphicName;
			PrefabLogicName = prefabLogicName;
			ObjectType = objectType;
		}
	}
}
