/*
 * Holds a player profile as plain public fields, a list of profile cards and a list of counters. A
 * counter is found by its type and aux number. A lookup that fails returns a new zero-valued
 * counter without adding it to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network.Messages;
using GeneratedModel;

namespace Assets.Scripts.UI_new.Popups.PlayerProfile
{
    public class PlayerProfileData
    {
        public UInt64 Id;
        public string Name;
        public UInt16 Rank;
        public UInt16 MaxRank;
        public UInt32 Wins;
        public UInt32 CardsAvailable;
        public UInt32 FavoriteCardId;
        public UInt32 FavoriteIslandId;
        public UInt32 CurrentIslandId;
        public UInt32 IslandsAvailable;
        public List<ProfileCardData> ProfileCardDataSet;

        /// <summary>
        /// readonly fixes only the list reference; AddCounter still changes its contents.
        /// </summary>
        public readonly List<Counter> Counters;
  
        public PlayerProfileData( List<Counter> Counters = null)
        {
            ProfileCardDataSet = new List<ProfileCardData>(64);
            // A list passed in is kept as the same object; null gets a new empty list.
            this.Counters = Counters ?? new List<Counter>(64);
        }

        public void AddProfileCardData(ProfileCardData profileCardData)
        {
            ProfileCardDataSet.Add(profileCardData);
        }

        public void AddCounter( Counter counter)
        {
            Counters.Add( counter);
        }

        public Counter GetCounter( CounterDescriptor descriptor)
        {
            return GetCounter( descriptor.type, descriptor.auxNumber);
        }

        /// <summary>
        /// First throws when nothing matches, including on an empty list, and the catch turns that
        /// into a Counter with this type and aux and value 0. For example, GetCounter(t) looks for
        /// aux 0.
        /// </summary>
        public Counter GetCounter( CounterType type, uint aux = 0)
        {
            try
            {
                return Counters.First(counter => counter.id.type == type && counter.id.auxNumber == aux);
            }
            catch (InvalidOperationException)
            {
                return new Counter
                {
                    id = new CounterDescriptor
                    {
                        type = type,
                        auxNumber = aux
                    },
                    value =
                    {
                        value = 0
                    }
                };
            }
        }
    }
}
