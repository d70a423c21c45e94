using UnityEngine;

/// <summary>
/// Adds a help box above the field.
/// </summary>
public class HelpboxAttribute : PropertyAttribute
{
	/// <summary>
	/// Shows icons in help box.
	/// </summary>
	public enum Icon
	{
		/// <summary>
		/// None is 0, the default value, so an unset Icon shows no icon.
		/// </summary>
		None = 0,
		Info,
		Warning,
		Error
	};

	public string text;

	public Icon icon;

	/// <summary>
	/// Specify text for help box.
	/// </summary>
	/// <param name="text">Text to dislay.</param>
	public HelpboxAttribute (string text, Icon icon = Icon.None)
	{
		this.text = text;
		this.icon = icon;
	}
}
