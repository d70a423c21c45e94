/*
 * Builds the localized rows of the card information popup as display strings. A prefab-loaded
 * component holds one serialized template per parameter ID (icon plus caption key), and on each
 * language change it rebuilds a static lookup with translated captions. GetCardInfoData finds or
 * creates that instance, builds logic objects for the card at the requested level and at the next
 * level, and turns their stats into Parameter objects. Each Parameter holds a formatted value and,
 * when a next level exists, a signed difference. The rows go into a CardInfoData that splits them
 * between two columns in the order they are added.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.Cards;
using Assets.Scripts.Logic;
using Assets.Scripts.Logic.Data;
using Assets.Scripts.Shared;
using Mathfp;
using SmartLocalization;
using UnityEngine;

namespace Assets.Scripts.UI_new.Popups.CardInfo
{
    /// <summary>
    /// Хранилище со значениями параметров карт в попапе информации о карат
    /// 
    /// В этом компоненте значения параметров хранятся в виде строк
    /// </summary>
    public class CardInfoDataStorage : MonoBehaviour
    {
        // Static

        private const string _storagePrefabPath = "Prefabs/UI_new/Popups/CardInfoDataStorage";
        /// <summary>
        /// Shared buffer for building the name-and-level string; setting Length to 0 clears it
        /// before each use.
        /// </summary>
        private static StringBuilder _sb = new StringBuilder(256);
        /// <summary>
        /// Set in Awake by the first component that wakes up; GetCardInfoData reads it to decide
        /// whether a prefab must still be loaded.
        /// </summary>
        public static CardInfoDataStorage Instance { get; private set; }

        /// <summary>
        /// Once a prefab load or instantiate fails, this stays true for the rest of the run and
        /// later CreateInstance calls return false without trying again.
        /// </summary>
        private static bool _isInitFailed;

        // Instance
        [NonSerialized] private bool _isInitialized;
        
        /// <summary>
        /// Serialized templates, one per ParameterIDs value that the popup can show.
        /// OnLanguageChanged copies them into the lookup, and Dictionary.Add throws on a repeated
        /// ID.
        /// </summary>
        [SerializeField] private List<Parameter> _parameters;



        /// <summary>
        /// Static lookup from ID to template, replaced as a whole on each language change so
        /// captions follow the current language. CreateParameter throws KeyNotFoundException for an
        /// ID that has no template here.
        /// </summary>
        private static Dictionary<ParameterIDs, Parameter> _dict;



        void Awake()
        {
            // A second component that wakes while another is registered removes only itself (the
            // component, not its GameObject), so Instance keeps pointing at the first one.
            if (Instance != null && Instance != this)
            {
                DestroyImmediate(this);
                return;
            }

            Instance = this;
            Init();
        }

        /// <summary>
        /// Returns true when an instance already exists or the prefab was loaded and instantiated.
        /// Unity runs Awake during Instantiate when the prefab is active; that sets Instance and
        /// fills the lookup before the copy is deactivated.
        /// </summary>
        public static bool CreateInstance()
        {
            if (Instance != null)
            {
                return true;
            }

            if (_isInitFailed)
            {
                return false;
            }

            // Resources.Load returns null when nothing exists at this path, and the failure is
            // then remembered in _isInitFailed.
            var go = Resources.Load<GameObject>(_storagePrefabPath);
            if (!go)
            {
                Debug.LogError("Failed to load: " + _storagePrefabPath);
                _isInitFailed = true;
                return false;
            }

            var insttance = Instantiate(go);
            if (!insttance)
            {
                Debug.LogError("Failed to instantiate: " + _storagePrefabPath);
                _isInitFailed = true;
                return false;
            }

            // The copy is deactivated after Instantiate has returned, so any Awake run during
            // instantiation has already registered it.
            insttance.SetActive(false);
            return true;
        }

        private void Init()
        {
            // Guards against subscribing to language changes twice on the same component.
            if (_isInitialized)
            {
                return;
            }

            // Runs the rebuild once now so captions exist before the first language event. It then
            // subscribes so later language switches refresh the lookup.
            OnLanguageChanged(null);
            GameCore.Instance.LanguageManager.OnChangeLanguage += OnLanguageChanged;
            _isInitialized = true;
        }

        private void OnLanguageChanged(LanguageManager manager)
        {
            // A new dictionary is built on every call; refilling the old one would hit Add's
            // duplicate-key exception.
            _dict = new Dictionary<ParameterIDs, Parameter>();
            foreach (Parameter p in _parameters)
            {
                _dict.Add(p.ID, p);
                // Translated captions are written onto the serialized template objects themselves,
                // and CreateParameter copies them from there.
                p.CaptionText = LanguageManager.Instance.GetTextValue(p.CaptionKey);
            }
        }

        /// <summary>
        /// Gives each row a fresh object carrying only ID, icon and caption, so values written for
        /// one card never land on the shared templates.
        /// </summary>
        private static Parameter CreateParameter(ParameterIDs id)
        {
            Parameter src = _dict[id];
            Parameter p = new Parameter()
            {
                ID = id,
                IconSprite = src.IconSprite,
                CaptionText = src.CaptionText,
            };
            return p;
        }

        /// <summary>
        /// Adds a percentage row only when the spell's buff mask contains the given bit. The value
        /// is modifier × 100 + correction, rounded. With correction −100, a modifier of 1.25 gives
        /// 25%; with no correction, 0.7 gives 70%. The next-level spell, when given, supplies a
        /// signed difference that is shown only when nonzero.
        /// </summary>
        private static void ShowBuffModifier(CardInfoData info, LogicSpell spell, LogicSpell spell2, LogicBuffType buffType, ParameterIDs paramID, float correction = 0)
        {
            // Bitwise AND against the flag lets a spell with several buff bits produce several
            // rows across separate calls.
            if (spell != null && (spell.GetBuffType() & buffType) != 0)
            {
                Parameter p = CreateParameter(paramID);
                float modifier;
                modifier = spell.GetBuffModifier().ToFloat() * 100 + correction;
                modifier = FloatExtensions.RoundWithSpecialAccuracy(modifier);
                p.NumericValue = modifier.ToStringWithSpecialAccuracy(paramID);
                p.MeasureUnits = "%";

                if (spell2 != null)
                {
                    float upgModifier;
                    upgModifier = spell2.GetBuffModifier().ToFloat() * 100 + correction;
                    upgModifier = FloatExtensions.RoundWithSpecialAccuracy(upgModifier);

                    // The difference is taken after both values are rounded, so a change that
                    // disappears in rounding shows no upgrade text.
                    float diff = upgModifier - modifier;
                    if (diff != 0)
                    {
                        p.NumericUpgrade = diff.ToStringWithSpecialAccuracy(paramID, true);
                    }
                }

                info.AddParameterToColumns(p);
            }
        }

        /// <summary>
        /// Returns null when no storage instance can be created or the card ID has no data. An
        /// unknown object type returns only the four header fields. Otherwise rows are appended in
        /// a fixed order, and CardInfoData alternates them between columns, so reordering sections
        /// moves rows between left and right.
        /// </summary>
        public static CardInfoData GetCardInfoData(CardIdEnum cardId, byte cardLevel, bool isUpgradeMode, bool isProducedByAnotherCard = false)
        {
            if (Instance == null && !CreateInstance())
            {
                return null;
            }

            CardInfoData info = new CardInfoData();

            var cardData = GameCore.Instance.CardManager.GetCardDataById(cardId);
            if (cardData == null)
                return null;

            Parameter param;

            // Card name, level
            param = CreateParameter(ParameterIDs.Level);
            // The caption of the Level template is used as the word between name and number. For
            // name "N", caption "Level" and level 3, the result is "N, Level 3".
            _sb.Length = 0;
            string name = LanguageManager.Instance.GetTextValue($"CardName_{(int)cardId}");
            _sb.Length = 0;
            param.NumericValue = _sb.AppendFormat("{0}, {1} {2}", name, param.CaptionText, cardLevel).ToString();
            info.NameAndLevel = param;

            // Rarity
            param = CreateParameter(ParameterIDs.Rarity);
            // Rarity, type and description are looked up by localization keys built from the
            // enum's integer value.
            param.NumericValue = LanguageManager.Instance.GetTextValue($"CardRarity_{(int)cardData.Rarity}");
            info.Rarity = param;

            // Type
            param = CreateParameter(ParameterIDs.Type);
            param.NumericValue = LanguageManager.Instance.GetTextValue($"CardType_{(int)cardData.GameObjectType}");
            info.Type = param;

            // Description
            param = CreateParameter(ParameterIDs.Description);
            param.NumericValue = LanguageManager.Instance.GetTextValue($"CardInfo_{(int)cardId}");
            info.Description = param;

            LogicCharacter lc;
            LogicCharacter lcLevelUp;
            LogicSpell ls;
            LogicSpell lsLevelUp;
            Parameter pMin, pMax;
            FixedPoint fp;
            float fValue;
            float fValueUpg;

            // Exactly one of lc and ls is non-null after this switch. Later sections test these to
            // tell characters from spells, and the targets section relies on that.
            switch (cardData.GameObjectType)
            {
                case GameObjectTypeEnum.Troop:
                case GameObjectTypeEnum.Building:
                    lsLevelUp = null;
                    ls = null;
                    lc = new LogicCharacter(GameCore.Instance.DataStorage.GetGameObjectDataByCardId<LogicCharacterData>(cardId, cardLevel));
                    // At or above the maximum level there is no next-level object, so no section
                    // below adds an upgrade difference.
                    lcLevelUp = cardLevel >= cardData.GetMaxLevel() ? null : new LogicCharacter(GameCore.Instance.DataStorage.GetGameObjectDataByCardId<LogicCharacterData>(cardId, (byte)(cardLevel + 1)));
                    break;
                case GameObjectTypeEnum.Spell:
                    lcLevelUp = null;
                    lc = null;
                    ls = LogicSpell.Create(GameCore.Instance.DataStorage.GetGameObjectDataByCardId<LogicSpellData>(cardId, cardLevel));
                    lsLevelUp = cardLevel < cardData.GetMaxLevel() ? LogicSpell.Create(GameCore.Instance.DataStorage.GetGameObjectDataByCardId<LogicSpellData>(cardId, (byte)(cardLevel + 1))) : null;
                    // Level is set on both spell objects after creation.
                    ls.Level = cardLevel;
                    if (lsLevelUp != null) lsLevelUp.Level = (byte)(cardLevel + 1);
                    break;
                default:
                    Debug.LogError("Unknown game object type: " + cardData.GameObjectType);
                    return info;
            }

            //
            // Hit Points
            //
            if (lc != null)
            {
                // A max health of zero hides the HP row entirely.
                param = CreateParameter(ParameterIDs.HP);

                fp = lc.GetMaxHealth();
                if (fp != FixedPoint.Zero)
                {
                    fValue = fp.ToFloat().RoundWithSpecialAccuracy();
                    param.NumericValue = fValue.ToStringWithSpecialAccuracy(param.ID);

                    if (lcLevelUp != null)
                    {
                        fp = lcLevelUp.GetMaxHealth();
                        fValueUpg = fp.ToFloat().RoundWithSpecialAccuracy();

                        float healthDiff = fValueUpg - fValue;
                        if (healthDiff != 0)
                        {
                            param.NumericUpgrade = healthDiff.ToStringWithSpecialAccuracy(param.ID, true);
                        }
                    }

                    info.AddParameterToColumns(param);
                }
            }

            //
            // Damage / AoE Damage
            //
            if (lc != null)
            {
                // This card ID takes its own branch. It shows min and max damage plus a charge
                // time instead of the usual damage, DPS and, further down, hit speed rows.
                if (lc.CardId == CardIdEnum.Build_28_Tesla)
                {
                    // min/max damage for Tesla Tower
                    FixedPoint fpBulletFlySpeed = lc.GetBulletFlySpeed();
                    // Min damage is read from GetBulletFlySpeed and max damage from
                    // GetAttackDamage.
                    FixedPoint fpAttackDamage = lc.GetAttackDamage();
                    FixedPoint fpJumpHeight = lc.GetJumpHeight();
                    float fMinDamage = fpBulletFlySpeed.ToFloat().RoundWithSpecialAccuracy();
                    float fMaxDamage = fpAttackDamage.ToFloat().RoundWithSpecialAccuracy();

                    pMin = CreateParameter(ParameterIDs.DamageMin);
                    pMin.NumericValue = fMinDamage.ToStringWithSpecialAccuracy(pMin.ID);

                    pMax = CreateParameter(ParameterIDs.DamageMax);
                    pMax.NumericValue = fMaxDamage.ToStringWithSpecialAccuracy(pMax.ID);

                    if (lcLevelUp != null)
                    {
                        FixedPoint fpBulletFlySpeedLvl = lcLevelUp.GetBulletFlySpeed();
                        FixedPoint fpAttackDamageLvl = lcLevelUp.GetAttackDamage();
                        float fMinDamageLvl = fpBulletFlySpeedLvl.ToFloat().RoundWithSpecialAccuracy();
                        float fMaxDamageLvl = fpAttackDamageLvl.ToFloat().RoundWithSpecialAccuracy();

                        float minDamageDiff = fMinDamageLvl - fMinDamage;
                        float maxDamageDiff = fMaxDamageLvl - fMaxDamage;
                        if (minDamageDiff != 0) pMin.NumericUpgrade = minDamageDiff.ToStringWithSpecialAccuracy(pMin.ID, true);
                        if (maxDamageDiff != 0) pMax.NumericUpgrade = maxDamageDiff.ToStringWithSpecialAccuracy(pMax.ID, true);
                    }

                    // Charge time max is attack damage ÷ jump height ÷ 10. For damage 300 and jump
                    // height 3 it shows 10. It has no upgrade difference.
                    FixedPoint chargeMax = fpAttackDamage / fpJumpHeight / 10;
                    param = CreateParameter(ParameterIDs.ChargeTimeMax);
                    param.NumericValue = chargeMax.ToFloat().ToStringWithSpecialAccuracy(param.ID);
                    info.AddParameterToColumns(param);

                    // Charge time is added before min and max. With the columns alternating, the
                    // three rows land left, right, left when the columns start out balanced.
                    info.AddParameterToColumns(pMin);
                    info.AddParameterToColumns(pMax);
                }
                else
                {
                    FixedPoint fpAttackDamage = lc.GetAttackDamage();
                    if (fpAttackDamage != FixedPoint.Zero)
                    {
                        ParameterIDs id;

                        // A splash range of zero labels the row as single-target damage; any other
                        // value labels it as area damage.
                        id = lc.GetBulletSplashRange() == FixedPoint.Zero ? ParameterIDs.Damage : ParameterIDs.AoeDamage;

                        param = CreateParameter(id);
                        fValue = fpAttackDamage.ToFloat().RoundWithSpecialAccuracy();
                        param.NumericValue = fValue.ToStringWithSpecialAccuracy(param.ID);

                        if (lcLevelUp != null)
                        {
                            fp = lcLevelUp.GetAttackDamage();
                            fValueUpg = fp.ToFloat().RoundWithSpecialAccuracy();

                            float damageDiff = fValueUpg - fValue;
                            if (damageDiff != 0)
                            {
                                param.NumericUpgrade = damageDiff.ToStringWithSpecialAccuracy(param.ID, true);
                            }
                        }

                        info.AddParameterToColumns(param);
                    }

                    //
                    // Hit speed
                    //
                    FixedPoint attackInterval = (FixedPoint) lc.GetAttackInterval();
                    // DPS is 10 × damage ÷ interval, computed only for a positive interval and
                    // nonzero damage. Damage 100 with interval 20 gives 50.
                    if (attackInterval > FixedPoint.Zero && fpAttackDamage != FixedPoint.Zero)
                    {
                        FixedPoint dps = (FixedPoint) 10 * fpAttackDamage / attackInterval;
                        float dpsSingle = dps.ToFloat();
                        param = CreateParameter(ParameterIDs.DPS);
                        float dpsValue = dpsSingle.RoundWithSpecialAccuracy();
                        param.NumericValue = dpsValue.ToStringWithSpecialAccuracy(param.ID);

                        // The next level's interval must be positive before it is used as a
                        // divisor. Otherwise the DPS row simply has no upgrade text.
                        if (lcLevelUp != null && lcLevelUp.GetAttackInterval() > 0)
                        {
                            FixedPoint intervalUpg = (FixedPoint) lcLevelUp.GetAttackInterval();
                            FixedPoint dpsUpg = (FixedPoint) 10 * lcLevelUp.GetAttackDamage() / intervalUpg;
                            float dpsUpgSingle = dpsUpg.ToFloat();
                            float dpsUpgValue = dpsUpgSingle.RoundWithSpecialAccuracy();

                            float dpsDiff = dpsUpgValue - dpsValue;
                            if (dpsDiff != 0f)
                            {
                                param.NumericUpgrade = dpsDiff.ToStringWithSpecialAccuracy(param.ID, true);
                            }
                        }


                        info.AddParameterToColumns(param);
                    }
                }

                //
                // Aoe Radius (Troops and Towers)
                //
                FixedPoint bulletSplashRange = lc.GetBulletSplashRange();
                // The splash radius row is shared with the damage-type choice above: any character
                // with a positive splash range shows it. The upgrade difference is skipped when
                // the next level has no positive range.
                if (bulletSplashRange > FixedPoint.Zero)
                {
                    param = CreateParameter(ParameterIDs.AoeRadius);
                    float fBulletSplashRange = bulletSplashRange.ToFloat().RoundWithSpecialAccuracy();
                    param.NumericValue = fBulletSplashRange.ToStringWithSpecialAccuracy(param.ID);
                    if (lcLevelUp != null && lcLevelUp.GetBulletSplashRange() > FixedPoint.Zero)
                    {
                        bulletSplashRange = lcLevelUp.GetBulletSplashRange();
                        float fBulletSplashRangeLvl = bulletSplashRange.ToFloat().RoundWithSpecialAccuracy();

                        float bulletSplashDiff = fBulletSplashRangeLvl - fBulletSplashRange;
                        if (bulletSplashDiff != 0f)
                        {
                            param.NumericUpgrade = bulletSplashDiff.ToStringWithSpecialAccuracy(param.ID, true);
                        }
                    }

                    info.AddParameterToColumns(param);
                }

                // Kill Reward
                ushort killReward = lc.GetReward();
                // Kill reward is an integer and is printed with plain ToString, with no rounding
                // or upgrade difference.
                if (killReward != 0)
                {
                    param = CreateParameter(ParameterIDs.KillReward);
                    param.NumericValue = killReward.ToString();
                    info.AddParameterToColumns(param);
                }
            }


            //
            // Spells
            //
            else if (ls != null)
            {
                //
                // AoE Damage
                //
                FixedPoint fpAoeDamage;
                FixedPoint fpAoeDamageLvl;
                // The spell's area damage feeds three sections: its own row, the HQ damage base,
                // and the DPS calculation further down.
                fpAoeDamage = ls.GetAoeDamage();
                if (fpAoeDamage != FixedPoint.Zero)
                {
                    param = CreateParameter(ParameterIDs.AoeDamage);
                    fValue = fpAoeDamage.ToFloat().RoundWithSpecialAccuracy();
                    param.NumericValue = fValue.ToStringWithSpecialAccuracy(param.ID);

                    if (lsLevelUp != null)
                    {
                        fpAoeDamageLvl = lsLevelUp.GetAoeDamage();
                        fValueUpg = fpAoeDamageLvl.ToFloat().RoundWithSpecialAccuracy();

                        float fDiff = fValueUpg - fValue;
                        if (fDiff != 0)
                        {
                            param.NumericUpgrade = fDiff.ToStringWithSpecialAccuracy(param.ID, true);
                        }
                    }
                    
                    info.AddParameterToColumns(param);
                }

                // HQ Damage
                FixedPoint hqDamage = fpAoeDamage;
                // A zero multiplier leaves HQ damage equal to area damage, so it acts like a
                // multiplier of 1. Area damage 200 with multiplier 0.5 gives 100.
                FixedPoint hqDamageMultiplier = ls.GetAoeHqDamageMultiplier();
                if (hqDamageMultiplier != FixedPoint.Zero)
                {
                    hqDamage *= hqDamageMultiplier;
                }

                // Starting the next-level value as a copy of the current one makes the difference
                // zero when there is no next level.
                FixedPoint hqDamageLvl = hqDamage;
                if (lsLevelUp != null)
                {
                    hqDamageLvl = lsLevelUp.GetAoeDamage();
                    FixedPoint hqDamageMultiplierLvl = lsLevelUp.GetAoeHqDamageMultiplier();
                    if (hqDamageMultiplierLvl != FixedPoint.Zero)
                        hqDamageLvl *= hqDamageMultiplierLvl;
                }

                float fHqDamage = hqDamage.ToFloat().RoundWithSpecialAccuracy();
                float fHqDamageLvl = hqDamageLvl.ToFloat().RoundWithSpecialAccuracy();
                float hqDamageDiff = fHqDamageLvl - fHqDamage;
                // The row appears when HQ damage is nonzero. In upgrade mode it also appears for a
                // spell that gains HQ damage at the next level.
                if (fHqDamage != 0 || (isUpgradeMode && hqDamageDiff != 0))
                {
                    param = CreateParameter(ParameterIDs.HQDamage);
                    param.NumericValue = fHqDamage.ToStringWithSpecialAccuracy(param.ID);
                    if (hqDamageDiff != 0)
                    {
                        param.NumericUpgrade = hqDamageDiff.ToStringWithSpecialAccuracy(param.ID, true);
                    }
                    info.AddParameterToColumns(param);
                }

                //
                // Damage Reduce
                //
                ShowBuffModifier(info, ls, lsLevelUp, LogicBuffType.Buff_IncomingDamage, ParameterIDs.DamageReduce);

                //
                // Damage Increase
                //
                ShowBuffModifier(info, ls, lsLevelUp, LogicBuffType.Buff_OutgoingDamage, ParameterIDs.DamageIncrease, -100);

                //
                // Attack / Move Speed Increase
                //
                ShowBuffModifier(info, ls, lsLevelUp, LogicBuffType.Buff_AttackSpeed, ParameterIDs.AttackSpeedIncrease, -100);
                // Attack and move speed modifiers, like outgoing damage, get −100 so that a
                // modifier of 1.3 displays as 30%.
                ShowBuffModifier(info, ls, lsLevelUp, LogicBuffType.Buff_MoveSpeed, ParameterIDs.MoveSpeedIncrease, -100);

                // 
                // AOE Impact Interval / DPS
                // 
                int impactIntervalMs = ls.GetAoeImpactInterval();
                // For this card the AoE impact interval value is shown as an integer target count
                // instead of DPS. Its upgrade text is built by prefixing "+" to the difference.
                if (cardId == CardIdEnum.Spell_44_ChainLightning)
                {
                    param = CreateParameter(ParameterIDs.TargetCount);
                    param.NumericValue = impactIntervalMs.ToString();
                    param.integral = true;
                    if (lsLevelUp != null && lsLevelUp.GetAoeImpactInterval() > 0)
                    {
                        int impactIntervalMs1 = lsLevelUp.GetAoeImpactInterval();
                        float fImpactIntervalDiff = impactIntervalMs1 - impactIntervalMs;
                        if (fImpactIntervalDiff != 0)
                        {
                            param.NumericUpgrade = "+" + fImpactIntervalDiff;
                        }
                    }
                    info.AddParameterToColumns(param);
                }
                else if (impactIntervalMs > 0 && fpAoeDamage != (FixedPoint)0)
                {
                    // Spell DPS is 10 × area damage ÷ impact interval. Damage 120 over interval 30
                    // gives 40.
                    FixedPoint dps = (FixedPoint) 10 * fpAoeDamage / (FixedPoint) impactIntervalMs;
                    float dpsSingle = dps.ToFloat();
                    float dpsValue = dpsSingle.RoundWithSpecialAccuracy();

                    param = CreateParameter(ParameterIDs.DPS);
                    param.NumericValue = dpsValue.ToStringWithSpecialAccuracy(param.ID);
                    if (lsLevelUp != null && lsLevelUp.GetAoeImpactInterval() > 0)
                    {
                        int impactIntervalMsLvl = lsLevelUp.GetAoeImpactInterval();
                        FixedPoint dpsLvl = (FixedPoint) 10 * lsLevelUp.GetAoeDamage() / (FixedPoint) impactIntervalMsLvl;
                        float dpsLvlSingle = dpsLvl.ToFloat();
                        float dpsLvlValue = dpsLvlSingle.RoundWithSpecialAccuracy();

                        float fDpsDiff = dpsLvlValue - dpsValue;
                        if (fDpsDiff != 0)
                        {
                            param.NumericUpgrade = fDpsDiff.ToStringWithSpecialAccuracy(param.ID, true);
                        }
                    }
                    info.AddParameterToColumns(param);
                }

                //
                // Aoe Radius
                //
                FixedPoint radius = ls.GetAoeRadius();
                // Radius follows the same pattern as the character splash radius. No row appears
                // for zero, and there is no upgrade difference unless the next level's radius is
                // positive.
                if (radius > FixedPoint.Zero)
                {
                    param = CreateParameter(ParameterIDs.AoeRadius);
                    float fRadius = radius.ToFloat().RoundWithSpecialAccuracy();
                    param.NumericValue = fRadius.ToStringWithSpecialAccuracy(param.ID);
                    if (lsLevelUp != null && lsLevelUp.GetAoeRadius() > FixedPoint.Zero)
                    {
                        radius = lsLevelUp.GetAoeRadius();
                        float fRadiusUpg = radius.ToFloat().RoundWithSpecialAccuracy();

                        float radiusDiff = fRadiusUpg - fRadius;
                        if (radiusDiff != 0)
                        {
                            param.NumericUpgrade = radiusDiff.ToStringWithSpecialAccuracy(param.ID, true);
                        }
                    }


                    info.AddParameterToColumns(param);
                }
            }

            //
            // Hit Speed (Troops and Towers)
            //
            float hitSpeedValue;
            float hitSpeedValueLvl;
            FixedPoint fpHitSpeed;
            FixedPoint fpHitSpeedLvl;
            ushort attackInterval1;

            // The Tesla card skips this row; every other character with a nonzero attack interval
            // gets it.
            if (lc != null && lc.CardId != CardIdEnum.Build_28_Tesla)
            {
                // The attack interval is divided by 10 and labelled with the seconds unit, so an
                // interval of 15 shows as 1.5.
                fpHitSpeed = (FixedPoint) lc.GetAttackInterval()/(FixedPoint) 10;
                hitSpeedValue = fpHitSpeed.ToFloat();
                if (hitSpeedValue != 0.0f)
                {
                    param = CreateParameter(ParameterIDs.HitSpeed);
                    hitSpeedValueLvl = hitSpeedValue.RoundWithSpecialAccuracy();
                    param.NumericValue = hitSpeedValueLvl.ToStringWithSpecialAccuracy(param.ID);
                    param.MeasureUnits =
                        LanguageManager.Instance.GetTextValue("Measure_Seconds");
                    if (lcLevelUp != null && lcLevelUp.GetAttackInterval() > 0)
                    {
                        attackInterval1 = lcLevelUp.GetAttackInterval();
                        fpHitSpeedLvl = (FixedPoint) attackInterval1/(FixedPoint) 10;
                        float hitRate1 = fpHitSpeedLvl.ToFloat();
                        float f2 = hitRate1.RoundWithSpecialAccuracy();

                        float f = f2 - hitSpeedValueLvl;
                        if (f != 0)
                        {
                            param.NumericUpgrade = f.ToStringWithSpecialAccuracy(param.ID, true);
                        }
                    }

                    info.AddParameterToColumns(param);
                }
            }

            //
            // Targets
            //
            int moveType = 0;
            // The else branch assumes lc is set, which the earlier switch ensures for every type
            // that reaches here.
            if (ls != null)
            {
                moveType = (int) ls.GetTargetMoveType();
            }
            else
            {
                // Characters that cannot attack troops are shown as targeting buildings. A
                // building that summons a card shows no targets row at all, because it is switched
                // to None.
                moveType = lc.CanAttackTroops() ? (int) lc.TargetMoveType : (int) LogicMoveType.Building;
                if (lc.IsBuilding() && lc.GetSummonCardId() != CardIdEnum.Unknown)
                {
                    moveType = (int) LogicMoveType.None;
                }
            }

            if (moveType != (int) LogicMoveType.None)
            {
                param = CreateParameter(ParameterIDs.Targets);
                // The localization key uses the move type's integer value.
                param.TextValue = LanguageManager.Instance.GetTextValue("LogicMoveType_" + moveType);
                info.AddParameterToColumns(param);
            }

            //
            // Range (Troops and Towers)
            //
            FixedPoint fpShootRadius;
            FixedPoint fpShootRadiusLvl;
            if (lc != null)
            {
                // A zero max attack range hides the range row.
                fpShootRadius = lc.GetMaxAttackRange();
                if (fpShootRadius != FixedPoint.Zero)
                {
                    param = CreateParameter(ParameterIDs.Range);
                    float fRange = fpShootRadius.ToFloat().RoundWithSpecialAccuracy();
                    param.NumericValue = fRange.ToStringWithSpecialAccuracy(param.ID);

                    if (lcLevelUp != null)
                    {
                        fpShootRadiusLvl = lcLevelUp.GetMaxAttackRange();
                        float fRangeLvl = fpShootRadiusLvl.ToFloat().RoundWithSpecialAccuracy();


                        float rangeDiff = fRangeLvl - fRange;
                        if (rangeDiff != 0)
                        {
                            param.NumericUpgrade = rangeDiff.ToStringWithSpecialAccuracy(param.ID, true);
                        }
                    }

                    info.AddParameterToColumns(param);
                }
            }

            //
            // Deploy Time
            //
            float fDeployTime;
            FixedPoint fpBuff2;
            // Cards produced by another card skip deploy time, as they do spawn count below.
            if (!isProducedByAnotherCard)
            {
                param = CreateParameter(ParameterIDs.DeployTime);
                // Both characters and spells divide their deploy interval by 10 to get seconds,
                // formatted with at most one decimal.
                fpBuff2 = (FixedPoint) (ls == null
                    ? lc.GetDeployInterval()
                    : ls.GetDeployInterval())/(FixedPoint) 10;
                fDeployTime = fpBuff2.ToFloat();
                param.NumericValue = fDeployTime.ToString("0.#");
                param.MeasureUnits =
                    LanguageManager.Instance.GetTextValue("Measure_Seconds");
                // Only characters can show a deploy difference, because lcLevelUp is always null
                // for spells.
                if (lcLevelUp != null)
                {
                    FixedPoint fpBuff1Lvl = (FixedPoint) lcLevelUp.GetDeployInterval()/(FixedPoint) 10;
                    float f1 = fpBuff1Lvl.ToFloat();
                    float f2 = f1 - fDeployTime;
                    // Differences under one second in magnitude are not shown.
                    if (Mathf.Abs(f2) >= 1f)
                    {
                        param.NumericUpgrade = f2.ToStringWithSpecialAccuracy(param.ID, true);
                    }
                }

                info.AddParameterToColumns(param);
            }

            //
            // Move Speed (Troops and Towers)
            //
            FixedPoint fpMoveSpeed;
            int speedLocIndex;
            FixedPoint moveSpeed;
            if (lc != null)
            {
                fpMoveSpeed = lc.GetMoveSpeed();
                if (fpMoveSpeed != FixedPoint.Zero)
                {
                    param = CreateParameter(ParameterIDs.Speed);


                    speedLocIndex = 0;
                    moveSpeed = lc.GetMoveSpeed();
                    // Move speed is bucketed into four labels by raw fixed-point thresholds. Each
                    // threshold is a strict greater-than check, so a speed exactly on a threshold
                    // falls into the lower bucket. No numeric value or upgrade is shown.
                    if (moveSpeed > FixedPoint.FromRaw(14400))
                        speedLocIndex = 3;
                    else if (moveSpeed > FixedPoint.FromRaw(9100))
                        speedLocIndex = 2;
                    else if (moveSpeed > FixedPoint.FromRaw(5200))
                        speedLocIndex = 1;


                    param.TextValue =
                        LanguageManager.Instance.GetTextValue("Measure_Speed_" + speedLocIndex);

                    info.AddParameterToColumns(param);
                }
            }

            //
            // Spawn Count (Troops)
            //
            ushort spawnCount;
            if (!isProducedByAnotherCard)
            {
                // Only spawn counts above 1 get a row, printed as an integer.
                spawnCount = cardData.SpawnCount;
                if (spawnCount > 1)
                {
                    param = CreateParameter(ParameterIDs.SpawnCount);
                    param.NumericValue = spawnCount.ToString();
                    param.integral = true;

                    info.AddParameterToColumns(param);
                }
            }

            //
            // Effect Duration (DOT Time)
            //
            float baseValue = 0;
            float levelUpValue = 0;
            bool isAttackInterval = false;
            if (lc != null)
            {
                // Characters with a positive burn value get a Lifetime row equal to max health ÷
                // burn value. Health 100 burning 5 gives 20.
                FixedPoint burnValue = lc.GetBurnValue();
                if (burnValue > (FixedPoint) 0)
                {
                    FixedPoint durationF = lc.GetMaxHealth()/burnValue;
                    baseValue = durationF.ToFloat();
                    if (lcLevelUp != null)
                    {
                        FixedPoint durationLvlF = lcLevelUp.GetMaxHealth()/lcLevelUp.GetBurnValue();
                        levelUpValue = durationLvlF.ToFloat();
                    }
                }
            }
            else if (ls != null && cardId != CardIdEnum.Spell_44_ChainLightning)
            {
                // Spells other than chain lightning show their impact interval ÷ 10 as effect
                // duration. Chain lightning already used that value as its target count.
                isAttackInterval = true;
                baseValue = ls.GetAoeImpactInterval()/10f;
                if (lsLevelUp != null)
                {
                    levelUpValue = lsLevelUp.GetAoeImpactInterval()/10f;
                }
            }

            // Nothing is shown when the duration is zero, negative, or never set because neither
            // branch applied.
            if (baseValue > 0)
            {
                param = CreateParameter(isAttackInterval ? ParameterIDs.EffectDuration : ParameterIDs.Lifetime);
                _sb.Length = 0;
                param.NumericValue = baseValue.ToString("0.#");
                param.MeasureUnits = LanguageManager.Instance.GetTextValue("Measure_Seconds");
                // When there is no next level, no difference is shown.
                if ((lcLevelUp != null || lsLevelUp != null) && levelUpValue != baseValue)
                {
                    // The difference is formatted only when a next level exists and its value
                    // differs.
                    param.NumericUpgrade =
                        (levelUpValue - baseValue).ToStringWithSpecialAccuracy(param.ID, true);
                }

                info.AddParameterToColumns(param);
            }

            //
            // Summoning
            //
            var summonCardId = CardIdEnum.Unknown;
            ushort summonLevel = 0;
            ushort summonLevelUp = 0;
            int summonCount = 0;
            int summonCountUpg = 0;
            int summonInterval = 0;
            int summonIntervalUpg = 0;

            if (lc != null)
            {
                // Character summons use the card's own level, and the next level is simply one
                // higher.
                summonCardId = lc.GetSummonCardId();
                summonCount = lc.GetSummonCount();
                summonInterval = lc.GetSummonInterval();
                summonLevel = cardLevel;

                if (lcLevelUp != null)
                {
                    // summonLevelUp stays 0 when there is no next level, and the level-difference
                    // block below checks for that.
                    summonLevelUp = (ushort) (summonLevel + 1);
                    summonCountUpg = lcLevelUp.GetSummonCount();
                    summonIntervalUpg = lcLevelUp.GetSummonInterval();
                }
            }
            else if (ls != null)
            {
                summonCardId = ls.GetSummonCardId();
                summonCount = ls.GetSummonCount();
                summonInterval = ls.GetSummonInterval();
                // Spells read their summon level from data instead of deriving it from the card
                // level.
                summonLevel = ls.GetSummonLevel();

                if (lsLevelUp != null)
                {
                    summonLevelUp = lsLevelUp.GetSummonLevel();
                    summonCountUpg = lsLevelUp.GetSummonCount();
                    summonIntervalUpg = lsLevelUp.GetSummonInterval();
                }
            }

            // A summon row needs a known card, a nonzero level and a nonzero count. SummonCardId
            // and SummonLevel are exposed on the result only in that case.
            if (summonCardId != CardIdEnum.Unknown && summonLevel != 0 && summonCount != 0)
            {
                info.SummonCardId = summonCardId;
                info.SummonLevel = summonLevel;
                param = CreateParameter(ParameterIDs.SummonUnit);
                // Caption and text are swapped for this row. The template caption moves to
                // TextValue, and the caption becomes the summoned card's localized name.
                param.TextValue = param.CaptionText;
                param.CaptionText = LanguageManager.Instance.GetTextValue("CardName_" + (int) summonCardId);

                param.NumericValue = summonLevel.ToString();
                param.MeasureUnits = LanguageManager.Instance.GetTextValue("Popup_CardInfo_Level");
                param.MeasureUnitsShort = LanguageManager.Instance.GetTextValue("Popup_CardInfo_Level_Short");
                param.integral = true;
                if (summonLevelUp != 0)
                {
                    int summonLevelDiff = summonLevelUp - summonLevel;
                    if (Mathf.Abs(summonLevelDiff) >= 1)
                    {
                        // The format "+##;-##" adds an explicit sign, so a difference of 1 shows
                        // as "+1".
                        param.NumericUpgrade = summonLevelDiff.ToString("+##;-##");
                    }
                }

                info.AddParameterToColumns(param);


                // The period row appears for a positive interval. In upgrade mode it also appears
                // when the next level changes the interval.
                if (summonInterval > 0 || (isUpgradeMode && summonIntervalUpg != summonInterval))
                {
                    param = CreateParameter(ParameterIDs.SummonPeriod);
                    param.NumericValue = (summonInterval/10f).ToString("0.#");
                    param.MeasureUnits = LanguageManager.Instance.GetTextValue("Measure_Seconds");
                    float fSummonIntervalDiff = summonIntervalUpg - summonInterval;
                    if ((lcLevelUp != null || lsLevelUp != null) && Mathf.Abs(fSummonIntervalDiff) > 0)
                    {
                        // The difference is divided by 10 like the value. Intervals 25 and 30 give
                        // a difference of 5, shown as "+0.5".
                        param.NumericUpgrade = (fSummonIntervalDiff / 10f).ToString("+0.#;-0.#");
                    }

                    info.AddParameterToColumns(param);
                }
            }


            return info;
        }

        [Serializable]
        public class Parameter
        {
            /// <summary>
            /// The inspector-editable fields are ID, CaptionKey and IconSprite. The hidden fields
            /// are filled at runtime: CaptionText on language change, the value fields by
            /// GetCardInfoData.
            /// </summary>
            [HideInInspector] public string Name;
            [ReadOnly] public ParameterIDs ID;
            [ReadOnly] public string CaptionKey;
            public Sprite IconSprite;
            [HideInInspector] public string CaptionText;
            /// <summary>
            /// TextValue holds non-numeric text such as target type or speed label; the summon row
            /// instead puts the original caption here.
            /// </summary>
            [HideInInspector] public string TextValue;
            [HideInInspector] public string NumericValue;
            /// <summary>
            /// Signed difference to the next level, already formatted. It stays null when there is
            /// no change or no next level.
            /// </summary>
            [HideInInspector] public string NumericUpgrade;
            [HideInInspector] public string MeasureUnits;
            /// <summary>
            /// Only the summon row sets the short unit form.
            /// </summary>
            [HideInInspector] public string MeasureUnitsShort;
            /// <summary>
            /// Marks values that GetCardInfoData produced as whole numbers: target count, spawn
            /// count and summon level.
            /// </summary>
            [HideInInspector] public bool integral;
        }

        /// <summary>
        /// Used as the lookup key into the templates. Every ID passed to CreateParameter must have
        /// a matching entry in the serialized list.
        /// </summary>
        public enum ParameterIDs
        {
            Level,
            Rarity,
            Type,
            Description,
            // common params
            HP,
            Damage,
            AoeDamage,
            DPS,
            Targets,
            Range,
            HitSpeed,
            DeployTime,
            Speed,
            SpawnCount,
            DeathDamage,
            Lifetime,
            ProductionSpeed,
            SummonUnit,
            SummonPeriod,
            FreezeTime,
            StunTime,
            Slowdown,
            Shield,
            HQDamage,
            AoeRadius,
            AttackSpeedIncrease,
            MoveSpeedIncrease,
            DamageIncrease,
            DamageReduce,
            KillReward,
            // Tesla Tower min/max damage params
            DamageMin,
            DamageMax,
            ChargeTimeMin,
            ChargeTimeMax,

            EffectDuration,
            TargetCount,
        }

        /// <summary>
        /// Result of one GetCardInfoData call. The four header rows are kept apart from the stat
        /// rows, which are split across two columns.
        /// </summary>
        public class CardInfoData
        {
            public Parameter NameAndLevel;
            public Parameter Rarity;
            public Parameter Type;
            public Parameter Description;
            public CardIdEnum SummonCardId;
            public ushort SummonLevel;
            public List<Parameter> LeftColumn = new List<Parameter>(8);
            public List<Parameter> RightColumn = new List<Parameter>(8);

            /// <summary>
            /// A row goes left when both columns are equal in size, otherwise right. Five rows give
            /// left: 1st, 3rd, 5th and right: 2nd, 4th, so the left column is never shorter.
            /// </summary>
            public void AddParameterToColumns(Parameter p)
            {
                if (LeftColumn.Count == RightColumn.Count)
                {
                    LeftColumn.Add(p);
                }
                else
                {
                    RightColumn.Add(p);
                }
            }
        }
    }
}
