/*
 * Keeps the battle's live characters and spells in two lists, drawing objects from a pool and
 * returning dead ones to it. Objects enter play through CreateObjectsOnScene or
 * PlaceObjectOnScene, which register them by kind and activate them. They then fire a spawn event
 * that attaches the shared listener and sets their state. Tick advances one list or runs a
 * character pass chosen by task type, and MoveDeadObjectsToPool, given the same task type, pulls
 * objects in the Death state back into the pool. The lists, pool, factory and UnitNumber are
 * static, so constructing a new ObjectStorage replaces them for every instance, and Reset empties
 * both lists into the pool.
 */
using System;
using Mathfp;
using System.Collections.Generic;
using Assets.Scripts.BattleSystem.ObjectStorageFacilities.Factory;
using Assets.Scripts.BattleSystem.ObjectStorageFacilities.Groups;
using Assets.Scripts.BattleSystem.ObjectStorageFacilities.Pool;
using Assets.Scripts.BattleSystem.ObjectStorageFacilities.Storage.Data;
using Assets.Scripts.Logic;
using Assets.Scripts.Logic.Component;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using UnityEngine;

namespace Assets.Scripts.BattleSystem.ObjectStorageFacilities.Storage
{
	public class ObjectStorage
	{
		/// <summary>
		/// Used only inside this class to route OnObjectAliveStateChanged between spawn setup and
		/// death cleanup.
		/// </summary>
		private enum ObjectStorageEvents
		{
			GameObjectSpawned,
			GameObjectDied
		}

		/// <summary>
		/// One listener instance is shared by every spawned object; it is attached on spawn and
		/// removed on death or reset.
		/// </summary>
		private static readonly LogicGameObjectListener _gameObjectListener = new LogicGameObjectListener();

		private static List<GameObjectBase> _gameObjects_Characters;
		private static List<GameObjectBase> _gameObjects_Spells;
		private static ObjectPool _objectPool;
		private static ObjectFactory _factory;
		/// <summary>
		/// Invoked during MoveDeadObjectsToPool after the object is already back in the pool and
		/// out of its list; Reset never invokes it.
		/// </summary>
		public Action<GameObjectBase> OnGameObjectDied;

		public ObjectStorage()
		{
			UnitNumber = 1;
			_gameObjects_Characters = new List<GameObjectBase>(256);
			_gameObjects_Spells = new List<GameObjectBase>(16);
			_factory = new ObjectFactory();
			_objectPool = new ObjectPool(_factory);
		}

		public void PreloadPrefabs(HashSet<CardIdEnum> cards)
		{
			_factory.PreloadPrefabs(cards);
		}

		/// <summary>
		/// Starts at 1 and rises by one for each object registered through InitGameObjectBase or
		/// PlaceObjectOnScene; preview and inactive objects leave it unchanged.
		/// </summary>
		public static ushort UnitNumber { get; private set; }

		public void Tick(LogicTaskType task)
		{
			// Only these four task types are handled; any other logs an error and does nothing.
			switch (task)
			{
				case LogicTaskType.ProcessCharacters:
					TickGameObjects(_gameObjects_Characters);
					break;
				case LogicTaskType.ProcessSpells:
					TickGameObjects(_gameObjects_Spells);
					break;
				case LogicTaskType.BurnCharacters:
					BurnCharacters();
					break;
				case LogicTaskType.PushCharacters:
					PushCharacters();
					break;
				default:
					Debug.LogError("Task type misused: " + task);
					return;
			}
		}

		/// <summary>
		/// Runs in phases: every object's base Tick first, then each component type across all
		/// objects in the fixed order move, weapon, lifetime control, status effects, so all
		/// objects finish one phase before any starts the next. The count is read once, so objects
		/// appended during the pass wait for the next call.
		/// </summary>
		private static void TickGameObjects(List<GameObjectBase> gameObjects)
		{
			var count = gameObjects.Count;
			for (var i = 0; i < count; i++)
			{
				gameObjects[i].LogicalObject.Tick();
			}
			for (var i = 0; i < count; i++)
			{
				gameObjects[i].LogicalObject.TickComponent((int)EComponentType.MOVE);
			}
			for (var i = 0; i < count; i++)
			{
				gameObjects[i].LogicalObject.TickComponent((int)EComponentType.WEAPON);
			}
			for (var i = 0; i < count; i++)
			{
				gameObjects[i].LogicalObject.TickComponent((int)EComponentType.LIFETIME_CONTROL);
			}
			for (var i = 0; i < count; i++)
			{
				gameObjects[i].LogicalObject.TickComponent((int)EComponentType.STATUS_EFFECTS);
			}
		}

