/*
 * Declares a progress bar with Init, Activate and Deactivate, a card cost setter, an update call
 * and a Changed event.
 */
using System;

namespace Assets.Scripts.UI_new.InBattle.Cards.ProgressBar
{
    public interface IProgressBarController
    {
        event EventHandler<ProgressBarControllerEventArgs> Changed;

        void Init();

        void Activate();
        void Deactivate();

        void SetCardCost(int cost);

        void UpdateProgressBar();
    }
}
