/*
 * Holds a character card's attack, movement and body stats and fills them from a JSON object. The
 * JSON constructor and Update both go through Populate, which overwrites only the stats whose keys
 * are present, so Update layers a partial JSON over the existing values. Fixed-point stats arrive
 * as raw integers and enums as integers, while bools and some ints are read straight into their
 * fields. A few values are never read from JSON: IsGround and IsFlying are derived from MoveType,
 * and Populate sets the shield restore pair from the card id on every call. The copy constructor
 * duplicates every stat without reading any JSON.
 */
using Mathfp;
using Assets.Scripts.Cards;
using Assets.Scripts.Shared;

namespace Assets.Scripts.Logic.Data
{
    public class LogicCharacterData : LogicGameObjectData
    {
        /*Attack-------------------------------------------------------------------------*/
        public FixedPoint AttackDamage;                 // Damage on attack
        public FixedPoint MinAttackRange;               // Minimal distance on which unit can attack
        public FixedPoint MaxAttackRange;               // Maximum distance on which unit can attack
        public bool CanAttackTroops;                    // Tells if this unit can attack troops
        public bool CanAttackBuildings;                 // Tells if this unit can attack buildings
        public int AimInterval;                         // How long this unit will aim at target
        public ushort AttackInterval;                   // How long weapon will reload in frames (ticks)
        public int ShotDelayInterval;                   // How long will wait after attack, before other game logic
        public LogicDamageType DamageType;              // Depending on DamageType swings weapon unit will perform a different attack. Melee = Swords, Missile = Arrows etc...
        public LogicMoveType TargetMoveType;
        public FixedPoint BulletFlySpeed;               // How fast will a projectile fly to target
        public bool BulletFollowTarget;                 // If bullet will follow losted target to a last known position
        public FixedPoint BulletSplashRange;            // Make splash damage if value is more then 0. Unit will receive full damage plus BulletSplashRange multiplied by SplashReduce. IMPORTANT: making AoE and splash does not properly work togather
        public FixedPoint BulletSplashReduce;           // like above

        /*MovableCharacter-----------------------------------------------------------------*/
        public FixedPoint Health;
        /// <summary>
        /// Only Shield comes from JSON. Populate assigns the restore interval and restore value
        /// from the card id.
        /// </summary>
        public FixedPoint Shield;
        public int ShieldRestoreInterval;
        public FixedPoint ShieldRestoreValue;
        public FixedPoint Speed;
        public FixedPoint JumpHeight;
        public LogicMoveType MoveType;
        public FixedPoint Altitude;
        /// <summary>
        /// IsGround and IsFlying are never read from JSON. Populate recomputes them from MoveType's
        /// bits on every call.
        /// </summary>
        public bool IsGround;                           // Tells if this unit move on the ground
        public bool IsFlying;                           // Tells if this unit move in the air
        
        /*GameObject-----------------------------------------------------------------------*/
        public FixedPoint RotateSpeed;
        public FixedPoint ViewAngle;
        public FixedPoint Radius;
        public FixedPoint SightRange;
        public FixedPoint Weight;                       // Weight is need to calculate gravity of a unit, and to make jump or Fling{See Meatwad abilities}
        public FixedPoint BurnPercentage;
        /// <summary>
        /// The JSON key for this field is spelled IsMustAvoidObstacles, with a capital I.
        /// </summary>
        public bool isMustAvoidObstacles;               // Flag to indicate if troops should avoid tiles with goblin wires

        /// <summary>
        /// The base constructor runs first, so GetCardId inside Populate already sees this card's
        /// data. Stats whose keys are missing keep their default of zero or false.
        /// </summary>
        public LogicCharacterData(CardData cardData, JSONObject json) : base(cardData, json)
        {
            Populate(json);
        }

        /// <summary>
        /// Copy constructor. All stats, including ShieldRestoreValue and ShieldRestoreInterval, are
        /// copied.
        /// </summary>
        public LogicCharacterData(LogicCharacterData data) : base(data)
        {
            // This is a plain field copy with no JSON. The shield restore pair is therefore
            // carried over exactly as Populate left it, not recomputed.
            AttackDamage = data.AttackDamage;
            MinAttackRange = data.MinAttackRange;
            MaxAttackRange = data.MaxAttackRange;
            CanAttackTroops = data.CanAttackTroops;
            CanAttackBuildings = data.CanAttackBuildings;
            AimInterval = data.AimInterval;
            AttackInterval = data.AttackInterval;
            ShotDelayInterval = data.ShotDelayInterval;
            DamageType = data.DamageType;
            TargetMoveType = data.TargetMoveType;
            BulletFlySpeed = data.BulletFlySpeed;
            BulletFollowTarget = data.BulletFollowTarget;
            BulletSplashRange = data.BulletSplashRange;
            BulletSplashReduce = data.BulletSplashReduce;
            Health = data.Health;
            Shield = data.Shield;
            ShieldRestoreInterval = data.ShieldRestoreInterval;
            ShieldRestoreValue = data.ShieldRestoreValue;
            Speed = data.Speed;
            JumpHeight = data.JumpHeight;
            MoveType = data.MoveType;
            Altitude = data.Altitude;
            IsGround = data.IsGround;
            IsFlying = data.IsFlying;
            RotateSpeed = data.RotateSpeed;
            ViewAngle = data.ViewAngle;
            Radius = data.Radius;
            SightRange = data.SightRange;
            Weight = data.Weight;
            BurnPercentage = data.BurnPercentage;
            isMustAvoidObstacles = data.isMustAvoidObstacles;
        }

        /// <summary>
        /// Applies a partial JSON over the current stats. Absent keys keep their values, but the
        /// move flags and the shield restore pair are recomputed anyway.
        /// </summary>
        public override void Update(JSONObject json)
        {
            base.Update(json);
            Populate(json);
        }

