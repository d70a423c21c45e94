namespace LorbeRen
{
	/// <summary>
	/// Shared limits and constants for lorberen.
	/// </summary>
	public static class Const
	{
		/// <summary>
		/// A sentinel for values not yet set; compare against it rather than against 0.
		/// </summary>
		public const float UninitializedFloat = -9999.0f;
		public const int UninitializedInt = -9999;

		/// <summary>
		/// Converts seconds to integer time: 0.5 s × 1000 = 500.
		/// </summary>
		public const int IntegerTimeMultiplier = 1000;

		public const string TemporaryGoPostfixForEditor = "";


		/// <summary>
		/// Минимально возможный шаг анимации D<see cref="UnityEngine.Time.fixedDeltaTime"/> в микросекундах (1мкс = 10^-6 с)
		/// </summary>
		public const int MicroTime = 1;
		/// <summary>
		/// Минимальное время проигрывания спрайтшита, в секундах;
		/// т.о. БАЗОВАЯ ЧАСТОТА ТИКОВ = 1/MinPlayTime (НАПРИМЕР = 1/0.01 = 100 ТИКОВ/С).
		/// </summary>
		public const float MinPlayTime = 0.01f;
		/// <summary>
		/// Максимальное время проигрывания спрайтшита, в секундах
		/// </summary>
		public const float MaxPlayTime = 20;

		/// <summary>
		/// Максимальное количество направлений
		/// </summary>
		public const int MaxNumDir = 72;
		/// <summary>
		/// Максимальное количество кадров в анимации
		/// </summary>
		public const int MaxNumFrames = 64;

		/// <summary>
		/// Максимальное смещение в y по высоте (в логических единицах)
		/// </summary>
		public const int MaxAltitudeOffset = 10;
		/// <summary>
		/// Минимальное смещение в y по высоте (в логических единицах)
		/// </summary>
		public const int MinAltitudeOffset = -5;

		/// <summary>
		/// Смещение камеры по x, в зависимости от смещения объекта по y, логических единиц
		/// </summary>
		public const float AltitudeToX = 0.6f;

		/// <summary>
		/// Максимальная скорость передвижения в игре в логических единицах
		/// </summary>
		public const float MaxMoveSpeed = 40;

		/// <summary>
		/// Максимальная скорость Beam линии (эффекта), в логических единицах
		/// </summary>
		public const float MaxBeamSpeed = 40;

		/// <summary>
		/// Базовое лайфтайм время для любого заспавненного объекта, не имеющего явного лайфтайм времени, в секундах
		/// </summary>
		public const float DefaultLifeTimeForSpawnedObject = 1.0f;

		// * POOL SYSTEM

		/// <summary>
		/// Максимальное количество AudioSource'ов в AudioController'е
		/// </summary>
		public const int MaxAudioSources = 200;

		/// <summary>
		/// Количество объектов в ObjectPool'е OnInit метода
		/// </summary>
		public const int ObjectPoolInitialSize = 32;
		/// <summary>
		/// Количество объектов в ObjectPool'е OnInit метода при расширении пула
		/// </summary>
		public const int ObjectPoolExpandSize = 32;
		// ! POOL SYSTEM
	}
}
