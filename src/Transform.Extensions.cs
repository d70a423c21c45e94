using DG.Tweening;
using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// A short scale punch that draws the eye to a value that has just changed. A running punch
    /// is completed first, so calls in quick succession (a slider being dragged) do not stack.
    /// </summary>
    public static void Blunk(this Transform transform)
    {
        transform.DOKill(true);
        transform.DOPunchScale(Vector3.one * 0.1f, 0.3f, 1, 0.1f);
    }
}
