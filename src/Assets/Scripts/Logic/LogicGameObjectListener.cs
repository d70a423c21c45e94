/*
 * Translates state changes and events from the fixed-point game logic into calls on each object's
 * Animator, which handles animation, effects and projectile targeting. Every public method takes a
 * GameObjectBase, reads values from its LogicalObject or logic character, and converts fixed-point
 * values and logic-frame counts to floats and seconds first. StateChanged is the main dispatcher:
 * it picks animations per state and makes special cases for specific card ids. Actions that carry
 * extra data go through DataMarshal: PlayJumpFX and PlayScaleFX store a payload there and then run
 * AnimatorActionCallback, which reads the action type and payload back. That path depends on
 * DataMarshal.Init having run in the constructor.
 */
using LorbeRen;
using Assets.Scripts.Logic;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.Shared;
using Mathfp;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace Assets.Scripts.Logic
{
    public class LogicGameObjectListener
    {
        public LogicGameObjectListener()
        {
            // Must run before PlayJumpFX, PlayScaleFX or AnimatorActionCallback, since all three
            // read or write the shared DataMarshal data.
            DataMarshal.Init();
        }

        public void StateChanged(GameObjectBase obj)
        {
            var state = obj.LogicalObject.GetState();

            switch (state)
            {
                // Prepare syncs the Animator's position and, for characters only, sets up the
                // health bar, radius and deploy animation; spells do nothing further here.
                case LogicGameObject.State.Prepare:

                    obj.Animator.logicalPosition = obj.LogicalObject.GetPosition();

                    if (obj.LogicalObject.IsCharacter())
                    {
                        obj.Animator.InitHealthBar(obj.LogicalObject.Level, obj.GetLogicCharacter().GetMaxHealth().ToInt(), obj.GetLogicCharacter().GetMaxShield().ToInt());
                        // Pushes the starting health and shield with every FX flag left false, so
                        // no damage or restore effect plays when the bar first appears.
                        HealthChanged(obj);

                        obj.Animator.SetLogicalRadius(obj.GetLogicCharacter().GetRadius().ToFloat());

                        switch (obj.LogicalObject.GetCardId())
                        {
                            case CardIdEnum.HQ_56_Lunapark:
                            {
                                obj.Animator.Play("READY");
                                break;
                            }

                            case CardIdEnum.HQ_40_Arctic:
                            {
                                obj.Animator.Play();
                                // The default animation is started first and BEAR_CAGE is added on
                                // top; OnHalfLifeSummon later swaps BEAR_CAGE for CAGE_DESTROYED.
                                obj.Animator.Play("BEAR_CAGE");
                                break;
                            }

                                case CardIdEnum.Troop_34_Cosmonaut_HIDDEN:
                                {
                                    // This case calls no Play, so only the deploy FX runs: a 4.0
                                    // altitude jump over 1.0 second that goes up and comes back
                                    // down.
                                    obj.Animator.PlayDeployFX(true, 4.0f, 1.0f, jumpType: JumpFXTrajectoryTypes.JumpFromGroundToAltitudeAndBack);
                                    break;
                                }

                            default:
                            {
                                obj.Animator.Play();
                                var options = obj.GetLogicCharacter().GetSummonOptions();
                                if (options.UseDeployJump)
                                {
                                    // A deploy jump with zero or negative altitude returns from
                                    // the whole method, so no deploy FX plays at all, not even the
                                    // plain one in the else branch.
                                    if (options.DeployJumpAltitude <= 0.0f)
                                        return;

                                    obj.Animator.PlayDeployFX(false, options.DeployJumpAltitude, options.DeployJumpDurationInSeconds, jumpType: options.DeployJumpTrajectory);
                                }
                                else
                                {
                                    obj.Animator.PlayDeployFX();
                                }

                                break;
                            }
                        }
                    }
                    break;

                case LogicGameObject.State.Idle:

                    switch (obj.LogicalObject.GetCardId())
                    {
                        case CardIdEnum.HQ_22_Paradise:
                        {
                            // While this card still has a target, entering Idle leaves the current
                            // animation unchanged; once the target is lost it turns toward the
                            // opposing main building and plays WATCH.
                            if (obj.GetLogicCharacter().IsTargetLost())
                            {
                                LookAtOpponentMainBuilding(obj);
                                obj.Animator.Play("WATCH");
                            }
                            break;
                        }

                        default:
                        {
                            obj.Animator.Play();
                            break;
                        }
                    }
                    break;

                case LogicGameObject.State.Move:
                    obj.Animator.PlayMove();
                    break;

                case LogicGameObject.State.Aim:
                    // Main buildings keep whatever animation they already have while aiming; other
                    // objects go back to idle.
                    if (!obj.GetLogicCharacter().IsMainBuilding())
                    {
                        obj.Animator.PlayIdle();
                    }
                    break;

                case LogicGameObject.State.Attack:
                    if (obj.LogicalObject.IsSpell())
                    {
                        obj.Animator.Play("ATTACK");
                    }
                    else if (obj.GetLogicCharacter().GetBulletFollowTarget())
                    {
                        if (obj.GetLogicCharacter().IsTargetLost())
                        {
                            obj.Animator.SetAttackTarget(obj.GetLogicCharacter().GetLastTargetPosition());
                        }
                        else
                        {
                            obj.Animator.SetAttackTarget(obj.GetLogicCharacter().GetTarget().GetGameObjectBase().Animator);
                        }
                    }
                    break;

                case LogicGameObject.State.Death:
                    if (obj.LogicalObject.IsSpell())
                    {
                        obj.Animator.Stop();
                    }
                    else if (obj.GetLogicCharacter().IsMainBuilding())
                    {
                        // A main building plays its death FX with false and stays visible in its
                        // DESTROYED animation; other characters pass true to PlayDeathFX.
                        obj.Animator.PlayDeathFX(false);
                        obj.Animator.Play("DESTROYED");

                        switch (obj.LogicalObject.GetCardId())
                        {
                            case CardIdEnum.HQ_40_Arctic:
                            {
                                obj.Animator.Stop("CAGE_DESTROYED", true);
                                break;
                            }
                        }
                    }
                    else
                    {
                        obj.Animator.PlayDeathFX(true);
                    }

                    break;

                case LogicGameObject.State.Push:

                    // The Animator is soft-paused for the push even when no jump FX ends up
                    // playing.
                    obj.Animator.isSoftPaused = true;
                    if (obj.Animator.isJumpFXInProgress == false)
                    {
                        // The push interval is in logic frames, so dividing by 10 gives seconds,
                        // and 80% of that is used for the jump. For example, an interval of 5
                        // gives 0.4 s; an interval of 1 gives 0.08 s, which is under 0.1 and skips
                        // the jump.
                        var jumpTime = obj.GetLogicCharacter().GetCurrentPushInterval() / 10.0f * 0.8f;
                        if (jumpTime >= 0.1f)
                        {
                            var durationInSeconds = jumpTime;
                            var velocity = ((Vector2) obj.GetLogicCharacter().GetCurrentPushImpulse());

                            var altitude = velocity.magnitude;
                            if (altitude > 0.0f)
                            {
                                //simulating cubic curve behaviour for altitude scale
                                altitude = Mathf.Log(altitude * 25.0f, 3.0f);

                                obj.Animator.PlayJumpFX(altitude, durationInSeconds, JumpFXTrajectoryTypes.JumpFromGroundToAltitudeAndBack);
                            }
                        }
                    }
                    break;

                case LogicGameObject.State.GameOver:
                    obj.Animator.PlayIdle();
                    break;

                case LogicGameObject.State.Unknown:
                    obj.Animator.StopAll(true);
                    break;
            }
        }

        public void LinearMove(GameObjectBase obj)
        {
            // Asks the Animator to move smoothly to the logic position, while SetPosition below
            // assigns the position directly.
            obj.Animator.LinearMoveTo(obj.LogicalObject.GetPosition());
        }

        public void SetPosition(GameObjectBase obj)
        {
            obj.Animator.logicalPosition = obj.LogicalObject.GetPosition();
        }

        public void RotationChanged(GameObjectBase obj)
        {
            // With inverted logic coordinates the view is rotated by a further 180 degrees.
            float invertedRotation = !GameCore.Instance.BattleManager.InvertedLogicCoordinates ? 0 : 180;
            // The logic rotation is in radians and is converted to degrees, then offset by 90. For
            // example, a rotation of 0 gives 90 (270 when inverted), and a rotation of PI/2 gives
            // 180.
            obj.Animator.angle = (obj.LogicalObject.GetRotation().ToFloat() * 180) / Mathf.PI + 90 + invertedRotation;
        }

        public static void LookAtOpponentMainBuilding(GameObjectBase obj)
        {
            // If the object does not belong to the local player, it faces the local player's main
            // building; otherwise it faces the enemy's main building.
            var opponent = (obj.LogicalObject.GetPlayerType() != GameCore.Instance.BattleManager.PlayerType) ? GameCore.Instance.BattleManager.PlayerMainBuilding : GameCore.Instance.BattleManager.EnemyMainBuilding;
            obj.Animator.LookAt((Vector2)opponent.LogicalObject.GetPosition());
        }

        public void PlayerTypeChanged(GameObjectBase obj)
        {
            // Ownership is relative to the local BattleManager.PlayerType: anything not matching
            // it is drawn as ENEMY.
            obj.Animator.owner = (obj.LogicalObject.GetPlayerType() != GameCore.Instance.BattleManager.PlayerType) ? OwnerTypes.ENEMY : OwnerTypes.PLAYER;
        }

        public void HealthChanged(GameObjectBase obj, bool showHealthDamageFX = false, bool showHealthRestoreFX = false, bool showShieldDamageFX = false, bool showShieldRestoreFX = false)
        {
            // Current health and shield are sent as floats along with the caller's FX flags. The
            // defaults of false update the bar silently.
            obj.Animator.HealthChanged(obj.GetLogicCharacter().GetHealth().ToFloat(),
                obj.GetLogicCharacter().GetShield().ToFloat(),
                showHealthDamageFX,
                showHealthRestoreFX,
                showShieldDamageFX,
                showShieldRestoreFX);
            
            switch (obj.GetLogicCharacter().CardId)
            {
                case CardIdEnum.HQ_90_Temple:
                {
                    // For this card the protection effect follows the shield: it runs while the
                    // shield is above zero and stops when the shield reaches zero. The IsPlaying
                    // check stops repeated health updates from restarting the effect.
                    if (obj.GetLogicCharacter().GetShield() > FixedPoint.Zero)
                    {
                        if (obj.Animator.IsPlaying("PROTECTION_FX_1") == false)
                        {
                            obj.Animator.Play("PROTECTION_FX_1");
                        }
                    }
                    else
                    {
                        obj.Animator.Stop("PROTECTION_FX_1", true);
                    }
                    break;
                }
            }
        }

        public void ShieldStartedRestore(GameObjectBase obj)
        {
            switch (obj.GetLogicCharacter().CardId)
            {
                case CardIdEnum.HQ_90_Temple:
                {
                    // MAGIC is started only when it is not already playing, so repeated restore
                    // events do not restart it.
                    if (obj.Animator.IsPlaying("MAGIC") == false)
                    {
                        obj.Animator.Play("MAGIC");
                    }
                    break;
                }
            }
        }

        public void ShieldFinished(GameObjectBase obj)
        {
            switch (obj.GetLogicCharacter().CardId)
            {
                case CardIdEnum.HQ_90_Temple:
                {
                    // This does the same as ShieldStartedRestore: the MAGIC effect plays both when
                    // the shield begins restoring and when it finishes.
                    if (obj.Animator.IsPlaying("MAGIC") == false)
                    {
                        obj.Animator.Play("MAGIC");
                    }
                    break;
                }
            }
        }

        public void SetTimeScale(GameObjectBase obj, float scale)
        {
            obj.Animator.timeScale = scale;
        }

        public void PlayAttackOnce(GameObjectBase obj)
        {
            var bulletFlySpeed = obj.GetLogicCharacter().GetBulletFlySpeed();
            // The fly speed is set only when it is positive, so a zero speed leaves the Animator's
            // earlier setting in place. A positive speed is multiplied by 10, the same factor used
            // elsewhere here to turn logic frames into seconds.
            if (bulletFlySpeed > FixedPoint.Zero)
            {
                obj.Animator.SetProjectileFlySpeed(bulletFlySpeed.ToFloat() * 10.0f);
            }

            obj.Animator.PlayAttackOnce();
        }

        public void AnimateFreezeFX(GameObjectBase obj, int interval)
        {
            // For example, an interval of 25 logic frames runs the effect for 2.5 seconds.
            var durationInSeconds = interval / 10.0F; //10 logic frames = 1 sec
            obj.Animator.MaterialController.AnimateEffect(MaterialFXTypes.Freeze, durationInSeconds);
            // Only a positive interval soft-pauses the object; an interval of 0 still calls
            // AnimateEffect, with a duration of 0.
            if(interval > 0)
                obj.Animator.isSoftPaused = true;
        }

        public void AnimateCoolingFX(GameObjectBase obj, int interval)
        {
            var durationInSeconds = interval / 10.0F; //10 logic frames = 1 sec
            // Uses the same Freeze material effect as AnimateFreezeFX but never soft-pauses, so
            // the object keeps animating.
            obj.Animator.MaterialController.AnimateEffect(MaterialFXTypes.Freeze, durationInSeconds);
        }

        public void AnimateRageFX(GameObjectBase obj, int interval)
        {
            var durationInSeconds = interval / 10.0F; //10 logic frames = 1 sec
            obj.Animator.MaterialController.AnimateEffect(MaterialFXTypes.Rage, durationInSeconds);
        }

        public void StartAttack(GameObjectBase obj)
        {
            switch (obj.LogicalObject.GetCardId())
            {
                case CardIdEnum.Troop_60_Dirigible:
                {
                    // This card aims at its own position rather than at a target.
                    obj.Animator.SetAttackTarget(obj.GetLogicCharacter().GetPosition());
                    break;
                }

                case CardIdEnum.HQ_22_Paradise:
                {
                    var normalizedDirectionToTarget = obj.GetLogicCharacter().GetNormalizedDirectionToTarget();
                    // The target point lies along the facing direction, past the object's edge by
                    // the bullet's maximum range. For example, a radius of 1 and a range of 5 put
                    // it 6 units from the object's position.
                    var destinationTarget = obj.GetLogicCharacter().GetPosition()
                                            + normalizedDirectionToTarget * obj.GetLogicCharacter().GetRadius()
                                            + normalizedDirectionToTarget * obj.GetLogicCharacter().GetBulletMaxFlyRange();

                    obj.Animator.SetAttackTarget(destinationTarget);
                    break;
                }

                default:
                {
                    // Bullets that follow their target are already attached to its Animator by
                    // SetAttackTarget, so only non-following bullets, or ones whose target is
                    // lost, get a fixed position here.
                    if (!obj.GetLogicCharacter().GetBulletFollowTarget() || obj.GetLogicCharacter().IsTargetLost())
                    {
                        obj.Animator.SetAttackTarget(obj.GetLogicCharacter().GetCurrentOrLastTargetPosition());
                    }
                    break;
                }
            }

            // The attack plays for every card, after the card-specific targeting above.
            PlayAttackOnce(obj);
        }

        public void SetAttackTarget(GameObjectBase obj, GameObjectBase target)
        {
            switch (obj.LogicalObject.GetCardId())
            {
                // This card is ignored here because StartAttack computes its own target point.
                case CardIdEnum.HQ_22_Paradise:
                    return;
            }

            // Characters attach to the target's Animator only when their bullets follow the
            // target, while spells always do; other object types are ignored.
            if (obj.LogicalObject.IsCharacter())
            {
                if (obj.GetLogicCharacter().GetBulletFollowTarget())
                {
                    obj.Animator.SetAttackTarget(target.Animator);
                }
            }
            else if (obj.LogicalObject.IsSpell())
            {
                obj.Animator.SetAttackTarget(target.Animator);
            }
        }

        public void SetStaticAttackTarget(GameObjectBase obj, FixedPointVector2 targetPosition)
        {
            switch (obj.LogicalObject.GetCardId())
            {
                case CardIdEnum.HQ_22_Paradise:
                    return;
            }

            // Every card except the one excluded above gets the fixed position directly, whether
            // or not its bullets follow the target.
            obj.Animator.SetAttackTarget(targetPosition);
        }

        public void SetLogicalPosition(GameObjectBase obj, Vector3 pos)
        {
            obj.Animator.logicalPosition = pos;
        }

        public void DischargeAttack(GameObjectBase obj)
        {
        }

        public void EndAttack(GameObjectBase obj)
        {
            switch (obj.LogicalObject.GetCardId())
            {
                case CardIdEnum.HQ_56_Lunapark:
                {
                    // Returns this card to the READY animation it first got in Prepare.
                    obj.Animator.Play("READY");
                    break;
                }
            }
        }

        public void OnHalfLifeSummon(GameObjectBase obj)
        {
            switch (obj.LogicalObject.GetCardId())
            {
                case CardIdEnum.HQ_40_Arctic:
                {
                    obj.Animator.Stop("BEAR_CAGE", true);
                    obj.Animator.Play("CAGE_DESTROYED");
                    break;
                }
            }
        }

        /// <summary>
        /// One static payload is shared by all instances and reused on every call, so its fields
        /// hold only the most recent request.
        /// </summary>
        private static AnimatorData_PlayJumpFX _animatorData_PlayJumpFX = new AnimatorData_PlayJumpFX();
        public void PlayJumpFX(GameObjectBase obj, float altitude, float durationInSeconds, JumpFXTrajectoryTypes jumpType)
        {
            _animatorData_PlayJumpFX.Action = AnimatorActions.PlayJumpFX;
            _animatorData_PlayJumpFX.Altitude = altitude;
            _animatorData_PlayJumpFX.Duration = durationInSeconds;
            _animatorData_PlayJumpFX.JumpTrajectory = (byte)jumpType;

            // The payload must be stored before the callback runs, because AnimatorActionCallback
            // reads the action type and data back from DataMarshal.
            DataMarshal.SetAnimatorData(_animatorData_PlayJumpFX);
            AnimatorActionCallback(obj);
        }

        /// <summary>
        /// A shared, reused payload, like the jump FX data above.
        /// </summary>
        private static AnimatorData_PlayScaleFX _animatorData_PlayScaleFX = new AnimatorData_PlayScaleFX();
        public void PlayScaleFX(GameObjectBase obj, ScaleFXTypes scaleFX)
        {
            _animatorData_PlayScaleFX.Action = AnimatorActions.PlayScaleFX;
            _animatorData_PlayScaleFX.ScaleFX = scaleFX;

            DataMarshal.SetAnimatorData(_animatorData_PlayScaleFX);
            AnimatorActionCallback(obj);
        }

        public void AnimatorActionCallback(GameObjectBase obj)
        {
            // The action type comes from whatever was last stored in DataMarshal, either by the
            // two methods above or by other callers.
            var actionType = DataMarshal.GetAnimatorActionType();

            switch (actionType)
            {
                case AnimatorActions.MoveFromTo:
                {
                    var data = DataMarshal.GetAnimatorData<AnimatorData_MoveFromTo>();
                    // FlyTime is in logic frames, so dividing by 10 gives seconds: 15 frames
                    // become 1.5 s.
                    obj.Animator.MoveFromTo(data.FlyStartPosition, data.FlyEndPosition, data.FlyTime / 10f, "MOVE", null, data.TreatSpeedAsTime);
                    break;
                }
                case AnimatorActions.Spell_MeteorShower_SpawnMeteor:
                {
                    var data = DataMarshal.GetAnimatorData<AnimatorData_Spell_MeteorShower_SpawnMeteor>();

                    // The spawn offset is applied only for this one attack. The update runs
                    // immediately, and the offset is reset to zero afterwards so later attacks
                    // from this Animator start from the normal point.
                    obj.Animator.spawnPointOffset = data.SpawnPointOffset;
                    obj.Animator.SetAttackTarget(data.TargetPosition);
                    obj.Animator.SetProjectileFlyTime(data.FlyTime / 10f);

                    obj.Animator.PlayAttackOnce();

                    obj.Animator.ForcedUpdate(100);

                    obj.Animator.spawnPointOffset = Vector3.zero;
                    break;
                }
                case AnimatorActions.GetObjectImpactPointPosition:
                {
                    var data = DataMarshal.GetAnimatorData<AnimatorData_GetObjectImpactPointPosition>();
                    // This case is a query: the computed impact point is written back into the
                    // same payload and stored again, so the caller can read it from DataMarshal
                    // after this returns.
                    data.Position = AATools.GetObjectImpactPointPosition(obj.Animator);
                    DataMarshal.SetAnimatorData(data);
                    break;
                }

                case AnimatorActions.PlayJumpFX:
                {
                    var data = DataMarshal.GetAnimatorData<AnimatorData_PlayJumpFX>();
                    // A new jump request is dropped while another jump FX is still running.
                    if (obj.Animator.isJumpFXInProgress == false)
                    {
                        obj.Animator.PlayJumpFX(data.Altitude, data.Duration, (JumpFXTrajectoryTypes) data.JumpTrajectory);
                    }
                    break;
                }

                case AnimatorActions.PlayScaleFX:
                {
                    var data = DataMarshal.GetAnimatorData<AnimatorData_PlayScaleFX>();
                    obj.Animator.PlayScaleFX(data.ScaleFX);
                    break;
                }

                default:
                {
                    // Any action type without its own case is logged and otherwise ignored.
                    Debug.LogError($"Invalid animator action callback type: {actionType}. CardId: {obj.LogicalObject.GetCardId()}");
                    break;
                }
            }
        }

        /// <summary>
        /// This handles actions that need no DataMarshal payload; the enum value alone decides what
        /// the Animator does.
        /// </summary>
        public void ProcessAnimatorAction(AnimatorActions action, GameObjectBase obj)
        {
            switch (action)
            {
                case AnimatorActions.StopMovement_SetPosition_PlayAttackOnce:
                {
                    // Movement is stopped before the position is snapped to the logic position,
                    // and the attack then fires from there.
                    obj.Animator.StopMovement();
                    obj.Animator.logicalPosition = obj.LogicalObject.GetPosition();
                    obj.Animator.PlayAttackOnce();
                    break;
                }

                case AnimatorActions.Pause_ON:
                {
                    obj.Animator.isPaused = true;
                    break;
                }

                case AnimatorActions.Pause_OFF:
                {
                    obj.Animator.isPaused = false;
                    break;
                }

                case AnimatorActions.SoftPause_ON:
                {
                    obj.Animator.isSoftPaused = true;
                    break;
                }

                case AnimatorActions.SoftPause_OFF:
                {
                    obj.Animator.isSoftPaused = false;
                    break;
                }

                case AnimatorActions.Stop:
                {
                    obj.Animator.Stop();
                    break;
                }

                case AnimatorActions.Play_ATTACK:
                {
                    obj.Animator.Play("ATTACK");
                    break;
                }

                case AnimatorActions.Play_DISAPPEAR:
                {
                    obj.Animator.Play("DISAPPEAR");
                    break;
                }

                case AnimatorActions.Play_ZAP:
                {
                    obj.Animator.Play("ZAP");
                    break;
                }

                case AnimatorActions.PlayAttackOnce:
                {
                    obj.Animator.PlayAttackOnce();
                    break;
                }

                case AnimatorActions.PlayPreview:
                {
                    obj.Animator.PlayPreview();
                    break;
                }

                default:
                {
                    // Action values without a case here, including the payload-based ones handled
                    // by AnimatorActionCallback, are logged and otherwise ignored.
                    Debug.LogError($"Invalid object type specified for action: {action}. Object type: {obj.LogicalObject.GetType()}. CardId: {obj.LogicalObject.GetCardId()}");
                    break;
                }
            }
        }

        public void ChargeChanged(GameObjectBase obj, FixedPoint value)
        {
            // The fixed-point charge is converted to a float and stored on the Animator without
            // any scaling.
            obj.Animator.chargeValue = value.ToFloat();
        }
    }
}
