using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Click handler intentionally left empty; the button does nothing.
/// </summary>
public class BattleToolboxButton : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Message that reacts on button click.
    /// </summary>
    /// <param name="eventData">Click.</param>
    public void OnPointerClick(PointerEventData eventData)
    {
    }
}
