/*
 * Bit flags, one per kind of initial data, that can be ORed together as each kind arrives. For
 * example, having UserData and IslandData gives 0x03. There are 17 single-bit members, 0x01
 * through 0x10000, so InitializationDone is all 17 bits.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Network
{
    [Flags]
    public enum InitMessagesTypeEnum : UInt32
    {
        UserData = 0x01,
        IslandData = 0x02,
        CardData = 0x04,
        CharacterData = 0x08,

        UserCardData = 0x10,

        UserDeckData = 0x20,

        CardUpgradeData = 0x40,

        FactoryActiveProcessData = 0x80,

        AvailableLoyaltyTriesData = 0x100,

        FactoryProcessData = 0x200,

        UserIslandsData = 0x400,

        InternalProducts = 0x800,
        ExternalProducts = 0x1000,
        ProductsOrder = 0x2000,

        PreparedActionData = 0x4000,

        LoyaltyTryCost = 0x8000,
        ExpeditionLaunchesPerPeriod = 0x10000,

        /// <summary>
        /// Every bit above set: the mask NetworkManager waits for.
        /// </summary>
        InitializationDone = 0x1FFFF
    }
}