        /// <summary>
        /// Each present key overwrites one stat. The shared scratch int res is written by GetField
        /// just before each use.
        /// </summary>
        private void Populate(JSONObject json)
        {
            int res = 0;

            // Fixed-point stats are stored in the JSON as raw integers, so they go through FromRaw
            // instead of being converted from whole units.
            if (json.HasField("AttackDamage"))
            {
                json.GetField(ref res, "AttackDamage");
                AttackDamage = FixedPoint.FromRaw(res);
            }

            if (json.HasField("MinAttackRange"))
            {
                json.GetField(ref res, "MinAttackRange");
                MinAttackRange = FixedPoint.FromRaw(res);
            }

            if (json.HasField("MaxAttackRange"))
            {
                json.GetField(ref res, "MaxAttackRange");
                MaxAttackRange = FixedPoint.FromRaw(res);
            }

            // Bools and plain int stats are read straight into their fields by reference.
            if (json.HasField("CanAttackTroops"))
            {
                json.GetField(ref CanAttackTroops, "CanAttackTroops");
            }

            if (json.HasField("CanAttackBuildings"))
            {
                json.GetField(ref CanAttackBuildings, "CanAttackBuildings");
            }

            if (json.HasField("AimInterval"))
            {
                json.GetField(ref AimInterval, "AimInterval");
            }

            // The cast to ushort has no range check, so values wrap: 70000 becomes 4464 and -1
            // becomes 65535.
            if (json.HasField("AttackInterval"))
            {
                json.GetField(ref res, "AttackInterval");
                AttackInterval = (ushort)res;
            }

            if (json.HasField("ShotDelayInterval"))
            {
                json.GetField(ref ShotDelayInterval, "ShotDelayInterval");
            }

            // An enum cast accepts any int, including values that have no named member.
            if (json.HasField("DamageType"))
            {
                json.GetField(ref res, "DamageType");
                DamageType = (LogicDamageType)res;
            }

            if (json.HasField("BulletFlySpeed"))
            {
                json.GetField(ref res, "BulletFlySpeed");
                BulletFlySpeed = FixedPoint.FromRaw(res);
            }

            if (json.HasField("BulletFollowTarget"))
            {
                json.GetField(ref BulletFollowTarget, "BulletFollowTarget");
            }

            if (json.HasField("BulletSplashRange"))
            {
                json.GetField(ref res, "BulletSplashRange");
                BulletSplashRange = FixedPoint.FromRaw(res);
            }

            if (json.HasField("BulletSplashReduce"))
            {
                json.GetField(ref res, "BulletSplashReduce");
                BulletSplashReduce = FixedPoint.FromRaw(res);
            }

            if (json.HasField("TargetMoveType"))
            {
                json.GetField(ref res, "TargetMoveType");
                TargetMoveType = (LogicMoveType)res;
            }

            if (json.HasField("Health"))
            {
                json.GetField(ref res, "Health");
                Health = FixedPoint.FromRaw(res);
            }

            if (json.HasField("Shield"))
            {
                json.GetField(ref res, "Shield");
                Shield = FixedPoint.FromRaw(res);
            }

            if (json.HasField("Speed"))
            {
                json.GetField(ref res, "Speed");
                Speed = FixedPoint.FromRaw(res);
            }

            if (json.HasField("JumpHeight"))
            {
                json.GetField(ref res, "JumpHeight");
                JumpHeight = FixedPoint.FromRaw(res);
            }

            // MoveType is a set of flags, and the checks below test single bits of it.
            if (json.HasField("MoveType"))
            {
                json.GetField(ref res, "MoveType");
                MoveType = (LogicMoveType)res;
            }

            // These run whether or not MoveType was in this JSON. Example: a MoveType with both
            // the Ground and Flying bits set makes both flags true.
            IsGround = (MoveType & LogicMoveType.Ground) != 0;
            IsFlying = (MoveType & LogicMoveType.Flying) != 0;

            if (json.HasField("Altitude"))
            {
                json.GetField(ref res, "Altitude");
                Altitude = FixedPoint.FromRaw(res);
            }

            if (json.HasField("RotateSpeed"))
            {
                json.GetField(ref res, "RotateSpeed");
                RotateSpeed = FixedPoint.FromRaw(res);
            }

            if (json.HasField("ViewAngle"))
            {
                json.GetField(ref res, "ViewAngle");
                ViewAngle = FixedPoint.FromRaw(res);
            }

            if (json.HasField("Radius"))
            {
                json.GetField(ref res, "Radius");
                Radius = FixedPoint.FromRaw(res);
            }

            if (json.HasField("SightRange"))
            {
                json.GetField(ref res, "SightRange");
                SightRange = FixedPoint.FromRaw(res);
            }

            if (json.HasField("Weight"))
            {
                json.GetField(ref res, "Weight");
                Weight = FixedPoint.FromRaw(res);
            }

            if (json.HasField("BurnPercentage"))
            {
                json.GetField(ref res, "BurnPercentage");
                BurnPercentage = FixedPoint.FromRaw(res);
            }

            if (json.HasField("IsMustAvoidObstacles"))
            {
                json.GetField(ref isMustAvoidObstacles, "IsMustAvoidObstacles");
            }

            // These are set on every Populate call regardless of the JSON. HQ_90_Temple gets the
            // fixed restore values 5 and 50, and every other card gets a zero value with interval
            // -1.
            if (GetCardId() == CardIdEnum.HQ_90_Temple)
            {
                ShieldRestoreValue = 5;
                ShieldRestoreInterval = 50;
            }
            else
            {
                ShieldRestoreValue = FixedPoint.Zero;
                ShieldRestoreInterval = -1;
            }
        }
    }
}
