/*
 * Declares a window that accepts one expedition line's reward data, can be closed, and raises
 * Closed with its own event args.
 */
using System;

using Assets.Scripts.Shared;
using Assets.Scripts.System.Data;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.OrderWindow
{
    public interface IExpeditionOrderWindow
    {
        event EventHandler<ExpeditionOrderWindowEventArgs> Closed;

        void SetExpeditionRewardData(ExpeditionLineData expeditionRewardData);

        void Close();
    }
}
