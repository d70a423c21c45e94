/*
 * Drives the z rotation of one Unity object from RotationParams. The object can be a GameObject
 * transform, a ParticleSystem's start rotation, an IChildController's particle start rotation, or
 * an AtlasAnimator angle. Initialize picks the target by the object's type and binds a matching
 * pair of set and add delegates, so the update code never branches on type again. Play applies the
 * setup angle once and then subscribes at most one update handler, chosen by UpdateMethod, to a
 * spawner angle source, an object angle source or an animation tick source. Stop removes that
 * subscription. Initialize must succeed before Play, and it calls Stop itself, so a reused
 * controller is unsubscribed before its sources are replaced.
 */
using UnityEngine;

namespace LorbeRen
{
    /// <summary>
    /// Управляет вращением трансформа.
    /// </summary>
    [System.Serializable]
    public class RotationController : PlayableBase
    {
        /// <summary>
        /// Assigned only after the object type is accepted, so a rejected Initialize leaves it
        /// null.
        /// </summary>
        private RotationParams _params;
        /// <summary>
        /// Index into AnglePerDirection, or -1 when that array is empty; Update_AnglePerDirection
        /// compares new directions against it.
        /// </summary>
        private int _currentDir;
        /// <summary>
        /// Degrees added per integer time unit in TurnsPerSecond mode.
        /// </summary>
        private float _anglePerIntTime;
        /// <summary>
        /// Sine phase advance in radians per integer time unit for SineWave mode.
        /// </summary>
        private float _radiansPerIntTime;
        /// <summary>
        /// Integer time summed by SineWave updates; only Initialize resets it, so a new Play
        /// continues the wave where it was.
        /// </summary>
        private int _time;
        /// <summary>
        /// Offset added by the GameObject and AtlasAnimator setters; the particle setters ignore
        /// it. FixedAngle setup shifts it in Play.
        /// </summary>
        private float _initialAngle;
        /// <summary>
        /// Angle captured at Initialize (the GameObject's z, otherwise 0); ResetComponent and
        /// FixedAngle setup go back to it.
        /// </summary>
        private float _baseAngle;
        private System.Type _objectType;
        private Transform _transform;
        private ChildController _childController;
        private AtlasAnimator _aa;
        private ParticleSystem _ps;
        /// <summary>
        /// Copy of ps.main; Unity's particle module structs write through to their system, so
        /// setting fields on this copy changes the live particle system.
        /// </summary>
        private ParticleSystem.MainModule _psMainModule;
        /// <summary>
        /// Current start-rotation multiplier in radians, kept so AddAnglePS can add onto the last
        /// value written.
        /// </summary>
        private float _psStartRotationMultiplier;
        /// <summary>
        /// Вызывает метод ротации с переданным аргументом.
        /// </summary>
        private System.Action<float> _setAngleFunc;
        /// <summary>
        /// Вызывает метод накручивания ротации с переданным аргументом.
        /// </summary>
        private System.Action<float> _addAngleFunc;
        private IAngleUpdater _angleUpdaterSpawner;
        private IAngleUpdater _angleUpdaterObject;
        private IAnimationUpdater _animationUpdater;
        /// <summary>
        /// Handlers actually subscribed by Play, remembered so Unsubscribe removes the same
        /// delegate instances.
        /// </summary>
        private AngleUpdateDelegate _performedAngleUpdaterSpawnerSubscription;
        private AngleUpdateDelegate _performedAngleUpdaterObjectSubscription;
        private AnimationUpdateDelegate _performedAnimationSubscription;



        public RotationController() : base() { }



        /// <summary>
        /// The parameterless overload always reports an error; only the five-argument overload sets
        /// isInitialized.
        /// </summary>
        public override bool Initialize() => LOG.RaiseError(this, "Default Initialize() not supported.");



        /// <summary>
        /// Clears the target references, the params and the initial angle before a new Initialize,
        /// so an object from an earlier call is not reused.
        /// </summary>
        private void ResetLocalValues()
        {
            _params = null;
            _transform = null;
            _childController = null;
            _aa = null;
            _initialAngle = 0;
            _ps = null;
            _psMainModule = new ParticleSystem.MainModule();
        }



