/*
 * Static helpers shared by gameplay objects: spawning pooled PlayableBehaviour prefabs, converting
 * logical map coordinates to world space, and handing out ids and atlas sorting orders. The
 * spawning functions do nothing in recalculation mode.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LorbeRen
{
	//--------------------------------------------------------------------------
	public class AATools
	{
		private static string logObjectName = "AATools";
		private static uint _lastLiveID;
		private static List<int> _atlasNameHashes = new List<int>( 128 );

		//----------------------------------------------------------------------------------
		public static void ShowDeploymentTimer( AtlasAnimator animator, Vector3 logicalPosition, float waitTimeInSeconds )
		{
			// Use recalculatin mode.
			if( AASettings.recalculationMode ) return;

			// The timer comes from AAObjectPool; if it fails below, it is destroyed rather than
			// kept.
			DeploymentTimer timer = SpawnObject( AASettings.instance.DeploymentTimer ) as DeploymentTimer;
			if( timer == null ) return;

			// Raises the timer by the animator's altitude, divided by AAMap.CellSizeA.
			logicalPosition.z += animator.ActualAltitude / AAMap.CellSizeA;

			if( !timer.Initialize() ) {
				// Failed.
			}
			else if( timer.Play( logicalPosition, waitTimeInSeconds ) ) {
				// OK.
				return;
			}

			// Reached only when Initialize or Play fails.
			AATime.SafeDestroy( timer.gameObject );
		}

		//----------------------------------------------------------------------------------
		public static PlayableBehaviour SpawnObject( PlayableBehaviour prefab )
		{
			// Use recalculatin mode.
			if( AASettings.recalculationMode ) return null;

			if( prefab == null ) {
				return null;
			}

			GameObject go;
			PlayableBehaviour pb = null;
			IReusable iReusableObject;
			int unused;

			// The pool checks the type and leaves the instance inactive; the out index is not
			// needed because the instance carries it.
			if( !AAObjectPool.GetObject( prefab.gameObject, typeof( PlayableBehaviour ), null, out go, out iReusableObject, out unused ) ) {
				return null;
			}

			pb = iReusableObject as PlayableBehaviour;
			// Null when the pool found no PlayableBehaviour on the instance.
			if( pb == null ) {
				AATime.SafeDestroy( go );
				return null;
			}

			return pb;
		}

		//----------------------------------------------------------------------------------
		public static uint GetUniqueID() { return ++_lastLiveID; }

		//----------------------------------------------------------------------------------
		public static int GetSortingOrderForAtlas( string path )
		{
			int hash = path.GetHashCode();

			// Orders follow the first-request order of each path's hash, offset by 100: the first
			// path gets 100, the next 101; paths with equal hashes share an order, and values are
			// capped at short.MaxValue.
			int i = _atlasNameHashes.IndexOf( hash );
			if( i == -1 ) {
				_atlasNameHashes.Add( hash );
				i = _atlasNameHashes.Count - 1;
			}

			return Mathf.Min( i + 100, short.MaxValue );
		}

		//----------------------------------------------------------------------------------
		public static Vector3 GetObjectImpactPointPosition( IPositionable obj )
        {
			Vector3 result = obj.logicalPosition;

			// Altitude replaces the logical z, then one unit is added.
			result.z = obj.logicalAltitude;
			result.z += 1f;

			return result;
		}

		//----------------------------------------------------------------------------------
		public static Vector3 LogicalToWorldPosition( Vector3 pos )
		{
			// Mirrors against the map size, then scales by cell size;
			// TestAtlasAnimator.MouseToLogicalPosition undoes these steps in reverse order.
			if( AASettings.invertXY ) {
				pos.x = AAMap.MapSizeX - pos.x;
				pos.y = AAMap.MapSizeY - pos.y;
			}

			pos.Scale( AAMap.CellSize3D );

			// Unity's implicit bool on the Transform skips the offset when no pivot is set.
			if( AASettings.bothIslandsPivot ) {
				pos += AASettings.bothIslandsPivot.position;
			}

			return pos;
		}

        //----------------------------------------------------------------------------------
        public static float LogicalToWorldValue( float f )
        {
			return f * AAMap.CellSizeY;
        }
    }
}
