/*
 * Holds per-card gameplay settings read from a JSON object on top of a CardData record, and a
 * spell subclass adds area-of-effect fields. The constructor stores the card record, applies
 * whichever JSON keys are present, then sets the type flags from the card's object type. The
 * subclass constructor runs those base steps first and then reads its own keys. Update applies a
 * JSON object over an existing instance, base keys first, so absent keys keep their earlier
 * values. Copy constructors duplicate every field and share the same card record reference, and
 * the getters read straight from that record.
 */
using Mathfp;
using Assets.Scripts.Cards;
using Assets.Scripts.Shared;

namespace Assets.Scripts.Logic.Data
{
    /// <summary>
    /// 游戏对象数据
    /// </summary>
    public class LogicGameObjectData
    {
        /// <summary>
        /// Source of the id, object type, deploy size and cost; every getter reads it directly
        /// instead of keeping copies, and copy constructors share this reference.
        /// </summary>
        private CardData _cardData;

        // 攻击类型
        public LogicAttackType AttackType;

        public int DeployInterval;

        // 碰撞冲击力
        public FixedPoint PushImpulse;

        // 死亡奖励
        public ushort Reward;

        // Summon ability
        public LogicSummonCondition SummonCondition;
        public CardIdEnum SummonCardId;
        public int SummonCount;
        public int SummonInterval;
        public ushort SummonLevel;

        // Buff ability
        public LogicBuffCondition BuffCondition;
        public LogicBuffType BuffType;
        public int BuffInterval;
        public FixedPoint BuffModifier;

        /// <summary>
        /// json may be null, in which case every JSON-backed field keeps its default and only the
        /// type flags are set.
        /// </summary>
        public LogicGameObjectData(CardData cardData, JSONObject json)
        {
            _cardData = cardData;

            if (json != null)
                Populate(json);

            // The flags are computed after Populate and only from the card record, so Update never
            // changes them. Example: a Troop makes isCharacter and isTroop true and isBuilding and
            // isSpell false, while a Spell sets only isSpell.
            isCharacter = (_cardData.GameObjectType == GameObjectTypeEnum.Troop) || (_cardData.GameObjectType == GameObjectTypeEnum.Building);
            isTroop = (_cardData.GameObjectType == GameObjectTypeEnum.Troop);
            isBuilding = (_cardData.GameObjectType == GameObjectTypeEnum.Building);
            isSpell = (_cardData.GameObjectType == GameObjectTypeEnum.Spell);
        }

        /// <summary>
        /// Field-by-field copy; a field added to this class must also be copied here, or copies
        /// will carry its default instead.
        /// </summary>
        public LogicGameObjectData(LogicGameObjectData data)
        {
            _cardData = data._cardData;

            AttackType = data.AttackType;
            DeployInterval = data.DeployInterval;
            Reward = data.Reward;
            PushImpulse = data.PushImpulse;
            isCharacter = data.isCharacter;
            isTroop = data.isTroop;
            isBuilding = data.isBuilding;
            isSpell = data.isSpell;
            SummonCount = data.SummonCount;
            SummonCondition = data.SummonCondition;
            SummonInterval = data.SummonInterval;
            SummonCardId = data.SummonCardId;
            SummonLevel = data.SummonLevel;
            BuffType = data.BuffType;
            BuffCondition = data.BuffCondition;
            BuffInterval = data.BuffInterval;
            BuffModifier = data.BuffModifier;
        }

        public bool isCharacter
        {
            get; private set;
        }
        public bool isTroop
        {
            get; private set;
        }
        public bool isBuilding
        {
            get; private set;
        }
        public bool isSpell
        {
            get; private set;
        }

        /// <summary>
        /// Virtual so the spell subclass can also read its own keys again; keys missing from json
        /// leave current values untouched.
        /// </summary>
        public virtual void Update(JSONObject json)
        {
            Populate(json);
        }

        private void Populate(JSONObject json)
        {
            // tmpInt is reused for every key, but each assignment is guarded by GetField's result,
            // so a value left over from an earlier key is never applied to a later field.
            int tmpInt = 0;
            if (json.GetField(ref tmpInt, "AttackType"))
                AttackType = (LogicAttackType)tmpInt;
            // The ushort cast truncates out-of-range input in an unchecked context, e.g. 70000
            // becomes 4464; SummonLevel is cast the same way.
            if (json.GetField(ref tmpInt, "Reward"))
                Reward = (ushort)tmpInt;

            if (json.GetField(ref tmpInt, "DeployInterval"))
                DeployInterval = tmpInt;
            // PushImpulse is taken as a raw fixed-point value rather than converted from a whole
            // number; BuffModifier below is read the same way.
            if (json.GetField(ref tmpInt, "PushImpulse"))
                PushImpulse = FixedPoint.FromRaw(tmpInt);

            if (json.GetField(ref tmpInt, "SummonCondition"))
                SummonCondition = (LogicSummonCondition)tmpInt;
            if (json.GetField(ref tmpInt, "SummonCardId"))
                SummonCardId = (CardIdEnum)tmpInt;
            if (json.GetField(ref tmpInt, "SummonInterval"))
                SummonInterval = tmpInt;
            if (json.GetField(ref tmpInt, "SummonCount"))
                SummonCount = tmpInt;
            if (json.GetField(ref tmpInt, "SummonLevel"))
                SummonLevel = (ushort)tmpInt;

            if (json.GetField(ref tmpInt, "BuffType"))
                BuffType = (LogicBuffType)tmpInt;
            if (json.GetField(ref tmpInt, "BuffCondition"))
                BuffCondition = (LogicBuffCondition)tmpInt;
            if (json.GetField(ref tmpInt, "BuffInterval"))
                BuffInterval = tmpInt;
            if (json.GetField(ref tmpInt, "BuffModifier"))
                BuffModifier = FixedPoint.FromRaw(tmpInt);
        }

