/*
 * Fills a fixed set of card slots from a probability array. Each index maps to the controller at
 * the same index: a zero hides that slot, and any other value shows the slot with its percentage.
 */
using UnityEngine;

namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.OrderWindow.Cards
{
    public class ExpeditionCardsPack : MonoBehaviour, IExpeditionCardsPack
    {
        [SerializeField]
        private ExpeditionCardController[] _cardControllers;

        public void Init(float[] cardsProbability)
        {
            
            
            // The loop runs from the last array index down to 0, and its length comes from the
            // array, so the array must not be longer than _cardControllers.
            for (int i = cardsProbability.Length - 1; i  > -1; i--)
            {
                if (cardsProbability[i] == 0)
                {
                    _cardControllers[i].Disable();
                }
                else
                {
                    _cardControllers[i].Init(cardsProbability[i]);
                }
                    
            }
        }
    }
}
