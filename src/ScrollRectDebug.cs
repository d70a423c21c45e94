/*
 * Inspector aid that copies a sibling ScrollRect's content size and position into public fields
 * each LateUpdate. With OverridePosition set, the NormalizedPosition slider drives the scroll;
 * otherwise the field shows the current position. It disables itself when the object has no
 * ScrollRect.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectDebug : MonoBehaviour
{
 public float ViewportSizeForScrollAxis;
 [Space(8)]
 public Vector2 ContentRectSize;
 public Vector2 ContentSizeDelta;
 public Vector2 ContentLocalPosition;
 public Vector2 ContentAnchoredPosition;
 [Space(8)]
 [Range(0,1)]
 public float NormalizedPosition;
 public bool OverridePosition;

 ScrollRect _sr;

 void Awake()
 {
  _sr = GetComponent<ScrollRect>();
  if( _sr == null )
   enabled = false;
 }

 void LateUpdate()
 {
  // Checked again here because the ScrollRect can be destroyed after Awake.
  if( _sr == null)
  {
   enabled = false;
   return;
  }
  ViewportSizeForScrollAxis = Utils.GetViewportSizeForScrollAxis(_sr);
  ContentRectSize = new Vector2(_sr.content.rect.width, _sr.content.rect.height);
  ContentSizeDelta = _sr.content.sizeDelta;
  ContentLocalPosition = _sr.content.localPosition;
  ContentAnchoredPosition = _sr.content.anchoredPosition;
  if (OverridePosition)
   Utils.SetNormalizedPosition(_sr, NormalizedPosition);
  else
   NormalizedPosition = Utils.GetNormalizedPosition(_sr);
 }
}