        public CardIdEnum GetCardId()
        {
            return _cardData.Id;
        }

        public GameObjectTypeEnum GetGameObjectType()
        {
            return _cardData.GameObjectType;
        }

        public int GetDeploySize()
        {
            return _cardData.DeploySize;
        }

        public ushort GetCost()
        {
            return _cardData.Cost;
        }

        /// <summary>
        /// Returns the same value as GetGameObjectType.
        /// </summary>
        public GameObjectTypeEnum GetObjectType()
        {
            return _cardData.GameObjectType;
        }
    }

    /// <summary>
    /// 法术数据
    /// </summary>
    public class LogicSpellData : LogicGameObjectData
    {
        public int AoeImpactInterval;
        public int AimInterval;
        public FixedPoint AoeRadius;
        public FixedPoint AoeDamage;
        public FixedPoint AoeDamageReduce;
        public FixedPoint AoeHqDamageMultiplier;
        public FixedPoint MoveSpeed;
        public FixedPoint SightRange;
        public FixedPoint AuxDamagePercentage;
        public FixedPoint AuxDamage;
        public FixedPoint CustomAoeDamage;
        public bool CanImpactBuildings;
        public bool CanImpactTroops;
        public LogicDamageType DamageType;
        public LogicMoveType TargetMoveType;

        /// <summary>
        /// The base constructor has already applied the shared keys and set the flags; this only
        /// adds the spell keys, and a null json leaves them at their defaults.
        /// </summary>
        public LogicSpellData(CardData cardData, JSONObject json) : base(cardData, json)
        {
            if (json == null)
            {
                return;
            }

            Populate(json);
        }

        /// <summary>
        /// Copies only the spell fields; the base copy constructor handles the shared ones.
        /// </summary>
        public LogicSpellData(LogicSpellData data) : base(data)
        {
            AoeImpactInterval = data.AoeImpactInterval;
            AimInterval = data.AimInterval;
            AoeRadius = data.AoeRadius;
            AoeDamage = data.AoeDamage;
            AoeDamageReduce = data.AoeDamageReduce;
            AoeHqDamageMultiplier = data.AoeHqDamageMultiplier;
            MoveSpeed = data.MoveSpeed;
            SightRange = data.SightRange;
            AuxDamagePercentage = data.AuxDamagePercentage;
            AuxDamage = data.AuxDamage;
            CustomAoeDamage = data.CustomAoeDamage;
            CanImpactBuildings = data.CanImpactBuildings;
            CanImpactTroops = data.CanImpactTroops;
            DamageType = data.DamageType;
            TargetMoveType = data.TargetMoveType;
        }

        /// <summary>
        /// Private, so it is separate from the base Populate. Several fields are filled from keys
        /// with other names: AttackInterval goes to AoeImpactInterval, BulletSplashRange to
        /// AoeRadius, AttackDamage to AoeDamage, BulletSplashReduce to AoeDamageReduce, JumpHeight
        /// to AoeHqDamageMultiplier and BurnPercentage to AuxDamagePercentage.
        /// </summary>
        private void Populate(JSONObject json)
        {
            int tmpInt = 0;
            bool tmpBool = false;
            if (json.GetField(ref tmpInt, "AttackInterval"))
            {
                AoeImpactInterval = tmpInt;
            }

            if (json.GetField(ref tmpInt, "AimInterval"))
            {
                AimInterval = tmpInt;
            }

            if (json.GetField(ref tmpInt, "BulletSplashRange"))
            {
                AoeRadius = FixedPoint.FromRaw(tmpInt);
            }

            if (json.GetField(ref tmpInt, "AttackDamage"))
            {
                AoeDamage = FixedPoint.FromRaw(tmpInt);
            }

            if (json.GetField(ref tmpInt, "BulletSplashReduce"))
            {
                AoeDamageReduce = FixedPoint.FromRaw(tmpInt);
            }

            if (json.GetField(ref tmpInt, "JumpHeight"))
            {
                AoeHqDamageMultiplier = FixedPoint.FromRaw(tmpInt);
            }

            if (json.GetField(ref tmpInt, "Speed"))
            {
                MoveSpeed = FixedPoint.FromRaw(tmpInt);
            }

            if (json.GetField(ref tmpInt, "SightRange"))
            {
                SightRange = FixedPoint.FromRaw(tmpInt);
            }

            if (json.GetField(ref tmpInt, "BurnPercentage"))
            {
                AuxDamagePercentage = FixedPoint.FromRaw(tmpInt);
            }
            // Recomputed on every Populate from the current AoeDamage and AuxDamagePercentage,
            // including values kept from earlier calls, so updating either key alone still
            // refreshes it.
            AuxDamage = AoeDamage * AuxDamagePercentage;
            // Reset to zero on every Populate, so an Update call clears any value assigned to the
            // instance since the last one.
            CustomAoeDamage = FixedPoint.FromRaw(0);

            if (json.GetField(ref tmpBool, "CanAttackBuildings"))
            {
                CanImpactBuildings = tmpBool;
            }

            if (json.GetField(ref tmpBool, "CanAttackTroops"))
            {
                CanImpactTroops = tmpBool;
            }

            if (json.GetField(ref tmpInt, "DamageType"))
            {
                DamageType = (LogicDamageType)tmpInt;
            }

            if (json.GetField(ref tmpInt, "TargetMoveType"))
            {
                TargetMoveType = (LogicMoveType)tmpInt;
            }
        }

        /// <summary>
        /// Base keys are applied before spell keys, the same order as construction.
        /// </summary>
        public override void Update(JSONObject json)
        {
            base.Update(json);
            Populate(json);
        }
    }
}
