/*
 * Recycles battle objects per card id. GetObject pops an idle object from that id's stack or asks
 * the factory for a new one, and either way has the factory reactivate it at the requested level.
 * AddObject pushes objects back onto their stack.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.BattleSystem.ObjectStorageFacilities.Factory;

namespace Assets.Scripts.BattleSystem.ObjectStorageFacilities.Pool {
	public class ObjectPool {
		private ObjectFactory _creator;
		/// <summary>
		/// Counts idle objects held in the pool, not all objects created: each pop lowers it and
		/// each add raises it.
		/// </summary>
		private int _instanceCount;
		private Dictionary<CardIdEnum, Stack<GameObjectBase>> _pool = new Dictionary<CardIdEnum, Stack<GameObjectBase>>();

		public ObjectPool(ObjectFactory creator) {
			_creator = creator;
			_instanceCount = 0;
		}

		public int InstanceCount {
			get {
				return _instanceCount;
			}
		}

		public GameObjectBase GetObject(CardIdEnum cardId, byte level) {
			var obj = PopObject(cardId) ?? _creator.CreateGameObjectBase(cardId, level);
			if (obj != null) {
				_creator.ReactivateGameObjectBase(obj, level);
			}
			return obj;
		}

		private GameObjectBase PopObject(CardIdEnum cardId) {
			GameObjectBase result = null;
			if (_pool.ContainsKey(cardId) && _pool[cardId].Count > 0) {
				result = _pool[cardId].Pop();
				_instanceCount--;
			}
			return result;
		}

		public void AddObject(GameObjectBase obj) {
			if (obj != null) {
				if (!_pool.ContainsKey(obj.LogicalObject.GetCardId())) {
					_pool[obj.LogicalObject.GetCardId()] = new Stack<GameObjectBase>();
				}

				_pool[obj.LogicalObject.GetCardId()].Push(obj);

				_instanceCount++;
			}
		}

		public void ClearPool() {
			foreach (var objHashSet in _pool) {
				while (objHashSet.Value.Count > 0) {
					var obj = objHashSet.Value.Pop();
					obj.Animator.Stop();
					// Each idle object's animation is stopped before its graphical object is
					// destroyed, then the whole dictionary is emptied.
					GameObject.DestroyImmediate(obj.GraphicalObject);
				}
			}

			_pool.Clear();
		}
	}
}
