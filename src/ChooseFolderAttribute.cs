using UnityEngine;

/// <summary>
/// Select a folder
/// </summary>
public class ChooseFolderAttribute : PropertyAttribute
{
    public bool ReadOnly;
    /// <param name="ReadOnly">Create a Read Only field</param>
    public ChooseFolderAttribute(bool ReadOnly = false)
    {
        // The parameter has the same name as the field, so the assignment needs this.
        this.ReadOnly = ReadOnly;
    }
}
