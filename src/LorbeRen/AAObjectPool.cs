/*
 * Pools inactive instances of prefabs so they can be reused instead of instantiated again. Each
 * prefab maps to an index into a list of LIFO stacks; index 0 holds a placeholder stack, so valid
 * indices start at 1. GetObject pops a stored instance or instantiates a new one and stamps the
 * stack index onto its IReusable component; PutObject later reads that index to push the instance
 * back, deactivated and detached from its parent. The caller argument is used only for error
 * logging, so a null caller makes failures silent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LorbeRen
{
	//--------------------------------------------------------------------------
	/// <summary>
	/// Pool for IReusable objects (GameObject prefabs).
	/// </summary>
	public static class AAObjectPool
	{
		//----------------------------------------------------------------------
		class PoolArray : ILoggable
		{
			/// <summary>
			/// Keeps the GameObject and its IReusable component together so a pop needs no
			/// GetComponent lookup.
			/// </summary>
			private struct PoolItem
			{
				public IReusable		IReusable;
				public GameObject		GameObject;
			}

			/// <summary>
			/// Used as a stack: slots below _size hold stored instances, the rest are empty.
			/// </summary>
			private PoolItem[]			_items;
			private int					_size;
			private const int			_arrayExpansionStep = 32;

			//------------------------------------------------------------------
			string ILoggable.logObjectName
			{
				get { return GetType().Name; }
			}

			//------------------------------------------------------------------
			bool ILoggable.logEnableVerbose
			{
				get { return false; }
			}

			//------------------------------------------------------------------
			public void Initialize()
			{
				// A repeated call keeps the existing array and its contents.
				if( _items != null ) return;
				_items = new PoolItem[ _arrayExpansionStep ];
			}

			//------------------------------------------------------------------
			public void Clear()
			{
				// Zeroes every slot so the stack stops holding references, but keeps the array
				// length.
				if( _items == null ) return;
				Array.Clear( _items, 0, _items.Length );
				_size = 0;
			}

			//------------------------------------------------------------------
			private void ExpandArray()
			{
				if( _items == null ) {
					Initialize();
					return;
				}

				// Grows linearly by 32 slots: 32, 64, 96 and so on.
				int newLen = _items.Length + _arrayExpansionStep;
				PoolItem[] newItems = new PoolItem[ newLen ];
				_items.CopyTo( newItems, 0 );
				_items = newItems;
			}

			//------------------------------------------------------------------
			public void PutObject( GameObject gameObjectInstance, IReusable iReusableInstance )
			{
				// Covers both an uninitialized stack, where ExpandArray just allocates 32 slots,
				// and a full one.
				if( _items == null || _size == _items.Length ) {
					ExpandArray();
				}

				_items[ _size ].GameObject = gameObjectInstance;
				_items[ _size ].IReusable = iReusableInstance;

				++_size;
			}

			//------------------------------------------------------------------
			public bool GetObject( out GameObject gameObjectInstance, out IReusable iReusableInstance )
			{
				if( _items == null || _size == 0 ) {
					gameObjectInstance = null;
					iReusableInstance = null;
					return false;
				}

				// Pops the most recently stored instance.
				--_size;

				gameObjectInstance = _items[ _size ].GameObject;
				iReusableInstance = _items[ _size ].IReusable;

				// Clear references.
				_items[ _size ].GameObject = null;
				_items[ _size ].IReusable = null;

				return true;
			}
		}

		//----------------------------------------------------------------------
		private static Dictionary<GameObject, int> _prefabToPoolIndex =
			new Dictionary<GameObject, int>();
		private static List<PoolArray> _objectPools =
			new List<PoolArray>();

		//----------------------------------------------------------------------
		public static bool disablePooling { get; set; }

		//----------------------------------------------------------------------
		public static void ClearPool()
		{
			for( int i = 0; i < _objectPools.Count; ++i ) {
				// Entries are nulled rather than removed, so the list keeps its count: new prefabs
				// get fresh, higher indices, and instances still carrying an old index are
				// rejected by PutObject because their stack is null.
				_objectPools[ i ] = null;
			}
			_prefabToPoolIndex.Clear( );
		}

		//----------------------------------------------------------------------
		public static void PutObject(GameObject gameObjectInstance, IReusable iReusableInstance, ILoggable caller)
		{
			// With pooling disabled a returned instance is destroyed instead of stored; in
			// GetObject the same flag only skips reuse.
			if( disablePooling ) {
				if( gameObjectInstance != null ) {
					AATime.SafeDestroy( gameObjectInstance );
				}
				return;
			}

			if( gameObjectInstance == null || iReusableInstance == null ) {
				if( caller != null ) {
                    LOG.LogError( caller, "PutObject: Object not specified." );
				}
				return;
			}

			int poolIndex = iReusableInstance.ObjectPoolIndex;
			// Index 0 is the placeholder, and out-of-range or cleared indices have no stack; in
			// these cases the instance is left as it is, neither stored nor destroyed.
			if( poolIndex <= 0 || poolIndex >= _objectPools.Count || _objectPools[ poolIndex ] == null ) {
				if( caller != null ) {
                    LOG.LogError( caller, "PutObject: iReusableInstace.ObjectPoolIndex is invalid. Object destroyed." );
				}
                return;
			}

			_objectPools[ poolIndex ].PutObject( gameObjectInstance, iReusableInstance );

			// Deactivating hides the stored instance, and clearing the parent keeps it from being
			// destroyed along with its former parent.
			gameObjectInstance.SetActive( false );
			gameObjectInstance.transform.parent = null;
		}

		//----------------------------------------------------------------------
		public static bool GetObject(GameObject prefab, Type type, ILoggable caller, out GameObject gameObjectInstance, out IReusable iReusableInstance, out int poolIndex)
		{
			gameObjectInstance = null;
			iReusableInstance = null;
			poolIndex = 0;

			if( !typeof( IReusable ).IsAssignableFrom( type ) ) {
				if( caller != null ) {
                    LOG.LogError( caller, "GetObject: In this case the type must inherit IReusable." );
				}
                return false;
			}

			if( prefab == null ) {
				if( caller != null ) {
                    LOG.LogError( caller, "GetObject: Prefab not specified." );
				}
				return false;
			}

			// A known prefab reuses a stored instance when one is available; an empty stack, or
			// disabled pooling, falls through to instantiation under the same index.
			if( _prefabToPoolIndex.TryGetValue( prefab, out poolIndex ) ) {
				// Found prefab => poolIndex.
				if( !disablePooling ) {
					// Try to find free object.
					if( _objectPools[ poolIndex ].GetObject( out gameObjectInstance, out iReusableInstance ) ) {
						return true;
					}
				}
			}
			else {
				// Register new prefab to pool index.

				if( _objectPools.Count == 0 ) {
					// Create empty array.
					_objectPools.Add( new PoolArray() );
				}

				// The new index equals the current count, which is the position the stack added
				// below will take; e.g. the first prefab gets 1, right after the placeholder.
				poolIndex = _objectPools.Count;
				_prefabToPoolIndex.Add( prefab, poolIndex );

				PoolArray newArray = new PoolArray();
				newArray.Initialize();
				_objectPools.Add( newArray );
			}

			// Fresh instances are returned inactive, like pooled ones, so the caller decides when
			// to activate them.
			gameObjectInstance = GameObject.Instantiate( prefab );
			if( gameObjectInstance == null ) {
				if( caller != null ) {
                    LOG.LogError( caller, "GetObject: Prefab.Instantiate failed." );
				}
				return false;
			}

			gameObjectInstance.SetActive( false );

			// If the prefab lacks a component of the given type, the method still returns true
			// with iReusableInstance null, so that instance cannot later be passed back through
			// PutObject.
			iReusableInstance = gameObjectInstance.GetComponent( type ) as IReusable;
			if( iReusableInstance != null ) {
				// Only fresh instances are reset and stamped; pooled ones returned above keep the
				// index they got at creation.
				iReusableInstance.ResetComponent();
				iReusableInstance.ObjectPoolIndex = poolIndex;
			}

			return true;
		}
	}
}
