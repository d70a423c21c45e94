using UnityEngine;
using System;



namespace LorbeRen
{
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	[RequireComponent(typeof(AATransform))]
    public class AASpawner : AABase, ISpawner, IAngleUpdater, IDirectionUpdater, ILoggable, IPositionable
	{
		[Range(-5, 10)]
		[Tooltip("Смещение точек спавна по высоте в логических клетках относительно логической высоты, на которой находится пивот текущего гейможекта."
			+ "Отрицательные значения предусмотрены для спавна префабов под летающими юнитами (например, бомбы).")]
		public float SpawnAltitudeOffset = 0;

		[Tooltip("Массив событий")]
		public SpawnEvent[] SpawnEvents;

		[NonSerialized]
		public float Angle;

		private Action SpawnerWasStopped;
		private AngleUpdateDelegate AngleUpdate_slot1;
		private AngleUpdateDelegate AngleUpdate_slot2;
		private DirectionUpdateDelegate DirectionUpdate_slot2;
		private int _direction;
		private AATransform _aaTransform;


		//! @cond INTERNAL_START

		private void Start()
		{

		}

		string ILoggable.logObjectName { get { return GetType().Name; } }
		bool ILoggable.logEnableVerbose { get { return false; } }

		#region ISpawner

		public event Action SpawnerWasStopped_subscription
		{
			add { SpawnerWasStopped += value; }
			remove { SpawnerWasStopped -= value; }
		}
		/// <summary>
		/// A soft pause of the animator counts as stopped, so sounds and effects tied to the
		/// spawner treat it the same as a real stop.
		/// </summary>
		public bool isSpawnerStopped { get { return State == PlayStates.STOPPED || Animator.isSoftPaused; } }

		/// <summary>
		/// Angle is measured with 0 pointing up, while Unity's 0 degrees points right, so 90 is
		/// subtracted for consumers of the interface.
		/// </summary>
		float ISpawner.angle { get { return Angle - 90f; } } //в Unity 0 градусов направлен вправо, поэтому вычитаем 90
		IAngleUpdater ISpawner.angleUpdater { get { return this; } }
		public int direction { get { return _direction; } }
		IDirectionUpdater ISpawner.directionUpdater { get { return this; } }
		ISpawnPointInfoProvider ISpawner.spawnPointInfoProvider { get { return _aaTransform; } }

		private bool _isObjectNameHashed;
		private int _objectNameHash;
		/// <summary>
		/// The name hash is computed once on first access; a later rename of the GameObject does
		/// not change it.
		/// </summary>
		int ISpawner.objectNameHash
		{
			get
			{
				if (!_isObjectNameHashed)
				{
					_isObjectNameHashed = true;
					_objectNameHash = gameObject.name.GetHashCode();
				}
				return _objectNameHash;
			}
		}



		/// <summary>
		/// Генерация новых спавнов по запросу внешней программы. Без учёта таймингов, но с учётом ограничений спаунера (если есть).
		/// </summary>
		void ISpawner.RespawnEvent(SpawnEvent se)
		{
			if (se == null || se.Prefab == null) return; //можно было бы добавить RaiseError, но это переходник для внешней программы и смысла лишний раз спамить ошибками нет.
			DoSpawn(se);
		}

		/// <summary>
		/// Для результата приведения спавнера к интерфейсу ISpawner.
		/// Прямой вызов не допустим, т.к. в случае спавна от имени аниматора источник должен определить сам спаунер.
		/// </summary>
		IChargeUpdater ISpawner.chargeUpdater { get { return Animator; } }

		#endregion ISpawner



		//! @endcond



		/// <summary>Предполагаемое время полёта снаряда. Если указано больше нуля, то перебивает Projectile Speed.
		/// Значение получается из параметров анимации. </summary>
		public int projectileFlyTime { get { return Animator.projectileFlyTime; } }

