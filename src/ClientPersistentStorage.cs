/*
 * Keeps per-user client-side state in one static Data object saved to a binary file per user id:
 * the league last shown, which cards are still new, and daily-task attention flags. Reset switches
 * users and reloads. Load deserializes the file or falls back to a fresh Data. Save writes the
 * current object back to the current user's file, so Save has nothing to write until Load or Reset
 * has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GeneratedModel;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using ZergRush;

public class ClientPersistentStorage {

    [Serializable]
    public class Data {
        [SerializeField]
        int lastShownLeague_;
        public int lastShownLeague {
            get
            {
                // Zero means not yet set; the value is then taken from the user storage's league
                // before battle and cached.
                if (lastShownLeague_ == 0)
                    lastShownLeague_ = GameCore.Instance.UserStorage.LeagueBeforeBattle;
                return lastShownLeague_;   
            }
            set
            {
                lastShownLeague_ = value;
            }
        }

        [SerializeField] Dictionary<CardIdEnum, Cell<CardDiscoverState>> cardIsNew = new Dictionary<CardIdEnum, Cell<CardDiscoverState>>();

        public bool userWasBindedToGameCenter;

        [Serializable]
        public class DailyTaskAttenstionRequiredState
        {
            public DailyTaskState currState;
            public Cell<bool>     needAttension;
        }

        [SerializeField]
        public List<DailyTaskAttenstionRequiredState> dailyTaskDiscoverState = new List<DailyTaskAttenstionRequiredState>();

        static StaticCell<CardDiscoverState> discoveredCell = new StaticCell<CardDiscoverState>(CardDiscoverState.Known);
        /// <summary>
        /// A New card gets its stored cell back, so a later DiscoverCard changes what the caller
        /// observes, while every Known card shares one constant cell. An unseen id is added as New,
        /// and an empty map first triggers discovery of the whole collection.
        /// </summary>
        public ICell<CardDiscoverState> BindToCardIsNew(CardIdEnum cardId) 
        {
            if (cardIsNew.Count == 0)
                GameCore.Instance.CardManager.DiscoverWholeCollection();

            Cell<CardDiscoverState> state;
            if (!cardIsNew.TryGetValue(cardId, out state)) 
            {
                state = new Cell<CardDiscoverState>(CardDiscoverState.New);
                cardIsNew.Add(cardId, state);
            }
            if (state.value == CardDiscoverState.Known)
                return discoveredCell;
            return state;
        }
        public void DiscoverCard(CardIdEnum cardId)
        {
            cardIsNew.TryGetOrNew(cardId).value = CardDiscoverState.Known;
        }

        public void InitDefault()
        {
        }
    }

    public static Data data;

    static Guid currentUesrId;

    public static void Reset(Guid newUserId)
    {
        if (currentUesrId == newUserId)
            return;
        // Clearing before Load makes a failed read end in a fresh Data rather than leaving the
        // previous user's data.
        data = null;
        Load(newUserId);
    }

    public static bool Load(Guid userId)
    {
        currentUesrId = userId;
        try
        {
            using (Stream stream = File.OpenRead(Path(userId)))
            {
                var formatter = new BinaryFormatter();
                data = formatter.Deserialize(stream) as Data;
            }
        }
        catch (Exception)
        {
        }
        // Returning true tells the caller that a fresh default object was created because the file
        // was missing, unreadable or not a Data.
        if (data == null)
        {
            data = new Data();
            data.InitDefault();
            return true;
        }
        // A deserialized object can carry a null list; it is replaced so readers never see null.
        if (data.dailyTaskDiscoverState == null)
            data.dailyTaskDiscoverState = new List<Data.DailyTaskAttenstionRequiredState>();
        return false;
    }

    public static void Save()
    {
        if (data == null)
            return;
        try
        {
            using (Stream stream = File.Open(Path(currentUesrId), FileMode.Create))
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, data);
                stream.Close();
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Serialization error: " + ex.Message);
            // The error is logged and then rethrown, so callers still see the failure.
            throw;
        }
    }

    static string Path(Guid userid)
    {
        return Application.persistentDataPath + "/persistent" + userid;
    }
}
