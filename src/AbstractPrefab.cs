/*
 * Base for prefab-spawned MonoBehaviours: InstanceInit may keep the object across scene loads,
 * then returns the result of the overridable OnInstanceInit hook, which is true by default.
 * DisableInstance turns the component off and destroys its object.
 */
using UnityEngine;

public abstract class AbstractPrefab : MonoBehaviour
{
    #region protected class members

    private bool _invokedInstanceInit;
    private string _prefabPath;

    #endregion

    #region protected functions

    protected virtual bool OnInstanceInit()
    {
        return true;
    }

    #endregion

    #region public functions

    public virtual bool InstanceInit(string prefabPath, bool dontDestroyOnLoad = false, bool reinitialize = false)
    {
        _invokedInstanceInit = true;

        // A reinitialize call skips this step, and DontDestroyOnLoad is only applied in play mode.
        if (!reinitialize)
        {
            if (dontDestroyOnLoad && Application.isPlaying)
            {
                DontDestroyOnLoad (gameObject);
            }
        }

        return OnInstanceInit();
    }

    protected virtual void DisableInstance()
    {
        enabled = false;
        Destroy (gameObject);
    }

    #endregion
}
