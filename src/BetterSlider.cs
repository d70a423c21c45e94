/*
 * A Slider that mirrors in pressed whether the pointer is held down on it, updating the flag after
 * the base Slider has handled the press or release.
 */
using ZergRush;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class BetterSlider : Slider
{	
	public Cell<bool> pressed = new Cell<bool>();
	
	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		pressed.value = true;
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		pressed.value = false;
	}
}
