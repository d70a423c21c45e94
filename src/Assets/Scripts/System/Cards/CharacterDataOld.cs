/*
 * Flat record of one card level's combat, movement and deployment stats, with times held as tick
 * counts or FixedPoint values. Copy builds a new instance field by field and covers every declared
 * field, so reassigning a field on the copy leaves the source unchanged. Each FixedPoint field is
 * rebuilt from its raw value, so the copy keeps exactly the same raw numbers as the source.
 */
using Assets.Scripts.Shared;
using Mathfp;

namespace Assets.Scripts.System.Cards
{
    public class CharacterDataOld
    {
        public uint CardId;
        public byte CardLevel;
        public bool AttackEnabled;
        public ushort AimingTime; // сколько проходит в тиках, пока прометиится цель, начиная с ее захвата
        public FixedPoint AttackPeriod; // период атаки
        public ushort AttackTime; // в тиках
        public BaseGameObjectMovementType AttackMask;
        public DamageTypeEnum DamageType;
        public FixedPoint BulletFlySpeed;
        public FixedPoint AttackDamage;
        public FixedPoint MaxAttackRange;
        public FixedPoint MinAttackRange;
        public FixedPoint MaxHitPoints;
        /// <summary>
        /// HitPoints is stored and copied separately from MaxHitPoints, so a copy keeps the current
        /// value rather than resetting it to the maximum. ShieldPoints works the same way against
        /// MaxShieldPoints.
        /// </summary>
        public FixedPoint HitPoints;
        public FixedPoint HitPointsRestorationPeriod; // период времени, через соторорый отнимается или прибавляется нужное количество хп
        public FixedPoint MaxShieldPoints;
        public FixedPoint ShieldPoints;
        public FixedPoint ShieldPointsRestorationPeriod;
        public bool MovementEnabled;
        public BaseGameObjectMovementType MoveMask;
        public FixedPoint LogicRadius; // радиус объекта в логике боя
        public FixedPoint LogicSpeed;
        public FixedPoint Weight;
        public FixedPoint SightRange; // дальность цальности обнаружения. 

        public ushort DeploySize; // размер для компенсации
        public ushort DeployTime;
        public ushort DieCost;

        /// <summary>
        /// The five special values are plain ints. This class gives them no meaning and copies them
        /// unchanged.
        /// </summary>
        public int SpecialValue1;
        public int SpecialValue2;
        public int SpecialValue3;
        public int SpecialValue4;
        public int SpecialValue5;
        
        public CharacterDataOld()
        {
            
        }

        /// <summary>
        /// Any field added to this class must also be assigned here, or copies will hold that
        /// field's default value.
        /// </summary>
        public CharacterDataOld Copy()
        {
            var result = new CharacterDataOld();
            result.CardId = CardId;
            result.CardLevel = CardLevel;
            result.AttackEnabled = AttackEnabled;
            result.AimingTime = AimingTime;
            result.AttackPeriod = FixedPoint.FromRaw(AttackPeriod.Raw);
            result.AttackTime = AttackTime;
            result.AttackMask = AttackMask;
            result.DamageType = DamageType;
            result.BulletFlySpeed = FixedPoint.FromRaw(BulletFlySpeed.Raw);
            result.AttackDamage = FixedPoint.FromRaw(AttackDamage.Raw);
            result.MaxAttackRange = FixedPoint.FromRaw(MaxAttackRange.Raw);
            result.MinAttackRange = FixedPoint.FromRaw(MinAttackRange.Raw);
            result.MaxHitPoints = FixedPoint.FromRaw(MaxHitPoints.Raw);
            result.HitPoints = FixedPoint.FromRaw(HitPoints.Raw);
            result.HitPointsRestorationPeriod = FixedPoint.FromRaw(HitPointsRestorationPeriod.Raw);
            result.MaxShieldPoints = FixedPoint.FromRaw(MaxShieldPoints.Raw);
            result.ShieldPoints = FixedPoint.FromRaw(ShieldPoints.Raw);
            result.ShieldPointsRestorationPeriod = FixedPoint.FromRaw(ShieldPointsRestorationPeriod.Raw);
            result.MovementEnabled = MovementEnabled;
            result.MoveMask = MoveMask;
            result.LogicRadius = FixedPoint.FromRaw(LogicRadius.Raw);
            result.LogicSpeed = FixedPoint.FromRaw(LogicSpeed.Raw);
            result.Weight = FixedPoint.FromRaw(Weight.Raw);
            result.SightRange = FixedPoint.FromRaw(SightRange.Raw);
            result.DeploySize = DeploySize;
            result.DeployTime = DeployTime;
            result.DieCost = DieCost;
            result.SpecialValue1 = SpecialValue1;
            result.SpecialValue2 = SpecialValue2;
            result.SpecialValue3 = SpecialValue3;
            result.SpecialValue4 = SpecialValue4;
            result.SpecialValue5 = SpecialValue5;
            return result;
        }
    }
}
