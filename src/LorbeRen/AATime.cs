/*
 * Keeps game and real time as integer milliseconds, advanced once per FixedUpdate by a singleton
 * component that also counts fixed steps. The fractional millisecond lost when converting each
 * step is carried into the next, and debug time added through IncreaseTime is applied on the next
 * step only. Other code reads the static properties.
 */
using UnityEngine;
using TimeInt = System.Int32;

namespace LorbeRen
{
	//--------------------------------------------------------------------------
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	public class AATime : MonoBehaviour
	{
		private static float _floatDeltaTimeError;
		private static int _increaseTime;

		public static AATime instance { get; private set; }
		public static TimeInt intRealTime { get; private set; }
		public static TimeInt intGameTime { get; private set; }
		public static TimeInt intDeltaTime { get; private set; }
		public static float floatDeltaTime { get; private set; }
		public static uint fixedUpdateNumber { get; private set; }

		//------------------------------------------------------------------
		void Awake()
		{
			// A second AATime removes only its own component, leaving the first instance and its
			// clocks untouched.
			if( instance != null && instance != this ) {
				Object.DestroyImmediate( this );
				return;
			}

			instance = this;
			intRealTime = ToInt( Time.realtimeSinceStartup );
			intGameTime = 0;
			intDeltaTime = 0;
			fixedUpdateNumber = 0;
			_floatDeltaTimeError = 0;
			_increaseTime = 0;
		}

        //----------------------------------------------------------------------
        // Далает игровое время увеличенным на определённый отсчёт времени.
        public static void IncreaseTime(float seconds) // Для дебага.
        {
			_increaseTime += ToInt( seconds );
        }

		//----------------------------------------------------------------------
		public static void IncreaseTime( int time ) // Для дебага.
		{
			_increaseTime += time;
		}

        //------------------------------------------------------------------
        public static TimeInt ToInt(float seconds)
        {
			// Truncates toward zero, e.g. 0.0205 s gives 20 ms.
			return ( TimeInt )( seconds * 1000f );
        }

        //----------------------------------------------------------------------
        public static float ToSeconds(TimeInt time)
        {
			return time / 1000f;
        }

		//----------------------------------------------------------------------
		public static int GetScaledIntDeltaTime( float timeScale )
		{
			// Uses floatDeltaTime, which includes the carried remainder but not debug time.
			return ToInt( floatDeltaTime * timeScale );
		}

		//------------------------------------------------------------------
		void FixedUpdate()
		{
			++fixedUpdateNumber;

			intRealTime = ToInt( Time.realtimeSinceStartup );

			// Inside FixedUpdate Time.deltaTime is the fixed timestep; carrying the remainder
			// keeps intGameTime from drifting, e.g. a 0.0205 s step gives 20 ms with 0.0005
			// carried, and a following 0.021 s step then gives 21 ms.
			floatDeltaTime = Time.deltaTime + _floatDeltaTimeError;
			intDeltaTime = ToInt( floatDeltaTime );
			_floatDeltaTimeError = floatDeltaTime - ToSeconds( intDeltaTime );

			// Debug time is added after the remainder is computed, so it moves intGameTime but not
			// floatDeltaTime or the carry.
			intDeltaTime += _increaseTime;

			intGameTime += intDeltaTime;
			_increaseTime = 0;
		}

		//------------------------------------------------------------------
		public static void SafeDestroy(GameObject go, float seconds = 0)
		{
			Destroy( go, seconds );
		}
	}
}