		/// <summary>Предполагаемая скорость полёта снаряда. (Если указано больше нуля, то перебивает ProjectileSpeed аналогично projectileFlyTime.)
		/// Значение получается из параметров анимации. </summary>
		public float projectileFlySpeed { get { return Animator.projectileFlySpeed; } }

		/// <summary>Логический радиус (для целей).</summary>
		public float logicalRadius { get { return Animator.logicalRadius; } }

		/// <summary>
		/// Логическая координата пивота происходящей анимации на поле.
		/// Используется в случае спавна на основе запроса внешней программы, когда спаунер является нуллом.
		/// </summary>
		public Vector3 logicalPosition
		{
			get
			{
				var rv = Animator.logicalPosition;
				// Altitude is converted to logical cells at 0.33 per cell and added to z, so 0.66
				// units of altitude adds 2 to z.
				rv.z += _aaTransform.ActualAltitude / AAMap.CellSizeA;
				return rv;
			}
			// The setter is empty: the position always follows the animator and the transform.
			set { }
		}
		float IPositionable.logicalAltitude	{ get { return _aaTransform.ActualAltitude / AAMap.CellSizeA; } }
		uint IPositionable.liveID { get { return Animator.liveID; } }


		/// <summary>
		/// Координата для сортировки по слоям. Значение является "виртуальным" (меняется в #AnimationUpdate) и должно быть передано в спрайт рендеры.
		/// </summary>
		public int sortingOrder { get { return Animator.sortingOrder; } set { Animator.sortingOrder = value; } }



		#region AAHandler

		public event AngleUpdateDelegate AngleUpdate_subscription1
		{
			add { AngleUpdate_slot1 += value; }
			remove { AngleUpdate_slot1 -= value; }
		}

		public event AngleUpdateDelegate AngleUpdate_subscription2
		{
			add { AngleUpdate_slot2 += value; }
			remove { AngleUpdate_slot2 -= value; }
		}

		public float unityAngle { get { return Angle - 90f; } } //в Unity 0 градусов направлен вправо, поэтому вычитаем 90


		public event DirectionUpdateDelegate DirectionUpdate_subscription
		{
			add { DirectionUpdate_slot2 += value; }
			remove { DirectionUpdate_slot2 -= value; }
		}

		#endregion


		public override bool Initialize(AtlasAnimator rootAnimator)
		{
			//! @cond INTERNAL_START
			base.Initialize(rootAnimator);

			if (!ResetComponent())
				return false;

			_aaTransform = GetComponent<AATransform>();
			if (!_aaTransform)
				return RaiseError("AATransform not found.");

			// Spawn times are scaled by the transform's Duration, so it has to be read before the
			// spawn events are prepared below.
			Duration = _aaTransform.Duration;
			_aaTransform.SpawnAltitudeOffset = SpawnAltitudeOffset;

			SpawnerWasStopped = null;
			DirectionUpdate_slot2 = null;
			// -1 is never a real direction, so the first update after initialization always treats
			// the direction as changed.
			_direction = -1;

			if (SpawnEvents != null)
			{
				foreach (var se in SpawnEvents)
				{
					// SpawnTime is a fraction of Duration; with Duration 100, SpawnTime 1 gives
					// 100, which is moved to 99 so it stays inside the cycle.
					se.ActualSpawnTime = (int)(Duration * se.SpawnTime);
					if (se.ActualSpawnTime == Duration) se.ActualSpawnTime--;

					se.SpawnAltitudeOffset = SpawnAltitudeOffset;
				}
			}
			else
				return RaiseError("Spawn Events not defined.");

			return true;
			//! @endcond
		}


		public override bool Play()
		{
			//! @cond INTERNAL_START
			if (!base.Play()) return false;
			//! @endcond

			Time = LastTime = Animator.StartTimeForComponents;

			foreach(var se in SpawnEvents)
            {
				// The first spawn of each event is scheduled relative to the start time, so
				// nothing spawns before its offset in the first cycle.
				se.NextSpawnTime = Time + se.ActualSpawnTime; //предварительный вычисления для первого круга, чтобы не было спавнов до достижения TimeDelay
				se.SpawnCounter = 0;
            }

			_direction = _aaTransform.direction;

			return true;
		}


