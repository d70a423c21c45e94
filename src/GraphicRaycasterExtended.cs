using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
 
 
/// <summary>
/// enables UI raycast to interact with 3D/2D world and all LayerMask features
/// NOTE:this only works for objects that have mesh renders/sprite renders
/// </summary>
public class GraphicRaycasterExtended : GraphicRaycaster
{    
    /// <summary> 
    /// sets and gets the blocking mask 
    /// </summary>
    public LayerMask blockingMask{
        get {return m_BlockingMask;}
        set {m_BlockingMask = value;}
    }


    /// <summary>
    /// NameToLayer returns -1 for unknown names, which are ignored. Bits are only added, never
    /// cleared.
    /// </summary>
    public void AddLayerToBlockingMask(string layerNames)
    {
        int layer = LayerMask.NameToLayer(layerNames);
        if (layer != -1)
        {
            m_BlockingMask |= (1 << layer);
        }
    }

    /// <summary>
    /// Unknown names add no bit. Existing bits are kept.
    /// </summary>
    public void AddLayersToBlockingMask(string[] layerNames)
    {
        m_BlockingMask |= LayerMask.GetMask(layerNames);
    }
}
