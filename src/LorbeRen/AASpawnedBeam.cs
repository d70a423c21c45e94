/*
 * Draws a beam from the spawner's last spawn point to the attack target and keeps it aimed and
 * stretched while the target moves. `Play` records the start and end positions and measures the
 * prefab's authored length and angle to `EndAnchor`. It derives tick durations and the total
 * lifetime, subscribes `AnimationUpdate` and spawns the start and end effects. Each update
 * re-reads a moving target, rotates the beam relative to its authored angle, and scales X by the
 * ratio of the current to the authored length. `Stop` unsubscribes.
 */
using UnityEngine;

namespace LorbeRen
{
  public class AASpawnedBeam : AASpawnedObject, ISpawner, ILoggable, IPositionable
  {
    [Header("НАСТРОЙКИ ЛУЧА")]
    [Tooltip("Дочерний геймобжект, позиция которого соответствует концу луча.")]
    public Transform EndAnchor;
    [Range(0.1f, 40f)]
    public float BeamSpeed = 5f;

    [Tooltip("Высота, на которой отображается луч. Рассчитывается относительно текущей высоты подъема объекта-спавнера. Луч будет отрисовываться поверх всех объектов, имеющих меньшую высоту. ")]
    public float AltitudeOffset = 4f;
    [Tooltip("Время отображения полноразмерного луча.")]
    public float LifeTime = 1f;
    [Tooltip("Сжимать луч в обратном направлении при исчезновении.")]
    public bool ShrinkBackward;

    [Space(8f)]
    [Tooltip("Префаб эффекта, запускающегося при вылете луча.")]
    public GameObject SpawnOnStart;
    [Label("Options")]
    public SpawnParams SpawnOnStartParams = new SpawnParams(SpawnParams.ShowSpawnerOptions.ForSpawnedProjectileChild, SpawnParams.ShowCommonOptions.GOLifeTime);

    [Space(8f)]
    [Tooltip("Префаб эффекта, запускающегося при достижении лучом конечной точки.")]
    public GameObject SpawnOnEnd;
    [Label("Options")]
    public SpawnParams SpawnOnEndParams = new SpawnParams(SpawnParams.ShowSpawnerOptions.ForSpawnedProjectileChild, SpawnParams.ShowCommonOptions.GOLifeTime);

    private Vector3 _pathStartLogicalPosition;
    private Vector3 _pathEndLogicalPosition;
    private BeamStates _currentState;
    private int _resizeStateDuration;
    private int _steadyStateDuration;
    private int _currentStateStartTime;
    private int _currentStateEndTime;
    private float _initialBeamAngle;
    private float _initialBeamWorldLength;
    private Vector3 _initialBeamScale;

    public AASpawnedBeam()
    {
      // Hides the inherited spawn options in the inspector; this beam is configured only through
      // its own start and end spawn parameters.
      SpawnParams.SpawnerOpt.__showInInspector = SpawnParams.ShowSpawnerOptions.HideAll;
      SpawnParams.CommonOpt.__showInInspector = SpawnParams.ShowCommonOptions.HideAll;
    }

    public override bool Play()
    {
      // The sentinel means no spawn point has been recorded, so there is no start position to draw
      // from.
      if (_lastSpawnPointLogicalPosition.x == Const.UninitializedFloat)
        return false;
      _pathStartLogicalPosition = _lastSpawnPointLogicalPosition;
      // Without a target the beam cannot reach anywhere, so Play reports failure before it is
      // set up or subscribed.
      if (!_attackTargetData.isTargetSet)
        return false;
      _pathEndLogicalPosition = _attackTargetData.UpdateTargetAndGetPosition();
      if (EndAnchor == null)
        return false;
      // The authored scale, angle and world length to `EndAnchor` become the reference values.
      // Later updates scale and rotate relative to them.
      _initialBeamScale = transform.localScale;
      var toEndAnchor = EndAnchor.position - transform.position;
      _initialBeamAngle = Mathf.Atan2(toEndAnchor.y, toEndAnchor.x) * 57.29578f;
      _initialBeamWorldLength = toEndAnchor.magnitude;
      _calculatedCurrentAngle = GetBeamAngleAndSetScale(false);
      if (!base.Play())
        return false;
      _steadyStateDuration = AATime.ToInt(LifeTime);
      var pathDelta = (Vector2) (_pathStartLogicalPosition - _pathEndLogicalPosition);
      // Only x and y count toward the travel distance because of the cast to Vector2. For example,
      // a 10-cell path at BeamSpeed 5 takes AATime.ToInt(2) ticks.
      _resizeStateDuration = AATime.ToInt(pathDelta.magnitude / BeamSpeed);
      // Lifetime covers the expand phase, the steady phase and the shrink phase, so the resize
      // duration is counted twice.
      _goLifeTime = _steadyStateDuration + 2 * _resizeStateDuration;
      AnimationUpdate_subscription += AnimationUpdate;
      // Runs one update at zero delta so the beam is aimed and stretched before its sprites are
      // enabled.
      AnimationUpdate(0);
      ManagedComponents.EnableSpriteRenderers(true);
      // Sorting uses only the altitude offset, so the beam draws over anything at a lower height
      // regardless of its map position.
      ManagedComponents.SetSortingOrder(AASettings.LogicalPositionToSortingOrder(new Vector3(0.0f, 0.0f, AltitudeOffset)));
      this.DoSpawn(SpawnOnStart, SpawnOnStartParams);
      // The end effect is spawned immediately at the target position and attached to `EndAnchor`.
      AASpawnedObject.DoSpawn(this, SpawnOnEnd, SpawnOnEndParams, true, _pathEndLogicalPosition, EndAnchor);
      return true;
    }

    public override bool Stop()
    {
      AnimationUpdate_subscription -= AnimationUpdate;
      return base.Stop();
    }

    /// <summary>
    /// Returns the world-space angle in degrees from the beam to the target. When asked, it
    /// stretches X by the current length over the authored length; an authored length of 2 with a
    /// target 6 away triples the X scale.
    /// </summary>
    private float GetBeamAngleAndSetScale(bool setScale)
    {
      var toTarget = AAMap.LogicalToWorldPosition(_pathEndLogicalPosition) - transform.position;
      var angle = Mathf.Atan2(toTarget.y, toTarget.x) * 57.29578f;
      if (setScale)
      {
        var initialBeamScale = _initialBeamScale;
        initialBeamScale.x *= ((Vector2) toTarget).magnitude / _initialBeamWorldLength;
        transform.localScale = initialBeamScale;
      }
      return angle;
    }

    private void AnimationUpdate(int deltaTime)
    {
      // A target reported as static is not queried again, so the end position stays fixed from
      // then on.
      if (!_isStaticTarget)
      {
        _pathEndLogicalPosition = _attackTargetData.UpdateTargetAndGetPosition();
        _isStaticTarget = _attackTargetData.isStaticTarget;
      }
      // Subtracting the authored angle makes the prefab's own orientation count as zero rotation.
      _calculatedCurrentAngle = GetBeamAngleAndSetScale(true) - _initialBeamAngle;
    }

    private enum BeamStates
    {
      EXPAND,
      STEADY,
      SHRINK,
    }
  }

}
