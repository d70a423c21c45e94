/*
 * Loads a prefab from an Assets/Resources path and keeps one component of type T on it as a
 * singleton. Statics of a generic class exist once per closed type, so each T has its own instance
 * and configuration. CreateSingleton checks the path, loads and instantiates the prefab, and
 * relies on Awake calling SetAsSingleton to register the instance. It then runs InstanceInit,
 * whose result sets isAvailable. SetAsSingleton removes any later duplicate, and destroying the
 * object while it is still registered restores the default configuration.
 */
#define CONFIGURATION_DEBUG

using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public abstract class AbstractPrefabSingleton<T> : AbstractPrefab where T : AbstractPrefabSingleton<T>
{
    #region protected static class members

    protected static AbstractPrefabSingleton < T > _instance;

    /// <summary>
    /// CreateSingleton and SetAsSingleton read this configuration. The prefab path must start with
    /// Assets/Resources/ and end with .prefab.
    /// </summary>
    protected static string _staticConfig_prefabPath;
    protected static bool _staticConfig_dontDestroyOnLoad;
    protected static bool _staticConfig_killCloneGameObjects;
    protected static string _staticConfig_logClassName;

    #endregion

    #region protected abstract functions

    protected abstract void InstanceConfig();

    #endregion

    #region public class interface

    /// <summary>
    /// True only after InstanceInit on the registered instance succeeds; DisableInstance and
    /// ResetStaticVariables set it back to false.
    /// </summary>
    public static bool isAvailable { get; private set; }

    #endregion

    #region private static functions

    static AbstractPrefabSingleton()
    {
        ResetStaticVariables();
    }

    /// <summary>
    /// Defaults are no prefab path, keep the object across scene loads, destroy duplicate game
    /// objects, and use T's name as the log prefix. When OnDestroy runs this, the path is left
    /// null, so CreateSingleton fails until a path is configured again.
    /// </summary>
    private static void ResetStaticVariables()
    {
        _staticConfig_prefabPath = null;
        _staticConfig_dontDestroyOnLoad = true;
        _staticConfig_killCloneGameObjects = true;
        _staticConfig_logClassName = typeof(T).Name;

        isAvailable = false;
    }

    #endregion

    #region protected static functions

    protected static bool CreateSingleton()
    {
        if (_instance != null)
        {
            return true;
        }

        if (string.IsNullOrEmpty(_staticConfig_prefabPath))
        {
            return Error("Prefab path not specified.");
        }

        if (!_staticConfig_prefabPath.StartsWith("Assets/Resources/") || !_staticConfig_prefabPath.EndsWith(".prefab"))
        {
            return Error("Incorrect prefab path.");
        }

        // Turns the path into a Resources.Load path by dropping the 17-character Assets/Resources/
        // prefix and the 7-character .prefab suffix, so Assets/Resources/UI/Menu.prefab becomes
        // UI/Menu.
        var fixedPrefabPath = _staticConfig_prefabPath.Substring(17);
        fixedPrefabPath = fixedPrefabPath.Substring(0, fixedPrefabPath.Length - 7);

        var asset = Resources.Load<GameObject>(fixedPrefabPath);

        if (!asset)
        {
            return Error("Failed to load: " + _staticConfig_prefabPath);
        }

        var go = Instantiate (asset);
 
        if (!go)
        {
            return Error("Failed to instantiate: " + _staticConfig_prefabPath);
        }

        go.SetActive(true);

        // If Awake did not register an instance, a disabled T already on the object is registered
        // directly; otherwise a new T is added, and its Awake does the registering.
        if (_instance == null)
        {
            var component = go.GetComponent<T>();

            if (component != null && !component.enabled)
            {
                component.SetAsSingleton();
            }
            else
            {
                component = go.AddComponent < T > ();
                if (component == null)
                {
                    return Error("Can't add class as component. Prefab path: " + _staticConfig_prefabPath);
                }
            }
        }

        if (_instance == null)
        {
            go.SetActive(false);
             
            return Error("Abnormal singleton awake. Prefab path: " + _staticConfig_prefabPath);
        }

        // If initialization fails, the registration is cleared and the spawned object is
        // destroyed.
        if (!_instance.InstanceInit(_staticConfig_prefabPath, _staticConfig_dontDestroyOnLoad))
        {
            _instance.DisableInstance();

            return false;
        }

        return true;
    }

    #endregion

    #region public functions

    public override bool InstanceInit(string prefabPath, bool dontDestroyOnLoad = false, bool reinitialize = false)
    {
        isAvailable = base.InstanceInit(prefabPath, dontDestroyOnLoad, reinitialize);
        return isAvailable;
    }

    #endregion

    #region protected static functions

    private static string FormatLogMsg(string msg)
    {
        return "[" + _staticConfig_logClassName + "] " + msg;
    }

    /// <summary>
    /// The Conditional attribute is checked at each call site, so the define at the top of this
    /// file only keeps calls made from this file; callers in other files need the symbol defined
    /// there.
    /// </summary>
    [Conditional("CONFIGURATION_DEBUG")]
    protected static void LogMessage(string msg)
    {
        Debug.Log(FormatLogMsg(msg));
    }

    [Conditional("CONFIGURATION_DEBUG")]
    protected static void LogWarning(string msg)
    {
        Debug.LogWarning(FormatLogMsg(msg));
    }

    [Conditional("CONFIGURATION_DEBUG")]
    protected static void LogError(string msg)
    {
        Debug.LogError(FormatLogMsg(msg));
    }

    protected static bool Error(string msg)
    {
        return false;
    }

    #endregion

    #region private functions

    private void Awake()
    {
        SetAsSingleton();
    }

    /// <summary>
    /// Registers this component when no other instance exists. Otherwise it destroys the duplicate
    /// and returns false: the whole game object when clone killing is on and the object differs
    /// from the singleton's, else only this component.
    /// </summary>
    protected bool SetAsSingleton()
    {
        if (_instance != null && _instance != this)
        {
            if (_staticConfig_killCloneGameObjects && gameObject != _instance.gameObject)
            {
                Debug.LogWarning(GetType().Name + ": Duplicate gameobject deleted: " + gameObject.name + ", ID=" + gameObject.GetInstanceID() + ". Existing gameobject ID=" + _instance.gameObject.GetInstanceID());
                LorbeRen.AATime.SafeDestroy (gameObject, 0.01f);
            }
            else
            {
                Debug.LogWarning(GetType().Name + ": Duplicate component deleted on gameobject: " + gameObject.name + ", ID=" + gameObject.GetInstanceID());
                DestroyImmediate(this);
            }

            return false;
        }

        _instance = this;

        if (_staticConfig_dontDestroyOnLoad && Application.isPlaying)
        {
            DontDestroyOnLoad(gameObject);
        }

        return true;
    }

    #endregion

    #region protected functions

    protected override void DisableInstance()
    {
        isAvailable = false;
        _instance = null;
        base.DisableInstance();
    }

    protected virtual void OnDestroy()
    {
        if (_instance == this)
        {
            ResetStaticVariables();
        }
    }

    #endregion
}
