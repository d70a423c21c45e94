/*
 * Exposes the most recently awakened instance through a static field, keeps its object across
 * scene loads and clears the field when destroyed.
 */
using UnityEngine;

public class CoroutineHelper : MonoBehaviour
{
    #region public class members
    public static CoroutineHelper instance;
	#endregion
	
    #region MonoBehaviour
    private void Awake()
	{
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        instance = null;
    }
    #endregion
}
