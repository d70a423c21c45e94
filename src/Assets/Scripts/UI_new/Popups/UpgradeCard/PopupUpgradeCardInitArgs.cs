
/*
 * Carries the id of the card whose upgrade popup opens, set once in the constructor.
 */
namespace Assets.Scripts.UI_new.Popups.UpgradeCard
{
    public class PopupUpgradeCardInitArgs : PopupInitArgs
    {
        public PopupUpgradeCardInitArgs(CardIdEnum cardId)
        {
            CardId = cardId;
        }

        public CardIdEnum CardId { get; private set; }
    }
}
