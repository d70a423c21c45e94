// Stand-in for the game's servers (gateway, backend, battle): one player's state, seeded from seed.json, and the backend's answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandInServer
{
    readonly record struct Msg(ushort Op, byte[] Data);

    /// <summary>
    /// The player's state and the backend's rules. Payloads follow the client's readers: DataParser.cs,
    /// PlayerController.cs with src/GeneratedModel (counters, daily tasks). Not thread-safe: the caller locks.
    /// </summary>
    sealed class PlayerState
    {
        // Rank from which each league 1..13 starts, and coins for a win by league (PlayerRankConst, RewardHelper).
        static readonly ushort[] LeagueRanks = { 1, 5, 9, 14, 21, 28, 35, 44, 53, 62, 73, 84, 100 };
        static readonly uint[] CoinsForWin = { 1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 4 };

        readonly Seed _s;
        readonly Random _rng = new Random();
        readonly List<Expedition> _expeditions = new List<Expedition>();
        readonly Dictionary<uint, uint> _launches = new Dictionary<uint, uint>();
        readonly Dictionary<uint, uint> _boostersBought = new Dictionary<uint, uint>();
        readonly List<DailyTask> _tasks = new List<DailyTask>();
        readonly Dictionary<byte, int> _taskCursor = new Dictionary<byte, int>();
        readonly HashSet<CounterSeed> _changedCounters = new HashSet<CounterSeed>();
        ushort _nextExpeditionId = 1;
        // Cards of a purchase that the client has not finalized yet, and that purchase as a prepared action.
        Dictionary<uint, uint> _pendingCards;
        string _preparedAction;
        bool _canSwapTask;
        DateTime _loyaltyReset, _launchesReset, _boostersReset, _tasksReset;

        PlayerState(Seed seed) { _s = seed; }

        public static PlayerState Load(string path)
        {
            var options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
            return new PlayerState(JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), options));
        }

        PlayerSeed P => _s.Player;
        byte League => (byte)Math.Max(1, Array.FindLastIndex(LeagueRanks, r => P.Rank >= r) + 1);
        DeckSeed ActiveDeck => _s.Decks[P.ActiveDeck];
        CardSeed Card(uint id) => _s.Cards.Find(c => c.Id == id);
        UserCardSeed UserCard(uint id) => _s.UserCards.Find(c => c.Id == id);

        /// <summary>Starts each period that has run out: loyalty picks, expedition launches, boosters bought, daily tasks.</summary>
        void Tick()
        {
            var now = DateTime.UtcNow;
            if (now >= _loyaltyReset)
            {
                _s.Loyalty.Items.ForEach(i => i.Available = true);
                _loyaltyReset = now.AddSeconds(_s.Loyalty.Period);
            }
            if (now >= _launchesReset)
            {
                _launches.Clear();
                _launchesReset = now.AddSeconds(_s.Expeditions.Period);
            }
            if (now >= _boostersReset)
            {
                _boostersBought.Clear();
                _boostersReset = now.AddSeconds(_s.Shop.Period);
            }
            if (now >= _tasksReset)
            {
                NewTasks(_tasks.Count > 0);
                _tasksReset = now.AddSeconds(_s.DailyTasks.Period);
            }
        }

        static uint SecondsTo(DateTime at) => (uint)Math.Max(0, Math.Ceiling((at - DateTime.UtcNow).TotalSeconds));

        #region Login
        /// <summary>
        /// The init set that NetworkManager (all InitMessagesTypeEnum bits) and PopupLoading wait for, plus the
        /// rarity limits, in an order the client's handlers accept: islands and cards before character data, user
        /// cards and decks (the deck parser looks cards up); decks before user data (CardManager reads the current
        /// deck); expedition lines and launches before active expeditions. Each counted message is sent once.
        /// </summary>
        public List<Msg> Login()
        {
            Tick();
            var list = new List<Msg>();
            var w = new Payload().U16(_s.Islands.Count);
            foreach (var i in _s.Islands)
                w.U32(i.Id).Str(i.Name).U8(i.MinLeague);
            list.Add(new Msg(Op.IslandData, w.ToArray()));

            w = new Payload().U16(_s.Cards.Count);
            foreach (var c in _s.Cards)
                w.U32(c.Id).U8(c.Rarity).U16(c.Cost).U32(c.Type).U16(c.SpawnCount).U16(c.DeploySize).U8(c.MinLeague).U8(c.Producible ? 1 : 0);
            list.Add(new Msg(Op.CardData, w.ToArray()));

            var withStats = _s.Cards.Where(c => c.Levels != null && c.Levels.Count > 0).ToList();
            w = new Payload().U16(withStats.Count);
            foreach (var c in withStats)
                w.U32(c.Id).Str("{\"data\":[" + string.Join(",", c.Levels.Select(l => l.GetRawText())) + "]}");
            list.Add(new Msg(Op.CharacterData, w.ToArray()));

            var upgrades = new JsonArray(_s.Upgrades.Select(rarity =>
                (JsonNode)new JsonArray(rarity.Select(u => (JsonNode)new JsonObject { ["coins"] = u.Coins, ["count"] = u.Count }).ToArray())).ToArray());
            list.Add(new Msg(Op.CardUpgradeData, new Payload().Str(new JsonObject { ["data"] = upgrades }.ToJsonString()).ToArray()));

            w = new Payload();
            foreach (var l in _s.RarityLimits)
                w.U8(l.Rarity).U8(l.Limit).U32(l.Cost);
            list.Add(new Msg(Op.RarityLimits, w.ToArray()));

            w = new Payload().U16(_s.UserCards.Count);
            foreach (var c in _s.UserCards)
                w.U32(c.Id).U8(c.Level).U32(c.Count);
            list.Add(new Msg(Op.UserCardData, w.ToArray()));

            w = new Payload();
            foreach (var d in _s.Decks)
            {
                w.U8(d.Id).U32(d.Island);
                for (int i = 0; i < 30; i++)
                    w.U32(i < d.Cards.Length ? d.Cards[i] : 0);
            }
            list.Add(new Msg(Op.DeckData, w.ToArray()));

            w = new Payload().U16(_s.UserIslands.Count);
            _s.UserIslands.ForEach(i => w.U32(i));
            list.Add(new Msg(Op.UserIslands, w.ToArray()));

            list.Add(new Msg(Op.UserData, UserData()));

            var lines = _s.Expeditions.Lines;
            w = new Payload().U16(LeagueRanks.Length * lines.Count);
            for (int league = 1; league <= LeagueRanks.Length; league++)
                foreach (var l in lines)
                {
                    w.U16(league).U32(l.Line).U16(l.Cost).U32(l.Duration).I32(l.MaxPerPeriod).U32(l.MaxMultiplier).U16(l.Priority)
                        .U16(l.Cards[0]).U16(l.Cards[1]).U16(l.Coins[0]).U16(l.Coins[1]).U16(l.Premium[0]).U16(l.Premium[1]);
                    foreach (var p in l.Probabilities)
                        w.F32(p);
                }
            list.Add(new Msg(Op.ExpeditionLines, w.ToArray()));

            w = new Payload().U32(SecondsTo(_launchesReset)).U16(_launches.Count);
            foreach (var kv in _launches)
                w.U32(kv.Key).U32(kv.Value);
            list.Add(new Msg(Op.LaunchesPerPeriod, w.ToArray()));

            w = new Payload().U16(_expeditions.Count);
            _expeditions.ForEach(e => WriteExpedition(w, e));
            list.Add(new Msg(Op.ActiveExpeditions, w.ToArray()));

            w = new Payload().U16(_s.Loyalty.TryCosts.Count);
            foreach (var t in _s.Loyalty.TryCosts)
                w.U16(t.Try).U16(Array.IndexOf(Currencies, t.Currency)).U16((int)t.Cost);
            list.Add(new Msg(Op.LoyaltyTryCost, w.ToArray()));

            list.Add(new Msg(Op.LoyaltyTries, LoyaltyTries()));

            var shop = _s.Shop;
            w = new Payload().I32(shop.MaxSame).I32(shop.CostIncreaseMax).I32((int)SecondsTo(_boostersReset)).U16(shop.Products.Count);
            foreach (var p in shop.Products)
                w.U32(p.Id).Str(p.Description.GetRawText()).U32(p.Cost).I64(shop.TimeLeft);
            list.Add(new Msg(Op.InternalProducts, w.ToArray()));
            w = new Payload().U16(shop.External.Count);
            foreach (var p in shop.External)
                w.Str(p.Id).U32(p.Consumable).Str(p.Description.GetRawText()).I64(shop.TimeLeft);
            list.Add(new Msg(Op.ExternalProducts, w.ToArray()));
            list.Add(new Msg(Op.ProductsPresentation,
                new Payload().Str(new JsonObject { ["order"] = new JsonArray(shop.Order.Select(o => (JsonNode)o).ToArray()) }.ToJsonString()).ToArray()));

            list.Add(new Msg(Op.Counters, CounterList(_s.Counters)));
            _changedCounters.Clear();
            list.Add(new Msg(Op.DailyTasks, DailyTasks()));
            // Picks and rewards are settled when they happen; only a purchase's cards wait for the client's finalize.
            list.Add(new Msg(Op.PreparedAction, new Payload().Str(_preparedAction ?? "{}").ToArray()));
            return list;
        }

        byte[] UserData()
        {
            var w = new Payload().Str(P.Name).U8(P.ActiveDeck).U16(P.Rank).U8(League).U32(P.Coins).U8(P.Oil).U32(P.Premium)
                .U8(0).I32(0).U64(0).U8(P.MaxOil).U32(P.Region).U64(Place(true)).U64(Place(false))
                .I64(0).I64(0).I64(0).I64(0).U16(P.MaxRank).U32(P.Wins).U32(P.FavoriteCard).U32(P.FavoriteIsland)
                .U16(_boostersBought.Count);
            foreach (var kv in _boostersBought)
                w.U32(kv.Key).U32(kv.Value);
            return w.U64(P.LeaderboardId).U32(P.SupportId).ToArray();
        }

        byte[] LoyaltyTries()
        {
            var w = new Payload().U32(SecondsTo(_loyaltyReset)).U16(_s.Loyalty.Items.Count);
            foreach (var i in _s.Loyalty.Items)
                w.U32(i.Id).Str(i.Reward.GetRawText()).U8(i.Available ? 1 : 0);
            return w.ToArray();
        }

        static byte[] CounterList(IEnumerable<CounterSeed> counters)
        {
            var list = counters.ToList();
            var w = new Payload().U16(list.Count);
            list.ForEach(c => w.U8(c.Type).U32(c.Aux).I32(c.Value));
            return w.ToArray();
        }
        #endregion

        #region Requests
        /// <summary>Answers one backend request, updating the state; null for a request it does not know.</summary>
        public List<Msg> Handle(ushort op, byte[] data)
        {
            Tick();
            var r = Wire.Reader(data);
            var replies = new List<Msg>();
            switch (op)
            {
                case Op.UpdateDeck:
                    replies.Add(new Msg(Op.DeckUpdated, UpdateDeck(r)));
                    break;
                case Op.SetActiveDeck:
                    byte deckId = r.ReadByte();
                    int deck = _s.Decks.FindIndex(d => d.Id == deckId);
                    if (deck >= 0)
                        P.ActiveDeck = (byte)deck;
                    replies.Add(new Msg(Op.ActiveDeckSet, new Payload().U8(deck >= 0 ? 0 : 4).ToArray()));
                    break;
                case Op.UpdateUserName:
                    var name = r.ReadStr().Trim(' ');
                    if (name.Length >= 2)
                        P.Name = name;
                    replies.Add(new Msg(Op.UserNameUpdated, new Payload().U8(name.Length >= 2 ? 0 : 31).ToArray()));
                    break;
                case Op.UpgradeCard:
                    uint card = r.ReadUInt32();
                    replies.Add(new Msg(Op.CardUpgraded, new Payload().U32(card).U8(Upgrade(card)).ToArray()));
                    break;
                case Op.LaunchExpedition:
                    replies.Add(Launch(r.ReadUInt32(), r.ReadInt32()));
                    break;
                case Op.FinishExpedition:
                    replies.Add(new Msg(Op.ExpeditionFinished, FinishExpedition(r.ReadUInt16())));
                    break;
                case Op.PickExpeditionReward:
                    ushort expedition = r.ReadUInt16();
                    replies.Add(new Msg(Op.ExpeditionRewardPicked, new Payload().U16(expedition).U8(PickExpeditionReward(expedition, ReadUpgrades(r))).ToArray()));
                    break;
                case Op.GetLeaderBoard:
                    replies.Add(new Msg(Op.LeaderBoard, LeaderBoard(r.ReadByte() != 0)));
                    break;
                case Op.GetUserProfile:
                    replies.Add(new Msg(Op.UserProfile, Profile(r.ReadUInt64())));
                    break;
                case Op.FetchInternalProduct:
                    uint product = r.ReadUInt32(), request = r.ReadUInt32();
                    byte result = Buy(product, out var delta);
                    replies.Add(new Msg(Op.InternalProductFetched, new Payload().U32(product).U32(request).Str(delta).U8(result).ToArray()));
                    break;
                case Op.PurchaseStart:
                    // A listed store product may be bought (0); any other is not available (25).
                    string external = r.ReadStr();
                    replies.Add(new Msg(Op.PurchaseStarted, new Payload().Str(external).U8(_s.Shop.External.Exists(p => p.Id == external) ? 0 : 25).ToArray()));
                    break;
                case Op.PurchaseDone:
                    // The stand-in cannot check a store's receipt, so it grants nothing (PurchaseExternalError).
                    string paid = r.ReadStr();
                    replies.Add(new Msg(Op.PurchaseValidated, new Payload().Str(paid).U32(r.ReadUInt32()).U8(24).Str("").Str("{}").ToArray()));
                    break;
                case Op.FinalizePreparedAction:
                    TakeCards(_pendingCards ?? new Dictionary<uint, uint>());
                    _pendingCards = null;
                    _preparedAction = null;
                    foreach (var kv in ReadUpgrades(r))
                        for (uint i = 0; i < kv.Value; i++)
                            Upgrade(kv.Key);
                    replies.Add(new Msg(Op.PreparedActionFinalized, new Payload().U8(0).ToArray()));
                    break;
                case Op.PickLoyaltyItem:
                case Op.AddPickLoyaltyItem:
                    replies.Add(PickLoyalty());
                    break;
                case Op.GetLoyaltyItems:
                    replies.Add(new Msg(Op.LoyaltyTries, LoyaltyTries()));
                    break;
                case Op.SwapTask:
                    replies.Add(SwapTask(r.ReadByte()));
                    break;
                case Op.CompleteTask:
                    replies.Add(CompleteTask(r.ReadByte()));
                    break;
                case Op.RefreshTasks:
                    replies.Add(new Msg(Op.DailyTasks, DailyTasks()));
                    break;
                case Op.PushToken:
                    replies.Add(new Msg(Op.PushTokenUpdated, new Payload().U8(0).ToArray()));
                    break;
                case Op.NegativeReview:
                    break;
                default:
                    return null;
            }
            if (_changedCounters.Count > 0)
            {
                replies.Add(new Msg(Op.CountersUpdate, CounterList(_changedCounters)));
                _changedCounters.Clear();
            }
            return replies;
        }

        /// <summary>Keeps the deck when every card is known, owned and within its rarity's limit, on an owned island.</summary>
        byte[] UpdateDeck(BinaryReader r)
        {
            byte id = r.ReadByte();
            uint island = r.ReadUInt32();
            var cards = new uint[30];
            for (int i = 0; i < cards.Length; i++)
                cards[i] = r.ReadUInt32();

            var deck = _s.Decks.Find(d => d.Id == id);
            byte result = deck == null ? (byte)4 : !_s.UserIslands.Contains(island) ? (byte)27 : (byte)0;
            uint problem = 0;
            foreach (var g in cards.Where(c => c != 0).GroupBy(c => c))
            {
                if (result != 0)
                    break;
                var card = Card(g.Key);
                if (card == null || UserCard(g.Key) == null)
                    result = 4;
                else if (g.Count() > (_s.RarityLimits.Find(l => l.Rarity == card.Rarity)?.Limit ?? 0))
                    result = 20;
                problem = result != 0 ? g.Key : 0;
            }
            if (result == 0)
            {
                deck.Island = island;
                deck.Cards = cards;
            }
            return new Payload().U8(result).U32(problem).ToArray();
        }

        /// <summary>One level up for the coins and copies the upgrade table asks at the card's level.</summary>
        byte Upgrade(uint id)
        {
            var owned = UserCard(id);
            var card = Card(id);
            if (owned == null || card == null)
                return 22;
            var table = _s.Upgrades[card.Rarity];
            if (owned.Level >= (card.Levels?.Count ?? 1) || owned.Level > table.Count)
                return 6;
            var step = table[owned.Level - 1];
            if (owned.Count < step.Count || P.Coins < step.Coins)
                return 5;
            owned.Level++;
            owned.Count -= step.Count;
            P.Coins -= step.Coins;
            Bump(10, 0, 1);
            return 0;
        }

        /// <summary>
        /// Bought cards as the client takes them (PurchasedCard): copies up to what the card's next upgrade needs join the
        /// collection, the rest are exchanged for coins at the rarity's return cost.
        /// </summary>
        void TakeCards(Dictionary<uint, uint> cards)
        {
            foreach (var kv in cards)
            {
                var card = Card(kv.Key);
                var owned = UserCard(kv.Key);
                var table = _s.Upgrades[card.Rarity];
                int level = owned?.Level ?? 1;
                uint wanted = level <= table.Count ? (uint)Math.Max(0, table[level - 1].Count - (long)(owned?.Count ?? 0)) : 0;
                uint received = Math.Min(kv.Value, wanted);
                if (received > 0)
                    AddCards(kv.Key, received);
                Gain("coins", (kv.Value - received) * (_s.RarityLimits.Find(l => l.Rarity == card.Rarity)?.Cost ?? 0));
            }
        }

        static Dictionary<uint, uint> ReadUpgrades(BinaryReader r)
        {
            var result = new Dictionary<uint, uint>();
            for (int n = r.ReadUInt16(); n > 0; n--)
                result[r.ReadUInt32()] = r.ReadUInt32();
            return result;
        }

        void AddCards(uint id, uint count)
        {
            var owned = UserCard(id);
            if (owned == null)
                _s.UserCards.Add(owned = new UserCardSeed { Id = id, Level = 1 });
            owned.Count += count;
        }

        static readonly string[] Currencies = { "oil", "coins", "premium" };

        bool Pay(string currency, uint amount)
        {
            uint have = currency == "oil" ? P.Oil : currency == "coins" ? P.Coins : P.Premium;
            if (have < amount)
                return false;
            Gain(currency, -(long)amount);
            return true;
        }

        void Gain(string currency, long amount)
        {
            if (currency == "oil")
                P.Oil = (byte)Math.Clamp(P.Oil + amount, 0, 255);
            else if (currency == "coins")
                P.Coins = (uint)Math.Max(0, P.Coins + amount);
            else
                P.Premium = (uint)Math.Max(0, P.Premium + amount);
        }

        uint RandomCard(int rarity)
        {
            var pool = _s.Cards.Where(c => c.Producible && c.Rarity == rarity && c.MinLeague <= League).ToList();
            if (pool.Count == 0)
                pool = _s.Cards.Where(c => c.Producible).ToList();
            return pool[_rng.Next(pool.Count)].Id;
        }

        void Bump(byte type, uint aux, int delta, bool reset = false)
        {
            var counter = _s.Counters.Find(c => c.Type == type && c.Aux == aux);
            if (counter == null)
                return;
            counter.Value = reset ? 0 : counter.Value + delta;
            _changedCounters.Add(counter);
        }
        #endregion

        #region Expeditions
        Msg Launch(uint lineId, int multiplier)
        {
            var line = _s.Expeditions.Lines.Find(l => l.Line == lineId);
            _launches.TryGetValue(lineId, out uint launched);
            byte reason = line == null || multiplier < 1 || multiplier > line.MaxMultiplier || _expeditions.Count > 0 ? (byte)9
                : line.MaxPerPeriod != -1 && launched + multiplier > line.MaxPerPeriod ? (byte)34
                : P.Oil < line.Cost * multiplier ? (byte)8 : (byte)0;
            if (reason != 0)
                return new Msg(Op.ExpeditionLaunchFailed, new Payload().U8(reason).ToArray());

            P.Oil -= (byte)(line.Cost * multiplier);
            if (line.MaxPerPeriod != -1)
                _launches[lineId] = launched + (uint)multiplier;
            var e = new Expedition
            {
                Id = _nextExpeditionId++, Line = lineId, League = League, FinishAt = DateTime.UtcNow.AddSeconds(line.Duration),
                PremiumRaw = (int)(line.PremiumPer10Minutes * 65536),
                Coins = (uint)(_rng.Next(line.Coins[0], line.Coins[1] + 1) * multiplier),
                Premium = (uint)(_rng.Next(line.Premium[0], line.Premium[1] + 1) * multiplier),
            };
            var rewards = new JsonArray();
            if (e.Coins > 0)
                rewards.Add(new JsonObject { ["Type"] = 1, ["Count"] = e.Coins });
            if (e.Premium > 0)
                rewards.Add(new JsonObject { ["Type"] = 2, ["Count"] = e.Premium });
            for (int n = _rng.Next(line.Cards[0], line.Cards[1] + 1) * multiplier; n > 0; n--)
            {
                double roll = _rng.NextDouble();
                int rarity = 0;
                while (rarity < 3 && roll >= line.Probabilities[rarity])
                    roll -= line.Probabilities[rarity++];
                uint card = RandomCard(rarity);
                e.Cards[card] = e.Cards.GetValueOrDefault(card) + 1;
            }
            foreach (var kv in e.Cards)
                rewards.Add(new JsonObject { ["Type"] = 3, ["Card"] = new JsonObject { ["Id"] = kv.Key }, ["Count"] = kv.Value });
            e.Rewards = new JsonObject { ["data"] = rewards, ["multiplier"] = multiplier }.ToJsonString();
            _expeditions.Add(e);
            Bump(13, 0, multiplier);
            Bump(13, lineId, multiplier);

            var w = new Payload();
            WriteExpedition(w, e);
            return new Msg(Op.ExpeditionLaunched, w.ToArray());
        }

        static void WriteExpedition(Payload w, Expedition e)
        {
            w.U16(e.Id).U32(e.Line).U32(SecondsTo(e.FinishAt)).Str(e.Rewards).U32((uint)e.PremiumRaw).U16(e.League);
        }

        /// <summary>The premium to end it now: each started 600 seconds left cost the line's rate (ExpeditionManager).</summary>
        static uint PremiumToFinish(Expedition e)
        {
            return (uint)Math.Ceiling(SecondsTo(e.FinishAt) / 600d * (e.PremiumRaw / 65536d));
        }

        byte[] FinishExpedition(ushort id)
        {
            var e = _expeditions.Find(x => x.Id == id);
            uint cost = e == null ? 0 : PremiumToFinish(e);
            byte result = e == null ? (byte)7 : !Pay("premium", cost) ? (byte)2 : (byte)0;
            if (result == 0)
                e.FinishAt = DateTime.UtcNow;
            return new Payload().U16(id).U16((int)cost).U8(result).ToArray();
        }

        byte PickExpeditionReward(ushort id, Dictionary<uint, uint> upgrades)
        {
            var e = _expeditions.Find(x => x.Id == id);
            if (e == null)
                return 7;
            if (!Pay("premium", PremiumToFinish(e)))
                return 2;
            Gain("coins", e.Coins);
            Gain("premium", e.Premium);
            foreach (var kv in e.Cards)
                AddCards(kv.Key, kv.Value);
            foreach (var kv in upgrades)
                for (uint i = 0; i < kv.Value; i++)
                    Upgrade(kv.Key);
            _expeditions.Remove(e);
            return 0;
        }
        #endregion

        #region Shop and loyalty
        static int Int(JsonElement e, string name) => e.TryGetProperty(name, out var v) ? v.GetInt32() : 0;

        /// <summary>
        /// Buys an internal product for coins or premium (its "For"), at the client's booster price, and grants its
        /// currencies at once, its cards at the client's finalize. The delta JSON is what DataParser.ParsePurchasedProduct reads.
        /// </summary>
        byte Buy(uint id, out string delta)
        {
            delta = "{}";
            var product = _s.Shop.Products.Find(p => p.Id == id);
            if (product == null)
                return 25;
            var d = product.Description;
            string currency = Int(d, "For") == 1 ? "premium" : Int(d, "For") == 2 ? "coins" : null;
            if (currency == null)
                return 25;

            uint cost = product.Cost, booster = 0, bought = 0;
            if (Int(d, "GroupType") == 2)
            {
                var b = d.GetProperty("Booster");
                booster = (uint)Int(b, "Index");
                bought = _boostersBought.GetValueOrDefault(booster);
                int max = Int(b, "MaxCount") == 0 ? _s.Shop.MaxSame : Int(b, "MaxCount");
                int cap = Int(b, "CostIncreaseMaxCount") == -1 ? _s.Shop.CostIncreaseMax : Int(b, "CostIncreaseMaxCount");
                if (max > 0 && bought >= max)
                    return 29;
                if (cap > 0)
                    cost = (uint)(cost + cost * (Int(b, "SubsequentBaseCostMultiplier") / 65536d) * Math.Min(bought, (uint)cap));
            }

            long coins = 0, oil = 0, premium = 0;
            var cards = new Dictionary<uint, uint>();
            foreach (var part in d.GetProperty("data").EnumerateArray())
                switch (Int(part, "PartType"))
                {
                    case 1: coins += Int(part.GetProperty("Coins"), "Amount"); break;
                    case 3: oil += Int(part.GetProperty("Oil"), "Amount"); break;
                    case 4: premium += Int(part.GetProperty("Premium"), "Amount"); break;
                    case 2:
                        foreach (var set in part.GetProperty("Cards").GetProperty("Contains").EnumerateArray())
                            for (int n = Int(set, "Count"); n > 0; n--)
                            {
                                uint card = RandomCard(Int(set, "Rarity"));
                                cards[card] = cards.GetValueOrDefault(card) + 1;
                            }
                        break;
                }
            if (P.Oil + oil > P.MaxOil)
                return 28;
            if (!Pay(currency, cost))
                return 26;

            Gain("coins", coins);
            Gain("oil", oil);
            Gain("premium", premium);
            if (booster != 0)
                _boostersBought[booster] = bought + 1;
            if (currency == "coins")
                coins -= cost;
            else
                premium -= cost;
            JsonArray CardList() => new JsonArray(cards.Select(kv => (JsonNode)new JsonObject { ["id"] = kv.Key, ["quantity"] = kv.Value }).ToArray());
            delta = new JsonObject { ["coins"] = coins, ["oil"] = oil, ["premium"] = premium, ["cards"] = CardList() }.ToJsonString();
            if (cards.Count > 0)
            {
                // The cards are granted by the finalize; until then each login offers them again (PreparedActionInternal).
                _pendingCards = cards;
                var none = new JsonObject { ["coins"] = 0, ["oil"] = 0, ["premium"] = 0 };
                _preparedAction = new JsonObject
                {
                    ["type"] = 2, ["withdrawn"] = none.DeepClone(), ["internal"] = new JsonObject
                    {
                        ["productId"] = id, ["product"] = new JsonObject { ["reward"] = new JsonObject { ["added"] = new JsonObject { ["currency"] = none, ["cards"] = CardList() } } },
                    },
                }.ToJsonString();
            }
            return 0;
        }

        /// <summary>A random item still available this period, for the price of the next try; its currency is granted at once, its cards at the finalize.</summary>
        Msg PickLoyalty()
        {
            var items = _s.Loyalty.Items;
            var available = items.Where(i => i.Available).ToList();
            var price = _s.Loyalty.TryCosts.Find(t => t.Try == items.Count(i => !i.Available) + 1);
            byte reason = available.Count == 0 || price == null ? (byte)15 : !Pay(price.Currency, price.Cost) ? (byte)16 : (byte)0;
            if (reason != 0)
                return new Msg(Op.PickLoyaltyItemFailed, new Payload().U8(reason).ToArray());

            var item = available[_rng.Next(available.Count)];
            item.Available = false;
            if (item.Reward.TryGetProperty("currency", out var currency))
                foreach (var name in Currencies)
                    Gain(name, Int(currency, name));
            // TakeCards at the finalize splits them as the popup's exchange does.
            if (item.Reward.TryGetProperty("cards", out var cards))
                foreach (var card in cards.EnumerateArray())
                {
                    uint id = (uint)Int(card, "id");
                    _pendingCards ??= new Dictionary<uint, uint>();
                    _pendingCards[id] = _pendingCards.GetValueOrDefault(id) + (uint)Int(card, "quantity");
                }
            return new Msg(Op.PickLoyaltyItemSucceeded, new Payload().U32(item.Id).ToArray());
        }
        #endregion

        #region Rating and profile
        /// <summary>Everyone by rating, best first. The client reads a row's rating, and the player's own, as the 1-based place.</summary>
        List<(ulong Id, string Name, ulong Rating, uint Region, ushort Rank)> Ladder(bool regional)
        {
            var rows = _s.Rivals.Select(x => (x.Id, x.Name, x.Rating, x.Region, x.Rank)).ToList();
            rows.Add((P.LeaderboardId, P.Name, regional ? P.RegionalRating : P.GlobalRating, P.Region, P.Rank));
            return rows.Where(x => !regional || x.Region == P.Region).OrderByDescending(x => x.Rating).ToList();
        }

        ulong Place(bool regional) => (ulong)Ladder(regional).FindIndex(x => x.Id == P.LeaderboardId) + 1;

        byte[] LeaderBoard(bool regional)
        {
            var rows = Ladder(regional);
            var w = new Payload().U16(rows.Count);
            // MinValue + 1 is the client's "no change" marker for both deltas.
            for (int i = 0; i < rows.Count; i++)
                w.U64((ulong)i + 1).I64(long.MinValue + 1).U32(rows[i].Region).U64(rows[i].Id).Str(rows[i].Name).U32(rows[i].Rank).I32(int.MinValue + 1);
            return w.ToArray();
        }

        byte[] Profile(ulong id)
        {
            var w = new Payload().U64(id);
            if (id == P.LeaderboardId)
            {
                var deck = ActiveDeck.Cards.Where(c => c != 0).GroupBy(c => c).ToList();
                w.U16(P.MaxRank).U32(P.Wins).U32((uint)_s.UserCards.Count).U32(P.FavoriteCard).U32(P.FavoriteIsland)
                    .U32(ActiveDeck.Island).U32((uint)_s.UserIslands.Count).U16(deck.Count);
                deck.ForEach(g => w.U32(g.Key).U8(g.Count()).U8(UserCard(g.Key)?.Level ?? 1));
                return w.ToArray().Concat(CounterList(_s.Counters)).ToArray();
            }
            var rival = _s.Rivals.Find(x => x.Id == id) ?? new RivalSeed { Cards = new List<uint[]>() };
            w.U16(rival.MaxRank).U32(rival.Wins).U32((uint)rival.Cards.Count).U32(rival.FavoriteCard).U32(rival.FavoriteIsland)
                .U32(rival.Island).U32(1).U16(rival.Cards.Count);
            rival.Cards.ForEach(c => w.U32(c[0]).U8((int)c[1]).U8((int)c[2]));
            return w.U16(0).ToArray();
        }
        #endregion

        #region Daily tasks
        /// <summary>One task per group of the pool, in the group's next entry; start values are the counters now.</summary>
        void NewTasks(bool advance)
        {
            _tasks.Clear();
            byte idx = 0;
            foreach (var group in _s.DailyTasks.Pool.Select(t => t.Group).Distinct())
            {
                if (advance)
                    _taskCursor[group] = _taskCursor.GetValueOrDefault(group) + 1;
                _tasks.Add(NewTask(idx++, group));
            }
            _canSwapTask = true;
        }

        DailyTask NewTask(byte idx, byte group)
        {
            var entries = _s.DailyTasks.Pool.Where(t => t.Group == group).ToList();
            var seed = entries[_taskCursor.GetValueOrDefault(group) % entries.Count];
            int start = _s.Counters.Find(c => c.Type == seed.CounterType && c.Aux == seed.CounterAux)?.Value ?? 0;
            return new DailyTask { Idx = idx, Seed = seed, Start = start };
        }

        static Payload WriteTask(Payload w, DailyTask t)
        {
            w.U8(t.Idx).U8(t.Seed.Group).U8(t.Seed.Type).U8(t.Seed.CounterType).U32(t.Seed.CounterAux)
                .I32(t.Start).I32(t.Start + t.Seed.Goal).U8(t.State);
            return WriteRewards(w, t.Seed.Rewards);
        }

        static Payload WriteRewards(Payload w, List<RewardSeed> rewards)
        {
            w.U16(rewards.Count);
            rewards.ForEach(x => w.U8(x.Type).U8(x.Rarity).U32(x.Aux).U32(x.Count));
            return w;
        }

        byte[] DailyTasks()
        {
            var w = new Payload().U32(SecondsTo(_tasksReset)).U8(_canSwapTask ? 1 : 0).U16(_tasks.Count);
            _tasks.ForEach(t => WriteTask(w, t));
            return w.ToArray();
        }

        /// <summary>Once a period, an unfinished task is replaced by the next entry of its group.</summary>
        Msg SwapTask(byte idx)
        {
            var task = _tasks.Find(t => t.Idx == idx);
            byte error = task == null ? (byte)3 : !_canSwapTask ? (byte)1 : task.State == 2 ? (byte)2 : (byte)0;
            if (error == 0 && _s.DailyTasks.Pool.Count(t => t.Group == task.Seed.Group) < 2)
                error = 3;
            if (error != 0)
                return new Msg(Op.TaskSwapFailed, new Payload().U8(idx).U8(error).ToArray());
            _taskCursor[task.Seed.Group] = _taskCursor.GetValueOrDefault(task.Seed.Group) + 1;
            var fresh = NewTask(idx, task.Seed.Group);
            _tasks[_tasks.IndexOf(task)] = fresh;
            _canSwapTask = false;
            return new Msg(Op.TaskSwapped, WriteTask(new Payload().U8(idx), fresh).ToArray());
        }

        /// <summary>A task whose counter reached its target is completed once and its rewards granted.</summary>
        Msg CompleteTask(byte idx)
        {
            var task = _tasks.Find(t => t.Idx == idx);
            int value = task == null ? 0 : _s.Counters.Find(c => c.Type == task.Seed.CounterType && c.Aux == task.Seed.CounterAux)?.Value ?? 0;
            byte error = task == null ? (byte)3 : task.State == 2 ? (byte)1 : value < task.Start + task.Seed.Goal ? (byte)2 : (byte)0;
            if (error != 0)
                return new Msg(Op.TaskCompletionFailed, new Payload().U8(idx).U8(error).ToArray());
            task.State = 2;
            foreach (var x in task.Seed.Rewards)
                if (x.Type == 3)
                    TakeCards(new Dictionary<uint, uint> { [x.Aux] = x.Count }); // as PopupDailyTaskCardReward shows them
                else
                    Gain(Currencies[x.Type == 0 ? 1 : x.Type == 1 ? 0 : 2], x.Count);
            Bump(17, 0, 1);
            return new Msg(Op.TaskCompleted, WriteRewards(new Payload().U8(idx), task.Seed.Rewards).ToArray());
        }
        #endregion

        #region Battle
        public byte[] CombatSearching() => new Payload().U32(_s.Battle.SearchSeconds).ToArray();

        /// <summary>A found combat on the given battle address, against the seed's opponent; cards to preload are the active deck's.</summary>
        public byte[] CombatFound(Guid combatId, string ip, int port)
        {
            var cards = ActiveDeck.Cards.Where(c => c != 0).Distinct().ToList();
            var w = new Payload().I32(0).Guid(combatId).Str(ip).U16(port).Str(_s.Battle.EnemyName).U32(_s.Battle.EnemyIsland).U16(cards.Count);
            cards.ForEach(c => w.U32(c));
            return w.ToArray();
        }

        /// <summary>The player is White; both sides get the seed's scenario; the opponent's rank and league close it.</summary>
        public byte[] CombatPrepare(uint deckSeed)
        {
            var scenario = _s.Battle.Scenario.GetRawText();
            return new Payload().I32(0).U32(deckSeed).U8(0).Str(scenario).Str(scenario).U16(_s.Battle.EnemyRank).U8(League).ToArray();
        }

        /// <summary>
        /// The drop echoed for the player, spawning a few ticks after the client's tick; a card outside the active
        /// deck is denied (card id 0).
        /// </summary>
        public byte[] DropCard(byte[] data)
        {
            var r = Wire.Reader(data);
            uint id = r.ReadUInt32();
            ushort tick = r.ReadUInt16();
            byte x = r.ReadByte(), y = r.ReadByte(), dropId = r.ReadByte();
            var card = ActiveDeck.Cards.Contains(id) ? Card(id) : null;
            return new Payload().U8(0).U32(card == null ? 0 : id).U16(UserCard(id)?.Level ?? 1).U16(tick + _s.Battle.DropDelayTicks)
                .U8(x).U8(y).U8(dropId).U16(card?.Cost ?? 0).ToArray();
        }

        /// <summary>The client's own reward rules (RewardHelper) applied to the state, so the next login agrees with it.</summary>
        public void EndCombat(bool won, byte winnerHp)
        {
            Bump(0, 0, 1);
            if (won)
            {
                P.Wins++;
                P.Coins += CoinsForWin[Math.Min(League, (byte)13)];
                Gain("oil", winnerHp < 50 ? 2 : 3);
                P.Rank++;
                P.MaxRank = Math.Max(P.MaxRank, P.Rank);
                Bump(0, 1, 1);
                Bump(0, 2, 1);
            }
            else
            {
                Gain("oil", winnerHp < 50 ? 1 : 0);
                P.Rank = (ushort)Math.Max(1, P.Rank - 1);
                Bump(0, 2, 0, true);
            }
            P.Oil = Math.Min(P.Oil, P.MaxOil);
            _changedCounters.Clear();
        }
        #endregion

        sealed class Expedition
        {
            public ushort Id, League;
            public uint Line, Coins, Premium;
            public int PremiumRaw;
            public DateTime FinishAt;
            public string Rewards;
            public readonly Dictionary<uint, uint> Cards = new Dictionary<uint, uint>();
        }

        sealed class DailyTask
        {
            public byte Idx, State;
            public TaskSeed Seed;
            public int Start;
        }
    }

    #region Seed (seed.json)
    sealed class Seed
    {
        public PlayerSeed Player;
        public List<IslandSeed> Islands;
        public List<uint> UserIslands;
        public List<CardSeed> Cards;
        public List<UserCardSeed> UserCards;
        public List<DeckSeed> Decks;
        public List<List<UpgradeStep>> Upgrades;
        public List<RarityLimit> RarityLimits;
        public ExpeditionsSeed Expeditions;
        public LoyaltySeed Loyalty;
        public ShopSeed Shop;
        public List<CounterSeed> Counters;
        public TasksSeed DailyTasks;
        public BattleSeed Battle;
        public List<RivalSeed> Rivals;
    }

    sealed class PlayerSeed
    {
        public string Name;
        public byte ActiveDeck, Oil, MaxOil;
        public ushort Rank, MaxRank;
        public uint Coins, Premium, Region, Wins, FavoriteCard, FavoriteIsland, SupportId;
        public ulong RegionalRating, GlobalRating, LeaderboardId;
    }

    sealed class IslandSeed { public uint Id; public string Name; public byte MinLeague; }

    /// <summary>A card as CardData holds it; Levels are the character stats per level that DataStorage parses.</summary>
    sealed class CardSeed
    {
        public uint Id, Type;
        public byte Rarity, MinLeague;
        public ushort Cost, SpawnCount, DeploySize;
        public bool Producible;
        public List<JsonElement> Levels;
    }

    sealed class UserCardSeed { public uint Id, Count; public byte Level; }
    sealed class DeckSeed { public byte Id; public uint Island; public uint[] Cards; }
    sealed class UpgradeStep { public uint Coins; public ushort Count; }
    sealed class RarityLimit { public byte Rarity, Limit; public uint Cost; }
    sealed class ExpeditionsSeed { public int Period; public List<LineSeed> Lines; }

    sealed class LineSeed
    {
        public uint Line, Duration, MaxMultiplier;
        public ushort Cost, Priority;
        public int MaxPerPeriod;
        public double PremiumPer10Minutes;
        public ushort[] Cards, Coins, Premium;
        public float[] Probabilities;
    }

    sealed class LoyaltySeed { public int Period; public List<LoyaltyItem> Items; public List<TryCost> TryCosts; }
    sealed class LoyaltyItem { public uint Id; public JsonElement Reward; public bool Available; }
    sealed class TryCost { public ushort Try; public string Currency; public uint Cost; }

    sealed class ShopSeed
    {
        public int MaxSame, CostIncreaseMax, Period;
        public long TimeLeft;
        public List<ProductSeed> Products;
        public List<ExternalSeed> External;
        public List<int> Order;
    }

    sealed class ProductSeed { public uint Id, Cost; public JsonElement Description; }
    sealed class ExternalSeed { public string Id; public uint Consumable; public JsonElement Description; }
    sealed class CounterSeed { public byte Type; public uint Aux; public int Value; }
    sealed class TasksSeed { public int Period; public List<TaskSeed> Pool; }

    sealed class TaskSeed
    {
        public byte Group, Type, CounterType;
        public uint CounterAux;
        public int Goal;
        public List<RewardSeed> Rewards;
    }

    sealed class RewardSeed { public byte Type, Rarity; public uint Aux, Count; }

    sealed class BattleSeed
    {
        public string EnemyName;
        public uint EnemyIsland, SearchSeconds;
        public ushort EnemyRank, DropDelayTicks;
        public JsonElement Scenario;
    }

    sealed class RivalSeed
    {
        public ulong Id, Rating;
        public string Name;
        public uint Region, Wins, FavoriteCard, FavoriteIsland, Island;
        public ushort Rank, MaxRank;
        public List<uint[]> Cards;
    }
    #endregion
}
