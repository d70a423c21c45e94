namespace Assets.Scripts.UI_new.ChildMenus.Expeditions.Visualization
{
    /// <summary>
    /// The expedition's TV view; nothing is called through it.
    /// </summary>
    public interface IExpeditionTv
    {
    }
}
