using UnityEngine;

/// <summary>
/// Alter fieldvalue according to another fieldvalue
/// </summary>
public class AlterIfAttribute : PropertyAttribute
{
	public readonly string FieldName;
	public readonly object FieldValue;
	public readonly bool Hide;
	public readonly bool Disable;
	public readonly Color Color;
	public readonly string Label;

	/// <summary>
	/// Specify condition to alter field.
	/// </summary>
	/// <param name="fieldName">Name of the field to compare</param>
	/// <param name="fieldValue">The value required for field to apply alter</param>
	public AlterIfAttribute(string fieldName, object fieldValue,
		bool hide = false, bool disable = false,
		float r = 0f, float g = 0f, float b = 0f,
		string label = null)
	{
		FieldName = fieldName;
		FieldValue = fieldValue;
		Hide = hide;
		Disable = disable;
		// Color(r, g, b) sets alpha to 1, so the default arguments give opaque black (0, 0, 0, 1).
		Color = new Color(r, g, b);
		Label = label;
	}
}
