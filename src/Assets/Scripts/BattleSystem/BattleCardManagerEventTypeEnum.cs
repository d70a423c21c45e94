/*
 * Event kinds for the battle card manager: deck initialised, player card dropped.
 */
namespace Assets.Scripts.BattleSystem
{
    public enum BattleCardManagerEventTypeEnum
    {
        DeckInited,
        PlayerCardDroped
    }
}
