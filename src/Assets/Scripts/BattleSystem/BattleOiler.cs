/*
 * Tracks a single global pool of oil used to pay for cards, split into a total and a locked part,
 * where the available oil is total minus locked. Init sets the parameters and refills the pool,
 * then each Tick call advances a counter and periodically adds IncreaseValue up to MaxValue. Cards
 * check CanUseCard, then either spend oil at once or lock it first and later spend or unlock it.
 * Every change raises OilChanged_subscription with the available value, except while the battle
 * manager is recalculating; PrepareForRecalculation and FinishRecalculation bracket a replay so
 * subscribers see only its final value.
 */
using System;
using BrataVio;

namespace Assets.Scripts.BattleSystem
{
    public static class BattleOiler
    {
        /// <summary>
        /// Checked by IncreaseOil and set to true by Init; while it is false the periodic top-up
        /// stops, but AddOil still adds oil.
        /// </summary>
        public static bool IncrementEnabled;
        /// <summary>
        /// Starts with all-zero parameters from the static constructor; IncreasePeriod is the
        /// modulus divisor in IncreaseOil, so Init with a non-zero period has to run before the
        /// first Tick.
        /// </summary>
        public static OilerInitData InitData { get; private set; }
        private static SafeInt<SafeIntComplexity4> _total;
        /// <summary>
        /// Oil reserved but not yet spent; it is subtracted from _total in Value and reduced again
        /// by SpendOil's unlockValue or by UnlockOil.
        /// </summary>
        private static int _locked;
        /// <summary>
        /// Ticks counted since Init or PrepareForRecalculation; it drives the period check in
        /// IncreaseOil.
        /// </summary>
        private static int _tick;

        public static event Action<int> OilChanged_subscription;

        static BattleOiler()
        {
            InitData = new OilerInitData(0,0,0,0);
        }

        /// <summary>
        /// доступное для применения заклинаний количество масла
        /// </summary>
        public static int Value
        {
            get { return (int)(_total - (SafeInt<SafeIntComplexity4>)_locked); }
        }

        /// <summary>
        /// максимальное значение масла
        /// </summary>
        public static int MaxValue
        {
            get { return InitData.MaxValue; }
        }

        public static void Init(OilerInitData d)
        {
            InitData = d;
            IncrementEnabled = true;
            _tick = 0;
            _total = (SafeInt<SafeIntComplexity4>)InitData.InitialValue;
            _locked = 0;

            OnOilChanged();
        }

        private static void IncreaseOil()
        {
            // Tick increments the counter before this check, so the first top-up happens on tick
            // IncreasePeriod. Example: period 3, increase 2, max 10 and total 9: on tick 3 the sum
            // 11 is clamped to 10, and nothing more is added while the total stays at 10.
            if (IncrementEnabled && _total < (SafeInt<SafeIntComplexity4>)InitData.MaxValue && _tick % InitData.IncreasePeriod == 0)
            {
                _total = (SafeInt<SafeIntComplexity4>)Math.Min((int)(_total + (SafeInt<SafeIntComplexity4>)InitData.IncreaseValue), InitData.MaxValue);
                OnOilChanged();
            }
        }

        private static void OnOilChanged()
        {
            // Suppressed during recalculation so that replaying many ticks does not flood
            // subscribers; FinishRecalculation then sends the final value once.
            if (!GameCore.Instance.BattleManager.RecalculationInProgress &&
                OilChanged_subscription != null)
            {
                OilChanged_subscription(Value);
            }
        }

        public static void Tick()
        {
            _tick++;
            IncreaseOil();
        }

        public static bool CanUseCard(int cardCost)
        {
            return Value >= cardCost;
        }

        /// <summary>
        /// тратит масло (навсегда)
        /// </summary>
        /// <param name="spendValue">тратим (пример: 5)</param>
        /// <param name="unlockValue">разблокируем (пример: 4, т.е. положа в кучу итого обчаемся -1)</param>
        /// <returns>вернётся итоговое значение (в предыдущем примере 5-4=1)</returns>
        public static int SpendOil(int spendValue, int unlockValue=0)
        {
            // Spending an amount that was locked earlier: after LockOil(5), SpendOil(5, 5) lowers
            // both total and locked by 5, so the available Value is unchanged and only the
            // reservation becomes permanent.
            _total -= (SafeInt<SafeIntComplexity4>)spendValue;
            _locked -= unlockValue;

            if (spendValue != 0 || unlockValue != 0)
                OnOilChanged();

            return Value;
        }

        /// <summary>
        /// блокирует масло (фактически эквивалентно будто бы потратили, только без особых последствий, т.е. добавит масло по правилам лечения)
        /// </summary>
        /// <param name="value">заблокированное значение</param>
        /// <returns>итоговое доступное количество масла</returns>
        public static int LockOil(int value)
        {
            _locked += value;

            if (value != 0)
                OnOilChanged();

            return Value;
        }

        /// <summary>
        /// разблокирует масло
        /// </summary>
        /// <param name="value">значение разблокировки</param>
        /// <returns>итоговое доступное количество масла</returns>
        public static int UnlockOil(int value)
        {
            _locked -= value;

            if (value != 0)
                OnOilChanged();

            return Value;
        }

        public static int AddOil(int value)
        {
            // Clamped to MaxValue in the same way as the periodic top-up; the event fires whenever
            // value is non-zero, even if clamping left the total unchanged.
            _total = (SafeInt<SafeIntComplexity4>)Math.Min((int)(_total + (SafeInt<SafeIntComplexity4>)value), InitData.MaxValue);

            if (value != 0)
                OnOilChanged();

            return Value;
        }

        /// <summary>
        /// Returns to the state Init produced without raising the event and without touching
        /// IncrementEnabled or InitData, so a replay from tick zero reproduces the same oil values.
        /// </summary>
        public static void PrepareForRecalculation()
        {
            _tick = 0;
            _locked = 0;
            _total = (SafeInt<SafeIntComplexity4>)InitData.InitialValue;
        }

        public static void FinishRecalculation()
        {
            OnOilChanged();
        }

        public class OilerInitData
        {
            public int InitialValue;
            /// <summary>
            /// period of oil increment
            /// </summary>
            public int IncreasePeriod;
            /// <summary>
            /// increment value
            /// </summary>
            public int IncreaseValue;
            /// <summary>
            /// Upper bound on _total, applied by both IncreaseOil and AddOil.
            /// </summary>
            public int MaxValue;

            public OilerInitData(int initialValue, int increasePeriod, int increaseValue, int maxValue)
            {
                InitialValue = initialValue;
                IncreasePeriod = increasePeriod;
                IncreaseValue = increaseValue;
                MaxValue = maxValue;
            }
        }
    }
}
