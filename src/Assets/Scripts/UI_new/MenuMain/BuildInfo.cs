using Assets.Scripts.Shared;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI_new.MenuMain
{
    /// <summary>
    /// Build version viewer.
    /// </summary>
    public class BuildInfo : MonoBehaviour
    {
        /// <summary>
        /// Text component for output build date.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI _text;

        /// <summary>
        /// The start.
        /// </summary>
        private void Start()
        {
        }
    }
}
