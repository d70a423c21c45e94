/*
 * Computes the oil, coins and rank change a player gets after a battle, returned as a tuple in
 * that order. Training battles give nothing. A draw gives 1 oil. A win gives 2 or 3 oil, coins
 * from a per-league table and +1 rank. A loss gives 1 oil only if the enemy is below half health,
 * and −1 rank.
 */
using Eppy;
using UnityEngine;
using Assets.Scripts.Shared;

namespace Assets.Scripts.UI_new.RewardingSystem
{
    public static class RewardHelper
    {
        public static Tuple<byte, ushort, sbyte> GetBattleReward_oil_coins_rank(LogicPlayerType playerType, LogicPlayerType winnerType, byte playerHP, byte enemyHP, byte playerLeague, byte enemyLeague, bool isTrainingBattle)
        {
            if (isTrainingBattle)
            {
                return new Tuple<byte, ushort, sbyte>(0, 0, 0);
            }

            // Coins use the higher of the two leagues. The table has 14 entries, so leagues 0 to
            // 13 index it.
            int maxLeague = Mathf.Max(playerLeague, enemyLeague);

            byte oilReward;
            ushort coinsReward;
            sbyte rankDelta;

            byte halfHealth = 50;
            ushort[] rewardSchemeBattleWon = new ushort[] { 1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 4 };  //per league

            if (winnerType == LogicPlayerType.Nobody)
            {
                oilReward = 1;
                coinsReward = 0;
                rankDelta = 0;
            }
            else if (winnerType == playerType)
            {
                // Example: win with 40 HP in leagues 3 and 7 gives oil 2, coins
                // `rewardSchemeBattleWon[7]` = 2, rank +1.
                oilReward = (byte)(playerHP < halfHealth ? 2 : 3);
                coinsReward = rewardSchemeBattleWon[maxLeague];
                rankDelta = 1;
            }
            else
            {
                // Oil is based on the enemy's health, not the player's: 30 enemy HP gives 1 oil,
                // 50 or more gives 0.
                oilReward = (byte)(enemyHP < halfHealth ? 1 : 0);
                coinsReward = 0;
                rankDelta = -1;
            }

            return new Tuple<byte, ushort, sbyte>(oilReward, coinsReward, rankDelta);
        }

    }
}
