/*
 * Builds the local player's profile from UserStorage, the player's current counters, the card
 * manager and the island manager. It raises Changed with success before GetPlayerProfileData
 * returns, so listeners must be attached before the call. The Id is always 0. Dispose has nothing
 * to release.
 */
using System.Collections.Generic;
using Assets.Scripts.Cards;
using Assets.Scripts.System;
using GeneratedModel;

namespace Assets.Scripts.UI_new.Popups.PlayerProfile.DataGetters
{
    public class MyProfileDataGetter : BaseProfileDataGetter
    {
        public MyProfileDataGetter()
        {
        }

        public override void GetPlayerProfileData()
        {
            System.UserData.UserStorage userStorage = GameCore.Instance.UserStorage;
            var prefereces = GameCore.Instance.playerController.player.counters.current;
            // PlayerProfileData keeps this counters list as given rather than copying it, so the
            // profile and the player share one list.
            var playerProfile = new PlayerProfileData(prefereces);
            playerProfile.Id = 0;
            playerProfile.Name = userStorage.UserName;
            playerProfile.Rank = userStorage.Rank;
            playerProfile.MaxRank = userStorage.MaxRank;
            playerProfile.Wins = userStorage.Wins;
            playerProfile.CardsAvailable = (uint)GameCore.Instance.CardManager.GetUserCards().Count;
            playerProfile.FavoriteCardId = userStorage.FavoriteCardId;
            playerProfile.FavoriteIslandId = userStorage.FavoriteIslandId;
            playerProfile.CurrentIslandId = (uint)GameCore.Instance.IslandManager.CurrentIsland.Id;
            playerProfile.IslandsAvailable = (uint)userStorage.AvailableIslands.Count;

            List<CardData> cardDeck = GameCore.Instance.CardManager.CurrentDeck.ActiveCards;
            UserCard userCard = null;
            // Replaces the empty list the constructor made, with room for 64 entries.
            playerProfile.ProfileCardDataSet = new List<Network.Messages.ProfileCardData>(64);
            bool find = false;
            // Collapses the active deck into one entry per card, compared with ==. A first
            // occurrence adds an entry with Count 1 and the owned card's level; a repeat sets that
            // entry's Count to 2. For example, the deck [A, B, A] gives A with Count 2 and B with
            // Count 1.
            for (int i = 0; i < cardDeck.Count; i++)
            {
                for (int j = 0; j < playerProfile.ProfileCardDataSet.Count; j++)
                {
                    if (cardDeck[i] == playerProfile.ProfileCardDataSet[j].CardData)
                    {
                        playerProfile.ProfileCardDataSet[j].Count = 2;
                        find = true;
                        break;
                    }
                }

                if (find)
                {
                    // find is reset before moving on, so the next card starts its search clean.
                    find = false;
                    continue;
                }
                userCard = GameCore.Instance.CardManager.GetUserCardDataById(cardDeck[i].Id);
                Network.Messages.ProfileCardData profileCardData = new Network.Messages.ProfileCardData();
                profileCardData.CardData = cardDeck[i];
                profileCardData.Count = 1;
                profileCardData.Level = userCard.Level;
                playerProfile.ProfileCardDataSet.Add(profileCardData);
            }

            OnChanged(new ProfileDataGetterEventArgs(ProfileDataGetterEventTypeEnum.SuccessfulDataObtaining, playerProfile));
        }

        public override void Dispose()
        {
            return;
        }
    }
}
