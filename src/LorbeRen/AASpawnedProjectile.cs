using UnityEngine;


namespace LorbeRen
{
    public class AASpawnedProjectile : AASpawnedObject
    {
		[Header("НАСТРОЙКИ СНАРЯДА")]
		[Range(0.1f, 40)]
		public float ProjectileSpeed = 5;
		public MoveParams ProjectileTrajectory;

        [Space(8), Tooltip("Префаб эффекта, запускающегося при вылете снаряда.")]
		public GameObject SpawnOnStart;

        [LabelAttribute("Options")]
        public SpawnParams SpawnOnStartParams = new SpawnParams(SpawnParams.ShowSpawnerOptions.ForSpawnedProjectileChild, SpawnParams.ShowCommonOptions.GOLifeTime);

        [Space(8), Tooltip("Префаб эффекта, запускающегося при достижении снарядом конечной точки.")]
		public GameObject SpawnOnEnd;

        [LabelAttribute("Options")]
        public SpawnParams SpawnOnEndParams = new SpawnParams(SpawnParams.ShowSpawnerOptions.ForSpawnedProjectileChild, SpawnParams.ShowCommonOptions.GOLifeTime);

        #region _private
        private Vector3 _projectileStartPosition, _projectileEndPosition, _previousWorldPosition, _randomTargetOffset;
        #endregion


        //! @cond INTERNAL_START

        public AASpawnedProjectile()
        {
            //скрываем ненужные настройки
			SpawnParams.SpawnerOpt.__showInInspector = SpawnParams.ShowSpawnerOptions.HideAll;
			SpawnParams.CommonOpt.__showInInspector = SpawnParams.ShowCommonOptions.HideAll;
        }

        //! @endcond

        #region _internal

        public override bool Play()
        {
			// A spawn position whose x is still -9999 means no spawn point was ever resolved, so
			// the projectile cannot start from anywhere and Play reports failure.
			if (_lastSpawnPointLogicalPosition.x == Const.UninitializedFloat)
				return false; //попытка доспавнить объект, не определив место спавна. Хотя было выполнено накопление спавнов, но внутренний объект не был найден.

			_projectileStartPosition = _lastSpawnPointLogicalPosition;

			_previousWorldPosition = AAMap.LogicalToWorldPosition(_projectileStartPosition);

			Vector3 targetPos = Vector3.zero;

			// Without an attack target the projectile cannot fly anywhere, so Play reports failure
			// before base.Play, the trajectory setup and the start spawn.
			if (!_attackTargetData.isTargetSet)
				return false;

			//если цель для атаки движется к нам, то нужно получить её лог.координаты и сформировать случайное отклонение от её центра
			targetPos = _attackTargetData.UpdateTargetAndGetPosition();
			//делаем рандомное смещение снаряда на цове
			_randomTargetOffset = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), 0f);
			_projectileEndPosition = targetPos + _randomTargetOffset;

			//если стартовая и конечная точки имеют разные координаты, то рассчитываем и запоминаем новый угол снаряда
			Vector3 deltaIslandsPos = AAMap.LogicalToIslandsPosition(_projectileEndPosition) - AAMap.LogicalToIslandsPosition(_projectileStartPosition);
			// With zero delta Atan2 would give 0 and turn the sprite to the right, so the previous
			// angle is kept; 57.29578 converts radians to degrees.
			if (deltaIslandsPos.x != 0f || deltaIslandsPos.y != 0f)
				_calculatedCurrentAngle = Mathf.Atan2(deltaIslandsPos.y, deltaIslandsPos.x) * 57.29578f;

            if (!base.Play())
                return false;

            // The lifetime is set after base.Play and made effectively endless, so the object
            // lives until AnimationUpdate sets it to 0 at the end of the flight.
            _goLifeTime = int.MaxValue;


            // Speed priority: with no spawner, or neither fly time nor fly speed above zero, the
            // prefab's own ProjectileSpeed is used; otherwise spawner speed comes before spawner
            // fly time.
            if (_spawner == null || (_spawner.projectileFlyTime <= 0 && _spawner.projectileFlySpeed <= 0))
            {
  
                ProjectileTrajectory.InitializeWithMoveSpeed(_projectileStartPosition, _projectileEndPosition, Time, ProjectileSpeed);
            }
			else if (_spawner.projectileFlySpeed > 0)
			{
                if (_spawner.logicalRadius > 0 || _attackTargetData.logicalRadius > 0)
                {
                    //новая конечная точка вычисляется путём отнимания радиусов (для симуляции гипотенузы, по которой летит снаряд)
                    float dist = Vector2.Distance(_spawner.logicalPosition, targetPos) - _spawner.logicalRadius - _attackTargetData.logicalRadius;
                    ProjectileTrajectory.InitializeWithMoveSpeedAndFakeDistance(_projectileStartPosition, _projectileEndPosition, Time, _spawner.projectileFlySpeed, dist);
                }
                else
                {  
                    ProjectileTrajectory.InitializeWithMoveSpeed(_projectileStartPosition, _projectileEndPosition, Time, _spawner.projectileFlySpeed);
                }
			}
			else
			{
				ProjectileTrajectory.InitializeWithMoveDuration(_projectileStartPosition, _projectileEndPosition, Time, _spawner.projectileFlyTime);
			}
			

			// The first update runs at once so the position and angle are correct before the
			// renderers are enabled in the same call.
			AnimationUpdate_subscription += AnimationUpdate;
			AnimationUpdate(0);

			//появление спрайтов после истечения задержки и постепенное изменение яркости
			ManagedComponents.EnableSpriteRenderers(true);

			DoSpawn(SpawnOnStart, SpawnOnStartParams);


			return true;
		}


		protected override void StopComponents()
		{
			AnimationUpdate_subscription -= AnimationUpdate;
			ManagedComponents.EnableSpriteRenderers(false);

			base.StopComponents();
		}


		//Небольшое изменние для работы анимированных снарядов
		private void AnimationUpdate(int deltaTime)
		{
            // Once the target data reports a static target, tracking stops and the end position
            // stays fixed for the rest of the flight.
            if (!_isStaticTarget)
            {
                _projectileEndPosition = _attackTargetData.UpdateTargetAndGetPosition();
                _isStaticTarget = _attackTargetData.isStaticTarget;
                _projectileEndPosition += _randomTargetOffset;
                ProjectileTrajectory.EndPosition = _projectileEndPosition;
            }

            logicalPosition = ProjectileTrajectory.GetPosition(Time);

			//пересчет ориентации снаряда (только для движущихся по прямой)
			if (ProjectileTrajectory.Trajectory != TrajectoryTypes.PARABOLIC)
			{
				//если только что был в начале полёта (т.е. не перемещался), то угол тоже не устанавливаем

				Vector3 currentWorldPosition = transform.position;

				// The delta is taken in world space between ticks, so the first tick after Play
				// compares against the start position set in Play.
				Vector3 deltaPosition = currentWorldPosition - _previousWorldPosition;

				_previousWorldPosition = currentWorldPosition;

				if (deltaPosition.x != 0f || deltaPosition.y != 0f)
					_calculatedCurrentAngle = Mathf.Atan2(deltaPosition.y, deltaPosition.x) * 57.29578f;
			}

			//закончили полёт

			if (ProjectileTrajectory.isEndReached)
			{
				DoSpawn(SpawnOnEnd, SpawnOnEndParams);

				// A lifetime of 0 ends the object; the end spawn is made first so the impact
				// effect appears at the final position.
				_goLifeTime = 0;
			}

		}

        #endregion
    }
}
