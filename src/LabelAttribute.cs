using UnityEngine;

/// <summary>
/// Alias class derives PropertyAttribute for accessing.
/// </summary>
public class LabelAttribute : PropertyAttribute
{
    public string label;
    public string tooltip;

	/// <summary>
	/// Specify information of label.
	/// </summary>
	/// <param name="newLabel">Customized label content.</param>
	/// <param name="newTooltip">Customzied tooltip content.</param>
    public LabelAttribute(string newLabel, string newTooltip = null)
	{
        label = newLabel;
        // Tooltip stays null unless it is given, so readers must handle null.
        tooltip = newTooltip;
	}
}
