/*
 * Internal enum with two actions: AddCards (0, the default) and Upgrade (1).
 */
namespace Assets.Scripts.System.Cards
{
    enum ExchangeAction
    {
        AddCards,
        Upgrade
    }
}
