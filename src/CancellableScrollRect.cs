/*
 * Lets code switch off dragging on a scroll view. While isScrollingEnable is false, the
 * begin-drag, drag and end-drag events are swallowed instead of reaching ScrollRect.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CancellableScrollRect : ScrollRect
{
    /// <summary>
    /// Checked separately in each of the three drag handlers at the moment that handler is called.
    /// </summary>
    public bool isScrollingEnable = true;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        if (isScrollingEnable)
        {
            base.OnBeginDrag(eventData);
        }
        else
        {
            return;
        }
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (isScrollingEnable)
        {
            base.OnDrag(eventData);
        }
        else
        {
            return;
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (isScrollingEnable)
        {
            base.OnEndDrag(eventData);
        }
        else
        {
            return;
        }
    }
}
