/*
 * Holds the battle result for the win/lose popup: the outcome, the signed rank change, and the
 * coin and fuel gains. Their unsigned types rule out negative rewards and cap coins at 65535 and
 * fuel at 255.
 */
using Assets.Scripts.Shared;

namespace Assets.Scripts.UI_new.Popups.WinLose
{
    public class PopupWinLoseInitArgs : PopupInitArgs
    {
        public CombatResultTypeEnum Result { get; private set; }
        public sbyte RankDelta { get; private set; }
        public ushort CoinsDelta { get; private set; }
        public byte FuelDelta { get; private set; }

        public PopupWinLoseInitArgs(CombatResultTypeEnum result, sbyte rankDelta, ushort coinsDelta, byte fuelDelta)
        {
            Result = result;
            RankDelta = rankDelta;
            CoinsDelta = coinsDelta;
            FuelDelta = fuelDelta;
        }
    }
}
