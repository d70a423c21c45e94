/*
 * Drives a capsule spell through three phases. On its first tick it computes an off-screen start
 * point on the same horizontal side as the target, plus a flight time, and hands both to the
 * animator. When the flight ends it deals area damage at its position, and 50 ticks later it dies.
 * Flight time is the distance from a fixed point above the map centre to the destination, divided
 * by MoveSpeed.
 */
using UnityEngine;
using Mathfp;
using Assets.Scripts.Shared;
using Assets.Scripts.Logic.Data;

namespace Assets.Scripts.Logic {
    public class LogicSpell_CosmonautCapsule : LogicSpell
    {

        private enum Phase
        {
            FLIGHT,
            EXPLOSION,
            STOP,
        }

        private static AnimatorData_MoveFromTo _animatorData_MoveFromTo;

        private Phase _phase;
        private int _beginExplosionTick;
        private int _endExplosionTick;
        /// <summary>
        /// Ticks between the explosion and death.
        /// </summary>
        private int _explosionDuration = 50;
        private int _currentTick;
        private LogicPlayerType _playerType;
        private FixedPoint _flySpeed;

        public LogicSpell_CosmonautCapsule(LogicGameObjectData data) : base(data)
        {
            // MoveSpeed is read here, after the base constructors, including Setup, have run.
            _flySpeed = _data.MoveSpeed;
        }


        public override void Tick()
        {
            if (_localTick == 0)
            {
                Init();
            }
            else
            {
                // Later ticks compare _localTick with the current phase's deadline. STOP returns
                // early, so _localTick stops advancing once the spell is dead.
                switch (_phase)
                {
                    case Phase.FLIGHT:
                        if (_localTick == _beginExplosionTick)
                        {
                            Explode();
                        }
                        break;

                    case Phase.EXPLOSION:
                        if (_localTick == _endExplosionTick)
                        {
                            Stop();
                        }
                        break;

                    default:
                        return;
                }
            }

            _localTick += 1;
        }

        private void Init()
        {
            FixedPoint halfWidth = (FixedPoint)GameCore.Instance.BattleManager.BattleMapHandler.Width / (FixedPoint)2;
            FixedPoint xdistance = (FixedPoint)20;
            FixedPoint zdistance = (FixedPoint)20; // offscreen, past camera border

            // The destination is converted into this player's logical frame, so the left/right
            // test below is made from that player's view.
            FixedPointVector3 real_destination = Helper.GetLogicalPositionForPlayer((FixedPointVector3)GetPosition(), GetPlayerType());
            // The start point is on the destination's side. For example, width 18 gives halfWidth
            // 9; destination X 4 (below 9) starts the flight at x -11, and any X of 9 or more
            // starts it at 29.
            FixedPoint x = ((real_destination.X < halfWidth) ? halfWidth - xdistance : halfWidth + xdistance);

            FixedPoint ydistance = (FixedPoint)(-10); // from tile grid to height
            // The start height is -10, except when the spell's owner differs from the battle's
            // PlayerType, in which case it is 6.
            if (GameCore.Instance.BattleManager.PlayerType != GetPlayerType())
            {
                ydistance = (FixedPoint)6;
            }

            FixedPointVector3 logical_startingPoint = Helper.GetLogicalPositionForPlayer(new FixedPointVector3(x, ydistance, zdistance), GetPlayerType());
            FixedPointVector2 logical_endingPoint = GetPosition();

            FixedPointVector3 pathCenter = new FixedPointVector3(halfWidth, (FixedPoint)0, zdistance);
            // Example: a distance of 12 at speed 0.5 gives a 24-tick flight, so the explosion
            // happens at tick 24 and death at tick 74.
            int flytime = ((pathCenter - real_destination).Magnitude / _flySpeed).ToInt();
            _beginExplosionTick = flytime;
            _endExplosionTick = _beginExplosionTick + _explosionDuration;
            // A zero flight time explodes inside Init and skips the animator flight. The phase is
            // then EXPLOSION, and death comes at tick 50.
            if (flytime == 0)
            {
                Explode();
                return;
            }

            _animatorData_MoveFromTo.Action = AnimatorActions.MoveFromTo;
            _animatorData_MoveFromTo.FlyStartPosition = (Vector3)logical_startingPoint;
            _animatorData_MoveFromTo.FlyEndPosition = (Vector3)logical_endingPoint;
            _animatorData_MoveFromTo.FlyTime = _beginExplosionTick;
			_animatorData_MoveFromTo.TreatSpeedAsTime = true;
            // The flight parameters go through a static field and DataMarshal, so they must be
            // stored before AnimatorActionCallback reads them.
            DataMarshal.SetAnimatorData(_animatorData_MoveFromTo);
            _listener.AnimatorActionCallback(GetGameObjectBase());

            _phase = Phase.FLIGHT;
        }

        private void Explode()
        {
            _phase = Phase.EXPLOSION;
            // Stops the flight animation at the position, plays the attack animation once, then
            // deals area damage at the spell's logical position.
            _listener.ProcessAnimatorAction(AnimatorActions.StopMovement_SetPosition_PlayAttackOnce, GetGameObjectBase());
            GameCore.Instance.BattleManager.DamageManager.DoDamage(this, GetPosition());
        }

        private void Stop()
        {
            _phase = Phase.STOP;
            SetState(LogicGameObject.State.Death);
        }
    }
}
