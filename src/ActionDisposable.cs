/*
 * Runs the stored action on the first Dispose call only; later calls do nothing.
 */
using System;

internal class ActionDisposable : IDisposable
{
    private Action action;

    public ActionDisposable(Action act)
    {
        action = act;
    }

    public void Dispose()
    {
        if (action != null)
        {
            action();
            action = null;
        }
    }
}