		public override bool Stop()
		{
			//! @cond INTERNAL_START
			if(SpawnerWasStopped != null)
				SpawnerWasStopped();
			//! @endcond

			return base.Stop();
		}


		//вызов спавна префаба с его инициализацией, установкой необходимых параметров в AASpawnedObject и Play
		private void DoSpawn(SpawnEvent se)
		{
			//! @cond INTERNAL_START
			if (AASettings.recalculationMode) return;

			GameObject newGO;
			AASpawnedObject newAASpawnedObject = null;
			IReusable reusableComponent;
			int objectPoolIndex = 0;


			//через пул получем нужный ГО (из неиспользуемых или новый)
			if (!AAObjectPool.GetObject(se.Prefab, typeof(AASpawnedObject), this, out newGO, out reusableComponent, out objectPoolIndex))
				return;

			// Spawned objects are runtime-only and kept out of saved scenes and builds; they stay
			// inactive until fully initialized.
			newGO.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
			newGO.SetActive(false);

			//получаем компонент AASpawnedObject с уже добавленным компонентом SpriteRenderer
			newAASpawnedObject = reusableComponent as AASpawnedObject;
			if (newAASpawnedObject == null)
			{
				//для Pool-объекта без настроек на префабе компонент будет null (т.е. придётся добавить)
				if (!se.SpawnParams.SpawnerOpt.UsePrefabSettings)
				{
					newAASpawnedObject = newGO.AddComponent<AASpawnedObject>();
					newAASpawnedObject.ObjectPoolIndex = objectPoolIndex;
				}
				else
				{
					AbortSpawn(newGO, newAASpawnedObject);
					return;
				}
			}

			//созданный или Pool-объект нужно сделать дочерним у спаунера, если SpawnAsChild установлен
			if (se.SpawnParams.SpawnerOpt.SpawnAsChild)
				newGO.transform.parent = transform;


			var commonOpt = se.SpawnParams.SpawnerOpt.UsePrefabSettings ? newAASpawnedObject.SpawnParams.CommonOpt : se.SpawnParams.CommonOpt;
			// When the animator acts as spawner, stop and angle notifications come from it rather
			// than from this component.
			var spawner = se.SpawnParams.SpawnerOpt.UseAnimatorAsSpawner ? (ISpawner)Animator : (ISpawner)this;
			if (!newAASpawnedObject.Initialize(
					spawner, 
					se.SpawnParams.SpawnerOpt, 
					commonOpt,
					se) )
            {
                AbortSpawn(newGO, newAASpawnedObject);
                return;
            }

            //устанавливаем координаты спавна внутри спавн-объекта
            if (!newAASpawnedObject.SetPositionToSpawnPoint(se.SpawnPointID, _aaTransform))
            {
                AbortSpawn(newGO, newAASpawnedObject);
                return;
            }

            //для снаряда добавленная цель атаки, которая необходима для отслеживания положения цели.
            if (!newAASpawnedObject.SetAttackTarget(Animator.attackTarget))
            {
                AbortSpawn(newGO, newAASpawnedObject);
                return;
            }

            //старт объекта после всех инициализаций
            if (!newAASpawnedObject.Play())
            {
                AbortSpawn(newGO, newAASpawnedObject);
                return;
            }

            //добавляем объект на морскую сцену после всех и инициализаций и анимаций
            newGO.SetActive(true);
            se.instanceAASpawnedObject = newAASpawnedObject;
			//! @endcond
		}


