namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.OrderWindow.Cards
{
    /// <summary>
    /// A card of the expedition order window; nothing is called through it.
    /// </summary>
    public interface IExpeditionCardController
    {
    }
}
