/*
 * Root component of an animated object. Initialize collects the animation components under its
 * hierarchy, indexes them, and builds the named states. The Play methods then switch states: a
 * state subscribes its components to AnimationUpdate_subscription, and the Stop methods
 * unsubscribe them and deactivate the object. Each FixedUpdate advances Time, can switch a
 * finished ATTACK to IDLE, and applies linear moves and jumps to the map position. It then
 * notifies subscribed components, and finally advances the health bar, material and scale
 * controllers. Initialize must succeed before any state can play.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Scripts.Tutor;

namespace LorbeRen
{
	[ExecuteInEditMode]
	[SelectionBase]
	[DisallowMultipleComponent]
	public class AtlasAnimator : AABase, IAngleUpdater, IAnimationUpdater, IPositionable, IChargeUpdater, ISpawner, ILoggable
	{

		#region EVENTS
		/// <summary>
		/// Both angle events fire, one after the other, whenever the angle setter stores a new
		/// value.
		/// </summary>
		public event AngleUpdateDelegate AngleUpdate_subscription1;
		
		public event AngleUpdateDelegate AngleUpdate_subscription2;

		float IAngleUpdater.unityAngle { get { return angle; } }

		/// <summary>
		/// Filled by AAState.Play and emptied by StopAll and Initialize. FixedUpdate invokes it
		/// with the scaled DeltaTime.
		/// </summary>
		public event AnimationUpdateDelegate AnimationUpdate_subscription;

		public event Action SpawnerWasStopped_subscription;
		public bool isSpawnerStopped { get { return !isPlaying; } }

		float ISpawner.angle { get { return angle; } }
		IAngleUpdater ISpawner.angleUpdater { get { return this; } }
		int ISpawner.direction { get { return 0; } }
		IDirectionUpdater ISpawner.directionUpdater { get { return null; } }
		ISpawnPointInfoProvider ISpawner.spawnPointInfoProvider { get { return null; } }
		/// <summary>
		/// The name's hash is computed on first access and then cached, so a later rename is not
		/// reflected.
		/// </summary>
		int ISpawner.objectNameHash
		{
			get
			{
				if (!_isObjectNameHashed)
				{
					_isObjectNameHashed = true;
					_objectNameHash = name.GetHashCode();
				}
				return _objectNameHash;
			}
		}
		void ISpawner.RespawnEvent(SpawnEvent se) {}
		IChargeUpdater ISpawner.chargeUpdater { get { return this; } }

		public int projectileFlyTime { get; private set; }
		public float projectileFlySpeed { get; private set; }

		private bool _isObjectNameHashed;
		private int _objectNameHash;

		private float _chargeValue;
		/// <summary>
		/// Ignored in recalculation mode. The value is clamped to 0..1, and the event fires only on
		/// a real change. Example: setting 1.5 stores 1; setting 2 afterwards changes nothing and
		/// fires nothing.
		/// </summary>
		public float chargeValue
		{
			get { return _chargeValue; }
			set
			{
				if (AASettings.recalculationMode)
					return;

				float v = Mathf.Clamp01(value);
				if (_chargeValue == v)
					return;

				_chargeValue = v;
				if (ChargeUpdate_subscription != null)
					ChargeUpdate_subscription(_chargeValue);
			}
		}
		public event ChargeUpdateDelegate ChargeUpdate_subscription;

		#endregion

		#region HealthBar

		[HeaderAttribute("Настройки Health Bar")]
		public HBController HealthBar;
		public bool InitHealthBar(int level, int maxHealth, int maxShield = 0, float offsetX = Const.UninitializedFloat, float offsetY = Const.UninitializedFloat, int type = Const.UninitializedInt)
		{
			HealthBar.Level = level;
			HealthBar.MaxHealth = maxHealth;
			HealthBar.MaxShield = maxShield;
			// Const.UninitializedInt is the "not given" marker. An omitted offset keeps the owner-based position
			// and does not force a position update.
			if (type != Const.UninitializedInt)
				HealthBar.Type = type;

			bool forceUpdatePosition = false;
			// Starts from the owner-based position and replaces only the given axes. Example: only
			// offsetX = 0.5 gives (0.5, owner-based y).
			Vector2 v = HealthBar.positionDependingOnOwner;
			if (offsetX != Const.UninitializedFloat)
			{
				v.x = offsetX;
				forceUpdatePosition = true;
			}
			if (offsetY != Const.UninitializedFloat)
			{
				v.y = offsetY;
				forceUpdatePosition = true;
			}

			HealthBar.CustomPosition = v;
			return HealthBar.Initialize(this, forceUpdatePosition);
		}

		#endregion HealthBar

		#region PUBLIC PARAMETERS & PROPERTIES

		[HeaderAttribute("Тень и положение объекта")]

		[Tooltip("Тип тени: выключена, по умолчанию, пятно, спрайт. Тип тени, используемый по умолчанию, задается в AASettings.ShadowType.")]
		public ShadowTypes ShadowType;
		public ShadowTypes actualShadowType { get; private set; }


		[Tooltip("Базовая высота подъёма объекта над игровым полем в логических клетках. Чтобы дочерний геймобжект учитывал эту высоту, необходимо добавить ему компонент AATransform.")]
		[Range(0f, 28f)]
		public float Altitude;

		[Tooltip("Масштабировать объект при подъеме на высоту. Масштаб объекта будет рассчитан путем умножения текущей высоты подъема на коэффициент AASettings.AltitudeScaleFactor. Чтобы дочерний геймобжект учитывал высоту и масштабирование, необходимо добавить ему компонент AATransform.")]
		public bool UseAltitudeScaling;

		[Tooltip("Делать тень более прозрачной при подъеме объекта на высоту. Высота, на которой тень становится полностью прозрачной, задается в AASettings.ShadowFadeLimit.")]
		public bool UseShadowFading;

		[Tooltip("Начальная высота в логических клетках, на которой начинается затухание тени.")]
		[Range(0f, 20f)]
		public float FadeStartAltitude;
		public float fadeStartAltitude { get { return FadeStartAltitude * AAMap.CellSizeA; } }

		[Tooltip("Прикрепить объект к острову (сделать дочерним). При тряске острова объект будет трястись вместе с ним.")]
		public bool PinToIsland;
		/// <summary>
		/// Clearing currentParent makes the next SetPosition re-parent the object to the pivot
		/// matching the new setting.
		/// </summary>
		public bool pinToIsland
		{
			get { return PinToIsland; }
			set
			{
				if (PinToIsland == value)
					return;

				PinToIsland = value;
				currentParent = null; // вынуждаем выполнить r.SetParent() в SetPosition().
				SetPosition(logicalPosition);
			}
		}

		public Transform currentParent { get; private set; } //!< Текущий родительский трансформ.

		private OwnerTypes _owner;
		/// <summary>
		/// Before Initialize, only the value is stored and Initialize picks it up. After it,
		/// OnChangeOwner runs.
		/// </summary>
		public OwnerTypes owner
		{
			get { return _owner; }
			set
			{
				if (_owner == value)
					return;

				_owner = value;
				if (!isReady)
					return;

				OnChangeOwner();
			}
		}

		/// <summary>
		/// Stops everything first, because the states then swap to the other owner's object sets.
		/// The new objects are shown on the next Play.
		/// </summary>
		private void OnChangeOwner()
		{
			Stop();
			for (int i = 0; i < AnimationStates.Count; i++)
				AnimationStates[i].SetOwner(_owner);

			HealthBar.Initialize(this, false);
		}

		private Vector3 _logicalPosition;
		/*!
			\~russian
			Задает логическую позицию объекта на игровом поле: x = 0..18, y = 0..32, z = 0..28.
			\~english
			Specifies logical position of the object on the game map: x = 0..18, y = 0..32, z = 0..28.
			\~
		*/
		public Vector3 logicalPosition
		{
			get { return _logicalPosition; }
			set
			{
				// Any linear move is cancelled, and the new position is applied at once.
				_logicalPosition = value;
				OnPositionChangeRequested();
				isLinearMoveInProgress = false; // останавливаем move.
				SetPosition(_logicalPosition);
			}
		}

		/// <summary>
		/// Includes the base Altitude as well as logicalPosition.z.
		/// </summary>
		public float logicalAltitude { get { return ActualAltitude / AAMap.CellSizeA; } } //!< Altitude in logical units.

		public float logicalRadius { get; private set; }

		#endregion PUBLIC PARAMETERS & PROPERTIES

		#region SORTING ORDER

		private int _sortingOrder;
		/*!
			\brief
			\~russian
			Значение поля sorting order (только визуал) для объекта.
			\~english
			Sorting order value (visual only) for the object.
			\~
			\~
			\sa sortingOrder
		*/
		public int sortingOrder
		{
			get { return _sortingOrder; }
			// Only playing states receive the value now. PlayState hands it to each state it
			// starts.
			set
			{
				if (_sortingOrder == value)
					return;

				_sortingOrder = value;
				if (isPlaying)
					UpdateSortingOrder();
			}
		}

		private void UpdateSortingOrder()
		{
			foreach (AAState state in AnimationStates)
			{
				if (!state.isPlaying)
					continue;

				state.sortingOrder = _sortingOrder;
			}
		}

		#endregion SORTING ORDER

		#region ROTATION & LOOK AT

		private float _angle;
		/// <summary>
		/// WrapTo360 normalizes the value. Changes are flagged through forceUpdatePaused and passed
		/// to both angle events.
		/// </summary>
		public float angle
		{
			get { return _angle; }
			set
			{
				if (_angle == value)
					return;

				_angle = AAMathf.WrapTo360(value);
				forceUpdatePaused = true;

				if (AngleUpdate_subscription1 != null)
					AngleUpdate_subscription1(_angle);

				if (AngleUpdate_subscription2 != null)
					AngleUpdate_subscription2(_angle);
			}
		}

		public Vector2 lookDirection
		{
			set
			{
				// Atan2 measures from the +x axis, and the 90-degree offset is added on top.
				// Example: direction (1, 0) gives 90, and (0, 1) gives 180. With invertXY another
				// 180 is added.
				float a = Mathf.Atan2(value.y, value.x) * Mathf.Rad2Deg + 90f;
				if (AASettings.invertXY)
					a += 180f;

				angle = AAMathf.WrapTo360(a);
			}
		}

		public void LookAt(Vector2 position)
		{
			// Only x and y of the positions are used.
			lookDirection = position - (Vector2)logicalPosition;
		}

		#endregion ROTATION & LOOK AT

		#region MOVE

		public AAMover aaMover { get; private set; }
		public bool isMoving { get { return isLinearMoveInProgress || aaMover != null && aaMover.isMoving; } }

		/// <summary>
		/// Any current movement is stopped first. Without an AAMover, one is created through
		/// AAMover.MoveLinearTo and kept for later moves; otherwise the existing mover is reused.
		/// </summary>
		public bool MoveTo(Vector3 logicalPosition, float speed, string moveAnimName = null, string targetAnimName = null)
		{
			StopMovement();

			if (!aaMover)
			{
				AAMover aaFlyer;
				if (!AAMover.MoveLinearTo(out aaFlyer, this.gameObject, logicalPosition, speed, moveAnimName, targetAnimName, this))
					return false;

				aaMover = aaFlyer;
				return true;
			}

			return aaMover.MoveTo(logicalPosition, speed, moveAnimName, targetAnimName, this);
		}

		/// <summary>
		/// Same flow as MoveTo. treatSpeedAsTime reaches only an existing mover; the static
		/// creation call does not receive it.
		/// </summary>
		public bool MoveFromTo(Vector3 fromLogicalPosition, Vector3 toLogicalPosition, float speed, string moveAnimName = null, string targetAnimName = null, bool treatSpeedAsTime = false)
		{
			StopMovement();

			if (!aaMover)
			{
				AAMover aaFlyer;
				if (!AAMover.MoveLinearFromTo(out aaFlyer, this.gameObject, fromLogicalPosition, toLogicalPosition, speed, moveAnimName, targetAnimName, this))
					return false;

				aaMover = aaFlyer;
				return true;
			}

			return aaMover.MoveFromTo(fromLogicalPosition, toLogicalPosition, speed, moveAnimName, targetAnimName, this, treatSpeedAsTime);
		}

		/// <summary>
		/// Time of the last position request and the gap to the request before it. The
		/// parameterless LinearMoveTo uses the gap as the move duration.
		/// </summary>
		private int _lastTimePositionChangeRequested;
		private int _deltaTimeBetweenPositionChangeRequests;

		private void OnPositionChangeRequested()
		{
			// A stored value of 0 means no earlier request, so only the time is recorded. Repeated
			// requests at the same Time keep the earlier gap. Example: requests at 100 and 140
			// give a gap of 40.
			if (_lastTimePositionChangeRequested == 0)
			{
				_lastTimePositionChangeRequested = Time;
				_deltaTimeBetweenPositionChangeRequests = 0;
			}
			else if (_lastTimePositionChangeRequested != Time)
			{
				_deltaTimeBetweenPositionChangeRequests = Time - _lastTimePositionChangeRequested;
				_lastTimePositionChangeRequested = Time;
			}
		}

		public void LinearMoveTo(Vector3 newLogicalPosition, float deltaTime)
		{
			if (AASettings.recalculationMode)
			{
				logicalPosition = newLogicalPosition;
				return;
			}

			OnPositionChangeRequested();
			LinearMoveTo(newLogicalPosition, AATime.ToInt(deltaTime));
		}

		/// <summary>
		/// The move spans the gap between the last two requests, so positions sent at a steady rate
		/// become continuous motion.
		/// </summary>
		public void LinearMoveTo(Vector3 newLogicalPosition)
		{
			if (AASettings.recalculationMode)
			{
				logicalPosition = newLogicalPosition;
				return;
			}

			OnPositionChangeRequested();
			LinearMoveTo(newLogicalPosition, _deltaTimeBetweenPositionChangeRequests);
		}

		private int _linearMoveStartTime;
		private int _linearMoveEndTime;
		private int _linearMoveDuration;

		private Vector3 _linearMoveStartPosition;
		private Vector3 _linearMoveEndPosition;

		private void LinearMoveTo(Vector3 newLogicalPosition, int duration)
		{
			if (AASettings.recalculationMode)
			{
				logicalPosition = newLogicalPosition;
				return;
			}

			// A zero or negative duration, such as the gap before any second request, places the
			// object immediately.
			if (duration <= 0)
			{
				logicalPosition = newLogicalPosition;
				return;
			}

			OnPositionChangeRequested();

			_linearMoveDuration = duration;
			_linearMoveStartTime = Time;
			_linearMoveEndTime = Time + duration;

			_linearMoveStartPosition = logicalPosition;
			_linearMoveEndPosition = newLogicalPosition;

			isLinearMoveInProgress = true;
		}

		/// <summary>
		/// Only _logicalPosition changes here, and FixedUpdate then calls SetPosition. Example:
		/// start 100 and duration 40 give factor 0.5 at Time 120, the midpoint. From the end time
		/// on, the position snaps to the target.
		/// </summary>
		private void LinearMoveAnimationUpdate()
		{
			if (Time >= _linearMoveEndTime)
			{
				// стоп. достигли цели.
				isLinearMoveInProgress = false;
				_logicalPosition = _linearMoveEndPosition; // SetPosition выполняем в FixedUpdate()
				return;
			}

			float factor = (float)(Time - _linearMoveStartTime) / (float)_linearMoveDuration;
			_logicalPosition = Vector3.Lerp(_linearMoveStartPosition, _linearMoveEndPosition, factor);
		}

		public bool isLinearMoveInProgress { get; private set; }

		#endregion MOVE

		#region POSITION

		/// <summary>
		/// The request timing is cleared only when a linear move was active, so the next
		/// parameterless LinearMoveTo starts without a gap.
		/// </summary>
		public void StopMovement()
		{
			if (aaMover)
				aaMover.enabled = false;

			if (isLinearMoveInProgress)
			{
				isLinearMoveInProgress = false;
				_lastTimePositionChangeRequested = 0;
				_deltaTimeBetweenPositionChangeRequests = 0;
			}
		}

		private void SetPosition(Vector3 newLogicalPosition)
		{
			// Mirrors the position across the map when the axes are inverted.
			if (AASettings.invertXY)
			{
				newLogicalPosition.x = AAMap.MapSizeX - newLogicalPosition.x;
				newLogicalPosition.y = AAMap.MapSizeY - newLogicalPosition.y;
			}

			Vector3 v = newLogicalPosition;
			Transform r;
			if (pinToIsland)
			{
				// When pinned, y of 16 or more goes to the upper island pivot, measured from it.
				// Example: y = 20 becomes local y = 4 under the upper pivot.
				if (v.y >= 16f)
				{
					v.y -= 16f;
					r = AASettings.upperIslandPivot;
				}
				else
				{
					r = AASettings.lowerIslandPivot;
				}
			}
			else
			{
				r = AASettings.bothIslandsPivot;
			}

			if (currentParent != r)
			{
				currentParent = r;
				// Re-parented only on change. Passing false keeps the local values, and
				// localPosition is set right after.
				transform.SetParent(r, false);
			}

			v.Scale(AAMap.CellSize3D);
			transform.localPosition = v;

			UpdateActualAltitude();

			// z is replaced by the actual altitude in logical units, including base Altitude, so
			// sorting accounts for height.
			newLogicalPosition.z = ActualAltitude / AAMap.CellSizeA;

			sortingOrder = AASettings.LogicalPositionToSortingOrder(newLogicalPosition, true);

			// healthbar
			AAHealthBar hb = HealthBar.hbInstance;
			if (hb != null)
			{
				hb.sortingOrder = _sortingOrder;
				// A health bar without its own parent is raised by the altitude times the local
				// scale.
				if (HealthBar.Parent == null)
				{
					Vector3 v2 = HealthBar.positionDependingOnOwner;
					v2.y += ActualAltitude * LocalAltitudeScale;
					hb.basePosition = v2;
				}
			}
		}

		private void UpdateActualAltitude()
		{
			// Example: Altitude 2 and z 1 give 3 × CellSizeA.
			ActualAltitude = (Altitude + logicalPosition.z) * AAMap.CellSizeA;
			LocalAltitude = ActualAltitude;
			LocalAltitudeToX = 0.6f * LocalAltitude;

			// A changed altitude sets forceUpdatePaused.
			if (_lastActualAltitude != ActualAltitude)
			{
				_lastActualAltitude = ActualAltitude;
				forceUpdatePaused = true;
			}
		}

		#endregion POSITION

		#region BATTLE LOGIC

		private AttackTargetData _attackTarget = new AttackTargetData();
		public AttackTargetData attackTarget { get { return _attackTarget; } }

		public bool SetAttackTarget(Vector3 targetLogicalPosition)
		{
			// look at target.
			lookDirection = targetLogicalPosition - logicalPosition;
			
			return _attackTarget.SetTarget(targetLogicalPosition, 0f);
		}

		public bool SetAttackTarget(IPositionable obj)
		{
			// A null target clears the current target and returns false.
			if (obj != null)
			{
				attackTarget.ResetTarget();

				// look at target.
				lookDirection = obj.logicalPosition - logicalPosition;

				return _attackTarget.SetTarget(obj);
			}

			attackTarget.ResetTarget();
			return false;
		}

		public Vector3 spawnPointOffset { get; set; }

		public void SetProjectileFlyTime(float time)
		{
			projectileFlyTime = AATime.ToInt(time);
		}

		public void SetProjectileFlySpeed(float speed)
		{
			projectileFlySpeed = speed;
		}

		public void SetLogicalRadius(float r)
		{
			// Negative radii are stored as 0.
			logicalRadius = Mathf.Max(0f, r);
		}

		#endregion BATTLE LOGIC

		#region ANIMATION & SPAWN & DESPAWN

		[HeaderAttribute("Анимационные состояния")]
		[Tooltip("В списке необходимо указать имена анимационных состояний и соответствующие гейм-обжекты, имеющие анимационные компоненты Animation*")]
		public List<AAState> AnimationStates = new List<AAState>();
		/// <summary>
		/// Built in Initialize from each state's Name; two states with the same name make
		/// Dictionary.Add throw.
		/// </summary>
		public Dictionary<string, AAState> StateDictionary;

		[NonSerialized]
		public bool forceUpdatePaused;

		[NonSerialized]
		public float timeScale;
		/// <summary>
		/// The getter is also true during AASettings.globalPause; the setter changes only the local
		/// flag.
		/// </summary>
		public bool isPaused { get { return _isPaused || AASettings.globalPause; } set { _isPaused = value; } }
		public bool isSoftPaused { get; set; }
		private bool _isPaused;

		[Tooltip("Начать анимацию MOVE со случайного кадра (в пределах 1 секунды), если она будет запущена раньше анимации ATTACK.")]
		public bool RandomMOVEFrame = true;
		[NonSerialized]
		public int StartTimeForComponents;
		public AAState playingState { get; private set; }
		/// <summary>
		/// The array position is the PredefinedStateIDs value, so this order must match the enum.
		/// </summary>
		private string[] _predefinedNames = { "PREVIEW", "IDLE", "MOVE", "ATTACK" };
		private AAState[] _predefinedStates = new AAState[4];
		public enum PredefinedStateIDs
		{
			PREVIEW = 0,
			IDLE = 1,
			MOVE = 2,
			ATTACK = 3,
			NONE = 4
		}

		/// <summary>
		/// States currently playing, autonomous ones included. Stop(name) deactivates the object
		/// only when this count reaches 0.
		/// </summary>
		private int _playingStateCount;
		private int _forcedUpdateDeltaTime;
		private bool _isAttackOrMovePlayed;
		private PredefinedStateIDs _playingPredefinedID;

		public bool isPlaying { get; private set; }

		public bool IsPlaying(string stateName)
		{
			AAState st;
			return StateDictionary.TryGetValue(stateName, out st) && st.isPlaying;
		}

		public override bool Play()
		{
			return PlayIdle();
		}

		public bool Play(string animationName)
		{
			// Play any animation by its name.
			if (string.IsNullOrEmpty(animationName))
				return false;

			AAState state;
			// An unknown name stops the current non-autonomous state and returns false.
			if (!StateDictionary.TryGetValue(animationName, out state))
			{
				// не нашли в StateDictionary. Остановку производим тут по причине необходимости сброса _playingStateCount.
				if (isPlaying && playingState != null)
					Stop(playingState.Name);

				return false;
			}

			// A state played by name is not treated as a predefined one, so the auto switch from
			// ATTACK to IDLE does not apply to it, and the projectile values are reset to the
			// Const.UninitializedInt "unset" marker.
			_playingPredefinedID = PredefinedStateIDs.NONE;
			projectileFlyTime = Const.UninitializedInt;
			projectileFlySpeed = Const.UninitializedFloat;
			return PlayState(state);
		}

		private bool PlayState(AAState newState, bool forceRestart = false)
		{
			if (!isReady)
				return RaiseError("Not ready to play.");

			// A DoNotRestart state that shows the same object as the playing state only takes over
			// the playing flag. Components keep running from their current time, and the
			// playing-state count stays unchanged.
			bool isReplay = isPlaying && !forceRestart && playingState != null && newState.DoNotRestart && newState.ActualObject == playingState.ActualObject;

			if (isReplay)
			{
				// просто стартуем этот стейт. Играть в этом случае больше ничего не нужно
				playingState.isPlaying = false;
				newState.isPlaying = true;
			}
			else
			{
				UpdateActualAltitude();

				// The first play activates the component and the object and assigns a new liveID.
				if (!isPlaying)
				{
					base.Play();

					isPlaying = true;
					enabled = true;
					gameObject.SetActive(true);
					liveID = AATools.GetUniqueID(); // unique spawn instance identifier.
				}

				// Until a MOVE or ATTACK has been played, starting MOVE or IDLE gets a random
				// start offset of up to one second. The offset is reset to 0 after the state
				// starts. Playing MOVE or ATTACK ends this randomizing.
				if (!_isAttackOrMovePlayed && RandomMOVEFrame)
				{
					bool isMove = (newState == GetState(PredefinedStateIDs.MOVE));
					if (isMove || newState == GetState(PredefinedStateIDs.IDLE))
					{
						StartTimeForComponents = AATime.ToInt(UnityEngine.Random.value);
					}
					_isAttackOrMovePlayed |= isMove;
				}
				else if (newState == GetState(PredefinedStateIDs.ATTACK))
					_isAttackOrMovePlayed = true;

				if (!newState.Play(playingState, ref _playingStateCount))
				{
					// A state that fails to start stops the whole animator.
					Stop();
					return false;
				}
				StartTimeForComponents = 0; // должен быть равен startTime в Play() каждого компонента. Для стейтов iddle и move может быть != 0.

				newState.sortingOrder = _sortingOrder;
			}

			MaterialController.SetMaterialForState(newState);

			// An autonomous state does not become playingState, so the next switch still stops the
			// state that was shown before it.
			if (!newState.Autonomous)
				playingState = newState;

			AAHealthBar hb = HealthBar.hbInstance;
			if (hb)
			{
				if (newState.HideHealthBar)
					hb.Hide();
				else
					hb.Play();
			}

			return true;
		}

		public override bool Stop()
		{
			return StopAll(); // по умолчанию останавливаем все
		}

		/// <summary>
		/// Every global component is stopped directly, all subscriptions are dropped, and
		/// Deactivate resets the counters. Nothing is done when the animator is not playing.
		/// </summary>
		public bool StopAll(bool deactivateGameObject = true)
		{
			if (!isPlaying)
				return true;

			// стопим все дочерние компоненты.
			foreach (AABase comp in GlobalComponents)
			{
				if (comp.State != PlayStates.STOPPED)
					comp.Stop();
			}

			// this explicitly clears the event for all subscribers
			AnimationUpdate_subscription = null;

			// сами AAStates.
			foreach (AAState state in AnimationStates)
				state.isPlaying = false;

			return Deactivate(deactivateGameObject);
		}

		public bool Stop(string animationName, bool deactivateGameObject = true)
		{
			// stop a particular animation.
			AAState state;
			// An unknown name stops everything and returns false.
			if (!StateDictionary.TryGetValue(animationName, out state))
			{
				Stop();
				return false;
			}

			state.Stop(ref _playingStateCount);
			// Stopping any predefined state clears the ATTACK-to-IDLE switch in FixedUpdate.
			if (state.predefinedID != PredefinedStateIDs.NONE)
				_playingPredefinedID = PredefinedStateIDs.NONE;

			if (!state.Autonomous)
				playingState = null;

			// Deactivates only when no state is left playing. Example: IDLE plus one autonomous
			// state give a count of 2; stopping the autonomous one leaves 1, so the object stays
			// active.
			return _playingStateCount != 0 || Deactivate(deactivateGameObject);
		}

		private void FindPredefinedStates()
		{
			//init
			foreach (var state in AnimationStates)
				state.predefinedID = PredefinedStateIDs.NONE;

			int length = _predefinedNames.Length;
			for (int i = 0; i < length; ++i)
			{
				string name = _predefinedNames[i];
				AAState state;
				// A missing name leaves a null slot, and that state cannot be played through the
				// predefined methods.
				StateDictionary.TryGetValue(name, out state);
				_predefinedStates[i] = state;
				if (state != null)
					state.predefinedID = (PredefinedStateIDs)i;
			}
		}

		private AAState GetState(PredefinedStateIDs idx)
		{
			return _predefinedStates[(int)idx];
		}

		private bool PlayPredefinedState(PredefinedStateIDs id, bool forceRestart = false)
		{
			AAState predefinedState = GetState(id);
			// A missing predefined state stops everything and returns false.
			if (predefinedState == null)
			{
				Stop();
				return false;
			}

			_playingPredefinedID = id;
			return PlayState(predefinedState, forceRestart);
		}

		public bool PlayPreview()
		{
			PredefinedStateIDs id = PredefinedStateIDs.PREVIEW;

			AAState predefinedState = GetState(id);
			if (predefinedState == null)
				return PlayIdle(); // если preview не был определен в списке AnimationStates, запускаем Idle.

			_playingPredefinedID = id;
			return PlayState(predefinedState);
		}

		public bool PlayIdle()
		{
			return PlayPredefinedState(PredefinedStateIDs.IDLE);
		}

		public bool PlayAttack(float projectileFlyTime = Const.UninitializedFloat)
		{
			// Stores the converted fly time. PlayAttackOnce keeps whatever value was stored
			// before.
			this.projectileFlyTime = AATime.ToInt(projectileFlyTime);
			return PlayPredefinedState(PredefinedStateIDs.ATTACK);
		}

		public bool PlayAttackOnce()
		{
			return PlayPredefinedState(PredefinedStateIDs.ATTACK);
		}

		public bool PlayMove()
		{
			return PlayPredefinedState(PredefinedStateIDs.MOVE);
		}

		#endregion ANIMATION & SPAWN & DESPAWN

		#region DEPLOY & DEATH FX

		[HeaderAttribute("Эффекты")]
		[Tooltip("Определяет к какой группе масштабирования относится объект. Для каждой из групп задан свой коэффициент (процент), определяющий силу эффекта масштабирования.")]
		public ScaleFXGroups ScaleFXGroup = ScaleFXGroups.FullScale;

		[SpaceAttribute(6)]
		[Tooltip("Префаб, запускаемый при высадке юнита на поле.")]
		public GameObject DeployFX;
		public AudioClip[] DeploySounds;
		private SpawnParams _deployFxParams = new SpawnParams(SpawnParams.ShowSpawnerOptions.HideAll, SpawnParams.ShowCommonOptions.GOLifeTime) { SpawnerOpt = new SpawnParams.SpawnerOptions() { UsePrefabSettings = true }, CommonOpt = null };

		[SpaceAttribute(6)]
		[Tooltip("Префаб, запускаемый при уничтожении юнита.")]
		public GameObject DeathFX;
		public AudioClip[] DeathSounds;
		private SpawnParams _deathFxParams = new SpawnParams(SpawnParams.ShowSpawnerOptions.HideAll, SpawnParams.ShowCommonOptions.GOLifeTime) { SpawnerOpt = new SpawnParams.SpawnerOptions() { UsePrefabSettings = true }, CommonOpt = null };

		public bool isDeployFXInProgress { get; private set; }
		public bool isJumpFXInProgress { get; private set; }
		private JumpFXTrajectoryTypes _jumpType;
		private float _jumpStartAltitude;
		private float _jumpEndAltitude;
		private float _jumpMaxAltitude;
		private int _jumpCurrentTime;
		private int _jumpIntDuration;

		private float CalcScaleFxStrength(ScaleFXGroups group)
		{
			float strength = ScaleController.GetScaleFxStrength(group);

			// The strength shrinks with altitude by the factor 1 − log8(1 + altitude), clamped to
			// 0..1. At altitude 0 it is unchanged, and at altitude 7 it drops to 0.
			if (strength > 0)
				strength *= Mathf.Clamp01(1f - Mathf.Log(1f + ActualAltitude, 8f));

			return strength;
		}

		public void DamageHealth(float amount = 0f, bool showFX = true)
		{
			// A positive amount shows the damage effects, a negative one the restore effect, and
			// zero shows nothing. The health bar is always updated.
			if (showFX && amount != 0f)
			{
				if (amount > 0f)
				{
					PlayScaleFX(ScaleFXTypes.Damage);
					MaterialController.AnimateEffect(MaterialFXTypes.Damage);
				}
				else
				{
					MaterialController.AnimateEffect(MaterialFXTypes.Restore);
				}
			}
			HealthBar.DamageHealth(amount, showFX);
		}

		public void DamageShield(float amount = 0f, bool showFX = true)
		{
			if (showFX && amount != 0f)
			{
				if (amount > 0f)
				{
					PlayScaleFX(ScaleFXTypes.Damage);
					MaterialController.AnimateEffect(MaterialFXTypes.Damage);
				}
				else
				{
					MaterialController.AnimateEffect(MaterialFXTypes.Restore);
				}
			}
			HealthBar.DamageShield(amount, showFX);
		}

		public void HealthChanged(float newHealthValue, float newShieldValue, bool damageHealth = false, bool restoreHealth = false, bool damageShield = false, bool restoreShield = false)
		{
			if (damageHealth || damageShield)
			{
				PlayScaleFX(ScaleFXTypes.Damage);
				MaterialController.AnimateEffect(MaterialFXTypes.Damage);
			}
			if (restoreHealth || restoreShield)
			{
				MaterialController.AnimateEffect(MaterialFXTypes.Restore);
			}
			HealthBar.SetHealth(newHealthValue, -1f);
			HealthBar.SetShield(newShieldValue, -1f);
			// Each Animate flag is true when the matching damage or restore flag is set. The third
			// argument is true only for damage.
			HealthBar.Animate(damageHealth ? true : restoreHealth, damageShield ? true : restoreShield, damageHealth || damageShield);
		}

		public void PlayScaleFX(ScaleFXTypes fxType)
		{
			ScaleController.Play(fxType, Const.UninitializedInt, CalcScaleFxStrength(ScaleFXGroup));
		}

		public void PlayJumpFX(float altitude, float duration, JumpFXTrajectoryTypes jumpType = JumpFXTrajectoryTypes.JumpFromGroundToAltitudeAndBack)
		{
			// Ignored when not playing. In recalculation mode, or with a non-positive duration,
			// the altitude is left unchanged.
			if (!isPlaying)
				return;

			if (!AASettings.recalculationMode && duration > 0f)
			{
				_jumpType = jumpType;

				_jumpIntDuration = AATime.ToInt(duration);

				if (_jumpType == JumpFXTrajectoryTypes.FallFromAltitudeToGround)
				{
					_jumpStartAltitude = altitude;
					_jumpEndAltitude = 0f;
					_jumpMaxAltitude = Const.UninitializedFloat;
				}
				else if (_jumpType == JumpFXTrajectoryTypes.JumpFromGroundToAltitudeAndBack)
				{
					_jumpStartAltitude = 0f;
					_jumpEndAltitude = 0f;
					_jumpMaxAltitude = altitude;
				}
				else if (_jumpType == JumpFXTrajectoryTypes.JumpOutFromProductionBuilding)
				{
					_jumpStartAltitude = altitude;
					_jumpEndAltitude = 0f;
					_jumpMaxAltitude = Const.UninitializedFloat;
					PlayScaleFX(ScaleFXTypes.Produced);
				}

				// Sets the starting height now. JumpAnimationUpdate advances it from FixedUpdate.
				_logicalPosition.z = _jumpStartAltitude;
				_jumpCurrentTime = 0;
				isJumpFXInProgress = true;
			}
		}

		public bool PlayDeployFX(bool playIdleIfStopped = false, float altitude = Const.UninitializedFloat, float jumpDuration = Const.UninitializedFloat, float jumpSpeed = Const.UninitializedFloat, JumpFXTrajectoryTypes jumpType = JumpFXTrajectoryTypes.FallFromAltitudeToGround)
		{
			if (playIdleIfStopped && !isPlaying && !PlayIdle())
				return false;

			if (AASettings.recalculationMode)
				return true;
			
			if (isPlaying && ScaleFXGroup != ScaleFXGroups.NoScale)
			{
				if (altitude == Const.UninitializedFloat)
					altitude = AASettings.instance.DeployAltitude;

				float t = AASettings.instance.DeployFallTime;
				// Duration comes from jumpDuration when given and not negative, otherwise from
				// altitude / jumpSpeed (doubled for a jump up and back), otherwise from
				// DeployFallTime. A random ±0.1 is then added. Example: altitude 4, speed 2, up
				// and back gives 4 ± 0.1.
				if (jumpDuration != Const.UninitializedFloat && jumpDuration >= 0f)
				{
					t = jumpDuration;
				}
				else if (jumpSpeed != Const.UninitializedFloat && jumpSpeed > 0f)
				{
					t = altitude / jumpSpeed;
					if (jumpType == JumpFXTrajectoryTypes.JumpFromGroundToAltitudeAndBack)
						t *= 2f;
				}
				// add random
				float rnd = UnityEngine.Random.Range(-0.1f, 0.1f);
				t += rnd;

				if (t > 0f)
				{
					isDeployFXInProgress = true;

					PlayJumpFX(altitude, t, jumpType);

					// The int overload is called with 0, so FixedUpdate takes the regular delta
					// path and starts the jump at once.
					ForcedUpdate(0);

					return true;
				}
			}

			// landing
			PlayLandingFX();
			return true;
		}

		private void PlayLandingFX()
		{
			StopJumpingFX(true);

			PlayScaleFX(ScaleFXTypes.Landing);

			AASpawnedObject.DoSpawn(this, DeployFX, _deployFxParams);
			if (DeploySounds.Length > 0)
				SoundManager.PlayRandomSound(SoundTypes.DeploySFX, DeploySounds, this, false, false, 0f, 1f);
		}

		public void StopJumpingFX(bool restoreAltitude)
		{
			// The end altitude is restored only when a jump is actually running.
			if (restoreAltitude && isJumpFXInProgress)
				_logicalPosition.z = _jumpEndAltitude;

			isDeployFXInProgress = false;
			isJumpFXInProgress = false;
		}

		private void JumpAnimationUpdate(int deltaTime)
		{
			_jumpCurrentTime += deltaTime;
			// Once the jump time is reached, the landing effects play and the height is set to the
			// end altitude.
			if (_jumpCurrentTime >= _jumpIntDuration)
			{
				if (isDeployFXInProgress)
					PlayLandingFX();
				else
					PlayScaleFX(ScaleFXTypes.Landing);

				StopJumpingFX(true);
				return;
			}

			// Falls run from the start altitude down to the end altitude. An up-and-back jump
			// follows a parabola: factor 1 gives height 0, the midpoint (factor 0) gives the
			// maximum, and the end gives 0 again.
			float factor = (float)(_jumpIntDuration - _jumpCurrentTime) / (float)_jumpIntDuration; // 1 .. 0
			float v = 0f;

			switch (_jumpType)
			{
				case JumpFXTrajectoryTypes.FallFromAltitudeToGround:
				case JumpFXTrajectoryTypes.JumpOutFromProductionBuilding:
					v = Mathf.LerpUnclamped(_jumpEndAltitude, _jumpStartAltitude, factor);
					break;

				case JumpFXTrajectoryTypes.JumpFromGroundToAltitudeAndBack:
					factor = (factor - 0.5f) * 2f; // 1 .. -1
					v = _jumpMaxAltitude * (1f - factor * factor);
					break;
			}

			_logicalPosition.z = v; // SetPosition() (which calls UpdateActualAltitude()) will be executed in FixedUpdate()
		}

		public bool PlayDeathFX(bool stopAllAnimations = false)
		{
			if (!AASettings.recalculationMode)
			{
				AASpawnedObject.DoSpawn(this, DeathFX, _deathFxParams);
				
				if (DeathSounds.Length > 0)
					SoundManager.PlayRandomSound(SoundTypes.DeathSFX, DeathSounds, this, false, false, 0f, 1f);
			}

			// Returns true unless stopping was requested and Stop failed.
			return !stopAllAnimations || !isPlaying || Stop();
		}

		#endregion

		#region INIT & RESET

		[HeaderAttribute("Служебные данные")]
		[ReadOnly]
		public List<AABase> GlobalComponents;
		public uint liveID { get; private set; }
		[HideInInspector]
		public MaterialController MaterialController = new MaterialController();
		[HideInInspector]
		public ScaleController ScaleController = new ScaleController();

		[Tooltip("Выводить подробный лог в консоль. ВНИМАНИЕ: необходимо раскомментировать строку #define AA_VERBOSE в скрипте AABase.cs")]
		public bool VerboseLog;

		private void ResetVariables()
		{
			liveID = 0;
			isPaused = false;
			_forcedUpdateDeltaTime = 0;
			isSoftPaused = false;
			isPlaying = false;
			playingState = null;
			_playingStateCount = 0;
			_playingPredefinedID = PredefinedStateIDs.NONE;
			_isAttackOrMovePlayed = false;
			isLinearMoveInProgress = false;
			_lastTimePositionChangeRequested = _deltaTimeBetweenPositionChangeRequests = 0;
			_linearMoveStartTime = _linearMoveEndTime = 0;
			_linearMoveStartPosition = _linearMoveEndPosition = Vector3.zero;
			StartTimeForComponents = 0;
			_isAttackOrMovePlayed = false;
			Time = LastTime = DeltaTime = 0;
			timeScale = 1f;
			_attackTarget.ResetTarget();
			spawnPointOffset = Vector3.zero;
			projectileFlyTime = Const.UninitializedInt;
			projectileFlySpeed = Const.UninitializedFloat;
			logicalRadius = 0f;
			currentParent = null;
			LocalAltitudeScale = 1f;
			LocalOffsetForShadow = Vector3.zero;

			// Int.MaxValue makes the next sortingOrder assignment differ from the stored value, so
			// it is applied.
			_sortingOrder = int.MaxValue;

			if (HealthBar != null)
			{
				HealthBar.RootAnimator = Animator;
				HealthBar.ResetComponent();
			}

			actualShadowType = ShadowType != ShadowTypes.DEFAULT ? ShadowType : AASettings.defaultShadowType;
		}

		public override bool ResetComponent()
		{
			// Stops without deactivating the object before clearing the state fields.
			StopAll(false);
			ResetVariables();

			for (int i = 0; i < GlobalComponents.Count; i++)
				GlobalComponents[i].ResetComponent();

			MaterialController.ResetComponent();
			ScaleController.ResetComponent();
			StopJumpingFX(false);

			return true;
		}

		public bool Initialize(OwnerTypes playerType)
		{
			_owner = playerType;
			return Initialize();
		}

		public bool Initialize()
		{
			// globalIndex is assigned before the components are initialized, because AAState
			// lookups and Play index arrays by it. States are built after the global list, the
			// dictionary after the states, and the predefined lookup after the dictionary.
			ResetComponent();

			if (!base.Initialize(this))
				return RaiseError("Initialization failed.");

			enabled = false;
			// The object stays inactive until a state is played.
			gameObject.SetActive(false);

			GlobalComponents = new List<AABase>();
			if (!GetComponentsFromTree(GlobalComponents, gameObject))
				return false;
			for (int i = 0; i < GlobalComponents.Count; i++)
				GlobalComponents[i].globalIndex = i;

			for (int i = 0; i < GlobalComponents.Count; i++)
				if (!GlobalComponents[i].Initialize(Animator))
					return RaiseError("Initialization failed.");

			if (AnimationStates.Count == 0)
				return RaiseError("Animation States not defined.");

			for(int i = 0; i < AnimationStates.Count; i++)
			{
				AAState animationState = AnimationStates[i];

				if (!animationState.Initialize(this))
					return false;
			}

			StateDictionary = new Dictionary<string, AAState>();
			for (int i = 0; i < AnimationStates.Count; i++)
			{
				AAState animationState = AnimationStates[i];
				StateDictionary.Add(animationState.Name, animationState);
			}

			MaterialController.Initialize(this);

			aaMover = GetComponent<AAMover>();

			AnimationUpdate_subscription = null;
			FindPredefinedStates();
			UpdateActualAltitude();

			HealthBar.Initialize(this, false);

			ScaleController.Initialize(this, null, transform);

			return true;
		}

		private bool GetComponentsFromTree(List<AABase> mainList, GameObject go)
		{
			if (!GetAnimationComponents(go, mainList, string.Empty, false))
				return false;

			foreach (Transform ch in go.transform)
			{
				// A child whose name starts with '#' is skipped along with its whole subtree.
				if (ch.name[0] == '#')
					continue;

				if (!GetComponentsFromTree(mainList, ch.gameObject))
					return false;
			}

			return true;
		}

		private void GetSpriteRenderers(GameObject go, List<SpriteRenderer> list)
		{
			SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
			if (sr)
				list.Add(sr);

			foreach (Transform h in go.transform)
			{
				if ((h.hideFlags & HideFlags.HideInHierarchy) != 0)
					continue;

				GetSpriteRenderers(h.gameObject, list);
			}
		}

		/// <summary>
		/// Clears the playback bookkeeping and the movement, jump and effect state, then optionally
		/// hides the object.
		/// </summary>
		private bool Deactivate(bool deactivateGameObject)
		{
			liveID = 0;
			StopMovement();
			StopJumpingFX(false);
			HealthBar.Stop();
			MaterialController.Stop();
			ScaleController.ResetComponent();
			isPlaying = false;
			isPaused = false;
			isSoftPaused = false;
			playingState = null;
			_playingStateCount = 0;
			_playingPredefinedID = PredefinedStateIDs.NONE;
			_isAttackOrMovePlayed = false;
			enabled = false;

			if (deactivateGameObject && gameObject.activeSelf)
				gameObject.SetActive(false);

			return base.Stop();
		}
		
		#endregion INIT & RESET

		#region UPDATE

		private void OnEnable()
		{
			// An object enabled before it is ready is turned off again.
			if (!isReady)
				gameObject.SetActive(false);
		}

		private void OnDisable()
		{
			// The object is already being disabled, so StopAll is told not to deactivate it.
			if (isPlaying)
				StopAll(false);
		}

		public void ForcedUpdate(float deltaTimeInSeconds)
		{
			_forcedUpdateDeltaTime = AATime.ToInt(deltaTimeInSeconds);
			FixedUpdate();
			_forcedUpdateDeltaTime = 0;
		}

		public void ForcedUpdate(int intDeltaTime)
		{
			_forcedUpdateDeltaTime = intDeltaTime;
			FixedUpdate();
			_forcedUpdateDeltaTime = 0;
		}

		private void FixedUpdate()
		{
			if (!isReady || !isPlaying)
				return;


			if (_attackTarget != null)
				_attackTarget.UpdateLastKnownPosition();

			int defaultDeltaTime;
			// A forced delta bypasses the pause check. Example: a forced 20 with timeScale 0.5
			// gives DeltaTime 10.
			if (_forcedUpdateDeltaTime > 0)
			{
				defaultDeltaTime = _forcedUpdateDeltaTime;
				DeltaTime = timeScale != 1f ? (int)((float)_forcedUpdateDeltaTime * timeScale) : defaultDeltaTime;
			}
			else
			{
				defaultDeltaTime = AATime.intDeltaTime;
				DeltaTime = timeScale == 1f ? defaultDeltaTime : AATime.GetScaledIntDeltaTime(timeScale);
				// A pause returns before Time advances. Only the health bar keeps animating, and
				// only while a tutorial is active.
				if (isPaused)
				{
					//Update healthbar animation while the game in tutor time
					if (Tutor.isTutorActive)
						HealthBar.AnimationUpdate(defaultDeltaTime);
					return;
				}
			}

			LastTime = Time;
			Time += DeltaTime;
			angle = AAMathf.WrapTo360(angle);


			if (_playingPredefinedID == PredefinedStateIDs.ATTACK)
			{
				// Автосмена анимации ATTACK на дефолтную в конце проигрывания.
				AABase compDur = GetState(PredefinedStateIDs.ATTACK).DurationComponent;
				// Switches to IDLE when the longest ATTACK component would reach its end this
				// step. Example: Time 90, Duration 100, DeltaTime 20 gives 110 ≥ 100.
				if (compDur.Time + DeltaTime >= compDur.Duration)
				{
					if (!PlayIdle())
						return;
				}
			}

			bool positionUpdateNeeded = false;
			if (isLinearMoveInProgress)
			{
				LinearMoveAnimationUpdate();
				positionUpdateNeeded = true;
			}

			if (isJumpFXInProgress)
			{
				JumpAnimationUpdate(DeltaTime); // _logicalPosition will be changed ignoring _linearMove reqults (isLinearMoveInProgress)
				positionUpdateNeeded = true;
			}

			// can be forced with SetPosition();
			if (positionUpdateNeeded)
				SetPosition(_logicalPosition);
			else
				UpdateActualAltitude();


			// A soft pause still advances Time and position, but subscribed components get zero
			// time.
			if (isSoftPaused)
				DeltaTime = 0;


			// Animation Update
			// Обновляем компоненты следующим образом - сначала обновляем сам объект (AtlasAnimator.FixedUpdate), затем его компоненты
			// (в цикле, вызывая AnimationUpdate_subscription). Это поможет избежать неприятных случаев, когда, например, в компонент мувера
			// передали точку для движения, а в следующие два кадра она изменилась (SetPosition ломает всё). AtlasAnimator.FixedUpdate обновит позицию, 
			// затем в дочернем компоненте спавнер создаст новый объект в старой позиции (вспышка там) и только в следующий кадр сработает мувер в новую позицию.
            if (AnimationUpdate_subscription != null)
				AnimationUpdate_subscription(DeltaTime);

			// The controllers use the unscaled delta, so timeScale and soft pause do not slow
			// them.
			HealthBar.AnimationUpdate(defaultDeltaTime);

			if (MaterialController.isPlaying)
				MaterialController.AnimationUpdate(defaultDeltaTime);

			if (ScaleController.isPlaying)
				ScaleController.AnimationUpdate(defaultDeltaTime);

			forceUpdatePaused = false;
		}

		#endregion

		Transform IPositionable.transform { get { return transform; } }

		Transform ISpawner.transform { get { return transform; } }

		GameObject ISpawner.gameObject { get { return gameObject; } }
	}
}
