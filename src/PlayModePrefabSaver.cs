/*
 * Component that keeps three serialized inspector settings: a prefab path, whether that path
 * starts at the Assets folder or is relative to Resources, and when the stored path may be
 * refreshed automatically.
 */
using UnityEngine;

public class PlayModePrefabSaver : AbstractPrefab
{
	#region enums

	public enum PathTypes
	{
		BeginsFromAssetsFolder,
		RelativeToResourcesFolder
	}

	public enum PathUpdateOptions
	{
		Never,
		Ask,
		Always
	}

	#endregion

	/// <summary>
	/// The attribute names IsFromResourcesFolder as a string, so the compiler does not catch a
	/// rename of that member.
	/// </summary>
	[PathToAsset (typeof(GameObject), IsFromResourcesFolderFunction = "IsFromResourcesFolder")]
	[SerializeField]
	private string _pathToPrefab;

	[Tooltip("Select \"Relative To Resources Folder\" to save path that is relative to Assets/Resources/ folder and filename has no extension. It can be used with Resources.Load() function.\n\nSelect \"Begins From Assets Folder\" to save path that starts from Assets/ folder.")]
	[SerializeField]
	private PathTypes _pathType;

	[Tooltip("When inspecting prefab in Project view, current prefab path can be automatically saved to prefab (if it differs from saved one).")]
	[SerializeField]
	private PathUpdateOptions _autoUpdatePath = PathUpdateOptions.Ask;
}
