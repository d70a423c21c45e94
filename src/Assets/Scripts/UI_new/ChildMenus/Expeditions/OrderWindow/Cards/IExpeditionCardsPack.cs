namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.OrderWindow.Cards
{
    /// <summary>
    /// The pack of cards of the expedition order window; nothing is called through it.
    /// </summary>
    public interface IExpeditionCardsPack
    {
    }
}
