/*
 * Deals a one-shot cone attack for characters. On its first Tick it builds a triangle from the
 * shooter toward the target position, hits every opponent object inside it, and retires. Reset
 * refuses shooters that are not characters by logging an error and retiring at once.
 */
using System;
using Assets.Scripts.Logic.Shared;
using UnityEngine;
using Mathfp;
using Assets.Scripts.Shared;

namespace Assets.Scripts.Logic
{
	public sealed class TriangleDamage : LogicDamage
	{
		public TriangleDamage()
			: base(LogicAttackType.RangeFlowTriangle)
		{
		}

		public override void Reset(LogicGameObject shooter, LogicCharacter target, FixedPointVector2 targetPosition)
		{
			if (!shooter.IsCharacter())
			{
				Debug.LogError("This attack type is for characters only: " + base.AttackType + ". CardId: " + shooter.GetCardId());
				PutToDeath();
			}
			else
			{
				base.Reset(shooter, target, targetPosition);
			}
		}

		/// <summary>
		/// The apex is the shooter's position. The two base corners lie ahead by the splash reduce
		/// plus the shooter's radius, and half the splash range to each side. Example: a reduce of
		/// 1, a radius of 0.5 and a range of 2 put them 1.5 ahead and 1 to either side.
		/// </summary>
		public override void Tick()
		{
			FixedPointVector2 vector = this._targetPosition - this._attacker.GetPosition();
			vector = vector.Normalize();
			FixedPointVector2 position = this._shooter.GetPosition();
			FixedPointVector2 center = position + vector * (this._attacker.GetBulletSplashReduce() + this._shooter.GetRadius()) + vector.RotateLeft90Deg() * this._attacker.GetBulletSplashRange() / FixedPoint.Two;
			FixedPointVector2 center2 = position + vector * (this._attacker.GetBulletSplashReduce() + this._shooter.GetRadius()) + vector.RotateRight90Deg() * this._attacker.GetBulletSplashRange() / FixedPoint.Two;
			var targets = GameCore.Instance.BattleManager.CollisionHandler.GetObjectsInTriangle(position, center, center2, LogicPlayer.GetOpponentPlayerType(this._shooter.GetPlayerType()));
			foreach (LogicCharacter target in targets)
			{
				// On-attack buffs are applied to each target before its damage.
				if (base._buffCondition == LogicBuffCondition.OnAttack)
				{
					target.BuffComponent.ApplyBuff(base._buffType, base._buffModifier, base._buffInterval);
				}
				target.ReceiveDamage(base._damage);
			}
			PutToDeath();
		}
	}
}