		private void BurnCharacters()
		{
			// Uses the same one-time count as TickGameObjects; every character is asked, and the
			// decision to burn is left to BurnIfNeeded.
			for (int i = _gameObjects_Characters.Count, j = 0; j < i; j++)
			{
				_gameObjects_Characters[j].GetLogicCharacter().BurnIfNeeded();
			}
		}

		private void PushCharacters()
		{
			for (int i = _gameObjects_Characters.Count, j = 0; j < i; j++)
			{
				MoveComponent moveComponent = _gameObjects_Characters[j].LogicalObject.MoveComponent;
				// Objects without a move component are skipped.
				if (moveComponent != null)
				{
					moveComponent.TickPush();
				}
			}
		}

		/// <summary>
		/// Builds objects straight from the factory, bypassing the pool and the live lists, so they
		/// are not ticked, activated or numbered. A count of 0 means the card's SpawnCount; a
		/// broken result is logged and skipped, so with SpawnCount 3 and one failure the list holds
		/// 2 objects.
		/// </summary>
		public List<GameObjectBase> GetPreviewObjects(CardIdEnum cardId, LogicPlayerType player, int count = 0)
		{
			var result = new List<GameObjectBase>();
			if (count == 0)
			{
				count = GameCore.Instance.CardManager.GetCardDataById(cardId).SpawnCount;
			}

			for (var i = 0; i < count; i++)
			{
				// The level is the user's card level, looked up again on every pass.
				var level = GameCore.Instance.CardManager.GetUserCardDataById(cardId).Level;

				var gameObjectBase = _factory.CreateGameObjectBase(cardId, level);
				if (gameObjectBase == null || gameObjectBase.LogicalObject == null)
				{
					Debug.LogError("GetPreviewObjects: Factory produced broken object. CardId=" + cardId+", level="+level);
					continue;
				}
				gameObjectBase.LogicalObject.SetPlayerType(player);

				result.Add(gameObjectBase);
			}
			return result;
		}

		/// <summary>
		/// Takes objects from the pool at level 1 without registering or activating them; pool
		/// misses are skipped, so the result can be shorter than count. PlaceObjectOnScene can
		/// later put such objects into play.
		/// </summary>
		public List<GameObjectBase> GetInactiveObjects(CardIdEnum cardId, int count = 0)
		{
			var result = new List<GameObjectBase>();
			if (count == 0)
			{
				count = GameCore.Instance.CardManager.GetCardDataById(cardId).SpawnCount;
			}
			for (var i = 0; i < count; i++)
			{
				var gameObjectBase = _objectPool.GetObject(cardId, 1);
				if (gameObjectBase != null)
				{
					result.Add(gameObjectBase);
				}
			}
			return result;
		}

		/// <summary>
		/// Initializing game objects and put them into scene
		/// </summary>
		public List<GameObjectBase> CreateObjectsOnScene(CardIdEnum cardId, byte cardLevel, FixedPointVector2 position, LogicPlayerType player, int count = 0, bool setSummonState = false, bool dontCenterInsideCell = false)
		{
			var gameObjects = new List<GameObjectBase>();
			if (count == 0)
			{
				count = GameCore.Instance.CardManager.GetCardDataById(cardId).SpawnCount;
			}
			// Every object starts at the same position; the group is handled by GroupsCreator
			// afterwards.
			for (var i = 0; i < count; i++)
			{
				var gameObject = CreateObject(cardId, cardLevel, position, player);
				if (gameObject != null)
				{
					gameObjects.Add(gameObject);
				}
			}

			if (gameObjects.Count > 0)
			{
				// Runs once for the whole group before any spawn event fires. Example: count 0
				// with SpawnCount 4 and one pool miss gives 3 objects, 3 spawn events and 3
				// entries in the result.
				GroupsCreator.SetAvailablePositions(position, player, gameObjects, false, dontCenterInsideCell);
				for (var i = 0; i < gameObjects.Count; i++)
				{
					OnObjectAliveStateChanged(ObjectStorageEvents.GameObjectSpawned, gameObjects[i], setSummonState);
				}
			}
			return gameObjects;
		}

		/// <summary>
		/// Puts an already obtained object, such as one from GetInactiveObjects, into play:
		/// registers it by kind, sets owner and level, activates it and fires the spawn event with
		/// the Active state. Its position is not set here.
		/// </summary>
		public void PlaceObjectOnScene(GameObjectBase obj, LogicPlayerType player, ushort cardLevel)
		{
			if (obj.LogicalObject.IsSpell())
			{
				_gameObjects_Spells.Add(obj);
			}
			else
			{
				_gameObjects_Characters.Add(obj);
			}

			obj.LogicalObject.SetPlayerType(player);
			obj.LogicalObject.Level = cardLevel;
			obj.LogicalObject.Activate();
			UnitNumber++;
			OnObjectAliveStateChanged(ObjectStorageEvents.GameObjectSpawned, obj);
		}

