/*
 * Declares reward card actions: setting an ExpeditionReward, Boom, Select, Return, Collect, and
 * opening a card info popup.
 */
using UnityEngine;

using Assets.Scripts.System.Expeditions.ExpeditionRewards;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards.Cards
{
    [SerializeField]
    public interface IRewardCard
    {
        void SetReward(ExpeditionReward reward);
        void Boom();
        void Select();
        void Return();
        void Collect();
        void OpenPopupCardsInfo();
    }
}
