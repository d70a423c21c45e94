/*
 * Keeps the client's list of island data and tracks one current island. The list is replaced
 * wholesale whenever the message manager delivers an IslandsData message. Callers can choose the
 * current island by object, by list index or by id, but only the by-id path raises Changed.
 * Removing by index leaves a null slot, so every lookup and query skips nulls. Arctic_01 is
 * hard-wired to league 2 in the minimum-league lookup and in the by-league filter, but not in the
 * ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Islands;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.System.Islands;
using UnityEngine;

namespace Assets.Scripts.System.Islands
{
	public class IslandManager : IIslandManager
	{
        public event EventHandler<IslandmanagerEventArgs> Changed;

		public IIslandData CurrentIsland { get; private set; }

		private List<IIslandData> _islands;

		public IslandManager()
		{
		    _islands = new List<IIslandData>(15);

			// Islands arrive only through messages handled after this subscription is made.
			MessageManager.Instance.MessageReceived += OnMessageReceived;
		}

		/// <summary>
		/// Adds the island if it is not already listed, as judged by Contains. Does not raise
		/// Changed.
		/// </summary>
		public void SetCurrentIsland(IIslandData islandData)
		{
            if (!_islands.Contains(islandData))
            {
				_islands.Add(islandData);
            }
            
            CurrentIsland = islandData;
		}

		/// <summary>
		/// An out-of-range index is silently ignored. A slot nulled by RemoveIsland(byte) sets
		/// CurrentIsland to null.
		/// </summary>
		public void SetCurrentIslandByIndex(byte index)
		{
			if (index < _islands.Count)
			{
				CurrentIsland = _islands[index];
			}
		}

		/// <summary>
		/// An unknown id only logs and leaves CurrentIsland unchanged, so no event fires.
		/// </summary>
		public void SetCurrentIslandByIslandId(IslandIdEnum islandId)
		{
			IIslandData islandData = GetIslandDataById(islandId);
			if (islandData != null)
			{
				CurrentIsland = islandData;

				OnChanged(new IslandmanagerEventArgs(IslandManagerEventType.IslandChanged, CurrentIsland.Id));
			}
			else
			{
				Debug.Log("Can not find island index: " + islandId);
			}
		}


		public void AddIsland(IIslandData islandData)
		{
            if (!_islands.Contains(islandData))
            {
			    _islands.Add(islandData);
            }
		}

		/// <summary>
		/// Unlike the index overload, this shifts every later island down one index.
		/// </summary>
		public void RemoveIsland(IIslandData islandData)
		{
			if (_islands.Contains(islandData))
			{
				_islands.Remove(islandData);
			}
		}

		/// <summary>
		/// Unlike the overload above, this leaves a null slot and keeps later indexes stable;
		/// lookups and sorting skip that null slot.
		/// </summary>
		public void RemoveIsland(byte index)
		{
			if (index < _islands.Count)
			{
				_islands[index] = null;
			}
		}

		/// <summary>
		/// Linear scan that returns the first non-null island with a matching Id, or null.
		/// </summary>
		public IIslandData GetIslandDataById(IslandIdEnum id)
		{
			for (byte i = 0; i < _islands.Count; i++)
			{
				if (_islands[i] != null && _islands[i].Id == id)
				{
					return _islands[i];
				}
			}

			return null;
		}

		public string GetIslandNameById(IslandIdEnum id)
		{
			for (int i = 0; i < _islands.Count; i++)
			{
				if (_islands[i] != null && _islands[i].Id == id)
				{
					return _islands[i].Name;
				}
			}

			return null;
		}

		public string GetCurrentIslandName()
		{
			if (CurrentIsland == null)
			{
				return null;
			}

			return GetIslandNameById(CurrentIsland.Id);
		}

		/// <summary>
		/// Returns the internal list itself, so changes a caller makes to it change this manager's
		/// state.
		/// </summary>
		public List<IIslandData> GetIslands()
		{
			return _islands;
		}

		/// <summary>
		/// Arctic_01 returns 2 without a lookup. An id not in the list yields 0.
		/// </summary>
		public byte GetMinimumLeagueOfIsland(IslandIdEnum islandId)
		{
			byte minimumLeague = 0;

			if (islandId == IslandIdEnum.Arctic_01)
			{
				return 2;
			}

			IIslandData island = GetIslandDataById(islandId);
			if (island != null)
			{
				minimumLeague = island.MinimumLeague;
			}

			return minimumLeague;
		}

        /// <summary>
        /// CurrentIsland is left as it was.
        /// </summary>
        public void Clear()
        {
            _islands.Clear();
        }

		private void OnChanged(IslandmanagerEventArgs args)
		{
			EventHandler<IslandmanagerEventArgs> handler = Changed;
			if (handler != null)
			{
				handler(this, args);
			}
		}

        /// <summary>
        /// Other message types, and a payload that is not MessageBackendIslandData, are ignored.
        /// </summary>
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            switch (e.MessageType)
            {
                case ReceivedMessageTypeEnum.IslandsData:
                	MessageBackendIslandData message = e.Message as MessageBackendIslandData;
                    if (message != null)
                    {
						SetIslandsData(message);
                    }
                    break;
            }
        }

        /// <summary>
        /// CurrentIsland is not touched, so it may still point at an object that is no longer in
        /// the list.
        /// </summary>
        private void SetIslandsData(MessageBackendIslandData message)
        {
            _islands.Clear();
			for (int i = 0; i < message.IslandsData.Count; i++)
            {
				_islands.Add(message.IslandsData[i]);
            }
        }

		/// <summary>
		/// Sorts by MinimumLeague and then by Id to break ties, for example (league 3, A), (league
		/// 1, C), (league 1, B) becomes B, C, A.
		/// </summary>
		public IslandIdEnum[] GetIslandsOrderedByAvailabilityInLeagues()
		{
			List<IIslandData> sortedIslandByLeagues = new List<IIslandData>(_islands.Where(x => x != null));
			sortedIslandByLeagues.Sort(delegate(IIslandData x, IIslandData y)
			{
				int result = x.MinimumLeague.CompareTo(y.MinimumLeague);
				if (result == 0)
				{
					result = x.Id.CompareTo(y.Id);
				}
				return result;
			});

			return sortedIslandByLeagues.ConvertAll(x => x.Id).ToArray();
		}

		public List<IIslandData> GetIslandsByMinimumLeague(byte league)
		{
			// Arctic_01 matches only when league is 2, whatever its own MinimumLeague says.
			return _islands.FindAll(x => x != null && (x.Id != IslandIdEnum.Arctic_01 ? x.MinimumLeague == league : league == 2));
		}
	}

	public class IslandmanagerEventArgs : EventArgs
	{
		public IslandManagerEventType EventType;

		public IslandIdEnum IslandId;

		public IslandmanagerEventArgs(IslandManagerEventType eventType, IslandIdEnum islandId)
		{
			EventType = eventType;
			IslandId = islandId;
		}
	}
}