		/// <summary>
		/// Returns null when the pool has nothing for this card and level, and callers drop such
		/// entries. The level is written after activation.
		/// </summary>
		private GameObjectBase CreateObject(CardIdEnum cardId, byte cardLevel, FixedPointVector2 position, LogicPlayerType player)
		{
			var gameObjectBase = _objectPool.GetObject(cardId, cardLevel);
			if (gameObjectBase != null)
			{
				InitGameObjectBase(gameObjectBase, position, player);
				gameObjectBase.LogicalObject.Level = cardLevel;
			}
			return gameObjectBase;
		}

		/// <summary>
		/// The list chosen by IsSpell decides which Tick task advances the object and which
		/// MoveDeadObjectsToPool call removes it.
		/// </summary>
		private void InitGameObjectBase(GameObjectBase obj, FixedPointVector2 position, LogicPlayerType player)
		{
			if (obj.LogicalObject.IsSpell())
			{
				_gameObjects_Spells.Add(obj);
			}
			else
			{
				_gameObjects_Characters.Add(obj);
			}

			obj.LogicalObject.SetPosition(position, false, false);
			obj.LogicalObject.SetPlayerType(player);
			obj.LogicalObject.Activate();
			UnitNumber++;
		}

		/// <summary>
		/// Hands non-null objects back to the pool without touching the live lists, so objects
		/// still registered there stay listed.
		/// </summary>
		public void ReleaseObjectsToPool(List<GameObjectBase> releasedObject)
		{
			for (var i = 0; i < releasedObject.Count; i++)
			{
				if (releasedObject[i] != null)
				{
					_objectPool.AddObject(releasedObject[i]);
				}
			}
		}

		public void MoveDeadObjectsToPool(LogicTaskType task)
		{
			List<GameObjectBase> gameObjects;
			switch (task)
			{
				case LogicTaskType.ProcessCharacters:
					gameObjects = _gameObjects_Characters;
					break;
				case LogicTaskType.ProcessSpells:
					gameObjects = _gameObjects_Spells;
					break;
				default:
					Debug.LogError("Task type misused: " + task);
					return;
			}

			// The index moves on only when nothing was removed, because RemoveAt shifts the next
			// object into slot i. Example: with [A dead, B alive], A is removed at 0, B is then
			// checked at 0, and the loop stops at 1.
			for (var i = 0; i < gameObjects.Count;)
			{
				if (gameObjects[i].LogicalObject.GetState() == LogicGameObject.State.Death)
				{
					var gameObject = gameObjects[i];
					_objectPool.AddObject(gameObject);
					gameObjects.RemoveAt(i);
					// Fired after the object is already pooled and unlisted, so death handlers see
					// it outside the live set.
					OnObjectAliveStateChanged(ObjectStorageEvents.GameObjectDied, gameObject);
					continue;
				}
				i++;
			}
		}

		/// <summary>
		/// Unlike MoveDeadObjectsToPool, objects pooled here fire no death event and no analytics.
		/// </summary>
		public void Reset()
		{
			ResetGameObjects(_gameObjects_Characters);
			ResetGameObjects(_gameObjects_Spells);
			UnitNumber = 1;
		}

		private void ResetGameObjects(IList<GameObjectBase> gameObjects)
		{
			foreach (var gameObject in gameObjects)
			{
				// State goes to Unknown and the listener is removed before the object is pooled.
				gameObject.LogicalObject.SetState(LogicGameObject.State.Unknown);
				gameObject.LogicalObject.SetListener(null);
				_objectPool.AddObject(gameObject);
			}
			// Cleared after the loop, since removing items inside a foreach over the same list
			// would throw.
			gameObjects.Clear();
		}

		private void OnObjectAliveStateChanged(ObjectStorageEvents eventType, GameObjectBase obj, bool setSummonState = false)
		{
			switch (eventType)
			{
				case ObjectStorageEvents.GameObjectSpawned:
					obj.LogicalObject.SetListener(_gameObjectListener);
					// setSummonState picks Summon instead of Active and also decides whether the
					// spawn analytics entry is written.
					obj.LogicalObject.SetState(setSummonState ? LogicGameObject.State.Summon : LogicGameObject.State.Active);
					if (!setSummonState)
					{
						// prevent spawn for analytics after starting
						GameCore.Instance.Analytics.LogCombatUnitSpawn(GameCore.Instance.BattleManager.CombatId, obj);
					}
					break;
				case ObjectStorageEvents.GameObjectDied:
					// The listener is detached first, then external subscribers and analytics are
					// told of the death.
					obj.LogicalObject.SetListener(null);
					if (OnGameObjectDied != null)
					{
						OnGameObjectDied(obj);
					}
					GameCore.Instance.Analytics.LogCombatUnitDie(GameCore.Instance.BattleManager.CombatId, obj);
					break;
			}
		}
	}
}
