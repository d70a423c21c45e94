using System;
using ZergRush.ReactiveUI;

/// <summary>
/// The create and destroy animations that a table view plays on its item views; without a destroy
/// animation a view is destroyed at once.
/// </summary>
public class TableAnimations : ITableViewAnimations
{
    public Action<ReusableView> createAnimation;
    public Action<ReusableView, Action> destroyAnimation;

    public void Create(ReusableView view)
    {
        if (createAnimation != null) createAnimation(view);
    }

    public void Destroy(ReusableView view, Action destroyView)
    {
        if (destroyAnimation != null) destroyAnimation(view, destroyView);
        else destroyView();
    }
}
