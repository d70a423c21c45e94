/*
 * Carries the same combat fields as the active-combat message, plus CombatState, which tells
 * whether the combat is new or is being restored.
 */
using System;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendCombatFound : Message
    {
        /// <summary>
        /// With default enum numbering, New is 0 and Restore is 1.
        /// </summary>
        public enum State
        {
            New,
            Restore
        }

        public State CombatState;
        public Guid CombatId;
        public string IpAddress;
        public ushort Port;
        public string EnemyName;
        public IslandIdEnum EnemyIslandId;
        public CardIdEnum[] ActiveCards;

        public MessageBackendCombatFound(Header header, State state, Guid combatId, string ipAddress, ushort port, string enemyName, IslandIdEnum enemyIslandId, CardIdEnum[] activeCards)
            : base(header)
        {
            CombatState = state;
            CombatId = combatId;
            IpAddress = ipAddress;
            Port = port;
            EnemyName = enemyName;
            EnemyIslandId = enemyIslandId;
            ActiveCards = activeCards;
        }
    }
}
