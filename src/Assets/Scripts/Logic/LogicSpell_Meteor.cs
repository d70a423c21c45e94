/*
 * Meteor spell with the same phase flow as the capsule: a flight from an off-screen point, area
 * damage on arrival, and death 50 ticks later. It differs in two ways: the meteor starts on the
 * opposite side of the map from its target, six units past the edge, and it keeps the flight
 * endpoints and time in public fields.
 */
using UnityEngine;
using Mathfp;
using Assets.Scripts.Shared;
using Assets.Scripts.Logic.Data;

namespace Assets.Scripts.Logic {
	public class LogicSpell_Meteor : LogicSpell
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
		private int _explosionDuration = 50;
		
		public FixedPointVector3 FlyStartPosition;
		public FixedPointVector3 FlyEndPosition;
		public int FlyTime;
		
		public LogicSpell_Meteor(LogicGameObjectData data) : base(data)
		{
		}

		public override void Tick()
		{
			if (_localTick == 0)
			{
				Init();
			}
			else
			{
				// The STOP phase returns before the increment, so _localTick freezes after death.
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
			/*
			 * d_right = half of the map width + extra
			 * d_left is opposite to d_right
			 * h = some height above the camera
			 * xd_ns = h * 0.75f is fixed angle
			 */
			FixedPoint halfWidth = (FixedPoint)GameCore.Instance.BattleManager.BattleMapHandler.Width / (FixedPoint)2;
			// Example: halfWidth 9 gives xdistance 15. A destination X of 9 or more starts the
			// flight at x -6, and anything lower starts it at 24, beyond the opposite edge.
			FixedPoint xdistance = halfWidth + (FixedPoint)6;
			FixedPoint zdistance = (FixedPoint)20; // offscreen, past camera border
			// The start height works out to about -25. It is raised by 32, to about 7, when the
			// owner differs from the battle's PlayerType.
			FixedPoint ydistance = -zdistance * (FixedPoint)0.75000006f;
			ydistance -= (FixedPoint)10; // from tile grid to height
			
			FixedPointVector3 real_destination = Helper.GetLogicalPositionForPlayer((FixedPointVector3)GetPosition(), GetPlayerType());
			FixedPoint x = ((real_destination.X >= halfWidth) ? halfWidth - xdistance : halfWidth + xdistance);
			
			if (GameCore.Instance.BattleManager.PlayerType != GetPlayerType()) {
				ydistance = (FixedPoint)32f + ydistance;
			}
			
			FixedPointVector3 logical_startingPoint = Helper.GetLogicalPositionForPlayer(new FixedPointVector3(x, ydistance, zdistance), GetPlayerType());
			FixedPointVector3 logical_endingPoint = (FixedPointVector3)GetPosition();

			FlyStartPosition = logical_startingPoint;
			FlyEndPosition = logical_endingPoint;
			
			FixedPointVector3 pathCenter = new FixedPointVector3(halfWidth, (FixedPoint)0, zdistance);
			FixedPoint speed = _data.MoveSpeed;
			// Measured from the fixed point (halfWidth, 0, 20) to the destination rather than from
			// logical_startingPoint, then divided by MoveSpeed.
			FlyTime = ((pathCenter - real_destination).Magnitude / speed).ToInt();
			_beginExplosionTick = FlyTime;
			_endExplosionTick = _beginExplosionTick + _explosionDuration;
			// A zero flight time explodes immediately and skips the animator flight, so death
			// comes at tick 50.
			if (FlyTime == 0)
			{
				Explode();
				return;
			}

			_animatorData_MoveFromTo.Action = AnimatorActions.MoveFromTo;
			_animatorData_MoveFromTo.FlyStartPosition = (Vector3)FlyStartPosition;
			_animatorData_MoveFromTo.FlyEndPosition = (Vector3)FlyEndPosition;
			_animatorData_MoveFromTo.FlyTime = FlyTime;
			_animatorData_MoveFromTo.TreatSpeedAsTime = true;
			DataMarshal.SetAnimatorData(_animatorData_MoveFromTo);
			_listener.AnimatorActionCallback(GetGameObjectBase());
			
			_phase = Phase.FLIGHT;
		}

		private void Explode()
		{
			_phase = Phase.EXPLOSION;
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
