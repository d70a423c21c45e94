/*
 * Runs one prefab-spawned, pooled object: the two Initialize overloads reset it and take spawner
 * and component options, and Init finds an optional ParticleSystem and AtlasAnimator on the same
 * GameObject and sets up particle scaling and charge. Play needs a ready, initialized object; it
 * hooks the object to its spawner's stop, angle and direction events, starts the rotation
 * controllers, animation and sound, and sets a lifetime. FixedUpdate advances time, broadcasts
 * animation and angle changes, follows the spawner's altitude, and on lifetime expiry either
 * starts a particle fade or returns the object to AAObjectPool. StopComponents and Unsubscribe
 * undo every subscription that Play made. The static DoSpawn ties these together: take from the
 * pool, Initialize, parent, position, Play, activate.
 */
using System;
using UnityEngine;

namespace LorbeRen
{
    /// <summary>
    /// Полноценная 3D модель. Применяется для динамической генерации объектов из префабов.
    /// </summary>
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class AASpawnedObject : PlayableBehaviour, IAngleUpdater, IAnimationUpdater, ISpawner, IPositionable, IChildController, ILoggable
    {
        //---------------------------------------------------

        /// <summary>
        /// Параметры поведения в качестве наследника ISpawner
        /// </summary>
        protected SpawnParams.SpawnerOptions _spawnerOptions;
        /// <summary>
        /// Параметры компонентов. Требует SpawnerOptions.UsePrefabSettings == false, иначе будет использован такой-же параметр из SpawnerOptions.
        /// </summary>
        protected SpawnParams.CommonOptions _commonOptions;
        /// <summary>
        /// Поведение играёт роль только если наследник создавался через AASpawner.DoSpawn() и только если задана стартовая река в AASpawner при создании объекта
        /// Параметры поведения при спавне
        /// </summary>
        private SpawnEvent _spawnEvent;
        //---------------------------------------------------
        private ParticleSystem _ps; //< дочерний геимобжект
        /// <summary>
        /// Set by Init only when particle control is on and ManagedComponents reports rotatable
        /// particle systems; Play then rotates through this object as the child controller instead
        /// of the single _ps.
        /// </summary>
        private bool _rotateParticlesViaChildController;
        /// <summary>
        /// Both scaling flags are raised only in Init, when PSScaleParams is enabled and _ps was
        /// found; only ResetLocalValues clears them, and both Initialize overloads run it before
        /// Init.
        /// </summary>
        protected bool _psOverallScalingEnabled;
        protected bool _psAltitudeScalingEnabled;
        /// <summary>
        /// Kept by ResetLocalValues, so a later Init can reuse the cached AtlasAnimator instead of
        /// looking it up again.
        /// </summary>
        protected AtlasAnimator _aa; //< дочерний геимобжект
        //---------------------------------------------------
        /// <summary>
        /// Тайм-аут жизни. Если GameObject жив и поэтому счётчик вовремя обновлялся - значит объект активен и имеет анимированную модель
        /// </summary>
        protected int _goLifeTime;
        /// <summary>
        /// Состояние запущеных компонентов
        /// </summary>
        private bool _isComponentsPlaying;
        /// <summary>
        /// Null after the parameterless Initialize, in which case Play skips the spawner
        /// subscriptions and the rotation controllers.
        /// </summary>
        protected ISpawner _spawner;
        /// <summary>
        /// Read from the spawner in Play and used only to seed _calculatedCurrentAngle while that
        /// is still uninitialized.
        /// </summary>
        protected float _spawnerAngle;
        /// <summary>
        /// FixedUpdate raises the angle events only when the current angle differs from this value,
        /// and then copies the angle into it.
        /// </summary>
        private float _previousAngle;
        /// <summary>
        /// Lets FixedUpdate rescale particles only when the followed altitude actually changes.
        /// </summary>
        private float _previousLogicalAltitude;
        /// <summary>
        /// Set in OnDestroy, so that the fade and detach paths leave the parent alone while Unity
        /// tears the object down.
        /// </summary>
        private bool _isObjectBeingDestroyed;
        /// <summary>
        /// true if target type is object AND it doesn't have rigid body.
        /// </summary>
        protected bool _isStaticTarget;

        //===---------------------------------------------------=== 

        [Header("НАСТРОЙКИ ГЕЙМОБЖЕКТА")]
        [Label("Game Object Control")]
        public SpawnParams SpawnParams = new SpawnParams(SpawnParams.ShowSpawnerOptions.HideAll, SpawnParams.ShowCommonOptions.GOLifeTime);
        /// <summary>
        /// Initialized in Init; its sprite renderers are hidden in Init and StopComponents and
        /// shown in Play, and sortingOrder pushes values into it.
        /// </summary>
        public ChildController ManagedComponents = new ChildController();
        [Label("Charge Control")]
        public ChargeController ChargeController = new ChargeController();
        /// <summary>
        /// The three rotation controllers and the scaler are created once with the field and then
        /// reused: ResetComponent resets them and Play initializes and starts them again each time.
        /// </summary>
        private RotationController _goRotationController = new RotationController();
        private RotationController _psRotationController = new RotationController();
        private ParticleScaler _psScaler = new ParticleScaler();
        private RotationController _aaRotationController = new RotationController();
        /// <summary>
        /// Exposed as both ISpawner.angle and IAngleUpdater.unityAngle; FixedUpdate broadcasts it
        /// to the angle subscribers whenever it changes.
        /// </summary>
        protected float _calculatedCurrentAngle = Const.UninitializedFloat;
        /// <summary>
        /// Visir target, worldspace
        /// </summary>
        protected AttackTargetData _attackTargetData = new AttackTargetData();

        ChildController IChildController.childController { get { return ManagedComponents; } }

        public bool isFadingPhase { get; protected set; }

        // Некоторые значения установить без проверки позиции невозможно, поэтому используем эту функцию для публикации.
        // Если установлены не все требуемые параметры - то эти можно будет скопировать тем или иным способом в тот-же объект, после инициализации.
        // Не стоит делать this._attackTargetData = sourceTargetData, так как будет потерянна ссылка.
        /// <summary>
        /// Set Attack Target Data
        /// </summary>
        /// <param name="sourceTargetData"></param>
        /// <returns>Status</returns>
        public bool SetAttackTarget(AttackTargetData sourceTargetData)
        {
            // CopyTargetData fills the existing instance, so on failure the stored target and
            // _isStaticTarget keep their previous values.
            if (!_attackTargetData.CopyTargetData(sourceTargetData))
            {
                return false;
            }
            _isStaticTarget = _attackTargetData.isStaticTarget;
            return true;
        }

        // MonoBehaviour ====================================
        private void OnAwake()
        {
            if (!isReady)
            {
                this.enabled = false;
            }
        }

        private void OnStart()
        {
            if (!isReady)
            {
                this.enabled = false;
            }
        }

        //===---------------Properties of IAngleUpdater--------------=== 

        public event AngleUpdateDelegate AngleUpdate_subscription1 { add { _angleUpdate_subscription1 += value; } remove { _angleUpdate_subscription1 -= value; } }
        /// <summary>
        /// Two separate lists are kept; FixedUpdate calls the first one before the second on every
        /// angle change.
        /// </summary>
        public event AngleUpdateDelegate AngleUpdate_subscription2 { add { _angleUpdate_subscription2 += value; } remove { _angleUpdate_subscription2 -= value; } }
        private AngleUpdateDelegate _angleUpdate_subscription1, _angleUpdate_subscription2;
        float IAngleUpdater.unityAngle { get { return _calculatedCurrentAngle; } }

        //===---------------------------------------------------=== 

        //===---------------Properties of IAnimationUpdater--------------=== 

        public event AnimationUpdateDelegate AnimationUpdate_subscription { add { _animationUpdated_subscriptions += value; } remove { _animationUpdated_subscriptions -= value; } }
        private AnimationUpdateDelegate _animationUpdated_subscriptions;

        //===---------------------------------------------------=== 

        public event Action SpawnerWasStopped_subscription { add { _spawnerWasStopped_subscriptions += value; } remove { _spawnerWasStopped_subscriptions -= value; } }
        /// <summary>
        /// True after a reset and after StopComponents; only a successful Play sets it back to
        /// false.
        /// </summary>
        public bool isSpawnerStopped { get; private set; }
        private Action _spawnerWasStopped_subscriptions;

        //===--------------- ISpawner | Start | ------------------=== 

        float ISpawner.angle { get { return _calculatedCurrentAngle; } }
        /// <summary>
        /// This object can itself act as the spawner for objects created through the instance
        /// DoSpawn.
        /// </summary>
        IAngleUpdater ISpawner.angleUpdater { get { return this; } }
        int ISpawner.direction { get { return 0; } }
        /// <summary>
        /// Because this is null, a child spawned with an OnDirChange action other than DoNothing
        /// fails in Play, since Subscribe_OnDirChange returns false.
        /// </summary>
        IDirectionUpdater ISpawner.directionUpdater { get { return null; } }

        private int _objectNameHash;
        private bool _isObjectNameHashed;

        ISpawnPointInfoProvider ISpawner.spawnPointInfoProvider { get { return null; } }
        /// <summary>
        /// The hash is computed on the first read and cached, so renaming the GameObject afterwards
        /// does not change the value returned.
        /// </summary>
        int ISpawner.objectNameHash { get { if (!_isObjectNameHashed) { _isObjectNameHashed = true; _objectNameHash = gameObject.name.GetHashCode(); } return _objectNameHash; } }
        /// <summary>
        /// Respawn requests from objects spawned by this one are ignored.
        /// </summary>
        void ISpawner.RespawnEvent(SpawnEvent se) { }

        //===--------------- ISpawner | End | ------------------=== 

        //===---------------Properties of IChargeUpdater and IChargeable--------------=== 
        public IChargeUpdater chargeUpdater { get; private set; }

        /// <summary>
        /// Returns the uninitialized sentinels, since this object has no projectile data of its
        /// own.
        /// </summary>
        public int projectileFlyTime { get { return Const.UninitializedInt; } }

        public float projectileFlySpeed { get { return Const.UninitializedFloat; } }

        //===---------------------------------------------------=== 

        public virtual bool Initialize()
        {
            // ResetComponent comes first so that a playing object is stopped and unsubscribed
            // before its options are replaced; _spawner stays null in this overload.
            ResetComponent();
            if (this.SpawnParams == null)
            {
                return LOG.RaiseError(this, "Spawn parameters not defined.");
            }
            // The options are taken from the component's own serialized SpawnParams.
            _spawnerOptions = this.SpawnParams.SpawnerOpt;
            _commonOptions = this.SpawnParams.CommonOpt;
            return Init();
        }

        public virtual bool ResetComponent()
        {
            // Stop must run before ResetLocalValues, because Unsubscribe still needs _spawner to
            // remove this object's handlers from it.
            if (isPlaying) { Stop(); }
            if (_aa != null) { _aa.ResetComponent(); }
            if (_goRotationController != null) { _goRotationController.ResetComponent(); }
            if (_psRotationController != null) { _psRotationController.ResetComponent(); }
            if (_aaRotationController != null) { _aaRotationController.ResetComponent(); }
            if (_psScaler != null) { _psScaler.ResetComponent(); }

            ResetLocalValues();
            return true;
        }

        // ВАЖНО. Не ссылаться сюда с Awake().
        private void ResetLocalValues()
        {
            // ResetLocalValues clears per-spawn state only; _aa, chargeUpdater, _goLifeTime and
            // isFadingPhase are not touched here.
            _spawner = default(ISpawner);
            _spawnerOptions = default(SpawnParams.SpawnerOptions);
            _commonOptions = default(SpawnParams.CommonOptions);
            _spawnEvent = default(SpawnEvent);
            _isComponentsPlaying = false;
            _ps = default(ParticleSystem);
            _psOverallScalingEnabled = false;
            _psAltitudeScalingEnabled = false;
            // Dropping the stop listeners means nothing subscribed before the reset is notified
            // later.
            _spawnerWasStopped_subscriptions = default(Action);
            isSpawnerStopped = true;
            _previousAngle = Const.UninitializedFloat;
            _calculatedCurrentAngle = Const.UninitializedFloat;
            _previousLogicalAltitude = Const.UninitializedFloat;
            // The two-argument constructor leaves z at 0.
            _lastSpawnPointLogicalPosition = new Vector3(Const.UninitializedFloat, Const.UninitializedFloat);
            _isObjectBeingDestroyed = false;
        }

        /// <summary>
        /// Используется при создании новых объектов
        /// </summary>
        /// <param name="spawner"></param>
        /// <param name="spawnerOptions"></param>
        /// <param name="commonOptions"></param>
        /// <param name="spawnEvent"></param>
        /// <returns></returns>
        public bool Initialize(ISpawner spawner, SpawnParams.SpawnerOptions spawnerOptions, SpawnParams.CommonOptions commonOptions, SpawnEvent spawnEvent = null)
        {
            // The overload used by DoSpawn; a spawn event is passed only when the spawner has one.
            ResetComponent();

            _spawner = spawner;
            _spawnerOptions = spawnerOptions;
            _commonOptions = commonOptions;
            _spawnEvent = spawnEvent;

            // The charge source is inherited from the spawner; Init clears it again when
            // ChargeController is disabled.
            chargeUpdater = this._spawner != null ? this._spawner.chargeUpdater : null;

            return Init();
        }

        protected virtual bool Init()
        {
            // Timers and flags are reset here as well, because the parameterless Initialize
            // reaches Init without going through the spawn path.
            isError = false;
            isInitialized = false;
            Time = LastTime = DeltaTime = 0;

            _isComponentsPlaying = false;
            // Animation subscribers from a previous spawn are dropped; listeners must subscribe
            // again after each Init.
            _animationUpdated_subscriptions = default(AnimationUpdateDelegate);

            ManagedComponents.Initialize();

            _ps = null;
            _rotateParticlesViaChildController = false;
            if (_commonOptions.ParticleSystemControl)
            {
                // Only this GameObject is searched, not its children.
                _ps = gameObject.GetComponent<ParticleSystem>();
                if (ManagedComponents.rotatableParticleSystemsCount > 0)
                {
                    _rotateParticlesViaChildController = true;
                }
            }

            if (_ps != null)
            {
                if (_commonOptions.PSScaleParams.enabled)
                {
                    // For example, OverallScale 1 and AltitudeScaleFactor 0 leave both flags
                    // false, and the scaler is never initialized.
                    if (_commonOptions.PSScaleParams.OverallScale != 1f) { _psOverallScalingEnabled = true; }
                    if (_commonOptions.PSScaleParams.AltitudeScaleFactor > 0f) { _psAltitudeScalingEnabled = true; }
                }
                if (_psOverallScalingEnabled || _psAltitudeScalingEnabled)
                {
                    // A failure in the scaler makes Init fail, and isInitialized stays false.
                    if (!_psScaler.Initialize(_ps.gameObject, _commonOptions.PSScaleParams))
                    {
                        return false;
                    }
                    // Starts the particles at the scale for altitude 0; logicalPosition and
                    // FixedUpdate update it later.
                    _psScaler.ApplyParticlesAltitudeScaling(0f);
                }
            }

            if (!_commonOptions.AtlasAnimatorControl)
            {
                _aa = null;
            }
            else if (_aa == null)
            {
                _aa = gameObject.GetComponent<AtlasAnimator>();
            }
            if (_aa != null)
            {
                // The first use initializes the animator with its owner option; later spawns only
                // reset it.
                if (!_aa.isReady) { _aa.Initialize(_commonOptions.AAOwner); }
                else { _aa.ResetComponent(); }
            };

            // A disabled ChargeController cuts the charge link, so Play and Unsubscribe skip the
            // charge subscription.
            if (!this.ChargeController.enabled)
            {
                chargeUpdater = null;
            }
            if (chargeUpdater != null)
            {
                ChargeController.Initialize();
                // Seeds the current charge so the display is correct before the first update event
                // arrives.
                ChargeController.SetCharge(chargeUpdater.chargeValue);
            }

            // Renderers stay hidden from Init until Play shows them.
            ManagedComponents.EnableSpriteRenderers(false);
            isInitialized = true;
            return true;
        }

        protected virtual void StopComponents()
        {
            // Listeners are notified once and then discarded, even when the components were not
            // playing.
            if (_spawnerWasStopped_subscriptions != null)
            {
                _spawnerWasStopped_subscriptions.Invoke();
                _spawnerWasStopped_subscriptions = null;
            }

            isSpawnerStopped = true;
            // The guard makes a second call skip the teardown, so Unsubscribe runs at most once
            // for each Play.
            if (_isComponentsPlaying)
            {
                _isComponentsPlaying = false;
                Unsubscribe();
                if (_aa != null)
                {
                    if (_aa.isPlaying) { _aa.Stop(); }
                }
                if (_goRotationController != null) { _goRotationController.Stop(); }
                if (_psRotationController != null) { _psRotationController.Stop(); }
                if (_aaRotationController != null) { _aaRotationController.Stop(); }

                ManagedComponents.EnableSpriteRenderers(false);
            }
        }

        /// <summary>
        /// There are two paths: with a ParticleSystem and a positive PSFadeTime, emission stops and
        /// isPlaying stays true, so FixedUpdate keeps running until the extended lifetime expires
        /// and then pools the object; otherwise the object is stopped and pooled at once. The
        /// isFadingPhase guard stops a second call from restarting the fade.
        /// </summary>
        public void DestroySpawnedObject()
        {
            if (isFadingPhase)
            {
                return;
            }
            if (_ps != null && _commonOptions != null && _commonOptions.PSFadeTime > 0)
            {
                StopComponents();
                if (!_isObjectBeingDestroyed)
                {
                    // Unparenting lets the fading particles stay where they are, no longer bound
                    // to the parent's movement.
                    transform.parent = null;
                }
                _ps.Stop();
                // The new deadline is the current Time plus the fade time converted by
                // AATime.ToInt.
                _goLifeTime = Time + AATime.ToInt(_commonOptions.PSFadeTime);
                isFadingPhase = true;
            }
            else
            {
                Stop();
                AAObjectPool.PutObject(gameObject, this, this);
            }
        }

        /// <summary>
        /// Subscribed in Play when SpawnAsChild is set without KillOnSpawnerStop: the object moves
        /// under the shared pivot and keeps its world position (second argument true).
        /// </summary>
        public void DetachSpawnedObject()
        {
            if (!_isObjectBeingDestroyed)
            {
                transform.SetParent(AASettings.bothIslandsPivot, true);
            }
        }
        
        private void OnDestroy()
        {
            _isObjectBeingDestroyed = true;
            // Stopping removes the handlers from the spawner, so the spawner's events no longer
            // reach a destroyed component.
            Stop();
        }

        /// <summary>
        /// Needs isReady; sprite renderers are turned on before any subscription, so a later failed
        /// step returns false with the renderers already showing.
        /// </summary>
        public virtual bool Play()
        {
            if (!isReady)
            {
                return LOG.RaiseError(this, "Not ready to Play().");
            }
            ManagedComponents.EnableSpriteRenderers(true);

            if (_spawner != null)
            {
                _spawnerAngle = _spawner.angle;
            }
            // The spawner's angle is used only while no angle has been set, so a value set before
            // Play is kept.
            if (_calculatedCurrentAngle == Const.UninitializedFloat)
            {
                _calculatedCurrentAngle = _spawnerAngle;
            }

            if (_spawner != null)
            {
                // These two options are exclusive: the object is either destroyed when the spawner
                // stops or, if it is a child, detached. Both handlers are removed again
                // in Unsubscribe.
                if (_spawnerOptions.KillOnSpawnerStop)
                {
                    _spawner.SpawnerWasStopped_subscription += DestroySpawnedObject;
                }
                else if (_spawnerOptions.SpawnAsChild)
                {
                    _spawner.SpawnerWasStopped_subscription += DetachSpawnedObject;
                }
            }

            // A second Play without a Stop in between fails here, because
            // Subscribe_DestroyOnSectorExit refuses to subscribe twice.
            if (_spawnerOptions != null && _spawnerOptions.SpawnInSector && _spawnerOptions.KillOnSectorExit)
            {
                if (!Subscribe_DestroyOnSectorExit()) { return false; }
            }
            
            if (_spawner != null && _spawnEvent != null && _spawnEvent.OnDirChange != OnDirChangeActions.DoNothing)
            {
                if (!Subscribe_OnDirChange()) { return false; }
            }


            if (_spawner != null)
            {
                if (_commonOptions != null)
                {
                    // Every rotation controller follows the spawner's angle updater, which can be
                    // null.
                    IAngleUpdater rotationUpdater = this._spawner != null ? this._spawner.angleUpdater : null;
                    // GORotation
                    if (_commonOptions.GORotationParams.enabled)
                    {
                        _goRotationController.Initialize(_commonOptions.GORotationParams, gameObject, rotationUpdater, this, this);
                        _goRotationController.Play(_spawner.angle);
                    }
                    // PSRotation
                    if (_commonOptions.ParticleSystemControl && _commonOptions.PSRotationParams.enabled)
                    {
                        // Several rotatable particle systems are driven through this object as the
                        // child controller; otherwise only the ParticleSystem on this GameObject
                        // is rotated.
                        if (_rotateParticlesViaChildController)
                        {
                            _psRotationController.Initialize(_commonOptions.PSRotationParams, this, rotationUpdater, this, this);
                            _psRotationController.Play(_spawner.angle);
                        }
                        else if (_ps != null)
                        {
                            _psRotationController.Initialize(_commonOptions.PSRotationParams, _ps, rotationUpdater, this, this);
                            _psRotationController.Play(_spawner.angle);
                        }
                    }
                    // AARotation
                    if (_commonOptions.AtlasAnimatorControl && _commonOptions.AARotationParams.enabled && _aa != null)
                    {
                        if (_aaRotationController == null) { _aaRotationController = new RotationController(); }
                        _aaRotationController.Initialize(_commonOptions.AARotationParams, _aa, rotationUpdater, this, this);
                        _aaRotationController.Play(_spawner.angle);
                    }
                }
            }

            if (_aa != null)
            {
                if (_commonOptions != null)
                {
                    // The animation starts only when a name is set and the animator is ready; a
                    // failed start makes Play fail.
                    if (!string.IsNullOrEmpty(_commonOptions.AnimationName) && _aa.isReady)
                    {
                        if(!_aa.Play(_commonOptions.AnimationName)) { return false; }
                    }
                }   
            }

            if (chargeUpdater != null)
            {
                // Charge changes from the source are forwarded to ChargeController until
                // Unsubscribe removes this handler.
                chargeUpdater.ChargeUpdate_subscription += ChargeController.SetCharge;
            }


            // Если объект создан через AASpawner.DoSpawn() -> проигрыш звуков воспроизводится там. one-shot.
            // Если объект создан через AASpawnedObject.DoSpawn() -> проигрыш звуков воспроизводится в случае если _spawnerOptions.UsePrefabSettings == true, иначе - в DoSpawn(), one-shot.
            if (!AASettings.recalculationMode && _spawnerOptions != null && _commonOptions != null && _spawnerOptions.UsePrefabSettings && _commonOptions.Sounds.Length > 0)
            {
                SoundManager.PlayRandomSound(_commonOptions.SoundType, _commonOptions.Sounds, this, _commonOptions.SoundStopOnSpawnerStop, _commonOptions.SoundLooped);
            }


            // A GOLifeTime of zero or less falls back to the global default lifetime.
            float tempF = (_commonOptions.GOLifeTime > 0) ? _commonOptions.GOLifeTime : AASettings.defaultLifeTime;
            _goLifeTime = AATime.ToInt(tempF);
            Time = LastTime = DeltaTime = 0;

            isPlaying = true;
            isSpawnerStopped = false;
            _isComponentsPlaying = true;
            isFadingPhase = false;
            // Enabling the component is what lets FixedUpdate run; Stop and FixedUpdate disable it
            // again.
            enabled = true;
            return true;
        }

        /// <summary>
        /// Teardown goes through StopComponents, which also notifies this object's own stop
        /// listeners.
        /// </summary>
        public virtual bool Stop()
        {
            StopComponents();
            isPlaying = false;
            isFadingPhase = false;
            enabled = false;
            return true;
        }

        //===--------------- IPositionable | Start | ------------------=== 

        public Vector3 logicalPosition
        {
            get
            {
                return _logicalPosition;
            }
            set
            {
                // The altitude scale follows z; the position goes to the AtlasAnimator when there
                // is one, and otherwise is registered directly with AAMap.
                _logicalPosition = value;

                if (_ps != null && _psAltitudeScalingEnabled)
                {
                    _psScaler.ApplyParticlesAltitudeScaling(_logicalPosition.z);
                }

                if (_aa == null)
                {
                    AAMap.SetObjectLogicalPosition(this, _logicalPosition, false);
                }
                else { _aa.logicalPosition = _logicalPosition; }
            }
        }

        /// <summary>
        /// NOT USE IT
        /// </summary>
        float IPositionable.logicalAltitude => 0;
        /// <summary>
        /// These interface members always return 0.
        /// </summary>
        float IPositionable.logicalRadius => 0;
        uint IPositionable.liveID => 0;
        private Vector3 _logicalPosition;

        //===--------------- IPositionable | End | ------------------=== 

        private int _sortingOrder = 32767;
        /// <summary>
        /// The setter skips equal values, so ManagedComponents is updated only on a real change.
        /// </summary>
        public int sortingOrder
        {
            get
            {
                return _sortingOrder;
            }
            set
            {
                if (_sortingOrder == value)
                {
                    return;
                }
                _sortingOrder = value;
                ManagedComponents.SetSortingOrder(_sortingOrder);
            }
        }

        /// <summary>
        /// При SetPositionToSpawnPoint запускается подписка на событие DirChange, что позволяет автоматически обновлять позицию при смене направления.
        /// </summary>
        /// <param name="spawnPointID">ID точки спавна</param>
        /// <param name="spiProvider">Интерфейс, для получения позиции точки по ID, например - ссылка на сам спавнер.</param>
        public bool SetPositionToSpawnPoint(int spawnPointID, ISpawnPointInfoProvider spiProvider)
        {
            // Stores the provider and point ID and places the object right away;
            // RepositionOnDirChange reuses them on every later direction change.
            if (!isReady)
            {
                return LOG.RaiseError(this, "Can't SetPositionToSpawnPoint while not ready.");
            }
            _spiProvider = spiProvider;
            _spawnPointID = spawnPointID;
            RepositionOnDirChange();
            return true;
        }
        //===--------------- Spawner functions | Start | ------------------===
        protected int _spawnPointID;
        protected ISpawnPointInfoProvider _spiProvider;
        /// <summary>
        /// Holds the last position read from the spawn point provider.
        /// </summary>
        protected Vector3 _lastSpawnPointLogicalPosition;
        private bool _isSubscribed_DestroyOnSectorExit;
        private DirectionUpdateDelegate _performedOnDirChangeSubscription = null;

        /// <summary>
        /// Returns false without a spawner angle updater or when already subscribed; Play treats
        /// both cases as failure.
        /// </summary>
        private bool Subscribe_DestroyOnSectorExit()
        {
            if (_spawner == null || _spawner.angleUpdater == null) { return false; }
            if (_isSubscribed_DestroyOnSectorExit) { return false; }

            _spawner.angleUpdater.AngleUpdate_subscription1 += DestroyOnSectorExit;
            _isSubscribed_DestroyOnSectorExit = true;
            return true;
        }

        private void DestroyOnSectorExit(float newAngle)
        {
            // Runs on every spawner angle update; once the angle leaves the StartAngle to EndAngle
            // sector, the object is destroyed, possibly through a fade.
            if (!AAMathf.IsAngleInSector(newAngle, _spawnerOptions.StartAngle, _spawnerOptions.EndAngle))
            {
                DestroySpawnedObject();
            }
        }

        /// <summary>
        /// Requires a direction updater on the spawner and no earlier direction subscription.
        /// </summary>
        private bool Subscribe_OnDirChange()
        {
            if (_spawner.directionUpdater == null) { return false; }
            if (_performedOnDirChangeSubscription != null) { return false; }

            switch (_spawnEvent.OnDirChange)
            {
                case OnDirChangeActions.Reposition:
                    {
                        _spawner.directionUpdater.DirectionUpdate_subscription += RepositionOnDirChange;
                        // The attached handler is remembered so Unsubscribe can remove whichever
                        // one was chosen.
                        _performedOnDirChangeSubscription = RepositionOnDirChange;
                        break;
                    }
                case OnDirChangeActions.Respawn:
                    {
                        _spawner.directionUpdater.DirectionUpdate_subscription += RespawnOnDirChange;
                        _performedOnDirChangeSubscription = RespawnOnDirChange;
                        break;
                    }
            }
            // Values other than Reposition and Respawn attach nothing but still succeed.
            return true;
        }

        /// <summary>
        /// Without a prior SetPositionToSpawnPoint, each call only logs an error and leaves the
        /// position unchanged.
        /// </summary>
        public void RepositionOnDirChange()
        {
            if (_spiProvider == null)
            {
                LOG.RaiseError(this, "Can't RepositionOnDirChange without preliminary SetPositionToSpawnPoint.");
                return;
            }
            _lastSpawnPointLogicalPosition = _spiProvider.GetSpawnPointLogicalPosition(_spawnPointID);
            logicalPosition = _lastSpawnPointLogicalPosition;
        }

        /// <summary>
        /// Asks the spawner to spawn again with the same event, then removes this instance.
        /// </summary>
        public void RespawnOnDirChange()
        {
            if (_spawner != null)
            {
                _spawner.RespawnEvent(_spawnEvent);
            }
            DestroySpawnedObject();
        }

        /// <summary>
        /// Both stop handlers are removed because either one may have been added in Play.
        /// </summary>
        private void Unsubscribe()
        {
            if (_spawner != null)
            {
                _spawner.SpawnerWasStopped_subscription -= DestroySpawnedObject;
                _spawner.SpawnerWasStopped_subscription -= DetachSpawnedObject;
            }

            if (_isSubscribed_DestroyOnSectorExit && _spawner != null && _spawner.angleUpdater != null)
            {
                _spawner.angleUpdater.AngleUpdate_subscription1 -= DestroyOnSectorExit;
            }
            // The flags are cleared even when the spawner is gone, so a later Play can subscribe
            // again.
            _isSubscribed_DestroyOnSectorExit = false;

            if (_performedOnDirChangeSubscription != null && _spawner != null && _spawner.directionUpdater != null)
            {
                _spawner.directionUpdater.DirectionUpdate_subscription -= _performedOnDirChangeSubscription;
            }
            _performedOnDirChangeSubscription = null;

            if (chargeUpdater != null)
            {
                chargeUpdater.ChargeUpdate_subscription -= ChargeController.SetCharge;
            }
        }

        //===--------------- Spawner functions | End | ------------------=== 

        #region Spawner API

        /// <summary>
        /// Create static package in the world for this object only
        /// </summary>
        /// <returns></returns>
        public AASpawnedObject DoSpawn(GameObject prefab, SpawnParams spawnParams)
        {
            // Uses this object as the spawner, so Play subscribes the child to this object's stop
            // and angle events.
            return DoSpawn(this as ISpawner, prefab, spawnParams);
        }
        
        /// <summary>
        /// Create static package in the world for external object
        /// </summary>
        /// <returns></returns>
        public static AASpawnedObject DoSpawn(ISpawner spawner, GameObject prefab, SpawnParams spawnParams, bool spawnAtPosition = default, Vector3 logicalPosition = default, Transform parentForChild = null)
        {
            // In recalculation mode nothing is spawned and no sound is played.
            if (AASettings.recalculationMode) { return null; }

            if (!AASettings.recalculationMode && !spawnParams.SpawnerOpt.UsePrefabSettings && spawnParams.CommonOpt.Sounds.Length > 0)
            {
                SoundManager.PlayRandomSound(spawnParams.CommonOpt.SoundType, spawnParams.CommonOpt.Sounds, spawner, spawnParams.CommonOpt.SoundStopOnSpawnerStop, spawnParams.CommonOpt.SoundLooped);
            }

            if (prefab == null) { return null; }

            GameObject newGameObject;
            AASpawnedObject aaso = null;
            IReusable iReusable;
            int newPoolIndex = 0;
            // A failed pool request returns null, and nothing has been created that needs cleanup.
            if (!AAObjectPool.GetObject(prefab, typeof(AASpawnedObject), spawner, out newGameObject, out iReusable, out newPoolIndex)) { return null; }
            // The pooled object is excluded from scene saving and kept inactive until Play has
            // succeeded.
            newGameObject.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            newGameObject.SetActive(false);
            aaso = iReusable as AASpawnedObject;
            // A component can be added only when the spawner's settings are used; the
            // prefab-settings path needs the prefab's own serialized component, so its absence
            // fails the spawn.
            if (aaso == null)
            {
                if (!spawnParams.SpawnerOpt.UsePrefabSettings)
                {
                    aaso = newGameObject.AddComponent<AASpawnedObject>();
                    aaso.ObjectPoolIndex = newPoolIndex;
                }
                else
                {
                    return SpawnFailed(aaso, newGameObject);
                }
            };

            // Prefab settings take the component options from the prefab's component, while
            // spawner options always come from the caller.
            SpawnParams.CommonOptions commonOptions = (!spawnParams.SpawnerOpt.UsePrefabSettings) ? spawnParams.CommonOpt : aaso.SpawnParams.CommonOpt;
            if (!aaso.Initialize(spawner, spawnParams.SpawnerOpt, commonOptions, null))
            {
                return SpawnFailed(aaso, newGameObject);
            };

            if (spawnParams.SpawnerOpt.SpawnAsChild)
            {
                // Without an explicit parent, the child is attached to the spawner's transform.
                newGameObject.transform.parent = parentForChild ?? spawner.transform;
            }
            // The spawner's position is used unless spawnAtPosition asks for the given one.
            aaso.logicalPosition = !spawnAtPosition ? spawner.logicalPosition : logicalPosition;
 
            if (!aaso.Play())
            {
                return SpawnFailed(aaso, newGameObject);
            }
            newGameObject.SetActive(true);
            return aaso;
        }

        /// <summary>
        /// A failed spawn destroys the GameObject instead of returning it to the pool.
        /// </summary>
        private static AASpawnedObject SpawnFailed(AASpawnedObject aaso, GameObject newGameObject)
        {
            if (aaso != null) { aaso.ResetComponent(); }
            AATime.SafeDestroy(newGameObject, 0);
            return null;
        }

        #endregion


        // Runs while object is enabled as often as it can in current FPS.
        protected virtual void FixedUpdate()
        {
            if (AASettings.globalPause) { return; }
            // Disabling here stops further ticks until Play enables the component again.
            if (!isPlaying) { enabled = false; return; }
            TimeUpdate(AATime.intDeltaTime);

            if (_animationUpdated_subscriptions != null)
            {
                // Animation subscribers receive the DeltaTime that TimeUpdate has just advanced.
                _animationUpdated_subscriptions(DeltaTime);
            }

            if (_previousAngle != _calculatedCurrentAngle)
            {
                _previousAngle = _calculatedCurrentAngle;
                if (_angleUpdate_subscription1 != null) { _angleUpdate_subscription1(_calculatedCurrentAngle); }
                if (_angleUpdate_subscription2 != null) { _angleUpdate_subscription2(_calculatedCurrentAngle); }
            }

            // The first expiry calls DestroySpawnedObject, which either pools the object now or
            // starts a fade with a new deadline; the expiry after that, during the fade, stops and
            // pools it.
            if (_goLifeTime <= Time)
            {
                if (isFadingPhase)
                {
                    Stop();
                    AAObjectPool.PutObject(gameObject, this, this);
                    return;
                }
                else
                {
                    DestroySpawnedObject();
                }
            }

            // A child object follows the spawner's altitude, plus the event's offset when a spawn
            // event exists; for example, altitude 2 with an offset of 1 applies scaling for 3, and
            // does so only when that differs from the previous value.
            if (_psAltitudeScalingEnabled && _spawnerOptions.SpawnAsChild && _ps != null && _spawner != null)
            {
                float currentAltitude = _spawner.logicalAltitude;
                if (_spawnEvent != null)
                {
                    currentAltitude += _spawnEvent.SpawnAltitudeOffset;
                }
                if (_previousLogicalAltitude != currentAltitude)
                {
                    _previousLogicalAltitude = currentAltitude;
                    _psScaler.ApplyParticlesAltitudeScaling(currentAltitude);
                }
            }
        }

        /// <summary>
        /// The explicit interface members hand out this component's own transform and GameObject.
        /// </summary>
        Transform ISpawner.transform { get { return transform; } }
        GameObject ISpawner.gameObject { get { return gameObject; } }
        Transform IPositionable.transform { get { return transform; } }
    }

}