        /// <summary>
        /// Инициализация и подготовка к работе. Все настройки устанавливаются автоматически в соответствии с параметрами.
        /// </summary>
        /// <param name="parameters">Параметры ротации.</param>
        /// <param name="obj">Управляемый объект, может быть GameObject, ParticleSystem или IChildController.</param>
        /// <param name="angleUpdaterSpawner">Интерфейс обновления угла для определенных методов ротации. Например, для спавнера, от которого зависит угол.</param>
        /// <param name="animationUpdater">Интерфейс обновления для плавной ротации.</param>
        /// <param name="angleUpdaterObject">Интерфейс обновления угла для определенных методов ротации. Например, угол вычисляется снаружи для определенного объекта.</param>
        public bool Initialize(
            RotationParams parameters,
            Object obj,
            IAngleUpdater angleUpdaterSpawner,
            IAnimationUpdater animationUpdater,
            IAngleUpdater angleUpdaterObject)
        {
            // Stop runs while the old updater references are still stored, so the previous
            // subscription is removed before the sources are replaced below.
            Stop();
            ResetLocalValues();

            // Cleared up front so every early return below leaves the controller uninitialized.
            isInitialized = isError = false;

            // Rejects null or disabled params, a missing object (Unity's == also treats a
            // destroyed object as null), and params with neither setup nor update. It returns
            // false without logging.
            if (parameters == null ||
                !parameters.enabled ||
                obj == null ||
                (parameters.SetupMethod == RotationSetupMethods.Disabled &&
                parameters.UpdateMethod == RotationUpdateMethods.Disabled))
            {
                return false;
            }

            _objectType = obj.GetType();

            // These are exact type tests, so only GameObject, ParticleSystem and AtlasAnimator
            // themselves match. The IChildController branch uses is, accepts any implementing
            // type, and is tested before AtlasAnimator.
            if (_objectType == typeof(GameObject))
            {
                _transform = (obj as GameObject).transform;
                // The GameObject's current world z becomes the reference that setter offsets are
                // added to.
                _initialAngle = _transform.eulerAngles.z;

                _setAngleFunc = SetAngleGO;
                _addAngleFunc = AddAngleGO;
            }
            else if (_objectType == typeof(ParticleSystem))
            {
                _ps = obj as ParticleSystem;
                _psMainModule = _ps.main;
                // Particle start rotation counts from 0 radians, not from the system's current
                // setting.
                _psStartRotationMultiplier = 0;

                _setAngleFunc = SetAnglePS;
                _addAngleFunc = AddAnglePS;
            }
            else if (obj is IChildController)
            {
                // Only the inner childController is kept; angles are sent to it in radians.
                _childController = (obj as IChildController).childController;

                _setAngleFunc = SetAngleChildController;
                _addAngleFunc = AddAngleChildController;
            }
            else if (_objectType == typeof(AtlasAnimator))
            {
                _aa = obj as AtlasAnimator;
                // The animator is zeroed, and SetAngleAA adds 90 on top of _initialAngle, so
                // setting angle 0 yields aa.angle 90.
                _aa.angle = _initialAngle = 0;

                _setAngleFunc = SetAngleAA;
                _addAngleFunc = AddAngleAA;
            }
            else
            {
                // Any other object type is refused, and isInitialized stays false.
                return false;
            }

            _baseAngle = _initialAngle;
            _params = parameters;
            _angleUpdaterSpawner = angleUpdaterSpawner;
            _animationUpdater = animationUpdater;
            _angleUpdaterObject = angleUpdaterObject;

            _time = 0;

            // Example: TurnsPerSecond 0.5 is 180 degrees per second. That is divided by the number
            // of integer time units in one second, as returned by AATime.ToInt(1).
            _anglePerIntTime = _params.TurnsPerSecond * 360 / AATime.ToInt(1);
            // Waves per second times 2π radians, spread over the same AATime.ToInt(1) units; with
            // WavesPerSecond 1 the sine completes one cycle per second.
            _radiansPerIntTime = _params.WavesPerSecond * 360 * Mathf.Deg2Rad / AATime.ToInt(1);

            isInitialized = true;

            return true;
        }



        /// <summary>
        /// Stops updates, sets the GameObject's z back to the base angle and sets the particle
        /// start rotation to 0. AtlasAnimator and child controller targets are left as they are.
        /// </summary>
        public bool ResetComponent()
        {
            Stop();

            // Only x and y are kept; z returns to the angle captured at Initialize.
            if (_transform != null)
            {
                Vector3 euler = _transform.eulerAngles;
                _transform.eulerAngles = new Vector3(euler.x, euler.y, _baseAngle);
            }

            if (_ps != null)
            {
                _psMainModule.startRotationZMultiplier = 0;
            }

            return true;
        }



        /// <summary>
        /// play method is disabled for RotationController.
        /// </summary>
        public bool Play() => LOG.RaiseError(this, "Default Play method not supported.");



