using UnityEngine;

	/// <summary>
	/// Custom a field's position in Inspector.
	/// xOffer and yOffset represent the position of this field..
	/// lableWidth and fieldWidth defines the absolute width of current label and field.
	/// </summary>
	public class PlacePropertyAttribute : PropertyAttribute
	{
		/// <summary>
		/// The x offset.
		/// </summary>
		public float xOffset;
		
		/// <summary>
		/// The y offset.
		/// </summary>
		public float yOffset;

		/// <summary>
		/// This start from default label position.
		/// </summary>
		public bool xStartFromDefaultLabel = true;
		
		/// <summary>
		/// This lable's width.
		/// </summary>
		public float labelWidth;
		
		/// <summary>
		/// This field's width.
		/// </summary>
		public float fieldWidth;
		
		/// <summary>
		/// The custom lable.
		/// </summary>
		public string label;
		
		/// <summary>
		/// The custom tooltip.
		/// </summary>
		public string tooltip;

		/// <summary>
		/// Condition that decide whether this toggle valid.
		/// </summary>
		public string boolPropertyName;
		
		/// <summary>
		/// Construct this PropertyAttribute.
		/// </summary>
		/// <param name="xOffset">Current property's position along x axis.</param>
		/// <param name="yOffset">Current property's position along y axis.</param>
		public PlacePropertyAttribute(float xOffset, float yOffset)
		{
			// Only the two offsets are required. Widths, label, tooltip and boolPropertyName are
			// set as named arguments and otherwise stay 0 or null, while xStartFromDefaultLabel
			// defaults to true.
			this.xOffset = xOffset;
			this.yOffset = yOffset;
		}
	}