		private void AbortSpawn(GameObject newGO, AASpawnedObject newAASpawnedObject)
		{
			if (newAASpawnedObject != null) newAASpawnedObject.ResetComponent();
			// A failed spawn is reset and destroyed instead of being returned half-configured.
			AATime.SafeDestroy(newGO, 0f);
		}


		private void NewSpawn(SpawnEvent se)
		{
			//! @cond INTERNAL_START
			if (AASettings.recalculationMode) return;

			if (!se.SpawnParams.SpawnerOpt.CanSpawn(se.instanceAASpawnedObject, Angle)) return;

			// Sounds from the event's common options play even when the prefab is null, so an
			// event can be sound-only.
			if (!se.SpawnParams.SpawnerOpt.UsePrefabSettings && se.SpawnParams.CommonOpt.Sounds.Length > 0)
				SoundManager.PlayRandomSound(
                    se.SpawnParams.CommonOpt.SoundType,
                    se.SpawnParams.CommonOpt.Sounds,
                    se.SpawnParams.SpawnerOpt.UseAnimatorAsSpawner ? (ISpawner)Animator : (ISpawner)this,
                    se.SpawnParams.CommonOpt.SoundStopOnSpawnerStop,
                    se.SpawnParams.CommonOpt.SoundLooped);

            if (se.Prefab != null)
				DoSpawn(se);

			//! @endcond
		}

		//! @cond INTERNAL_START
		internal override void AnimationUpdate()
		{
			if (!enabled) return;
			// The stop notification is sent once on soft pause, then cleared, so subscribers have
			// to subscribe again after the next Initialize.
			if (Animator.isSoftPaused && SpawnerWasStopped != null)
			{
				SpawnerWasStopped();
				SpawnerWasStopped = null;
			}


			//direction и angle должны быть перед проверкой deltaTime
			int direction;
			// Direction and angle are updated before the DeltaTime check, so orientation follows
			// the animator even on ticks that spawn nothing.
			if (DirectionUpdate_slot2 != null)
			{
				direction = _aaTransform.direction;
				if (_direction != direction)
				{
					_direction = direction;
					if (DirectionUpdate_slot2 != null)
						DirectionUpdate_slot2();
				}
			}
			var newangle = Animator.angle;
			if (Angle != newangle)
			{
				Angle = newangle;
				if (AngleUpdate_slot1 != null) AngleUpdate_slot1(unityAngle);
				if (AngleUpdate_slot2 != null) AngleUpdate_slot2(unityAngle);
			}


			if (DeltaTime <= 0) return;

			for (var i = 0; i < SpawnEvents.Length; i++)
			{
				var se = SpawnEvents[i];

				if (Time < se.NextSpawnTime) continue;

				// If a tick jumps past several cycles, every missed spawn is repeated; with
				// Duration 100, NextSpawnTime 50 and Time 260, cnt is 3 and the next time becomes
				// 350.
				int cnt = 1 + (Time - se.NextSpawnTime) / Duration; //сколько раз следует повторить спавн из-за перескакивания через имеющийся SpawnEvent.NextSpawnTime за один тик (оттого и вычисления выходят за Duration)
				se.NextSpawnTime += Duration * cnt;

				if (se.SpawnParams.SpawnerOpt.MaxSpawns > 0)
				{
					var maxcnt = se.SpawnParams.SpawnerOpt.MaxSpawns - se.SpawnCounter;
					cnt = Mathf.Min(cnt, maxcnt);
					// Once the counter exceeds MaxSpawns the remaining count would be negative, so
					// it is held at 0.
					if (cnt < 0) cnt = 0;
				}

				for (var j = 0; j < cnt; j++)
					NewSpawn(se);

				se.SpawnCounter += cnt;
			}
			//! @endcond
		}
		//! @endcond


		UnityEngine.Transform ISpawner.transform { get { return transform; } }
		UnityEngine.GameObject ISpawner.gameObject { get { return gameObject; } }
		UnityEngine.Transform IPositionable.transform { get { return transform; } }
	}
}
