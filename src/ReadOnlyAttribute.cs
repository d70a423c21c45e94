using UnityEngine;

/// <summary>
/// Makes property not able to be modified.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
    public ReadOnlyAttribute()
    {
    }
}
