/*
 * Runs loyalty reward picking against the backend. Try prices and the reward list arrive in
 * messages. Picks are requested with PickLoyaltyItem or AddPickLoyaltyItem, and each confirmed
 * pick is held in _rewardsInProgress. A finalize request then either commits the held picks or, on
 * failure, re-enables them and refunds their try costs. The price of the next try comes from how
 * many rewards are unavailable, so the order of Enable and refund calls matters. A countdown to
 * the next loyalty screen is set by the server and reduced by the app's seconds-passed events.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using EventRaiser = Assets.Scripts.Shared.EventRaiser;
using Assets.Scripts.System.PreparedActions;
using Assets.Scripts.System.Rating;
using Assets.Scripts.System.RewardingSystem;
using Assets.Scripts.UI_new.Popups.Message;
using Assets.Scripts.Utility;
using UnityEngine;

namespace Assets.Scripts.System.Loyalty
{
    public class LoyaltyManager
    {
        public LoyaltyManagerEvents LoyaltyManagerEvents { get; private set; }

        /// <summary>
        /// Keyed by try number. GetCurrentTryCost computes that number starting from 1.
        /// </summary>
        private Dictionary<ushort, TryCost> _tryCostDict;

        /// <summary>
        /// A SortedList, so Values come out in ascending reward id order.
        /// </summary>
        private SortedList<uint, LoyaltyReward> _rewards;
        /// <summary>
        /// Picks the server has confirmed but that have not yet been finalized or reverted.
        /// </summary>
        private List<LoyaltyReward> _rewardsInProgress;

        private RewardResources _preparedResources;

        /// <summary>
        /// Seconds left, set by the server. It can go below zero because of the decrement, and the
        /// getter clamps it.
        /// </summary>
        private int timeToNextLoyalty;

        public LoyaltyManager()
        {
            _tryCostDict = new Dictionary<ushort, TryCost>(10);
            _rewards = new SortedList<uint, LoyaltyReward>(10);
            _rewardsInProgress = new List<LoyaltyReward>(10);

            LoyaltyManagerEvents = new LoyaltyManagerEvents();

            MessageManager.Instance.MessageReceived += OnMessageReceived;

            EventRaiser.ApplicationEvents.secondsPassed.Listen((val)=>
            {
                timeToNextLoyalty -= val;
            });
        }

        /// <summary>
        /// Clears only the in-progress list. Availability flags on the rewards stay as they are.
        /// </summary>
        public void Reset()
        {
            _rewardsInProgress.Clear();
        }

        /// <summary>
        /// Returns the SortedList's live Values view, not a copy.
        /// </summary>
        public IList<LoyaltyReward> GetLoyaltyRewards()
        {
            return _rewards.Values;
        }

        public IList<LoyaltyReward> GetAvailableLoyaltyRewards()
        {
            return GetLoyaltyRewardsByAvailability(true);
        }

        public IList<LoyaltyReward> GetUnavailableLoyaltyRewards()
        {
            return GetLoyaltyRewardsByAvailability(false);
        }

        /// <summary>
        /// The try number is 1 plus the count of unavailable rewards. For example, nine rewards
        /// with two taken gives try 3, so the result is _tryCostDict[3]. Returns null if that try
        /// has no price.
        /// </summary>
        public TryCost GetCurrentTryCost()
        {
            ushort currentTry = 1;

            foreach (var pair in _rewards)
            {
                if (!pair.Value.IsAvailable)
                {
                    currentTry++;
                }
            }

            if(_tryCostDict.ContainsKey(currentTry))
            {
                return _tryCostDict[currentTry];
            }

            Debug.Log("[LoyaltyManager] Can not GetCurrentTryCost: _tryCostDict does not contain key: " + currentTry);

            return null;
        }

        public void PickLoyalty()
        {
            // The first pick of a session uses PickLoyaltyItem; later picks before finalization
            // use AddPickLoyaltyItem.
            if (_rewardsInProgress.Count == 0)
            {
                MessageManager.Instance.SendMessage(MessageTypeEnum.PickLoyaltyItem);
            }
            else
            {
                MessageManager.Instance.SendMessage(MessageTypeEnum.AddPickLoyaltyItem);
            }
        }
        
        public void FinalizeLoyaltyPicking()
        {
            // Nothing is sent when no pick is pending, so no finalize reply or
            // LoyaltyPickingFinalized event follows.
            if (_rewardsInProgress.Count > 0)
            {
                MessageManager.Instance.SendMessage(MessageTypeEnum.FinalizePreparedAction, 
                    new SendingMessageData(GameCore.Instance.RewardCardsExchangeManager.CardsUpgradeDict));
            }
        }

        /// <summary>
        /// Rebuilds the pending picks from a prepared action. Ids not in _rewards are skipped, and
        /// IsAvailable is not changed.
        /// </summary>
        public void SetPreparedLoyaltyItems(PreparedAction preparedAction)
        {
            _rewardsInProgress.Clear();
            for (int i=0; i<preparedAction.LoyaltyItemIds.Count; i++)
            {
                if (_rewards.ContainsKey(preparedAction.LoyaltyItemIds[i]))
                {
                    _rewards[preparedAction.LoyaltyItemIds[i]].IsPrepared = true;
                    _rewardsInProgress.Add(_rewards[preparedAction.LoyaltyItemIds[i]]);
                }
            }
        }

        public int GetNextLoyalityScreenTime()
        {
            return Mathf.Max(0, timeToNextLoyalty);
        }

        /// <summary>
        /// Keeps the ascending id order of the underlying list.
        /// </summary>
        private IList<LoyaltyReward> GetLoyaltyRewardsByAvailability(bool isAvailable)
        {
            IList<LoyaltyReward> rewards = new List<LoyaltyReward>(9);

            IList<LoyaltyReward> loyaltyRewards = GetLoyaltyRewards();
            for (int i = 0; i < loyaltyRewards.Count; i++)
            {
                if (loyaltyRewards[i].IsAvailable == isAvailable)
                {
                    rewards.Add(loyaltyRewards[i]);
                }
            }

            return rewards;
        }

        #region messages
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            switch (e.MessageType)
            {
                case ReceivedMessageTypeEnum.LoyaltyTryCost:
                    OnLoyaltyTryCostGotten(e.Message);
                    break;
                case ReceivedMessageTypeEnum.AvailableLoyaltyTriesData:
                    OnAvailableLoyaltyTriesDataGotten(e.Message);
                    break;
                case ReceivedMessageTypeEnum.PickLoyaltyItemFailed:
                    OnPickLoyaltyItemFailed(e.Message);
                    break;
                case ReceivedMessageTypeEnum.PickLoyaltyItemSucceeded:
                    OnPickLoyaltyItemSucceeded(e.Message);
                    break;
                case ReceivedMessageTypeEnum.FinalizePreparedAction:
                    OnFinalizedPreparedAction(e.Message);
                    break;
            }
        }

        private void OnLoyaltyTryCostGotten(Message e)
        {
            var message = e as MessageBackendLoyaltyTryCost;

            // Clearing first drops prices from earlier messages. Dictionary.Add throws if one
            // message repeats a TryNumber.
            _tryCostDict.Clear();

            foreach (var item in message.TryCostData)
            {
                _tryCostDict.Add(item.TryNumber, item);
            }
        }

        private void OnAvailableLoyaltyTriesDataGotten(Message e)
        {
            var message = e as MessageBackendAvailableLoyaltyTriesData;

            timeToNextLoyalty = (int) message.TimeLeft;

            _rewards.Clear();

            foreach (LoyaltyReward loyaltyRevenueData in message.Rewards)
            {
                // Rewards the server already reports as taken are marked finalized, which sets
                // them apart from picks made this session that are only disabled.
                if (!loyaltyRevenueData.IsAvailable)
                {
                    loyaltyRevenueData.FinalizePick();
                }

                // The list is rebuilt from scratch, and a repeated Id in one message makes Add
                // throw.
                _rewards.Add(loyaltyRevenueData.Id, loyaltyRevenueData);
            }
        }

        private void OnPickLoyaltyItemFailed(Message e)
        {
            MessageBackendPickLoyaltyItemFailed message = e as MessageBackendPickLoyaltyItemFailed;

            // Subscribers are notified before the popup showing the reason is created.
            LoyaltyManagerEvents.DispatchEventLoyaltyPickFailed(message.Reason);

            GameCore.Instance.PopupManager.CreatePopup<PopupMessage>(new PopupMessageInitArgs(message.Reason, MessageConsts.Button_Ok, null, false, false, true), false);
        }

        private void OnPickLoyaltyItemSucceeded(Message e)
        {
            var message = e as MessageBackendPickLoyaltyItemSucceeded;

            LoyaltyReward rewardData = null;

            _rewards.TryGetValue(message.RevenueId, out rewardData);

            if (rewardData != null)
            {
                // Marking it unavailable raises the try number, so the next GetCurrentTryCost
                // returns the following try's price.
                rewardData.Disable();
                _rewardsInProgress.Add(rewardData);
                LoyaltyManagerEvents.DispatchEventLoyaltyPicked(rewardData);
                GameCore.Instance.Analytics.LogLoyaltyTakeReward(rewardData);
            }
            else
            {
                Debug.LogError("[Loyalty manager | OnPickLoyaltyItemSucceeded] Can not find loyalty reward by id: " + message.RevenueId);
            }
        }

        private void OnFinalizedPreparedAction(Message e)
        {
            MessageFinalizePreparedAction message = e as MessageFinalizePreparedAction;

            // A Result of 0 means the server committed the picks; any other value undoes them
            // locally.
            if (message.Result == 0)
            {
                GameCore.Instance.RewardCardsExchangeManager.ApplyExchangeActions();

                _rewardsInProgress.Clear();

                if (_preparedResources != null)
                {
                    GameCore.Instance.UserStorage.UpdateCoins(_preparedResources.Coins);
                    GameCore.Instance.UserStorage.AddOil((byte)_preparedResources.Coins);
                    GameCore.Instance.UserStorage.UpdatePremium(_preparedResources.Premium);
                }

                GameCore.Instance.PreparedActionsManager.ApplyWithdraw();
            }
            else
            {
                // Each removal is paired with a refund; the reward is available again before
                // RevertTryCost, so each refund is the price of a try that was paid.
                while (_rewardsInProgress.Count > 0)
                {
                    // With no earlier taken rewards and two pending picks, the try number is 3.
                    // After the first Enable it drops to 2 and try 2 is refunded, then try 1, so
                    // the total refunded matches what was paid.
                    _rewardsInProgress[0].Enable();
                    _rewardsInProgress.RemoveAt(0);
                    RevertTryCost();
                }

                GameCore.Instance.RewardCardsExchangeManager.RevertExchangeActions();

                Debug.LogError("Finalization prepared action failed with code: " + message.Result);
            }

            // Runs after both outcomes, as does the finalized event below.
            GameCore.Instance.CardManager.RemoveAllExtraCards();

            LoyaltyManagerEvents.DispatchEventLoyaltyPickingFinalized();
        }

        private void RevertTryCost()
        {
            // Must run after the reward is re-enabled, or the refund would use the price of the
            // next, unpaid try.
            var tryPrice = GetCurrentTryCost();
            if (tryPrice == null)
            {
                return;
            }

            // Resource types not listed here give no refund.
            switch (tryPrice.ResourceType)
            {
                case ResourceTypeEnum.Coins:
                    GameCore.Instance.UserStorage.UpdateCoins(tryPrice.Cost);
                    break;
                case ResourceTypeEnum.Oil:
                    GameCore.Instance.UserStorage.AddOil((byte)tryPrice.Cost);
                    break;
                case ResourceTypeEnum.Premium:
                    GameCore.Instance.UserStorage.UpdatePremium(tryPrice.Cost);
                    break;
            }
        }
    }

    #endregion
}
