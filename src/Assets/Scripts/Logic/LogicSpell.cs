/*
 * Base for spells: it narrows the card data to LogicSpellData and exposes its fields, and Create
 * picks the subclass for a card id. Its own Tick and Setup do nothing, so a spell without a
 * matching subclass stays inert.
 */
using UnityEngine;
using Assets.Scripts.Logic;
using Assets.Scripts.Shared;
using Mathfp;
using Assets.Scripts.Logic.Data;

namespace Assets.Scripts.Logic {
    public class LogicSpell : LogicGameObject
    {
        /// <summary>
        /// Typed view of the spell data; subclasses read and even overwrite spell values through
        /// it.
        /// </summary>
        protected LogicSpellData _data;

        /// <summary>
        /// base(data) already dispatches to the SetData override, so SetData runs twice. Setup is
        /// virtual and runs here, before any subclass constructor body, so overrides cannot rely on
        /// fields that those bodies assign.
        /// </summary>
        public LogicSpell(LogicGameObjectData data) : base(data)
        {
            SetData(data);
            Setup();
        }

        /// <summary>
        /// Unlisted card ids log an error and fall back to a plain LogicSpell whose Tick is empty.
        /// </summary>
        public static LogicSpell Create(LogicGameObjectData data)
        {
            switch (data.GetCardId())
            {
                case CardIdEnum.Spell_41_Meteor:
                    return new LogicSpell_Meteor(data);
                case CardIdEnum.Spell_42_Rage:
                    return new LogicSpell_Rage(data);
                case CardIdEnum.Spell_44_ChainLightning:
                    return new LogicSpell_ChainLightning(data);
                case CardIdEnum.Spell_45_Freezing:
                    return new LogicSpell_Freezing(data);
                case CardIdEnum.Spell_57_CosmonautCapsule:
                    return new LogicSpell_CosmonautCapsule(data);
                case CardIdEnum.Spell_58_ProtectiveShield:
                    return new LogicSpell_ProtectiveShield(data);
                case CardIdEnum.Spell_59_MeteorShower:
                    return new LogicSpell_MeteorShower(data);                
            }

            Debug.LogError("Spell not implemented for CardId: " + data.GetCardId());
            return new LogicSpell(data as LogicSpellData);
        }

        /// <summary>
        /// A non-LogicSpellData argument leaves _data null and logs an error, and the getters below
        /// then throw. Resetting _localTick to 0 makes the subclasses rerun their first-tick setup
        /// on the next Tick.
        /// </summary>
        public override void SetData(LogicGameObjectData data)
        {
            base.SetData(data);
            _data = data as LogicSpellData;
            if (_data == null)
            {
                Debug.LogError("Can't SetData: Expected data type is " + typeof(LogicSpellData) + ". CardId: " + CardId);
            }
            _localTick = 0;
        }

        public override void Tick() {
        }

        public virtual void Setup()
        {
        }

        public int GetAoeImpactInterval()
        {
            return _data.AoeImpactInterval;
        }

        public int GetAimInterval()
        {
            return _data.AimInterval;
        }
        
        public FixedPoint GetAoeRadius()
        {
            return _data.AoeRadius;
        }

        public FixedPoint GetAoeDamage()
        {
            return _data.AoeDamage;
        }

        public FixedPoint GetAuxDamage()
        {
            return _data.AuxDamage;
        }

        public FixedPoint GetAoeDamageReduce()
        {
            return _data.AoeDamageReduce;
        }

        public FixedPoint GetAoeHqDamageMultiplier()
        {
            return _data.AoeHqDamageMultiplier;
        }

        public FixedPoint GetMoveSpeed()
        {
            return _data.MoveSpeed;
        }

        public FixedPoint GetSightRange()
        {
            return _data.SightRange;
        }

        public FixedPoint GetCustomAoeDamage()
        {
            return _data.CustomAoeDamage;
        }

        public bool CanImpactBuildings()
        {
            return _data.CanImpactBuildings;
        }

        public bool CanImpactTroops()
        {
            return _data.CanImpactTroops;
        }

        public LogicDamageType GetDamageType()
        {
            return _data.DamageType;
        }

        public LogicMoveType GetTargetMoveType()
        {
            return _data.TargetMoveType;
        }
    }
}