        /// <summary>
        /// Applies the setup angle once, then subscribes the update handler. For CalculatedByObject
        /// with an object updater, spawnerAngle is replaced by that updater's unityAngle, so the
        /// direction index below comes from the object's angle.
        /// </summary>
        public bool Play(float spawnerAngle)
        {
            if (!isReady) return LOG.RaiseError(this, "Not ready to Play().");

            if (_params.SetupMethod == RotationSetupMethods.CalculatedByObject
                && _angleUpdaterObject != null)
            {
                spawnerAngle = _angleUpdaterObject.unityAngle;
            }

            // The direction index is computed for every setup method, so Update_AnglePerDirection
            // always has a starting value to compare with.
            _currentDir = 
                (_params.AnglePerDirection.Length != 0)
                ? AAMathf.Angle2Direction(spawnerAngle, _params.AnglePerDirection.Length)
                : -1;

            switch (_params.SetupMethod)
            {
                case RotationSetupMethods.Disabled:
                    break;
                case RotationSetupMethods.FixedAngle:
                    // Example on a GameObject whose z was 30 at Initialize: _initialAngle is reset
                    // to 30, the setter writes 30 + FixedAngle 45 = 75, and _initialAngle becomes
                    // 75 for the updates that follow.
                    _initialAngle = _baseAngle;
                    _setAngleFunc(_params.FixedAngle);
                    // FixedAngle is folded into the base angle, so later set and add calls rotate
                    // around it; calling Play again starts from the angle captured at Initialize.
                    _initialAngle += _params.FixedAngle;
                    break;
                case RotationSetupMethods.AnglePerSpawnerDirection:
                    // An empty array leaves _currentDir at -1, so this guard keeps -1 from being
                    // used as an index.
                    if (_params.AnglePerDirection.Length > 0)
                    {
                        _setAngleFunc(_params.AnglePerDirection[_currentDir]);
                    }
                    break;
                case RotationSetupMethods.RelativeToSpawnerAngle:
                    // Sets an absolute offset equal to the spawner angle plus RelativeAngle, on
                    // top of _initialAngle for GameObject and AtlasAnimator targets.
                    _setAngleFunc(spawnerAngle + _params.RelativeAngle);
                    break;
                case RotationSetupMethods.CalculatedByObject:
                    // Without an object updater, the setup step does nothing for this method.
                    if (_angleUpdaterObject != null)
                    {
                        _setAngleFunc(_angleUpdaterObject.unityAngle);
                    }
                    break;
            }

            // Each Set...Method helper silently skips when its source is null, yet isPlaying still
            // becomes true below.
            switch (_params.UpdateMethod)
            {
                case RotationUpdateMethods.Disabled:
                    break;
                case RotationUpdateMethods.AnglePerSpawnerDirection:
                    if (_params.AnglePerDirection.Length > 0)
                    {
                        SetAngleUpdateSpawnerMethod(Update_AnglePerDirection);
                    }
                    break;
                case RotationUpdateMethods.RelativeToSpawnerAngle:
                    SetAngleUpdateSpawnerMethod(Update_RelativeAngle);
                    break;
                // TurnsPerSecond and SineWave run on animation ticks with an integer delta time;
                // the other methods react to angle change events.
                case RotationUpdateMethods.TurnsPerSecond:
                    SetAnimationUpdateMethod(Update_TurnsPerSecond);
                    break;
                case RotationUpdateMethods.SineWave:
                    SetAnimationUpdateMethod(Update_SineWave);
                    break;
                case RotationUpdateMethods.CalculatedByObject:
                    SetAngleUpdateObjectMethod(Update_CalculatedByObject);
                    break;
            }

            isPlaying = true;

            return true;
        }



        /// <summary>
        /// Returns early when not playing, so Unsubscribe runs only for an active session.
        /// </summary>
        public bool Stop()
        {
            if (!isPlaying) return true;

            Unsubscribe();

            isPlaying = false;

            return true;
        }



        /// <summary>
        /// Keeps x and y and writes z as _initialAngle + newAngle in world euler angles, so
        /// repeated calls with the same value do not add up.
        /// </summary>
        private void SetAngleGO(float newAngle)
        {
            Vector3 euler = _transform.eulerAngles;
            _transform.eulerAngles = new Vector3(euler.x, euler.y, _initialAngle + newAngle);
        }



        private void SetAngleAA(float newAngle)
        {
            _aa.angle = _initialAngle + newAngle + 90;
        }



        /// <summary>
        /// The child-controller and particle setters take degrees, pass radians, and ignore
        /// _initialAngle.
        /// </summary>
        private void SetAngleChildController(float newAngle)
        {
            _childController.SetStartRotationForParticleSystem(newAngle * Mathf.Deg2Rad);
        }



        /// <summary>
        /// Overwrites the stored multiplier, so a following AddAnglePS continues from this value.
        /// </summary>
        private void SetAnglePS(float newAngle)
        {
            _psStartRotationMultiplier = newAngle * Mathf.Deg2Rad;
            _psMainModule.startRotationZMultiplier = _psStartRotationMultiplier;
        }



