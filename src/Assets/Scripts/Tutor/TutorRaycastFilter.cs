using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Tutor
{
    // should be connected to Image so that it will be able to receive raycasting filtering queries
    public class TutorRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
    {
        private void Start()
        {
        }

        /// <summary>
        /// Disabling this filter lets every raycast through.
        /// </summary>
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return !enabled || Tutor.IsRaycastAllowed(sp, eventCamera);
        }
    }
}
