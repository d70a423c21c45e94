/*
 * Keeps the object this component is on, together with its children, alive across scene loads by
 * marking it in Awake.
 */
using UnityEngine;

public class DoNotDestroyOnLoad : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