        /// <summary>
        /// A relative turn: Rotate without a Space argument turns around the local z axis. Neither
        /// the GameObject nor the AtlasAnimator add method uses _initialAngle.
        /// </summary>
        private void AddAngleGO(float addAngle)
        {
            _transform.transform.Rotate(0, 0, addAngle);
        }



        private void AddAngleAA(float addAngle)
        {
            _aa.angle += addAngle;
        }



        private void AddAngleChildController(float addAngle)
        {
            _childController.AddStartRotationForParticleSystem(addAngle * Mathf.Deg2Rad);
        }



        /// <summary>
        /// Example: after SetAnglePS(90) the multiplier is π/2, and AddAnglePS(90) then makes it π.
        /// </summary>
        private void AddAnglePS(float addAngle)
        {
            _psStartRotationMultiplier += addAngle * Mathf.Deg2Rad;
            _psMainModule.startRotationZMultiplier = _psStartRotationMultiplier;
        }



        /// <summary>
        /// Writes only when the spawner moves into another direction. Within the same direction
        /// nothing is written, so angles set by other code in between stay as they are.
        /// </summary>
        private void Update_AnglePerDirection(float spawnerAngle)
        {
            int currentDir = AAMathf.Angle2Direction(spawnerAngle, _params.AnglePerDirection.Length);
            
            if (_currentDir == currentDir) return;

            _currentDir = currentDir;

            _setAngleFunc(_params.AnglePerDirection[_currentDir]);
        }



        private void Update_RelativeAngle(float spawnerAngle)
        {
            _setAngleFunc(spawnerAngle + _params.RelativeAngle);
        }



        /// <summary>
        /// Example: at 0.5 turns per second, a tick covering a quarter second adds 45 degrees; the
        /// amount scales linearly with deltaTime.
        /// </summary>
        private void Update_TurnsPerSecond(int deltaTime)
        {
            _addAngleFunc(_anglePerIntTime * deltaTime);
        }



        /// <summary>
        /// The angle is set, not added, so the target swings between -WaveAmplitude and
        /// +WaveAmplitude around its offset. For example, amplitude 20 at a quarter of a wave gives
        /// 20.
        /// </summary>
        private void Update_SineWave(int deltaTime)
        {
            _time += deltaTime;

            _setAngleFunc(Mathf.Sin(_radiansPerIntTime * (_time)) * _params.WaveAmplitude);
        }



        private void Update_CalculatedByObject(float angleCalculatedByObject)
        {
            _setAngleFunc(angleCalculatedByObject);
        }



        /// <summary>
        /// Records the delegate only when it was actually subscribed, so Unsubscribe removes only a
        /// handler added here.
        /// </summary>
        private void SetAnimationUpdateMethod(AnimationUpdateDelegate method)
        {
            if (_animationUpdater == null) return;

            _animationUpdater.AnimationUpdate_subscription += method;
            _performedAnimationSubscription = method;
        }



        private void SetAngleUpdateSpawnerMethod(AngleUpdateDelegate method)
        {
            if (_angleUpdaterSpawner == null) return;

            _angleUpdaterSpawner.AngleUpdate_subscription2 += method;
            _performedAngleUpdaterSpawnerSubscription = method;
        }



        private void SetAngleUpdateObjectMethod(AngleUpdateDelegate method)
        {
            if (_angleUpdaterObject == null) return;

            _angleUpdaterObject.AngleUpdate_subscription2 += method;
            _performedAngleUpdaterObjectSubscription = method;
        }



        /// <summary>
        /// Each source is detached, then its reference and remembered handler are both cleared, so
        /// after Stop only a new Initialize supplies sources for the next Play.
        /// </summary>
        private void Unsubscribe()
        {
            if (_angleUpdaterSpawner != null &&
                _performedAngleUpdaterSpawnerSubscription != null)
            {
                _angleUpdaterSpawner.AngleUpdate_subscription2 -= _performedAngleUpdaterSpawnerSubscription;
            }
            _angleUpdaterSpawner = null;
            _performedAngleUpdaterSpawnerSubscription = null;

            if (_angleUpdaterObject != null &&
                _performedAngleUpdaterObjectSubscription != null)
            {
                _angleUpdaterObject.AngleUpdate_subscription2 -= _performedAngleUpdaterObjectSubscription;
            }
            _angleUpdaterObject = null;
            _performedAngleUpdaterObjectSubscription = null;

            if (_animationUpdater != null &&
                _performedAnimationSubscription != null)
            {
                _animationUpdater.AnimationUpdate_subscription -= _performedAnimationSubscription;
            }
            _animationUpdater = null;
            _performedAnimationSubscription = null;
        }
    }
}
