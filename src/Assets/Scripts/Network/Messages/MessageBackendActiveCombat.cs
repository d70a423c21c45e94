/*
 * Carries one combat's id, the address and port to connect to, the enemy's name and island, and
 * its active cards, all set by the constructor into public fields.
 */
using System;

namespace Assets.Scripts.Network.Messages
{
    public class MessageBackendActiveCombat : Message
    {
        public Guid CombatId;
        public string IpAddress;
        public ushort Port;
        public string EnemyName;
        public IslandIdEnum EnemyIslandId;
        /// <summary>
        /// The constructor assigns the caller's array itself, so changes made through either
        /// reference show in both.
        /// </summary>
        public CardIdEnum[] ActiveCards;
        public MessageBackendActiveCombat(Header header, Guid combatId, string ipAddress, ushort port, string enemyName, IslandIdEnum enemyIslandId, CardIdEnum[] activeCards)
            : base(header)
        {
            CombatId = combatId;
            IpAddress = ipAddress;
            Port = port;
            EnemyName = enemyName;
            EnemyIslandId = enemyIslandId;
            ActiveCards = activeCards;
        }
    }
}
