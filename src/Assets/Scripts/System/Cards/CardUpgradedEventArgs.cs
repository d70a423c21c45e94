/*
 * Event arguments with no fields beyond those of EventArgs.
 */
using System;

namespace Assets.Scripts.System.Cards
{
    public class CardUpgradedEventArgs: EventArgs
    {
        public CardUpgradedEventArgs()
        {
            
        }
    }
}
