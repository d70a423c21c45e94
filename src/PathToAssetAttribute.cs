using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Specify path to asset.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class PathToAssetAttribute : PropertyAttribute {

	/// <summary>
	/// The type of the asset.
	/// </summary>
	public readonly Type	AssetType;

	/// <summary>
	/// Defines the model that label displays.
	/// </summary>
	public string Label;

	/// <summary>
	/// Defines the model that tooltip displays.
	/// </summary>
	public string Tooltip;

	/// <summary>
	/// If this is true, asset always picked from Resources folder.
	/// </summary>
	public bool IsFromResourcesFolder = true;
	
	/// <summary>
	/// The name of the function that defines how to get assets.
	/// </summary>
	public string IsFromResourcesFolderFunction;
	
	/// <summary>
	/// If this is false, we use the class name which holds the IsFromResourcesFolderFunction as the searching class origin.
	/// </summary>
	public bool FindFunctionClassByPropertyPath;
	
	/// <summary>
	/// Specify the type of this path.
	/// </summary>
	/// <param name="assetType">Asset type.</param>
	public PathToAssetAttribute (Type assetType)
	{
		// AssetType is the only required value. Label, Tooltip and the Resources options are set
		// as named arguments where the attribute is used, and IsFromResourcesFolder stays true
		// unless turned off there.
		AssetType = assetType;
	}
}
